/*
 * Turns SDK frame headers (video, audio, metadata) into MediaObj values for the host. Each
 * converter looks up the session by BMO.m_nMID, gates the frame on session checks, and stamps it
 * with that session's per-type sequence counter. OnTimer runs as a loop that compares the wall
 * clock with the tick count and tells every session in m_lstMedia when the PC time jumps.
 */
using System;
using System.Threading;
using CommonLib;
using CommonUtil;

namespace DllMediaMan
{
    unsafe partial class MediaCenter
    {
        // a frame of the SDK into what the host gets: the session's unit and media id, the frame
        // and its record time (s, ms); null when it has no session or is not to be shown
        private static MediaObj NewMediaObj(MediaSession pSession, uint nUID, MEDIA_TYPE nType, MediaHeader BMO, uint nRecTimeHigh, uint nRecTimeLow)
        {
            // only the fields shared by all media types are set here; frame type and sequence are
            // left for the caller to fill in.
            MediaObj mobj = new MediaObj();
            mobj.m_nUID = nUID;
            mobj.m_nMediaID = pSession.m_nMediaID;
            mobj.m_nMediaType = nType;
            mobj.m_nRecTimeHigh = nRecTimeHigh;
            mobj.m_nRecTimeLow = nRecTimeLow;
            mobj.m_btData = BMO.m_btFrameData;
            return mobj;
        }

        public MediaObj ConvVideoMediaObj(MediaHeader BMO)
        {
            MediaObj mobj = null;
            uint nRecTimeHigh = 0, nRecTimeLow = 0;
            xns_video_header2_tag* pVideo = BMO.m_pVideo;
            MediaSession pSession = GetMediaSession(BMO.m_nMID);
            // the && chain short-circuits in order, so CalibrateRecTime runs only for frames that
            // pass the sequence check. It still runs when m_bVideoOn is false, so the session's
            // time state advances even while video is not delivered.
            if ((pSession != null)
                && pSession.IsValidFrameSequence(pVideo->m_nFrameType, pVideo->m_nGOPSize, pVideo->m_nPGroupCount, pVideo->m_nSequence)
                && pSession.CalibrateRecTime(pVideo->m_nRecTime, pVideo->m_nTimeStamp, ref nRecTimeHigh, ref nRecTimeLow, pSession.m_nUID, MEDIA_TYPE.VIDEO,
                                             pSession.m_nReplaySequencePre, pVideo->m_nReplaySequence, pVideo->m_bReplay != 0)
                && pSession.m_bVideoOn)
            {
                mobj = NewMediaObj(pSession, pSession.m_nUID, MEDIA_TYPE.VIDEO, BMO, nRecTimeHigh, nRecTimeLow);
                mobj.m_nFrameType = pVideo->m_nFrameType;
                // the pre-increment counts only frames that passed every check, so rejected frames
                // leave no gap in the host's numbering.
                mobj.m_nSequence = ++pSession.m_nVideoSequence;
            }
            // Clear is reached on every path, including when null is returned, after the frame
            // data was taken into mobj.
            BMO.Clear();
            return mobj;
        }

        public MediaObj ConvAudioMediaObj(MediaHeader BMO)
        {
            MediaObj mobj = null;
            uint nRecTimeHigh = 0, nRecTimeLow = 0;
            xns_audio_header2_tag* pAudio = BMO.m_pAudio;
            MediaSession pSession = GetMediaSession(BMO.m_nMID);
            // unlike video there is no frame-sequence check; only the session lookup, time
            // calibration and m_bAudioOn gate audio.
            if ((pSession != null)
                && pSession.CalibrateRecTime(pAudio->m_nRecTime, pAudio->m_nTimeStamp, ref nRecTimeHigh, ref nRecTimeLow, pSession.m_nUID, MEDIA_TYPE.AUDIO,
                                             pSession.m_nReplaySequencePre, pAudio->m_nReplaySequence, pAudio->m_bReplay != 0)
                && pSession.m_bAudioOn)
            {
                mobj = NewMediaObj(pSession, pSession.m_nUID, MEDIA_TYPE.AUDIO, BMO, nRecTimeHigh, nRecTimeLow);
                mobj.m_nSequence = ++pSession.m_nAudioSequence;
            }
            BMO.Clear();
            return mobj;
        }

        // metadata goes to the session's video unit, timed after its video (CalibrateRecTimeMeta)
        public MediaObj ConvMetaDataMediaObj(MediaHeader BMO)
        {
            MediaObj mobj = null;
            uint nRecTimeHigh = 0, nRecTimeLow = 0;
            MediaSession pSession = GetMediaSession(BMO.m_nMID);
            // metadata has no on/off flag, so it is passed on whenever its time calibrates.
            if ((pSession != null) && pSession.CalibrateRecTimeMeta(BMO.m_pMetaData->m_nTimeStamp, ref nRecTimeHigh, ref nRecTimeLow, pSession.m_nUID))
            {
                mobj = NewMediaObj(pSession, pSession.m_nVideoUID, MEDIA_TYPE.METADATA, BMO, nRecTimeHigh, nRecTimeLow);
                mobj.m_nSequence = ++pSession.m_nMetaDataSequence;
            }
            BMO.Clear();
            return mobj;
        }

        // thread proc: once a second, compares how far the PC clock (m_tCurTimePre, time_t) went
        // with the ticks that passed; on a jump each session's time base restarts (TimeChanged)
        public void OnTimer()
        {
            uint tTickPre = Win32API.GetTickCount();
            while (m_bMediaThread)
            {
                // this polls every 100 ms. On continue tTickPre is left unchanged, so nElapsed
                // keeps growing until it reaches 1000.
                Thread.Sleep(100);
                uint tTick = Win32API.GetTickCount();
                uint nElapsed = Win32API.GetTickDiff(tTickPre, tTick);
                if (nElapsed < 1000)
                {
                    continue;
                }
                int tCurTime = (int)DateTimeOffset.Now.ToUnixTimeSeconds();
                // e.g. m_tCurTimePre 1000, tCurTime 1005, nElapsed 2300 gives 2 whole seconds, so
                // 1005-1000-2=3 > 2 and counts as a jump. A zero m_tCurTimePre (first pass) skips
                // the test.
                if ((m_tCurTimePre != 0) && (Math.Abs(tCurTime - m_tCurTimePre - (int)(nElapsed / 1000)) > 2))
                {
                    NVRUtil.OutputDebugString(3, this, String.Format("[INFO] MediaCenter::OnTimer() PC time changed {0} -> {1}", new object[] { m_tCurTimePre, tCurTime }));
                    // the list stays locked while TimeChanged is called on each session.
                    Monitor.Enter(m_lstMedia);
                    foreach (MediaSession pSession in m_lstMedia)
                    {
                        pSession.TimeChanged();
                    }
                    Monitor.Exit(m_lstMedia);
                }
                // the baseline moves on every pass, so one jump is reported once.
                m_tCurTimePre = tCurTime;
                tTickPre = tTick;
            }
        }
    }
}
