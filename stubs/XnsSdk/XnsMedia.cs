// Stand-in part of the XNS SDK replacement: the media of the simulated devices. The SDK's
// media structures, and what a device does with them: an open stream sends video (I and P
// frames in GOPs), audio and metadata from the SDK's thread until it is closed or the device
// is gone; a replay follows media control; talk audio is taken while talk is on. Stream
// rates and the stream limit come from the device's <Media> (XnsDevices.xml).
using System;
using System.Collections.Generic;
using System.Text;

public enum XNS_MEDIA_CONTROL
{
    XNS_MEDIA_PLAY = 0,
    XNS_MEDIA_PAUSE,
    XNS_MEDIA_SPEED,
    XNS_MEDIA_SEEK,
}

public unsafe struct xns_video_header2_tag
{
    public ushort m_nFrameType;
    public ushort m_nGOPSize;
    public ushort m_nPGroupCount;
    public uint m_nSequence;
    public uint m_nTimeStamp;       // ms, the camera's clock
    public uint m_nRecTime;         // time_t of the frame
    public uint m_nReplaySequence;  // a replay's count of media controls
    public byte m_bReplay;
    public int m_nDataSize;
    public byte* m_pData;
}

public unsafe struct xns_audio_header2_tag
{
    public uint m_nTimeStamp;
    public uint m_nRecTime;
    public uint m_nReplaySequence;
    public byte m_bReplay;
    public int m_nDataSize;
    public byte* m_pData;
}

public unsafe struct xns_metadata_header_tag
{
    public uint m_nTimeStamp;
    public int m_nDataSize;
    public byte* m_pData;
}

// XNS_CMD_MEDIA_OPEN: m_nMediaID is what the media callbacks carry
public unsafe struct xns_media_open_tag
{
    public fixed byte m_aOID[10];
    public uint m_nMediaID;
    public int m_nStreamType;
    public byte m_bReplay;
    public uint m_nStartTime;
}

// XNS_CMD_MEDIA_CLOSE (m_nMediaID only) and XNS_CMD_MEDIA_CONTROL
public struct xns_media_control_tag
{
    public uint m_nMediaID;
    public int m_nControl;
    public int m_nSpeed;
    public uint m_nTime;
}

// XNS_CMD_TALK_CONTROL (m_bStart) and XNS_CMD_TALK_SEND (the audio)
public unsafe struct xns_talk_tag
{
    public fixed byte m_aOID[10];
    public byte m_bStart;
    public int m_nDataSize;
    public byte* m_pData;
}

// XNS_CMD_MULTI_TALK_SEND: m_nCount OIDs of 10 bytes
public unsafe struct xns_multi_talk_tag
{
    public int m_nCount;
    public byte* m_pOIDs;
    public int m_nDataSize;
    public byte* m_pData;
}

public unsafe struct xns_digital_auto_tracking_tag
{
    public fixed byte m_aOID[10];
    public byte m_bEnable;
}

internal class XnsStream
{
    public uint m_nMediaID;
    public int m_nCnxID;
    public XnsObject m_pCamera;
    public bool m_bReplay;
    public bool m_bPause;
    public int m_nSpeed = 1;
    public long m_nRecTimeMs;
    public uint m_nTimeStamp = (uint)Environment.TickCount;
    public uint m_nSequence;
    public uint m_nReplaySequence;
    public int m_nFrame;
}

internal unsafe partial class XnsDevice
{
    public List<XnsStream> m_lstStream = new List<XnsStream>();

    private static readonly bool s_bMediaCommands =
        Register(XNS_CMD.XNS_CMD_MEDIA_OPEN, Cmd_MediaOpen, true)
        & Register(XNS_CMD.XNS_CMD_MEDIA_CLOSE, Cmd_MediaClose, true)
        & Register(XNS_CMD.XNS_CMD_MEDIA_CONTROL, Cmd_MediaControl, true)
        & Register(XNS_CMD.XNS_CMD_TALK_CONTROL, Cmd_Talk, true)
        & Register(XNS_CMD.XNS_CMD_TALK_SEND, Cmd_Talk, true)
        & Register(XNS_CMD.XNS_CMD_MULTI_TALK_SEND, Cmd_MultiTalkSend, true)
        & Register(XNS_CMD.XNS_CMD_DIGITAL_AUTO_TRACKING, Cmd_DigitalAutoTracking, true);

