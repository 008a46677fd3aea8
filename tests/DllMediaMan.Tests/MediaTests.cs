/*
 * Drives media streaming through the service against simulated recorders, then calls
 * MediaSession's sequence and time rules directly. The helpers send requests through the shared
 * Host fixture. Open returns the answered request, and its first data item carries the agent media
 * ID that Frames, Close and Ctrl all key on. Frames polls the host's collected media for that ID
 * and type, and Stopped uses two such reads to show that a stream has ended. Each stream test
 * connects its own device UID, opens a stream, checks what arrives and closes it. The last three
 * tests build bare MediaSession objects and feed them fixed numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using DllMediaMan;
using Xunit;

// Media through MediaMan against the simulated NVR-1 (UIDs 500-599), then the rules
[Collection("host")]
public class MediaTests
{
    /// <summary>
    /// Base record time in Unix seconds for the calibration tests; the expected pairs are written
    /// as T0 plus offsets.
    /// </summary>
    const uint T0 = 1767225600;
    readonly Host m_Host;
    public MediaTests(Host pHost) { m_Host = pHost; }

    /// <summary>
    /// Returns only the answer code; callers that need the answered data use m_Host.Send or Open
    /// instead.
    /// </summary>
    RES_CODE Send(REQ_TYPE nCmd, BaseObj pData) => m_Host.Send(nCmd, pData).m_nResCode;
    /// <summary>
    /// The camera's parent PID goes in as parent UID, and its UID as both unit and video UID.
    /// Replay is on exactly when nReplayFrom is non-zero, and that value is also the start time.
    /// The whole answered request is returned so M can read the filled-in MediaReq.
    /// </summary>
    RequestObj Open(Unit pCam, REQ_TYPE nCmd = REQ_TYPE.REQ_MEDIA_OPEN, uint nReplayFrom = 0) =>
        m_Host.Send(nCmd, new MediaReq { m_nParentUID = pCam.m_nParentPID, m_nUID = pCam.m_nUID, m_nVideoUID = pCam.m_nUID, m_nStreamType = STREAM_TYPE.VIDEO_STREAM, m_bReplay = nReplayFrom != 0, m_nStartTime = nReplayFrom });
    /// <summary>
    /// First data item of an answered open; its m_nAgentMID names the session for every later call.
    /// </summary>
    static MediaReq M(RequestObj pRes) => (MediaReq)pRes.m_lstData[0];
    /// <summary>
    /// Closing resends the answered MediaReq, so the close names the same agent media ID the open
    /// got.
    /// </summary>
    RES_CODE Close(RequestObj pOpen, REQ_TYPE nCmd = REQ_TYPE.REQ_MEDIA_CLOSE) => Send(nCmd, M(pOpen));
    /// <summary>
    /// Addresses the control by the parent UID and agent media ID taken from the open's answer.
    /// </summary>
    RES_CODE Ctrl(RequestObj pOpen, MEDIA_CONTROL nCtrl, int nSpeed = 1, uint nTime = 0) =>
        Send(REQ_TYPE.REQ_MEDIA_CONTROL, new MediaCtrl { m_nParentUID = M(pOpen).m_nParentUID, m_nAgentMID = M(pOpen).m_nAgentMID, m_nControl = nCtrl, m_nSpeed = nSpeed, m_nTime = nTime });
    /// <summary>
    /// Record time in milliseconds: seconds times 1000 plus the millisecond part, so high 10 and
    /// low 250 give 10250; used to order and subtract frame times.
    /// </summary>
    static ulong Ms(MediaObj p) => p.m_nRecTimeHigh * 1000UL + p.m_nRecTimeLow;
    /// <summary>
    /// Simulated payloads are ASCII text such as "CAM-1 I 1", so frame content can be compared as
    /// strings.
    /// </summary>
    static string Text(MediaObj p) => Encoding.ASCII.GetString(p.m_btData);
    /// <summary>
    /// XML data of the object at index 1 of the simulated device connected under nDev; the talk and
    /// tracking tests read their state from its attributes.
    /// </summary>
    static XElement Cam(uint nDev) => XnsDevice.GetConnected((int)nDev).m_lstObject[1].m_xData;

    // the frames of a stream, waiting up to 3 s for nCount of them
    List<MediaObj> Frames(RequestObj pOpen, MEDIA_TYPE nType, int nCount = 0)
    {
        // Polls every 20 ms and returns as soon as nCount matches exist or 3 s have passed, so a
        // short list means the wait ran out. With the default nCount of 0 it returns the current
        // matches at once.
        for (DateTime tEnd = DateTime.Now.AddSeconds(3); ; Thread.Sleep(20))
        {
            // The query runs under the list's lock, and ToList copies the matches, so the returned
            // list does not change while the test reads it.
            lock (m_Host.m_lstMedia)
            {
                List<MediaObj> lst = m_Host.m_lstMedia.Where(p => p.m_nMediaID == M(pOpen).m_nAgentMID && p.m_nMediaType == nType).ToList();
                if (lst.Count >= nCount || DateTime.Now > tEnd)
                    return lst;
            }
        }
    }

    /// <summary>
    /// A 100 ms pause lets frames already on their way arrive; after that, the count must stay the
    /// same over a further 300 ms.
    /// </summary>
    void Stopped(RequestObj pOpen, MEDIA_TYPE nType)
    {
        Thread.Sleep(100);
        int n = Frames(pOpen, nType).Count;
        Thread.Sleep(300);
        Assert.Equal(n, Frames(pOpen, nType).Count);
    }

    [Fact]
    public void Open_AnswersThenSendsVideoFramesInOrder_UntilClosed()
    {
        // Index 1 of the units that Connect returns is used as the camera.
        Unit pCam = m_Host.Connect("NVR-1", 500)[1];
        RequestObj pRes = Open(pCam);
        Assert.Equal(RES_CODE.CMD_OK, pRes.m_nResCode);
        // Keeps only the first five frames, so frames arriving later do not change the checks.
        List<MediaObj> lst = Frames(pRes, MEDIA_TYPE.VIDEO, 5).Take(5).ToList();
        Assert.Equal(new ushort[] { 1, 2, 3, 4, 5 }, lst.Select(p => p.m_nSequence));
        Assert.Equal(new ushort[] { 1, 2, 2, 2, 2 }, lst.Select(p => p.m_nFrameType));
        Assert.Equal(("CAM-1 I 1", pCam.m_nUID), (Text(lst[0]), lst[0].m_nUID));
        // A live stream is stamped with the PC's clock, so the first frame's seconds must lie
        // within the last 2 s.
        Assert.InRange(lst[0].m_nRecTimeHigh, DateTimeOffset.Now.ToUnixTimeSeconds() - 2, DateTimeOffset.Now.ToUnixTimeSeconds());
        Assert.True(Enumerable.Range(1, 4).All(i => Ms(lst[i]) > Ms(lst[i - 1])));
        Assert.Equal(RES_CODE.CMD_OK, Close(pRes));
        // After a successful close the session is gone from MediaCenter, and Stopped then shows
        // that no more video comes.
        Assert.Null(MediaCenter.GetInstance().GetMediaSession(M(pRes).m_nAgentMID));
        Stopped(pRes, MEDIA_TYPE.VIDEO);
    }

    [Fact]
    public void AudioAndMetaData_ReachTheHost_AndVideoOffStopsVideoOnly()
    {
        // Cast to Camera so that a copy with m_bVideoOn changed can be sent back.
        Camera pCam = (Camera)m_Host.Connect("NVR-1", 510)[1];
        RequestObj pRes = Open(pCam);
        // Index [1] is the second audio frame and the second metadata frame, hence the wait for
        // two of each; the first video frame serves as the time reference.
        MediaObj pAudio = Frames(pRes, MEDIA_TYPE.AUDIO, 2)[1], pMeta = Frames(pRes, MEDIA_TYPE.METADATA, 2)[1], pVideo = Frames(pRes, MEDIA_TYPE.VIDEO)[0];
        Assert.Equal((pCam.m_nUID, (ushort)2, 160), (pAudio.m_nUID, pAudio.m_nSequence, pAudio.m_btData.Length));
        Assert.Equal("<Metadata seq=\"6\"/>", Text(pMeta));
        // Audio is compared in milliseconds, but metadata only by whole seconds.
        Assert.True(Ms(pAudio) > Ms(pVideo) && pMeta.m_nRecTimeHigh >= pVideo.m_nRecTimeHigh);
        // The update is sent on a copy, leaving pCam as it was connected.
        Camera pOff = pCam.Copy();
        pOff.m_bVideoOn = 0;
        Send(REQ_TYPE.UPDATE_OBJECT, pOff);
        Stopped(pRes, MEDIA_TYPE.VIDEO);
        // Audio keeps flowing after video stops: one more audio frame than counted now must arrive
        // within the 3 s wait.
        int nAudio = Frames(pRes, MEDIA_TYPE.AUDIO).Count;
        Assert.True(Frames(pRes, MEDIA_TYPE.AUDIO, nAudio + 1).Count > nAudio);
        Close(pRes);
    }

    [Fact]
    public void ReplayOfTheRecorder_PauseSeekSpeed_ChangeWhatArrives_MetaDataFollowsVideo()
    {
        const uint T1 = 1709625600; // 2024-03-05 08:00, recorded by S-CAM-1
        List<Unit> lstUnit = m_Host.Connect("NVR-S", 530);
        RequestObj pRes = Open(lstUnit[1], nReplayFrom: T1);
        // Replay frames carry the recorded time, so the first frame's seconds equal the requested
        // start.
        Assert.Equal(T1, Frames(pRes, MEDIA_TYPE.VIDEO, 1)[0].m_nRecTimeHigh);
        Assert.Equal(RES_CODE.CMD_OK, Ctrl(pRes, MEDIA_CONTROL.PAUSE));
        Stopped(pRes, MEDIA_TYPE.VIDEO);
        // The counts taken while paused mark where the frames after the seek begin in each list.
        int n = Frames(pRes, MEDIA_TYPE.VIDEO).Count, nMeta = Frames(pRes, MEDIA_TYPE.METADATA).Count;
        Ctrl(pRes, MEDIA_CONTROL.SEEK, nTime: T1 + 3600);
        Ctrl(pRes, MEDIA_CONTROL.SPEED, 4);
        Ctrl(pRes, MEDIA_CONTROL.PLAY);
        // Skips the metadata seen before the seek and waits for two new frames.
        List<MediaObj> lstMeta = Frames(pRes, MEDIA_TYPE.METADATA, nMeta + 2).Skip(nMeta).ToList();
        List<MediaObj> lst = Frames(pRes, MEDIA_TYPE.VIDEO, n + 3);
        // Closing and deleting before the asserts means a failing assert still leaves no session
        // or recorder behind.
        Close(pRes);
        m_Host.Send(REQ_TYPE.DELETE_OBJECT, lstUnit[0]); // SearchTests' session keeps the recorder's OIDs
        // Frame n is the first after the seek: it starts exactly 3600 s later with a type 1 frame,
        // and frames n+1 and n+2 lie 264 ms apart at speed 4.
        Assert.Equal((T1 + 3600, (ushort)1, 264UL), (lst[n].m_nRecTimeHigh, lst[n].m_nFrameType, Ms(lst[n + 2]) - Ms(lst[n + 1])));
        Assert.NotEmpty(lstMeta);
        // each metadata frame against the video frame of its sequence
        Assert.All(lstMeta, pMeta => Assert.InRange((long)Ms(pMeta) - (long)Ms(lst.First(p => Text(p).EndsWith(" " + Text(pMeta).Split('"')[1]))), -999, 999));
    }

    [Fact]
    public void Talk_IsTakenWhileOn_ByOneOrSeveralCameras()
    {
        m_Host.Connect("NVR-1", 540);
        Func<uint, bool, RES_CODE> Talk = (nUID, bOn) => Send(REQ_TYPE.REQ_MEDIA_TALK_CONTROL, new MediaTalkCtrl { m_nParentUID = 540, m_nUID = nUID, m_bStart = bOn });
        // One 100-byte packet addressed to both cameras; it is sent twice below.
        MediaMultiTalkCtrl pMulti = new MediaMultiTalkCtrl { m_nParentUID = 540, m_lstUID = { 541, 542 }, m_btData = new byte[100] };
        // Baseline of the device's talk byte counter, 0 when the attribute is absent, so the check
        // below is relative.
        int nBytes = (int?)Cam(540).Attribute("talkBytes") ?? 0;
        Assert.Equal(RES_CODE.CMD_OK, Talk(541, true));
        Assert.Equal(RES_CODE.CMD_OK, Send(REQ_TYPE.REQ_MEDIA_TALK_SEND, new MediaTalkCtrl { m_nParentUID = 540, m_nUID = 541, m_btData = new byte[320] }));
        Assert.Equal((RES_CODE)515, Send(REQ_TYPE.REQ_MEDIA_TALK_SEND, pMulti)); // CAM-2's talk is off
        Talk(542, true);
        Assert.Equal(RES_CODE.CMD_OK, Send(REQ_TYPE.REQ_MEDIA_TALK_SEND, pMulti));
        // 320 from the single send plus 100 from the accepted multi send gives 420. The refused
        // multi send adds nothing, and the multi payload counts once even though it names two
        // cameras.
        Assert.Equal(nBytes + 420, (int)Cam(540).Attribute("talkBytes"));
        Talk(541, false);
        Talk(542, false);
    }

    [Fact]
    public void DigitalAutoTracking_IsSet_AlsoThroughTalkSend()
    {
        m_Host.Connect("NVR-1", 550);
        Assert.Equal(RES_CODE.CMD_OK, Send(REQ_TYPE.REQ_DIGITAL_AUTO_TRACKING_SET, new DigitalAutoTrackingCtrl { m_nParentUID = 550, m_nUID = 551, m_bEnable = true }));
        Assert.Equal("on", (string)Cam(550).Attribute("digitalAutoTracking"));
        // A DigitalAutoTrackingCtrl sent as a talk send is still handled as tracking; with
        // m_bEnable left at false, it turns tracking off.
        Assert.Equal(RES_CODE.CMD_OK, Send(REQ_TYPE.REQ_MEDIA_TALK_SEND, new DigitalAutoTrackingCtrl { m_nParentUID = 550, m_nUID = 551 }));
        Assert.Equal("off", (string)Cam(550).Attribute("digitalAutoTracking"));
    }

    [Fact]
    public void PcClockJump_RestartsTheSessionsTimeBase()
    {
        RequestObj pRes = Open(m_Host.Connect("NVR-1", 560)[1]);
        // Two frames make sure the session is running before its time base is read.
        Frames(pRes, MEDIA_TYPE.VIDEO, 2);
        MediaSession pSession = MediaCenter.GetInstance().GetMediaSession(M(pRes).m_nAgentMID);
        uint nStart = pSession.m_nStartTimeStamp;
        // Moving the stored previous time back by 3600 makes the centre see a clock jump on its
        // next check.
        MediaCenter.GetInstance().m_tCurTimePre -= 3600;
        // Waits up to 3 s in 50 ms steps; pSession is kept, so its field can still be read after
        // the close.
        for (DateTime tEnd = DateTime.Now.AddSeconds(3); pSession.m_nStartTimeStamp == nStart && DateTime.Now < tEnd; )
            Thread.Sleep(50);
        Close(pRes);
        Assert.NotEqual(nStart, pSession.m_nStartTimeStamp);
    }

    [Fact]
    public void MediaOpenForce_LimitAndFailures_DeleteTheSession()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 570);
        // Four forced opens of one camera: the fourth answers CMD_MEDIA_LIMIT_ALREADY_SET, and
        // only the first three are closed.
        List<RequestObj> lstOpen = Enumerable.Range(0, 4).Select(_ => Open(lstUnit[1], REQ_TYPE.REQ_MEDIA_OPEN_FORCE)).ToList();
        Assert.All(lstOpen.Take(3), p => Assert.Equal(RES_CODE.CMD_OK, Close(p, REQ_TYPE.REQ_MEDIA_CLOSE_FORCE)));
        // Two opens that fail: an unknown camera under the connected device, and a known camera
        // UID under a device that is not connected.
        lstOpen.Add(Open(new Camera { m_nUID = 599, m_nParentPID = 570 }));
        lstOpen.Add(Open(new Camera { m_nUID = 571, m_nParentPID = 598 }));
        Assert.Equal(new[] { RES_CODE.CMD_OK, RES_CODE.CMD_OK, RES_CODE.CMD_OK, RES_CODE.CMD_MEDIA_LIMIT_ALREADY_SET, RES_CODE.ID_DEVOBJ_NOT_FOUND, RES_CODE.ID_NOT_CONNECTED }, lstOpen.Select(p => p.m_nResCode).ToArray());
        // The refused opens are never closed here, so the list can only drain to zero if failed
        // opens delete their own sessions; up to 2 s is allowed.
        Assert.True(SpinWait.SpinUntil(() => MediaCenter.GetInstance().m_lstMedia.Count == 0, 2000));
    }

    [Fact]
    public void CloseMediaSession_AndDeleteAll_CloseTheStreams()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 580);
        uint nMID1 = M(Open(lstUnit[1])).m_nAgentMID, nMID2 = M(Open(lstUnit[2])).m_nAgentMID;
        MediaCenter pCenter = MediaCenter.GetInstance();
        // Closing by ID answers 0 the first time and -1 once the session is gone.
        Assert.Equal((0, -1), (pCenter.CloseMediaSession(nMID1), pCenter.CloseMediaSession(nMID1)));
        // The simulated device drops the closed session's stream and keeps only nMID2's.
        Assert.Equal(new[] { nMID2 }, XnsDevice.GetConnected(580).m_lstStream.Select(p => p.m_nMediaID));
        pCenter.DeleteAllMediaSession();
        Assert.Empty(pCenter.m_lstMedia);
        Assert.Empty(XnsDevice.GetConnected(580).m_lstStream);
    }

    [Fact]
    public void IsValidFrameSequence_Rules()
    {
        // All cases run in array order against this one session.
        MediaSession p = new MediaSession();
        // (type, GOP, P-group count, sequence): I, P in order, past the GOP, past the P-group count, D, unknown type
        var aCase = new (ushort, ushort, ushort, uint, bool)[] { (1, 3, 1, 10, true), (2, 3, 1, 11, true), (2, 3, 1, 12, true), (2, 3, 1, 13, false),
            (1, 3, 2, 20, true), (2, 3, 2, 22, true), (2, 3, 2, 25, false), (1, 3, 1, 30, true), (3, 3, 1, 31, true), (3, 3, 1, 33, false), (9, 3, 1, 32, false) };
        // With GOP 3, the type 1 frame at 10 and the type 2 frames at 11 and 12 pass, but 13
        // fails. With P-group count 2, frame 22 passes after the type 1 at 20, and 25 fails. Type
        // 3 passes at 31 and fails at 33, and type 9 fails.
        Assert.All(aCase, c => Assert.Equal(c.Item5, p.IsValidFrameSequence(c.Item1, c.Item2, c.Item3, c.Item4)));
    }

    [Fact]
    public void CalibrateRecTime_FirstFrame_TimeStampBack_ReplaySequence()
    {
        MediaSession p = new MediaSession();
        uint h = 0, l = 0;
        // h and l receive seconds and milliseconds and carry over between calls; the previous
        // replay sequence is read from the session at each call.
        Func<uint, uint, uint, bool> Cal = (nRec, nTs, nSeq) => p.CalibrateRecTime(nRec, nTs, ref h, ref l, 1, MEDIA_TYPE.VIDEO, p.m_nReplaySequencePre, nSeq, true);
        Assert.True(Cal(T0, 5000, 1) && (h, l) == (T0, 0u));           // first frame
        // The device's seconds are not used here: 6250 - 5000 = 1250 ms after the first frame
        // gives T0 + 1 s and 250 ms.
        Assert.True(Cal(T0 + 9, 6250, 1) && (h, l) == (T0 + 1, 250u)); // time stamps since
        // A time stamp below the previous 6250 restarts from the device's T0 + 7 with 0 ms.
        Assert.True(Cal(T0 + 7, 100, 1) && (h, l) == (T0 + 7, 0u));    // time stamp back
        // A new replay sequence restarts from the device's T0 + 60.
        Assert.True(Cal(T0 + 60, 200, 2) && (h, l) == (T0 + 60, 0u));  // replay sequence change
        // Back on sequence 1 with a record time earlier than T0 + 60, the frame is refused.
        Assert.False(Cal(T0 + 8, 300, 1));                             // an older one
        new MediaSession().CalibrateRecTime(T0, 5000, ref h, ref l, 1, MEDIA_TYPE.VIDEO, 0, 0); // live: the PC's time
        Assert.InRange(h, DateTimeOffset.Now.ToUnixTimeSeconds() - 1, DateTimeOffset.Now.ToUnixTimeSeconds());
    }

    [Fact]
    public void CalibrateRecTimeMeta_FollowsVideo()
    {
        MediaSession p = new MediaSession();
        uint h = 0, l = 0;
        // Metadata that comes before any video frame has no reference and is refused.
        Assert.False(p.CalibrateRecTimeMeta(5000, ref h, ref l, 1));
        p.CalibrateRecTime(T0, 4000, ref h, ref l, 1, MEDIA_TYPE.VIDEO, 0, 1, true);
        // After a video frame at time stamp 4000, both metadata calls are accepted; h and l then
        // hold what the 5400 call wrote.
        Assert.True(p.CalibrateRecTimeMeta(5000, ref h, ref l, 1) && p.CalibrateRecTimeMeta(5400, ref h, ref l, 1));
        Assert.Equal((T0, 400u), (h, l));
    }
}
