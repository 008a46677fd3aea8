/*
 * One Host serves every test class in the "host" collection as an xUnit collection fixture. It
 * starts MediaMan once, disposes it once after the last test, and keeps answers, events and media
 * across all tests. Each callback appends under the list's lock and pulses it, and Wait sleeps on
 * that same lock until a match appears or its deadline passes. Requests get a fresh sequence ID
 * and a SYSTEM_MAN requestor entry before they enter the sink, and the first answer carrying that
 * ID is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllMediaMan;
using Xunit;

// The tests' host: hands MediaMan its input as the system manager does, sends it requests
// through the sink it gets back, and keeps the answers, events and frames that come back.
public class Host : IDisposable
{
    public readonly IManInput m_Input;
    public readonly List<RequestObj> m_lstResponse = new List<RequestObj>();
    public readonly List<EventObj> m_lstEvent = new List<EventObj>();
    public readonly List<MediaObj> m_lstMedia = new List<MediaObj>();
    private int m_nSeqID;

    public Host()
    {
        m_Input = new IManInput
        {
            ManType = MAN_TYPE.SYSTEM_MAN,
            OnResponse = ResObj => Keep(m_lstResponse, ResObj),
            OnEvent = EvtObj => Keep(m_lstEvent, EvtObj),
            OnMedia = MedObj => Keep(m_lstMedia, MedObj),
        };
        // AcceptInput runs before the first request, because requests go out through m_Input.Sink.
        MediaMan.GetInstance().AcceptInput(m_Input);
        Send(REQ_TYPE.REQ_SERVICE_START);
    }

    private static int Keep<T>(List<T> lst, T pItem)
    {
        lock (lst)
        {
            lst.Add(pItem);
            // Wakes every Wait blocked on this list so it can test the new item.
            Monitor.PulseAll(lst);
        }
        return 0;
    }

    // the first item that matches, waiting up to nWait ms for it
    public static T Wait<T>(List<T> lst, Func<T, bool> pMatch, int nWait = 5000) where T : class
    {
        // Monitor.Wait releases the lock while sleeping, and the 50 ms timeout makes the loop
        // recheck the deadline even without a pulse. If nWait is 0 the list is checked once. On
        // timeout the result is null.
        DateTime tEnd = DateTime.Now.AddMilliseconds(nWait);
        lock (lst)
        {
            T pItem;
            while ((pItem = lst.FirstOrDefault(pMatch)) == null && DateTime.Now < tEnd)
            {
                Monitor.Wait(lst, 50);
            }
            return pItem;
        }
    }

    public RequestObj Request(RequestObj pReq, int nWait = 5000)
    {
        // Interlocked.Increment keeps IDs unique across threads, starting at 1.
        pReq.m_nSeqID = (uint)Interlocked.Increment(ref m_nSeqID);
        pReq.PushRequestor(MAN_TYPE.SYSTEM_MAN, pReq.m_nSeqID);
        m_Input.Sink.Request(pReq);
        // This returns the first answer with the sequence ID, which can be a progress copy and not
        // the request itself.
        return Wait(m_lstResponse, pRes => pRes.m_nSeqID == pReq.m_nSeqID, nWait);
    }

    public RequestObj Send(REQ_TYPE nCommand, params BaseObj[] aData)
    {
        return Send(nCommand, SUB_REQ_TYPE.NONE, aData);
    }

    public RequestObj Send(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params BaseObj[] aData)
    {
        RequestObj pReq = new RequestObj { m_nCommand = nCommand, m_nSubCommand = nSubCommand };
        pReq.m_lstData.AddRange(aData);
        return Request(pReq);
    }

    public EventObj WaitEvent(EVENT_TYPE nEvent, uint nUID, int nWait = 5000)
    {
        return Wait(m_lstEvent, pEvt => pEvt.m_nCommand == nEvent && (pEvt.m_nUID == nUID || pEvt.m_lstData.OfType<Unit>().Any(pUnit => pUnit.m_nUID == nUID)), nWait);
    }

    // the units of a simulated device of XnsDevices.xml as the host knows them: the device
    // with UID nUID first, then its objects with the UIDs that follow
    public static List<Unit> Units(string strDevice, uint nUID)
    {
        // The lookup reads XnsDevices.xml from the test output directory, and First throws if no
        // device element has that name.
        XElement xDevice = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XnsDevices.xml")).Elements("Device").First(x => (string)x.Attribute("name") == strDevice);
        List<Unit> lstUnit = new List<Unit>();
        Dictionary<string, uint> mapUID = new Dictionary<string, uint>();
        foreach (XElement xObject in xDevice.Elements("Object"))
        {
            string strType = (string)xObject.Attribute("type");
            // The class is chosen by the suffix of the type attribute. Any other type becomes the
            // Device, taking its connection settings from the device element.
            Unit pUnit = strType.EndsWith("CAMERA") ? new Camera() : strType.EndsWith("VIDEO") ? new Video() : strType.EndsWith("ALARM_IN") ? new AlarmIn() : strType.EndsWith("ALARM_OUT") ? (Unit)new AlarmOut()
                : new Device { m_strIPAddress = (string)xDevice.Attribute("address"), m_nPort = (int)xDevice.Attribute("port"), m_strUserID = (string)xDevice.Attribute("user"), m_strPassword = (string)xDevice.Attribute("password"), m_strModelType = (string)xDevice.Attribute("modelType") };
            // UIDs run consecutively in file order: NVR-1 at 800 gives 800 to 805.
            pUnit.m_nUID = nUID + (uint)lstUnit.Count;
            pUnit.m_strName = (string)xObject.Attribute("name");
            pUnit.m_byteOID = ((string)xObject.Attribute("oid")).Split('-').Select(s => Convert.ToByte(s, 16)).ToArray();
            // A parent is found only among objects already read, so parents must come earlier in
            // the file. Without a parent attribute, or with an unknown one, the parent is 0.
            pUnit.m_nParentPID = mapUID.TryGetValue((string)xObject.Attribute("parent") ?? "", out uint nParent) ? nParent : 0;
            mapUID[(string)xObject.Attribute("oid")] = pUnit.m_nUID;
            lstUnit.Add(pUnit);
        }
        return lstUnit;
    }

    // connects the device through ADD_OBJECT with all its units, and waits for its objects
    public List<Unit> Connect(string strDevice, uint nUID)
    {
        List<Unit> lstUnit = Units(strDevice, nUID);
        Assert.Equal(RES_CODE.CMD_OK, Send(REQ_TYPE.ADD_OBJECT, lstUnit.ToArray()).m_nResCode);
        // WaitEvent also accepts an earlier objects event for the same UID, so each connect under
        // an already-used UID returns as soon as that older event is found.
        Assert.NotNull(WaitEvent(EVENT_TYPE.DEVICE_OBJECTS, nUID));
        return lstUnit;
    }

    public void Dispose()
    {
        MediaMan.GetInstance().Dispose();
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<Host>
{
}