    private int Media(string strName, int nDefault)
    {
        return (int?)m_xData.Element("Media")?.Attribute(strName) ?? nDefault;
    }

    private static void Cmd_MediaOpen(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_media_open_tag* pOpen = (xns_media_open_tag*)pReq->m_unReqBody.ptr;
        XnsObject pCamera = pDevice.GetObject(pOpen->m_aOID);
        pDevice.m_lstStream.RemoveAll(p => p.m_nCnxID != pDevice.m_nCnxID);
        if (pCamera == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
            return;
        }
        if (pDevice.m_lstStream.Count >= pDevice.Media("maxStreams", 4))
        {
            pRes.m_nErr = (int)XNSError.XNSE_LIMIT_ALREADY_SET;
            return;
        }
        XnsStream pStream = new XnsStream { m_nMediaID = pOpen->m_nMediaID, m_nCnxID = pDevice.m_nCnxID, m_pCamera = pCamera, m_bReplay = pOpen->m_bReplay != 0 };
        pStream.m_nRecTimeMs = pStream.m_bReplay ? pOpen->m_nStartTime * 1000L : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        pStream.m_nReplaySequence = pStream.m_bReplay ? 1u : 0u;
        pDevice.m_lstStream.Add(pStream);
        Module1.Post(() => pDevice.SendFrames(pStream), 1000 / pDevice.Media("fps", 15));
    }

    private XnsStream Find(xns_request_tag* pReq, XnsPacket pRes)
    {
        uint nMediaID = ((xns_media_control_tag*)pReq->m_unReqBody.ptr)->m_nMediaID;
        XnsStream pStream = m_lstStream.Find(p => p.m_nMediaID == nMediaID);
        if (pStream == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
        }
        return pStream;
    }

    private static void Cmd_MediaClose(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        pDevice.m_lstStream.Remove(pDevice.Find(pReq, pRes));
    }

    private static void Cmd_MediaControl(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_media_control_tag* pCtrl = (xns_media_control_tag*)pReq->m_unReqBody.ptr;
        XnsStream pStream = pDevice.Find(pReq, pRes);
        if (pStream == null || !pStream.m_bReplay)
        {
            pRes.m_nErr = (pStream == null) ? pRes.m_nErr : (int)XNSError.XNSE_NOT_SUPPORTED;
            return;
        }
        switch ((XNS_MEDIA_CONTROL)pCtrl->m_nControl)
        {
        case XNS_MEDIA_CONTROL.XNS_MEDIA_PLAY:
            pStream.m_bPause = false;
            break;
        case XNS_MEDIA_CONTROL.XNS_MEDIA_PAUSE:
            pStream.m_bPause = true;
            break;
        case XNS_MEDIA_CONTROL.XNS_MEDIA_SPEED:
            pStream.m_nSpeed = pCtrl->m_nSpeed;
            break;
        case XNS_MEDIA_CONTROL.XNS_MEDIA_SEEK:
            pStream.m_nRecTimeMs = pCtrl->m_nTime * 1000L;
            pStream.m_nFrame = 0;
            break;
        }
        pStream.m_nReplaySequence++;
    }

