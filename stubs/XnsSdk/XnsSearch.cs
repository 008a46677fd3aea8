// Stand-in part of the XNS SDK replacement: searches of what the simulated devices recorded
// (<Record track= start= end=/> of a camera Object, times as the device's clock has them),
// whether the device's user may search a camera (searchAuthority=), and each camera's video
// info (codec= width= height= fps=) and IV rules (<IVRule index= name= enable=/>), raised
// as events 110 and 111 after the request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

public struct xns_search_bitfield_tag
{
    public uint calendar;
}

public struct xns_search_timerecord_tag
{
    public int m_nTrackID;
    // seconds since 1970-01-01 on the device's clock
    public long m_tStart;
    public long m_tEnd;
}

public unsafe struct xns_search_timerecords_tag
{
    public int m_nCount;
    public xns_search_timerecord_tag* m_pRecords;
}

public unsafe struct xns_search_tracks_tag
{
    public int m_nCount;
    public int* m_pTrackIDs;
}

[StructLayout(LayoutKind.Explicit)]
public struct xns_search_results_tag
{
    [FieldOffset(0)] public xns_search_bitfield_tag bitfield;
    [FieldOffset(0)] public xns_search_timerecords_tag timerecords;
    [FieldOffset(0)] public xns_search_tracks_tag tracks;
}

public unsafe struct xns_search_query_tag
{
    public fixed byte m_aOID[10];
    public int m_nYear;
    public int m_nMonth;
    public int m_nDay;
    public xns_search_results_tag m_unResults;
}

public unsafe struct xns_video_info_tag
{
    public fixed byte m_aOID[10];
    public fixed sbyte m_strCodec[16];
    public int m_nWidth;
    public int m_nHeight;
    public int m_nFrameRate;
}

public unsafe struct xns_iv_rule_tag
{
    public int m_nIndex;
    public byte m_bEnable;
    public fixed sbyte m_strName[64];
}

public unsafe struct xns_iv_rule_info_tag
{
    public fixed byte m_aOID[10];
    public int m_nCount;
    public xns_iv_rule_tag* m_pRules;
}

internal unsafe partial class XnsDevice
{
    private static readonly bool s_bSearchCommands =
        Register(XNS_CMD.XNS_CMD_SEARCH_CALENDAR, Cmd_SearchCalendar, true)
        & Register(XNS_CMD.XNS_CMD_SEARCH_TIMERECORD, Cmd_SearchTimeRecord, true)
        & Register(XNS_CMD.XNS_CMD_SEARCH_OVERLAPTRACK, Cmd_SearchOverlapTrack, true)
        & Register(XNS_CMD.XNS_CMD_SEARCH_AUTHORITY, Cmd_SearchAuthority, true)
        & Register(XNS_CMD.XNS_CMD_VIDEO_INFO, Cmd_VideoInfo, true)
        & Register(XNS_CMD.XNS_CMD_IV_RULE_INFO, Cmd_IVRuleInfo, true);

    private static readonly DateTime s_tEpoch = new DateTime(1970, 1, 1);

    // the recordings of the query's camera that touch the day tFrom.. (a day, or the month's days)
    private static List<XElement> Records(XnsDevice pDevice, xns_search_query_tag* pQuery, DateTime tFrom, DateTime tTo)
    {
        return pDevice.GetObject(pQuery->m_aOID).m_xData.Elements("Record").Where(x => (DateTime)x.Attribute("start") < tTo && (DateTime)x.Attribute("end") > tFrom).ToList();
    }

    // the answer to a search: none, only the error, for a camera the user may not search
    private static xns_search_query_tag* Answer(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        Cmd_SearchAuthority(pDevice, pReq, pRes);
        if (pRes.m_nErr != (int)XNSError.XNSE_OK)
        {
            return null;
        }
        xns_search_query_tag* pQuery = pRes.Body<xns_search_query_tag>();
        *pQuery = *(xns_search_query_tag*)pReq->m_unReqBody.ptr;
        return pQuery;
    }

    private static void Cmd_SearchCalendar(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_search_query_tag* pQuery = Answer(pDevice, pReq, pRes);
        if (pQuery == null)
        {
            return;
        }
        DateTime tMonth = new DateTime(pQuery->m_nYear, pQuery->m_nMonth, 1);
        foreach (XElement xRecord in Records(pDevice, pQuery, tMonth, tMonth.AddMonths(1)))
        {
            for (DateTime tDay = ((DateTime)xRecord.Attribute("start")).Date; tDay < (DateTime)xRecord.Attribute("end"); tDay = tDay.AddDays(1))
            {
                if (tDay.Year == tMonth.Year && tDay.Month == tMonth.Month)
                {
                    pQuery->m_unResults.bitfield.calendar |= 1u << (tDay.Day - 1);
                }
            }
        }
    }

