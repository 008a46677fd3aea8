// A short host of DllMediaMan, as the system manager of the NVR drives it: it hands
// MediaMan its input, starts the service, connects a simulated device of the XNS SDK
// replacement, opens a stream of its first camera, prints what comes back, stops the
// service and disposes MediaMan.
// Arguments: [address] [port] [user] [password]; by default the first device of XnsDevices.xml.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllMediaMan;

static class Program
{
    /// <summary>
    /// Callbacks from MediaMan only add to these queues, and Main takes from them with timeouts.
    /// Answers, events and frames therefore reach the main thread in the order they were added.
    /// </summary>
    static readonly BlockingCollection<RequestObj> s_quResponse = new BlockingCollection<RequestObj>();
    static readonly BlockingCollection<EventObj> s_quEvent = new BlockingCollection<EventObj>();
    static readonly BlockingCollection<MediaObj> s_quMedia = new BlockingCollection<MediaObj>();
    /// <summary>
    /// Send increments this before each use, so the first request carries 1, and it matches answers
    /// against the value.
    /// </summary>
    static uint s_nSeqID;

    static int Main(string[] args)
    {
        XElement xDevice = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XnsDevices.xml")).Element("Device");
        // The defaults come from the attributes, and Array.Copy then overwrites them by position
        // with the arguments. With two arguments, the address and port are replaced while user and
        // password stay as in the file; arguments after the fourth are dropped.
        string[] astrArg = { (string)xDevice.Attribute("address"), (string)xDevice.Attribute("port"), (string)xDevice.Attribute("user"), (string)xDevice.Attribute("password") };
        Array.Copy(args, astrArg, Math.Min(args.Length, astrArg.Length));

        IManInput pInput = new IManInput
        {
            ManType = MAN_TYPE.SYSTEM_MAN,
            OnResponse = ResObj => { s_quResponse.Add(ResObj); return 0; },
            OnEvent = EvtObj => { s_quEvent.Add(EvtObj); return 0; },
            OnMedia = MedObj => { s_quMedia.Add(MedObj); return 0; },
        };
        MediaMan pMediaMan = MediaMan.GetInstance();
        // Send calls pInput.Sink.Request, so the input must be accepted before the first Send.
        Console.WriteLine("AcceptInput: {0}", pMediaMan.AcceptInput(pInput));

        NetworkInfo pNetwork = new NetworkInfo { m_nNicUseCount = 1 };
        pNetwork.m_lstNicInfo.Add(new NicInfo { m_strIPAddress = astrArg[0], m_strMACAddress = "02:00:00:00:00:01" });
        Send(pInput, REQ_TYPE.REQ_SERVICE_START, pNetwork);

        // int.Parse throws FormatException when the port argument or attribute is not a number.
        Device pDevice = new Device { m_nUID = 1, m_strName = (string)xDevice.Attribute("name"), m_strIPAddress = astrArg[0], m_nPort = int.Parse(astrArg[1]), m_strUserID = astrArg[2], m_strPassword = astrArg[3] };
        pDevice.m_byteOID = ParseOID((string)xDevice.Element("Object").Attribute("oid"));
        Send(pInput, REQ_TYPE.ADD_OBJECT, pDevice);
        EventObj pEvent;
        // Waits at most 5 s and prints only the first event; OfType skips any data that are not
        // Units.
        if (s_quEvent.TryTake(out pEvent, 5000))
        {
            Console.WriteLine("Event {0} UID[{1}]: {2}", pEvent.m_nCommand, pEvent.m_nUID,
                string.Join(", ", pEvent.m_lstData.OfType<Unit>().Select(pUnit => pUnit.m_strName + " status " + pUnit.m_nStatus)));
        }

        // First throws InvalidOperationException when the device has no Object of type
        // XNS_TYPE_CAMERA.
        XElement xCamera = xDevice.Elements("Object").First(x => (string)x.Attribute("type") == "XNS_TYPE_CAMERA");
        // UID 2 with parent 1 makes the device added above the unit whose connection reaches this
        // camera.
        Send(pInput, REQ_TYPE.ADD_OBJECT, new Camera { m_nUID = 2, m_nParentPID = 1, m_strName = (string)xCamera.Attribute("name"), m_byteOID = ParseOID((string)xCamera.Attribute("oid")) });
        MediaReq pMedia = new MediaReq { m_nParentUID = 1, m_nUID = 2, m_nVideoUID = 2, m_nStreamType = STREAM_TYPE.VIDEO_STREAM };
        Send(pInput, REQ_TYPE.REQ_MEDIA_OPEN, pMedia);
        MediaObj pFrame;
        // Reads at most five frames and stops at the first wait longer than 2 s.
        for (int i = 0; i < 5 && s_quMedia.TryTake(out pFrame, 2000); i++)
        {
            // m_nRecTimeHigh is read as Unix seconds, and m_nRecTimeLow is printed after it padded
            // to three digits.
            Console.WriteLine("Media {0} AMID[{1}] #{2} {3} bytes at {4}.{5:000}", pFrame.m_nMediaType, pFrame.m_nMediaID, pFrame.m_nSequence,
                pFrame.m_btData.Length, DateTimeOffset.FromUnixTimeSeconds(pFrame.m_nRecTimeHigh).LocalDateTime, pFrame.m_nRecTimeLow);
        }
        // The same MediaReq object that went into the open is sent to close the stream.
        Send(pInput, REQ_TYPE.REQ_MEDIA_CLOSE, pMedia);

        Send(pInput, REQ_TYPE.REQ_SERVICE_STOP, null);
        pMediaMan.Dispose();
        Console.WriteLine("Disposed");
        return 0;
    }

    static void Send(IManInput pInput, REQ_TYPE nCommand, BaseObj pData)
    {
        // Each request gets the next sequence ID, and PushRequestor records SYSTEM_MAN with that
        // ID so the manager can route the answer back to this host's sink.
        RequestObj pReq = new RequestObj { m_nCommand = nCommand, m_nSeqID = ++s_nSeqID };
        if (pData != null)
        {
            pReq.m_lstData.Add(pData);
        }
        pReq.PushRequestor(MAN_TYPE.SYSTEM_MAN, pReq.m_nSeqID);
        pInput.Sink.Request(pReq);
        RequestObj pRes;
        // an answer to an earlier request that came too late is passed over
        while (s_quResponse.TryTake(out pRes, 5000) && pRes.m_nSeqID != pReq.m_nSeqID)
        {
        }
        // The loop ends on a matching answer or when a take times out. On a timeout TryTake has
        // set pRes to null, so the missing answer is reported. Each stale answer taken restarts
        // the 5 s wait.
        Console.WriteLine(pRes != null ? string.Format("Response {0}: {1}", pRes.m_nCommand, pRes.m_nResCode) : "No response to " + nCommand);
    }

    static byte[] ParseOID(string strOID)
    {
        // Hex byte values separated by hyphens: "0A-1F" becomes {0x0A, 0x1F}, and a part that is
        // not hex throws FormatException.
        return strOID.Split('-').Select(s => Convert.ToByte(s, 16)).ToArray();
    }
}