    // one tick of a stream: a video frame (I, then P up to the GOP), every 2nd an audio frame, every 5th metadata
    private void SendFrames(XnsStream pStream)
    {
        int nFps = Media("fps", 15), nGOP = Media("gop", 15);
        xns_video_header2_tag tVideo = new xns_video_header2_tag { m_nGOPSize = (ushort)nGOP, m_nPGroupCount = 1 };
        lock (Devices)
        {
            if (!m_lstStream.Contains(pStream) || pStream.m_nCnxID != m_nCnxID)
            {
                m_lstStream.Remove(pStream);
                return;
            }
            Module1.Post(() => SendFrames(pStream), 1000 / nFps);
            if (pStream.m_bPause)
            {
                return;
            }
            tVideo.m_nFrameType = (ushort)((pStream.m_nFrame++ % nGOP == 0) ? 1 : 2);
            tVideo.m_nSequence = ++pStream.m_nSequence;
            tVideo.m_nTimeStamp = pStream.m_nTimeStamp;
            tVideo.m_nRecTime = (uint)(pStream.m_nRecTimeMs / 1000);
            tVideo.m_nReplaySequence = pStream.m_nReplaySequence;
            tVideo.m_bReplay = (byte)(pStream.m_bReplay ? 1 : 0);
            pStream.m_nTimeStamp += (uint)(1000 / nFps * pStream.m_nSpeed);
            pStream.m_nRecTimeMs += 1000 / nFps * pStream.m_nSpeed;
        }
        byte[] aVideo = Encoding.ASCII.GetBytes(pStream.m_pCamera.m_strName + (tVideo.m_nFrameType == 1 ? " I " : " P ") + tVideo.m_nSequence);
        byte[] aMeta = Encoding.ASCII.GetBytes("<Metadata seq=\"" + tVideo.m_nSequence + "\"/>");
        fixed (byte* pVideo = aVideo, pAudio = new byte[160], pMeta = aMeta)
        {
            tVideo.m_pData = pVideo;
            tVideo.m_nDataSize = aVideo.Length;
            Module1.s_OnVideo?.Invoke(pStream.m_nMediaID, &tVideo);
            xns_audio_header2_tag tAudio = new xns_audio_header2_tag { m_nTimeStamp = tVideo.m_nTimeStamp, m_nRecTime = tVideo.m_nRecTime,
                m_nReplaySequence = tVideo.m_nReplaySequence, m_bReplay = tVideo.m_bReplay, m_nDataSize = 160, m_pData = pAudio };
            xns_metadata_header_tag tMeta = new xns_metadata_header_tag { m_nTimeStamp = tVideo.m_nTimeStamp, m_nDataSize = aMeta.Length, m_pData = pMeta };
            if (tVideo.m_nSequence % 2 == 1)
            {
                Module1.s_OnAudio?.Invoke(pStream.m_nMediaID, &tAudio);
            }
            if (tVideo.m_nSequence % 5 == 1)
            {
                Module1.s_OnMetaData?.Invoke(pStream.m_nMediaID, &tMeta);
            }
        }
    }

    // talk control turns talk on/off on the camera; talk send is taken while it is on
    private static void Cmd_Talk(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_talk_tag* pTalk = (xns_talk_tag*)pReq->m_unReqBody.ptr;
        XnsObject pCamera = pDevice.GetObject(pTalk->m_aOID);
        if (pReq->m_nCmd == (int)XNS_CMD.XNS_CMD_TALK_CONTROL && pCamera != null)
        {
            pCamera.m_xData.SetAttributeValue("talk", pTalk->m_bStart != 0 ? "on" : null);
            return;
        }
        pRes.m_nErr = TakeTalk(pCamera, pTalk->m_nDataSize);
    }

    private static int TakeTalk(XnsObject pCamera, int nSize)
    {
        if (pCamera == null)
        {
            return (int)XNSError.XNSE_NOT_FOUND;
        }
        if ((string)pCamera.m_xData.Attribute("talk") != "on")
        {
            return (int)XNSError.XNSE_NOT_SUPPORTED;
        }
        pCamera.m_xData.SetAttributeValue("talkBytes", ((int?)pCamera.m_xData.Attribute("talkBytes") ?? 0) + nSize);
        return (int)XNSError.XNSE_OK;
    }

    private static void Cmd_MultiTalkSend(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_multi_talk_tag* pTalk = (xns_multi_talk_tag*)pReq->m_unReqBody.ptr;
        for (int i = 0; i < pTalk->m_nCount && pRes.m_nErr == (int)XNSError.XNSE_OK; i++)
        {
            pRes.m_nErr = TakeTalk(pDevice.GetObject(pTalk->m_pOIDs + i * 10), 0); // every camera takes talk...
        }
        for (int i = 0; i < pTalk->m_nCount && pRes.m_nErr == (int)XNSError.XNSE_OK; i++)
        {
            TakeTalk(pDevice.GetObject(pTalk->m_pOIDs + i * 10), pTalk->m_nDataSize); // ...before any takes the audio
        }
    }

    private static void Cmd_DigitalAutoTracking(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_digital_auto_tracking_tag* pSet = (xns_digital_auto_tracking_tag*)pReq->m_unReqBody.ptr;
        XnsObject pCamera = pDevice.GetObject(pSet->m_aOID);
        if (pCamera == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
            return;
        }
        pCamera.m_xData.SetAttributeValue("digitalAutoTracking", pSet->m_bEnable != 0 ? "on" : "off");
    }
}