    private static void Cmd_SearchTimeRecord(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_search_query_tag* pQuery = Answer(pDevice, pReq, pRes);
        if (pQuery == null)
        {
            return;
        }
        DateTime tDay = new DateTime(pQuery->m_nYear, pQuery->m_nMonth, pQuery->m_nDay);
        List<XElement> lstRecord = Records(pDevice, pQuery, tDay, tDay.AddDays(1));
        pQuery->m_unResults.timerecords.m_nCount = lstRecord.Count;
        pQuery->m_unResults.timerecords.m_pRecords = (xns_search_timerecord_tag*)pRes.Alloc(sizeof(xns_search_timerecord_tag) * lstRecord.Count);
        for (int i = 0; i < lstRecord.Count; i++)
        {
            pQuery->m_unResults.timerecords.m_pRecords[i].m_nTrackID = (int)lstRecord[i].Attribute("track");
            pQuery->m_unResults.timerecords.m_pRecords[i].m_tStart = (long)((DateTime)lstRecord[i].Attribute("start") - s_tEpoch).TotalSeconds;
            pQuery->m_unResults.timerecords.m_pRecords[i].m_tEnd = (long)((DateTime)lstRecord[i].Attribute("end") - s_tEpoch).TotalSeconds;
        }
    }

    // the tracks the day's recordings are on: more than one where the clock was set back
    private static void Cmd_SearchOverlapTrack(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_search_query_tag* pQuery = Answer(pDevice, pReq, pRes);
        if (pQuery == null)
        {
            return;
        }
        DateTime tDay = new DateTime(pQuery->m_nYear, pQuery->m_nMonth, pQuery->m_nDay);
        List<int> lstTrack = Records(pDevice, pQuery, tDay, tDay.AddDays(1)).Select(x => (int)x.Attribute("track")).Distinct().ToList();
        pQuery->m_unResults.tracks.m_nCount = lstTrack.Count;
        pQuery->m_unResults.tracks.m_pTrackIDs = (int*)pRes.Alloc(sizeof(int) * lstTrack.Count);
        for (int i = 0; i < lstTrack.Count; i++)
        {
            pQuery->m_unResults.tracks.m_pTrackIDs[i] = lstTrack[i];
        }
    }

    private static void Cmd_SearchAuthority(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        XnsObject pCamera = pDevice.GetObject(((xns_search_query_tag*)pReq->m_unReqBody.ptr)->m_aOID);
        if (pCamera == null || (bool?)pCamera.m_xData.Attribute("searchAuthority") == false)
        {
            pRes.m_nErr = (int)XNSError.XNSE_LOGIN_NOT_ALLOWED;
        }
    }

    // the cameras a request for one object means: that camera, or each camera of that device
    private List<XnsObject> Cameras(byte* pOID)
    {
        XnsObject pTarget = GetObject(pOID);
        return m_lstObject.FindAll(p => p.m_nType == xns_type_tag.XNS_TYPE_CAMERA && pTarget != null && (p == pTarget || p.m_aParentOID.SequenceEqual(pTarget.m_aOID)));
    }

    private static void Cmd_VideoInfo(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        foreach (XnsObject pCamera in pDevice.Cameras(((xns_taget_tag*)pReq->m_unReqBody.ptr)->m_aOID))
        {
            XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_VIDEO_INFO, pReq->m_nCnxID);
            xns_video_info_tag* pInfo = pEvent.Body<xns_video_info_tag>();
            XnsPacket.CopyOID(pCamera.m_aOID, pInfo->m_aOID);
            XnsPacket.CopyString((string)pCamera.m_xData.Attribute("codec"), pInfo->m_strCodec, 16);
            pInfo->m_nWidth = (int?)pCamera.m_xData.Attribute("width") ?? 0;
            pInfo->m_nHeight = (int?)pCamera.m_xData.Attribute("height") ?? 0;
            pInfo->m_nFrameRate = (int?)pCamera.m_xData.Attribute("fps") ?? 0;
            pRes.m_lstFollow.Add(pEvent);
        }
    }

    private static void Cmd_IVRuleInfo(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        foreach (XnsObject pCamera in pDevice.Cameras(((xns_taget_tag*)pReq->m_unReqBody.ptr)->m_aOID))
        {
            List<XElement> lstRule = pCamera.m_xData.Elements("IVRule").ToList();
            XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_IV_RULE_INFO, pReq->m_nCnxID);
            xns_iv_rule_info_tag* pInfo = pEvent.Body<xns_iv_rule_info_tag>();
            XnsPacket.CopyOID(pCamera.m_aOID, pInfo->m_aOID);
            pInfo->m_nCount = lstRule.Count;
            pInfo->m_pRules = (xns_iv_rule_tag*)pEvent.Alloc(sizeof(xns_iv_rule_tag) * lstRule.Count);
            for (int i = 0; i < lstRule.Count; i++)
            {
                pInfo->m_pRules[i].m_nIndex = (int)lstRule[i].Attribute("index");
                pInfo->m_pRules[i].m_bEnable = (byte)((bool)lstRule[i].Attribute("enable") ? 1 : 0);
                XnsPacket.CopyString((string)lstRule[i].Attribute("name"), pInfo->m_pRules[i].m_strName, 64);
            }
            pRes.m_lstFollow.Add(pEvent);
        }
    }
}
