/*
 * Tests MediaMan's service commands and the DeviceCenter helpers they rely on, all through the
 * shared Host fixture. Nics builds a NetworkInfo from MAC and address pairs for the start and
 * restart requests. Lines is a trace listener that collects written lines, so SDK log output can
 * be checked. Tests that stop or pause the service start or continue it again before they end,
 * because every test uses the one MediaMan instance.
 */
using System.Collections.Generic;
using System.Diagnostics;
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using DllMediaMan;
using Xunit;

// The service, and the rules of requests and their answers it rests on
[Collection("host")]
public class ServiceTests
{
    private readonly Host m_Host;

    public ServiceTests(Host pHost)
    {
        m_Host = pHost;
    }

    [Fact]
    public void AcceptInput_JoinsTheSystemManOnly()
    {
        // A manager of another type is refused and gets no sink, while the host's own input has
        // one.
        IManInput pOther = new IManInput { ManType = MAN_TYPE.RSMAN };
        Assert.Equal(-1, MediaMan.GetInstance().AcceptInput(pOther));
        Assert.Null(pOther.Sink);
        Assert.NotNull(m_Host.m_Input.Sink);
    }

    private static NetworkInfo Nics(params string[] astrMacIp)
    {
        // Arguments come as MAC and address pairs, so the NIC count is half the argument count.
        NetworkInfo pInfo = new NetworkInfo { m_nNicUseCount = astrMacIp.Length / 2 };
        for (int i = 0; i < astrMacIp.Length; i += 2)
        {
            pInfo.m_lstNicInfo.Add(new NicInfo { m_strMACAddress = astrMacIp[i], m_strIPAddress = astrMacIp[i + 1] });
        }
        return pInfo;
    }

    private class Lines : TraceListener
    {
        public readonly List<string> m_lst = new List<string>();
        public override void Write(string strMsg) { }
        /// <summary>
        /// Only whole lines are kept; Write is ignored.
        /// </summary>
        public override void WriteLine(string strMsg) { m_lst.Add(strMsg); }
    }

    [Fact]
    public void ServiceStart_InitialisesXnsOnTheChosenNic_AndItsLogReachesOnLog()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_SERVICE_START, Nics("02:00:00:00:00:01", "127.0.0.1")).m_nResCode);
        Assert.Equal("127.0.0.1", Module1.s_strNicAddress);
        Lines pLog = new Lines();
        // The listener is attached only around the disconnect, so the captured lines come from
        // that request.
        Trace.Listeners.Add(pLog);
        m_Host.Send(REQ_TYPE.REQ_DEVICE_DISCONNECT, new Device { m_nUID = 111 });
        Trace.Listeners.Remove(pLog);
        Assert.Contains(pLog.m_lst, strLine => strLine.Contains("DeviceCenter XnsSdk xns_Request CMD[2] CNX[111]"));
        // Restarting with two NICs moves the address to the second one.
        Assert.NotNull(m_Host.Send(REQ_TYPE.REQ_SERVICE_RESTART, Nics("02:00:00:00:00:01", "127.0.0.1", "02:00:00:00:00:02", "127.0.0.2")));
        Assert.Equal("127.0.0.2", Module1.s_strNicAddress);
        // After SERVICE_ON the address is cleared. The later starts, with or without NIC data,
        // leave it cleared, and the service stays running.
        Assert.NotNull(m_Host.Send(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SERVICE_ON, Nics("00:00:00:00:00:00", "127.0.0.1")));
        Assert.Null(Module1.s_strNicAddress);
        Assert.NotNull(m_Host.Send(REQ_TYPE.REQ_SERVICE_START, Nics("02:00:00:00:00:01", "127.0.0.1")));
        Assert.NotNull(m_Host.Send(REQ_TYPE.REQ_SERVICE_START));
        Assert.Null(Module1.s_strNicAddress);
        Assert.Equal(SERVICE_STATUS.SERVICE_RUNNING, MediaMan.GetInstance().m_nStatus);
    }

    [Fact]
    public void ServiceStop_DisconnectsDevicesAndAnswers()
    {
        m_Host.Connect("NVR-1", 100);
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_SERVICE_STOP).m_nResCode);
        Assert.Equal(SERVICE_STATUS.SERVICE_STOP, MediaMan.GetInstance().m_nStatus);
        Assert.Null(DeviceCenter.GetInstance().GetDeviceSession(100));
        Assert.Null(XnsDevice.GetConnected(100));
        // Started again so later tests find the service running.
        m_Host.Send(REQ_TYPE.REQ_SERVICE_START);
    }

    [Fact]
    public void PauseAndContinue_SetTheStatus()
    {
        MediaMan pMan = MediaMan.GetInstance();
        pMan.PauseService();
        Assert.Equal(SERVICE_STATUS.SERVICE_PAUSE, pMan.m_nStatus);
        pMan.ContinueService();
        Assert.Equal(SERVICE_STATUS.SERVICE_RUNNING, pMan.m_nStatus);
    }

    [Fact]
    public void HeartBeat_IsAnswered()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.HEART_BEAT).m_nResCode);
    }

    [Fact]
    public void UnknownCommand_IsAnsweredAndRefused()
    {
        RequestObj pReq = new RequestObj { m_nCommand = REQ_TYPE.ePING };
        pReq.PushRequestor(MAN_TYPE.SYSTEM_MAN, 0);
        // An unknown command is refused with -1 but is still answered to the host.
        Assert.Equal(-1, m_Host.m_Input.Sink.Request(pReq));
        Assert.Contains(pReq, m_Host.m_lstResponse);
    }

    [Fact]
    public void XnsErrors_MapToResultCodes()
    {
        Assert.Equal(RES_CODE.CMD_OK, DeviceCenter.XnsErr2ResCode(0));
        Assert.Equal(RES_CODE.ID_NOT_CONNECTED, DeviceCenter.XnsErr2ResCode((uint)XNSError.XNSE_NOT_CONNECTED));
        Assert.Equal((RES_CODE)513, DeviceCenter.XnsErr2ResCode((uint)XNSError.XNSE_TIMEOUT));
        Assert.Equal(RES_CODE.RES_UNKNOWN, DeviceCenter.XnsErr2ResCode(12345));
    }

    [Fact]
    public void CompareOID_NeedsTenEqualBytes()
    {
        byte[] aOID = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
        // Equal content in a separate array compares as 0, so bytes are compared, not references.
        Assert.Equal(0, DeviceCenter.CompareOID(aOID, (byte[])aOID.Clone()));
        Assert.Equal(-1, DeviceCenter.CompareOID(aOID, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 11 }));
        Assert.Equal(-1, DeviceCenter.CompareOID(aOID, new byte[9]));
    }

    [Fact]
    public void SeqID_WrapsPastZeroToOne()
    {
        DeviceCenter pCenter = DeviceCenter.GetInstance();
        ushort nSeq;
        // Draws IDs until 0xFFFF; the next one must be 1, so 0 is skipped when the counter wraps.
        do
        {
            nSeq = pCenter.GetNextSeqID();
        } while (nSeq != 0xFFFF);
        Assert.Equal(1, pCenter.GetNextSeqID());
    }
}
