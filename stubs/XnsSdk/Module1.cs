// Stand-in for the XNS network SDK's entry points (the SDK cannot be had). It keeps the
// callbacks that DllMediaMan hands it, takes requests for the simulated devices of
// XnsDevices.xml (XnsDevice) and answers them, raises their events and frames, all from
// the SDK's own thread as the network SDK does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;

public static unsafe partial class Module1
{
    internal delegate int XnsResponseProc(xns_request_tag* pReq);
    internal delegate int XnsEventProc(xns_event_tag* pEvent);
    internal delegate int XnsVideoProc(uint nMediaID, xns_video_header2_tag* pHeader);
    internal delegate int XnsAudioProc(uint nMediaID, xns_audio_header2_tag* pHeader);
    internal delegate int XnsMetaDataProc(uint nMediaID, xns_metadata_header_tag* pHeader);
    internal delegate int XnsLogProc(uint nLevel, sbyte* pModule, sbyte* pLog);

    internal static XnsResponseProc s_OnResponse;
    internal static XnsEventProc s_OnEvent;
    internal static XnsVideoProc s_OnVideo;
    internal static XnsAudioProc s_OnAudio;
    internal static XnsMetaDataProc s_OnMetaData;
    internal static XnsLogProc s_OnLog;
    internal static string s_strNicAddress;

    private static readonly Queue<Action> s_quWork = new Queue<Action>();
    private static readonly HashSet<Timer> s_setTimer = new HashSet<Timer>();
    private static Thread s_thSdk;

    // called once the callbacks are set, for what a group of commands prepares at start
    static partial void OnInit();

    public static int xns_Init(string strNicAddress, Delegate OnResponse, Delegate OnEvent, Delegate OnVideo, Delegate OnAudio, Delegate OnMetaData)
    {
        lock (s_quWork)
        {
            s_strNicAddress = strNicAddress;
            s_OnResponse = Callback<XnsResponseProc>(OnResponse);
            s_OnEvent = Callback<XnsEventProc>(OnEvent);
            s_OnVideo = Callback<XnsVideoProc>(OnVideo);
            s_OnAudio = Callback<XnsAudioProc>(OnAudio);
            s_OnMetaData = Callback<XnsMetaDataProc>(OnMetaData);
            if (s_thSdk == null)
            {
                s_thSdk = new Thread(SdkProc) { IsBackground = true, Name = "XnsSdk" };
                s_thSdk.Start();
            }
        }
        OnInit();
        return (int)XNSError.XNSE_OK;
    }

    public static void xns_SetLogger(Delegate OnLog)
    {
        s_OnLog = Callback<XnsLogProc>(OnLog);
    }

    public static void xns_Release()
    {
        Thread thSdk;
        lock (s_quWork)
        {
            thSdk = s_thSdk;
            s_thSdk = null;
            s_quWork.Clear();
            Monitor.PulseAll(s_quWork);
        }
        lock (s_setTimer)
        {
            foreach (Timer pTimer in s_setTimer)
            {
                pTimer.Dispose();
            }
            s_setTimer.Clear();
        }
        XnsDevice.DisconnectAll();
        if (thSdk != null && thSdk != Thread.CurrentThread)
        {
            thSdk.Join(2000);
        }
    }

    // Sends a request to the device of the connection pReq->m_nCnxID. The request body is read
    // before this returns; the answer comes later through OnResponse with pReq->m_nXnsSeqID.
    // Returns an XNSError when the request cannot be sent (no such command, not connected).
    public static int xns_Request(xns_request_tag* pReq)
    {
        if (s_thSdk == null)
        {
            return (int)XNSError.XNSE_NOT_CONNECTED;
        }
        XnsPacket pRes = new XnsPacket(pReq->m_nCmd, pReq->m_nCnxID, 0);
        pRes.m_nReqType = pReq->m_nReqType;
        pRes.m_nSeqID = pReq->m_nXnsSeqID;
        int nErr = XnsDevice.Execute(pReq, pRes);
        Log(5, string.Format("xns_Request CMD[{0}] CNX[{1}] SEQ[{2}] ERR[{3}]", pReq->m_nCmd, pReq->m_nCnxID, pReq->m_nXnsSeqID, nErr));
        if (nErr != (int)XNSError.XNSE_OK)
        {
            pRes.Dispose();
            return nErr;
        }
        if (pRes.m_bAnswer)
        {
            Post(() => Deliver(pRes));
        }
        return (int)XNSError.XNSE_OK;
    }

