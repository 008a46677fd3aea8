using System;
using System.Collections.Generic;
using System.Linq;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Xunit;

// Search and analytics on the recorder NVR-S of XnsDevices.xml (UID 400, cameras 401, 402)
[Collection("host")]
public class SearchTests
{
    private readonly Host m_Host;
    private readonly List<Unit> m_lstUnit;

    public SearchTests(Host pHost)
    {
        m_Host = pHost;
        // The returned units are used by index below; index 1 yields events for camera 401.
        m_lstUnit = m_Host.Connect("NVR-S", 400);
    }

    private RequestObj Search(REQ_TYPE nCommand, uint nUID, int nMonth, int nDay = 0)
    {
        // The year is fixed; day 0 is used for month-wide searches such as the calendar.
        return m_Host.Send(nCommand, new SearchTime { m_nUID = nUID, m_nYear = 2024, m_nMonth = nMonth, m_nDay = nDay });
    }

    [Fact]
    public void Calendar_SetsExactlyTheRecordedDays_ARefusedSearchIsAnswered()
    {
        // The refused search must still be answered; with ?. a missing answer fails as null
        // instead of throwing.
        Assert.Equal((RES_CODE)768, Search(REQ_TYPE.REQ_SEARCH_CALENDAR, 402, 3)?.m_nResCode); // S-CAM-2 may not be searched
        RequestObj pRes = Search(REQ_TYPE.REQ_SEARCH_CALENDAR, 401, 3);
        Assert.Equal(RES_CODE.CMD_OK, pRes.m_nResCode);
        byte[] aCalendar = ((SearchTime)pRes.m_lstData[0]).m_aCalendar;
        // Day n is at index n − 1; only these five days may be 1.
        Assert.Equal(new[] { 5, 12, 13, 20, 31 }, Enumerable.Range(1, 31).Where(nDay => aCalendar[nDay - 1] == 1));
        // Every other day must be exactly 0, not another value.
        Assert.All(aCalendar, b => Assert.True(b <= 1));
    }

    [Fact]
    public void TimeRecord_ADayWithTwoRecordings_GivesTwoIntervals_AlsoSentAgain_ARefusedSearchIsAnswered()
    {
        Assert.Equal((RES_CODE)768, Search(REQ_TYPE.REQ_SEARCH_TIMERECORD, 402, 3, 5)?.m_nResCode);
        RequestObj pRes = Search(REQ_TYPE.REQ_SEARCH_TIMERECORD, 401, 3, 5);
        // The filled result object, sent again as a request, must also be accepted.
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_SEARCH_TIMERECORD, pRes.m_lstData[0]).m_nResCode);
        Assert.Equal(new[] { (new DateTime(2024, 3, 5, 8, 0, 0), new DateTime(2024, 3, 5, 9, 30, 0)), (new DateTime(2024, 3, 5, 13, 0, 0), new DateTime(2024, 3, 5, 14, 0, 0)) },
            ((SearchTime)pRes.m_lstData[0]).m_lstRecord.Select(r => (r.m_tStart, r.m_tEnd)));
    }

    [Fact]
    public void OverlapTrack_GivesTheTracksOfTheDay_AlsoSentAgain_ARefusedSearchIsAnswered()
    {
        Assert.Equal((RES_CODE)768, Search(REQ_TYPE.REQ_SEARCH_OVERLAPTRACK, 402, 3, 20)?.m_nResCode);
        RequestObj pRes = Search(REQ_TYPE.REQ_SEARCH_OVERLAPTRACK, 401, 3, 20);
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_SEARCH_OVERLAPTRACK, pRes.m_lstData[0]).m_nResCode);
        Assert.Equal(new[] { 0, 1 }, ((SearchTime)pRes.m_lstData[0]).m_lstTrack);
    }

    [Fact]
    public void Authority_IsTheResultOfTheDevicesAnswer()
    {
        Assert.Equal(RES_CODE.CMD_OK, Search(REQ_TYPE.REQ_SEARCH_AUTHORITY, 401, 3).m_nResCode);
        // The result follows the device's answer per camera: 401 is allowed, 402 is refused.
        Assert.Equal((RES_CODE)768, Search(REQ_TYPE.REQ_SEARCH_AUTHORITY, 402, 3).m_nResCode);
    }

    [Fact]
    public void VideoInfo_ComesAsAnEventPerCamera()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.GET_OBJECT, SUB_REQ_TYPE.XNAS_VIDEO_INFO, m_lstUnit[1]).m_nResCode);
        VideoInfo pInfo = (VideoInfo)m_Host.WaitEvent(EVENT_TYPE.DEVICE_VIDEO_INFO, 401).m_lstData[0];
        Assert.Equal(("H.264", 1920, 1080, 30), (pInfo.m_strCodec, pInfo.m_nWidth, pInfo.m_nHeight, pInfo.m_nFrameRate));
    }

    [Fact]
    public void IVRuleInfo_ComesAsAnEventPerCamera()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_IV_RULE_INFO, m_lstUnit[0]).m_nResCode);
        EventObj pEvt = m_Host.WaitEvent(EVENT_TYPE.DEVICE_IV_RULE_INFO, 401);
        Assert.Equal(new[] { (1, "Line crossing", true), (2, "Intrusion", false) }, pEvt.m_lstData.Cast<IVRule>().Select(r => (r.m_nIndex, r.m_strName, r.m_bEnable)));
        // Camera 402 still gets its event, with an empty rule list.
        Assert.Empty(m_Host.WaitEvent(EVENT_TYPE.DEVICE_IV_RULE_INFO, 402).m_lstData);
    }

    [Fact]
    public void Search_OnADeviceNotConnected_GetsAnErrorResult()
    {
        // With recorder 400 gone, its cameras are answered as not connected; the constructor
        // reconnects for the next test.
        m_Host.Send(REQ_TYPE.REQ_DEVICE_DISCONNECT, new Device { m_nUID = 400 });
        RequestObj pRes = Search(REQ_TYPE.REQ_SEARCH_CALENDAR, 401, 3);
        Assert.Equal(RES_CODE.ID_NOT_CONNECTED, pRes.m_nResCode);
        // A failed search leaves the calendar all zeros.
        Assert.All(((SearchTime)pRes.m_lstData[0]).m_aCalendar, b => Assert.Equal(0, b));
    }
}
