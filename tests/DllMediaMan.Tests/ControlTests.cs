/*
 * Tests of device control requests and device events, run against simulated XNS devices through
 * the shared Host. Each test connects NVR-1 under its own base UID, because the Host and its event
 * and response lists are shared by every test in the "host" collection, so a matcher keyed on UID,
 * or on an index taken before the action, only sees that test's traffic. Send and Next wrap
 * request and event matching, and Progress temporarily hooks the sink's OnResponse to record every
 * answer a request gets. Age reaches into DeviceCenter's pending-answer list to backdate entries,
 * so timeouts can be tested without waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllMediaMan;
using Xunit;
using static CommonLib.EVENT_TYPE;
using static CommonLib.RES_CODE;
using static CommonLib.REQ_TYPE;
using static XNS_EVT;

// Device control and device events. NVR-1's units: device, CAM-1, CAM-2, video, alarm in, alarm out
[Collection("host")]
public class ControlTests
{
    private readonly Host m_Host;
    private readonly DeviceCenter m_Center = DeviceCenter.GetInstance();
    // progress answers reach the host as copies, the end as the request itself
    private static readonly (uint, bool)[] s_aRising = { (0, false), (25, false), (50, false), (75, false), (100, true) };

    public ControlTests(Host pHost)
    {
        m_Host = pHost;
    }

    private RequestObj Send(REQ_TYPE nCommand, BaseObj pData, int nParam = 0)
    {
        return m_Host.Request(new RequestObj { m_nCommand = nCommand, m_nParam = nParam, m_lstData = { pData } });
    }

    /// <summary>
    /// Finds the first event at or after list index nFrom for the given type and UID, where the UID
    /// may be the event's own or that of any Unit in its data; an nParam below zero matches any
    /// m_nParam. Waits up to the Host default of 5 s and returns null if nothing matches.
    /// </summary>
    private EventObj Next(int nFrom, EVENT_TYPE nEvent, uint nUID, int nParam = -1)
    {
        return Host.Wait(m_Host.m_lstEvent, e => m_Host.m_lstEvent.IndexOf(e) >= nFrom && e.m_nCommand == nEvent && (e.m_nUID == nUID || e.m_lstData.OfType<Unit>().Any(u => u.m_nUID == nUID)) && (nParam < 0 || e.m_nParam == nParam));
    }

    // each answer's progress as it reached the host, and whether it was the request itself
    private List<(uint, bool)> Progress(REQ_TYPE nCommand, BaseObj pData, Func<uint> pProgress)
    {
        RequestObj pReq = new RequestObj { m_nCommand = nCommand, m_lstData = { pData } };
        List<(uint, bool)> lst = new List<(uint, bool)>();
        IManInputSink pSink = m_Host.m_Input.Sink;
        OnResponseHandler pOnResponse = pSink.OnResponse;
        pSink.OnResponse = r => { if (r.m_nSeqID == pReq.m_nSeqID) lst.Add((pProgress(), r == pReq)); return pOnResponse(r); };
        m_Host.Request(pReq);
        Assert.Equal(CMD_OK, Host.Wait(m_Host.m_lstResponse, r => r == pReq)?.m_nResCode);
        pSink.OnResponse = pOnResponse;
        return lst;
    }

    // registers pReq nMs earlier than it was
    private void Age(RequestObj pReq, uint nMs)
    {
        // Reads the private m_lstXnsResData list of the DeviceCenter singleton by reflection and
        // locks it while editing the entry. The request must already be registered, or Find
        // returns null. For example, an nMs of 40500 makes an entry look 40.5 s older than it is.
        List<XnsReqData> lst = (List<XnsReqData>)typeof(DeviceCenter).GetField("m_lstXnsResData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Center);
        lock (lst)
        {
            lst.Find(p => p.m_ReqObj == pReq).m_tRegTime -= nMs;
        }
    }

    [Fact]
    public void AlarmOut_SwitchesOn_AndOffAfterItsSetupDuration()
    {
        // NVR-1's units get UIDs from the base onward, so index 5, the alarm out, is UID 805. The
        // test expects the output to be reported on (param 1) and then off again (param 0), with
        // m_nEventStatus following each change.
        Unit pOut = m_Host.Connect("NVR-1", 800)[5];
        Assert.Equal(CMD_OK, Send(REQ_ALARM_OUT_SETUP, pOut, 1).m_nResCode);
        Assert.Equal(CMD_OK, Send(REQ_ALARM_OUT, pOut, 1).m_nResCode);
        Assert.NotNull(Next(0, DEVICE_ALARM_CHANGED, 805, 1));
        Assert.Equal(1, ((AlarmOut)m_Center.GetUnitWithUID(805)).m_nEventStatus);
        Assert.NotNull(Next(0, DEVICE_ALARM_CHANGED, 805, 0));
        Assert.Equal(0, ((AlarmOut)m_Center.GetUnitWithUID(805)).m_nEventStatus);
    }

    [Fact]
    public void AlarmIn_DeviceEvent_MediaEvent_ReachTheHost()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 810);
        // The fourth argument of Sense comes back as the event's m_nParam, which is why the device
        // and media events are matched on 7 and 3. The UIDs are the base plus the unit's index:
        // 814 is the alarm in, 810 the device and 811 CAM-1.
        XnsDevice.Sense("NVR-1", XNS_EVT_ALARM_IN, lstUnit[4].m_byteOID, 0, 1);
        XnsDevice.Sense("NVR-1", XNS_EVT_DEVICE_EVENT, lstUnit[0].m_byteOID, 7, 1);
        XnsDevice.Sense("NVR-1", XNS_EVT_MEDIA_EVENT, lstUnit[1].m_byteOID, 3, 1);
        Assert.NotNull(Next(0, DEVICE_ALARM, 814));
        Assert.NotNull(Next(0, DEVICE_EVENT, 810, 7));
        Assert.NotNull(Next(0, MEDIA_EVENT, 811, 3));
    }

    [Fact]
    public void RestartPower_DeviceDropsAndComesBack()
    {
        Unit pDevice = m_Host.Connect("NVR-1", 820)[0];
        // Counting from here skips the DEVICE_OBJECTS event that the connect itself raised.
        // Without it, Next would accept that older event as proof of the reconnect.
        int nFrom = m_Host.m_lstEvent.Count;
        Assert.Equal(CMD_OK, Send(REQ_RESTART_DEVICE_POWER, pDevice).m_nResCode);
        Assert.NotNull(Next(nFrom, DEVICE_DISCONNECT, 820));
        Assert.NotNull(Next(nFrom, DEVICE_OBJECTS, 820));
        Assert.NotNull(XnsDevice.GetConnected(820));
    }

    [Fact]
    public void SwUpload_TheDeviceTakesTheFirmware()
    {
        m_Host.Connect("NVR-1", 830);
        // The temporary file is empty, and only its name is checked: the simulated device records
        // it as its firmware attribute.
        string strPath = Path.GetTempFileName();
        Assert.Equal(CMD_OK, Send(REQ_SW_UPLOAD, new SwUpload { m_nUID = 830, m_strFilePath = strPath }).m_nResCode);
        Assert.Equal(Path.GetFileName(strPath), (string)XnsDevice.GetConnected(830).m_xData.Attribute("firmware"));
        File.Delete(strPath);
    }

    [Fact]
    public void ConfigExportImport_ReportProgress_ImportTakesWhatExportGave()
    {
        m_Host.Connect("NVR-1", 840);
        string strPath = Path.GetTempFileName();
        CfgImport pImport = new CfgImport { m_nUID = 840, m_strFilePath = strPath };
        // Export progress is read as 0 each time, so only the second item is compared: progress
        // answers arrive as copies and the last answer is the request itself.
        Assert.Equal(s_aRising.Select(p => (0u, p.Item2)), Progress(REQ_CONFIG_EXPORT, new CfgExport { m_nUID = 840, m_strFilePath = strPath }, () => 0));
        // Changing the exported text before importing it lets the final export show that the
        // import reached the device.
        File.WriteAllText(strPath, File.ReadAllText(strPath).Replace("English", "Korean"));
        // Here the progress is read from pImport at each answer, giving 0, 25, 50, 75 and then 100
        // on the request itself.
        Assert.Equal(s_aRising, Progress(REQ_CONFIG_IMPORT, pImport, () => pImport.m_nProgress));
        File.Delete(strPath);
        Progress(REQ_CONFIG_EXPORT, new CfgExport { m_nUID = 840, m_strFilePath = strPath }, () => 0);
        Assert.Contains("language=\"Korean\"", File.ReadAllText(strPath));
        File.Delete(strPath);
    }

    [Fact]
    public void ConfigTransfer_TheDeviceCannotComplete_IsAnsweredWithTheError()
    {
        m_Host.Connect("NVR-1", 845);
        string strPath = Path.GetTempFileName(); // empty: not a config
        // Waits for the answer that is the request object itself, so a progress copy with the same
        // sequence ID cannot be taken for the end.
        Func<RequestObj, RES_CODE?> End = pReq => { m_Host.Request(pReq); return Host.Wait(m_Host.m_lstResponse, r => r == pReq)?.m_nResCode; };
        // The export path lies under a directory that does not exist, because it sits beneath the
        // temp file's name plus ".none". The test expects ID_DEVOBJ_NOT_FOUND for it.
        Assert.Equal(ID_DEVOBJ_NOT_FOUND, End(new RequestObj { m_nCommand = REQ_CONFIG_EXPORT, m_lstData = { new CfgExport { m_nUID = 845, m_strFilePath = Path.Combine(strPath + ".none", "cfg.xml") } } }));
        Assert.Equal((RES_CODE)515, End(new RequestObj { m_nCommand = REQ_CONFIG_IMPORT, m_lstData = { new CfgImport { m_nUID = 845, m_strFilePath = strPath } } }));
        File.Delete(strPath);
    }

    [Fact]
    public void ExternalControl_ListHoldsTheControls_SetChangesTheNextList()
    {
        m_Host.Connect("NVR-1", 850);
        // Sends a fresh search on each call, so the second call shows the state after the set.
        Func<List<ExternalControlUnit>> List = () => ((ExternalControlList)Send(REQ_SEARCH_EXTERNAL_CONTROL, new ExternalControlList { m_nUID = 850 }).m_lstData[0]).m_list;
        ExternalControlUnit pLight = List()[0];
        Assert.Equal((1, EXTERNAL_AUX_STATUS.OFF, 850u, "Light"), (pLight.m_nIndex, pLight.m_nStatus, pLight.m_nUID, pLight.m_strName));
        // The listed object itself is sent back as the control request, with only its status
        // changed.
        pLight.m_nStatus = EXTERNAL_AUX_STATUS.ON;
        Assert.Equal(CMD_OK, Send(REQ_EXTERNAL_CONTROL, pLight).m_nResCode);
        Assert.Equal(new[] { "Light ON", "Door lock OFF" }, List().Select(c => c.m_strName + " " + c.m_nStatus));
    }

    [Fact]
    public void TimeSync_GetReturnsWhatSetGave_AndAnObjectTheDeviceHasNotGetsTheError()
    {
        m_Host.Connect("NVR-1", 860);
        // Adds a camera under device 860 whose OID the simulated device does not have, so a
        // request for UID 869 is expected to fail with ID_DEVOBJ_NOT_FOUND.
        m_Host.Send(ADD_OBJECT, new Camera { m_nUID = 869, m_nParentPID = 860, m_byteOID = new byte[] { 1, 9, 0, 0, 0, 0, 0, 0, 0, 0 } });
        Assert.Equal(ID_DEVOBJ_NOT_FOUND, Send(REQ_TIMESYNC_GET, new TimeSync { m_nUID = 869 })?.m_nResCode);
        DateTime tSet = new DateTime(2020, 1, 2, 3, 4, 5);
        Assert.Equal(CMD_OK, Send(REQ_TIMESYNC_SET, new TimeSync { m_nUID = 860, m_tTime = tSet }).m_nResCode);
        // Allows up to 3 s after the set time for the value the get returns.
        Assert.InRange(((TimeSync)Send(REQ_TIMESYNC_GET, new TimeSync { m_nUID = 860 }).m_lstData[0]).m_tTime, tSet, tSet.AddSeconds(3));
    }

    [Fact]
    public void DayNight_GetReturnsWhatSetGave()
    {
        m_Host.Connect("NVR-1", 870);
        // UID 871 is CAM-1 of the device connected at 870.
        Assert.Equal(CMD_OK, Send(REQ_DAYNIGHT_SET, new DayNight { m_nUID = 871, m_nMode = 2 }).m_nResCode);
        Assert.Equal(2, ((DayNight)Send(REQ_DAYNIGHT_GET, new DayNight { m_nUID = 871 }).m_lstData[0]).m_nMode);
    }

    [Fact]
    public void DownloadCancel_LeftUnanswered_IsAnswered513After40s()
    {
        RequestObj pReq = new RequestObj { m_nCommand = REQ_DEVICE_CONTROL, m_nSubCommand = SUB_REQ_TYPE.eUDEV_DOWNLOAD_CANCEL, m_lstData = { m_Host.Connect("NVR-1", 880)[0] } };
        // The 200 ms wait is expected to end without an answer, which leaves the request
        // registered for Age to backdate. At 40.5 s old it is then expected to be answered with
        // code 513.
        Assert.Null(m_Host.Request(pReq, 200));
        Age(pReq, 40500);
        Assert.Equal((RES_CODE)513, Host.Wait(m_Host.m_lstResponse, r => r == pReq)?.m_nResCode);
    }

    [Fact]
    public void ResDataTimeOut_AnswersOnlyADownloadCancel_OnlyPast40s()
    {
        RequestObj pYoung = new RequestObj { m_nCommand = eUDEV_CONTROL, m_nSubCommand = SUB_REQ_TYPE.eUDEV_DOWNLOAD_CANCEL };
        RequestObj pOther = new RequestObj { m_nCommand = eUDEV_CONTROL };
        // The requests are registered directly, with no device and no Host sequence IDs involved.
        m_Center.PushXnsResData(80001, pYoung);
        m_Center.PushXnsResData(80002, pOther);
        // At 38 s the download cancel is not yet past 40 s, and the 41 s request is not a download
        // cancel, so the timeout pass is expected to answer neither, and both can still be popped.
        Age(pYoung, 38000);
        Age(pOther, 41000);
        m_Center.Proc_ResDataTimeOut();
        Assert.Same(pYoung, m_Center.PopXnsResData(80001));
        Assert.Same(pOther, m_Center.PopXnsResData(80002));
    }

    [Fact]
    public void EvtAlarmOut_ForAUnitThatIsNoAlarmOut_RaisesNothing()
    {
        // Index 4 is the alarm in (UID 894), whose OID is sent as an alarm-out event.
        byte[] aOID = m_Host.Connect("NVR-1", 890)[4].m_byteOID;
        XnsDevice.Sense("NVR-1", XNS_EVT_ALARM_OUT, aOID, 0, 1);
        // The alarm-in event sensed next is waited for, and its arrival is taken as the point by
        // which the alarm-out event would have raised DEVICE_ALARM_CHANGED. The final check then
        // looks once, with a 0 ms wait.
        XnsDevice.Sense("NVR-1", XNS_EVT_ALARM_IN, aOID, 0, 1);
        Assert.NotNull(Next(0, DEVICE_ALARM, 894));
        Assert.Null(Host.Wait(m_Host.m_lstEvent, e => e.m_nUID == 894 && e.m_nCommand == DEVICE_ALARM_CHANGED, 0));
    }

    [Fact]
    public void PushXnsResData_DropsARequestOlderThan30Min_ButNeverALoopBack()
    {
        RequestObj pLoopBack = new RequestObj { m_nCommand = eMEDIA_LOOP_BACK_START }, pOld = new RequestObj(), pNew = new RequestObj();
        m_Center.PushXnsResData(80021, pLoopBack);
        // 1800500 ms is 30 min plus 0.5 s. Each entry is aged before the next push, because the
        // test expects the push to drop old entries. pOld should be gone after pNew's push, while
        // the loop-back request survives the same age.
        Age(pLoopBack, 1800500);
        m_Center.PushXnsResData(80022, pOld);
        Age(pOld, 1800500);
        m_Center.PushXnsResData(80023, pNew);
        Assert.Null(m_Center.PopXnsResData(80022));
        Assert.Same(pLoopBack, m_Center.PopXnsResData(80021));
        Assert.Same(pNew, m_Center.PopXnsResData(80023));
    }
}