    public static bool ChkIpAddress(string strAddress)
    {
        string[] astrPart = (strAddress ?? "").Split('.');
        if (astrPart.Length != 4)
        {
            return false;
        }
        foreach (string strPart in astrPart)
        {
            if (strPart.Length == 0 || strPart.Length > 3 || !byte.TryParse(strPart, out _))
            {
                return false;
            }
        }
        return IPAddress.TryParse(strAddress, out _);
    }

    // what the SDK does, to the logger of xns_SetLogger
    private static void Log(uint nLevel, string strLog)
    {
        fixed (byte* pModule = Encoding.ASCII.GetBytes("XnsSdk\0"), pLog = Encoding.ASCII.GetBytes(strLog + "\0"))
        {
            s_OnLog?.Invoke(nLevel, (sbyte*)pModule, (sbyte*)pLog);
        }
    }

    // runs pWork on the SDK's thread, after nDelay ms
    internal static void Post(Action pWork, int nDelay = 0)
    {
        if (nDelay > 0)
        {
            Timer pTimer = null;
            pTimer = new Timer(_ =>
            {
                lock (s_setTimer)
                {
                    if (!s_setTimer.Remove(pTimer))
                    {
                        return;
                    }
                }
                pTimer.Dispose();
                Post(pWork);
            });
            lock (s_setTimer)
            {
                s_setTimer.Add(pTimer);
            }
            pTimer.Change(nDelay, Timeout.Infinite);
            return;
        }
        lock (s_quWork)
        {
            if (s_thSdk != null)
            {
                s_quWork.Enqueue(pWork);
                Monitor.Pulse(s_quWork);
            }
        }
    }

    internal static void PostEvent(XnsPacket pEvent, int nDelay = 0)
    {
        Post(() => Deliver(pEvent), nDelay);
    }

    private static void Deliver(XnsPacket pPacket)
    {
        using (pPacket)
        {
            if (pPacket.m_bEvent)
            {
                xns_event_tag tEvent;
                tEvent.m_nCmd = pPacket.m_nCmd;
                tEvent.m_nCnxID = pPacket.m_nCnxID;
                tEvent.m_nReserved = pPacket.m_nErr;
                tEvent.m_unEvtBody.ptr = pPacket.m_pBody;
                s_OnEvent?.Invoke(&tEvent);
            }
            else
            {
                xns_request_tag tReq;
                tReq.m_nCmd = pPacket.m_nCmd;
                tReq.m_nCnxID = pPacket.m_nCnxID;
                tReq.m_nReqType = pPacket.m_nReqType;
                tReq.m_nXnsSeqID = pPacket.m_nSeqID;
                tReq.m_xnserr = pPacket.m_nErr;
                tReq.m_unReqBody.ptr = null;
                tReq.m_unResBody.ptr = pPacket.m_pBody;
                s_OnResponse?.Invoke(&tReq);
            }
        }
        foreach (XnsPacket pFollow in pPacket.m_lstFollow)
        {
            PostEvent(pFollow);
        }
    }

    private static void SdkProc()
    {
        while (true)
        {
            Action pWork;
            lock (s_quWork)
            {
                while (s_quWork.Count == 0 && s_thSdk == Thread.CurrentThread)
                {
                    Monitor.Wait(s_quWork, 100);
                }
                if (s_thSdk != Thread.CurrentThread)
                {
                    return;
                }
                pWork = s_quWork.Dequeue();
            }
            try
            {
                pWork();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[XnsSdk] " + e);
            }
        }
    }

    private static T Callback<T>(Delegate pCallback) where T : class
    {
        return (pCallback == null) ? null : Delegate.CreateDelegate(typeof(T), pCallback.Target, pCallback.Method) as T;
    }
}
