/*
 * Keeps the state of one media stream: IDs, OID, stream type, sequence numbers, counters, and the
 * time bases that turn camera time stamps into record times. IsValidFrameSequence checks each
 * video frame against the GOP size and the gap since the last accepted sequence. Video frames
 * leave their second in m_nCurrentVideoRecTime, and CalibrateRecTimeMeta refuses metadata until
 * that is set, then anchors metadata to it. Both calibration methods lock the session object
 * itself.
 */
using System;
using System.Runtime.InteropServices;
using CommonLib;

namespace DllMediaMan
{
    internal class MediaSession : IDisposable
    {
        public static int DIFF_CHECK_PERIOD = 60;
 
        public uint m_nMediaID;
        public uint m_nDeviceUID;
        public uint m_nUID;
        public uint m_nVideoUID;        // for metadata
        public byte[] m_aOID;
        public STREAM_TYPE m_nStreamType;
        public uint m_nStatus;

        public ushort m_nVideoSequence;
        public ushort m_nAudioSequence;
        public ushort m_nMetaDataSequence;
        public long m_nCorrectionValue;           // correction value of timestamp in ms
        public long m_nCorrectionValueLevel;      // correction value of timestamp in ms
        public long m_nBaseDiff;
        public long m_nLastCheckRecTime;
        public long m_nLastRSTime;

        // for timestamp manipulation
        // diff= cam_timestamp - time_t
        public uint m_nStartRecTime;
        public uint m_nStartCamTimeStamp;
        /// <summary>
        /// Camera time stamp in ms at which the current base starts; later stamps are counted from
        /// it.
        /// </summary>
        public uint m_nStartTimeStamp;
        public int m_nCalibrationValue;
        public uint m_nLastTimeStamp;
        // for metadata timestamp manipulation
        public uint m_nCurrentVideoRecTime; 
        /// <summary>
        /// Second at which the metadata base starts; 0 means not started, and each video rebase
        /// sets it back to 0.
        /// </summary>
        public uint m_nStartRecTimeMeta;
        public uint m_nStartTimeStampMeta;
        public int m_nCalibrationValueMeta;
        public uint m_nLastTimeStampMeta;

        /// <summary>
        /// Sequence of the last frame that IsValidFrameSequence accepted; rejected frames do not
        /// move it.
        /// </summary>
        public uint m_nLastXnsVideoSequence;
        public ushort m_nFrameCount;

        public bool m_bCovert;
        public bool m_bVideoOn;
        public bool m_bAudioOn;
        public uint m_nReplaySequencePre;
        public bool m_bReplaySequenceErr;
        public bool m_bTimeReverse;
        public bool m_bIsDSTOn;
        public string m_sName;

        public uint m_nVideoCnt;
        public uint m_nAudioCnt;
        public uint m_nReplaySequenceSkipCnt;
        public uint m_nReplaySequenceDropCnt;

        public uint m_nTimeReverseCnt;
        public uint m_nTimeLongDelayCnt;

        public uint m_tCurDiffChange;
        public MediaSession()
        {
            m_nMediaID = 0;
            m_nDeviceUID = 0;
            m_nUID = 0;
            m_nVideoUID = 0;
            m_nStreamType = STREAM_TYPE.STREAM_TYPE_RTP_RTSP_TCP;
            m_nStatus = 0;
            m_nVideoSequence = 0;
            m_nAudioSequence = 0;
            m_nMetaDataSequence = 0;

            m_nBaseDiff = 0;

            m_nStartRecTime = 0;
            m_nStartTimeStamp = 0;
            m_nLastTimeStamp = 0;

            m_nCurrentVideoRecTime = 0;
            m_nStartRecTimeMeta = 0;
            m_nStartTimeStampMeta = 0;
            m_nCalibrationValueMeta = 0;
            m_nLastTimeStampMeta = 0;

            m_nLastXnsVideoSequence = 0;
            m_nFrameCount = 0;

            m_bCovert = false;
            m_bVideoOn = true;
            m_bAudioOn = true;
            m_nReplaySequencePre = 0;
            m_bReplaySequenceErr = false;
            m_bTimeReverse = false;

            m_aOID = new byte[10];
            m_sName = "";
            m_nTimeReverseCnt = 0;
            m_nTimeLongDelayCnt = 0;

            m_nLastCheckRecTime = 0;
            m_nLastRSTime = 0;
            m_nCorrectionValue = 0;
            m_nCorrectionValueLevel = 0;
            m_bIsDSTOn = false;
        }

        void ReleaseMembers() {}

        //MARSHAL IF
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsValidFrameSequence(ushort nFrameType, ushort nGOPSize, ushort nPGroupCount, uint nSequence)
        {
            bool bRet = true;

            switch (nFrameType)
            {
                case (ushort)FRAME_FLAGS.FRAME_FLAGS_I:
                    m_nFrameCount = 1;
                    break;
                case (ushort)FRAME_FLAGS.FRAME_FLAGS_P:
                    // Unsigned subtraction. With the last accepted sequence at 100 and
                    // nPGroupCount 2, 102 passes and 103 fails, while 99 wraps to 4294967295 and
                    // fails.
                    if ((nSequence - m_nLastXnsVideoSequence) <= nPGroupCount)
                    {
                        if (m_nFrameCount++ >= nGOPSize)
                        {
                            bRet = false;
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                    break;
                case (ushort)FRAME_FLAGS.FRAME_FLAGS_D:
                    if ((nSequence - m_nLastXnsVideoSequence) <= 1)
                    {
                        if (m_nFrameCount++ >= nGOPSize)
                        {
                            bRet = false;
                        }
                    }
                    else
                    {
                        bRet = false;
                    }
                    break;

                default:
                    return false;
            }

            if (bRet)
            {
                m_nLastXnsVideoSequence = nSequence;
            }

            return bRet;
        }

        public void TimeChanged()
        {
            // A zero base makes the next CalibrateRecTime start a new base.
            m_nStartRecTime = 0;
        }

        //MARSHAL IF
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CalibrateRecTime(uint nRecTime, uint nTimeStamp, ref uint nRecTimeHigh, ref uint nRecTimeLow,
                                        uint uid, MEDIA_TYPE mediaType, uint replaySequencePre, uint replaySequence)
        {
            // Live form: bReplay is false, so the replay sequences are not checked and the base
            // comes from the PC clock.
            return CalibrateRecTime(nRecTime, nTimeStamp, ref nRecTimeHigh, ref nRecTimeLow, uid, mediaType, replaySequencePre, replaySequence, false);
        }

        // nRecTime (time_t) and nTimeStamp (ms, the camera's clock) of a frame into its record time,
        // nRecTimeHigh (s) and nRecTimeLow (ms): the start of the time base plus the time stamps since.
        // Live starts at the PC's time (TimeChanged restarts it), replay at the recorded time. The base
        // restarts at the first frame, when the time stamp goes back and when the replay sequence
        // changes (a media control); a frame of an older replay sequence is dropped.
        //MARSHAL IF
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CalibrateRecTime(uint nRecTime, uint nTimeStamp, ref uint nRecTimeHigh, ref uint nRecTimeLow,
                                        uint uid, MEDIA_TYPE mediaType, uint replaySequencePre, uint replaySequence, bool bReplay)
        {
            long nValue;

            lock (this)
            {
                // The check uses the replaySequencePre argument supplied by the caller;
                // m_nReplaySequencePre is set here but not read. A lower sequence is dropped, a
                // jump of more than one is counted but accepted, and any change forces a new base.
                if (bReplay && replaySequence != replaySequencePre)
                {
                    if (replaySequence < replaySequencePre)
                    {
                        m_bReplaySequenceErr = true;
                        m_nReplaySequenceDropCnt++;
                        return false;
                    }
                    if (replaySequence != replaySequencePre + 1)
                    {
                        m_nReplaySequenceSkipCnt++;
                    }
                    m_bReplaySequenceErr = false;
                    m_nReplaySequencePre = replaySequence;
                    m_nStartRecTime = 0;
                }

                // An equal time stamp keeps the base; only a smaller one restarts it.
                if (m_nStartRecTime == 0 || m_nLastTimeStamp > nTimeStamp)
                {
                    if (m_nStartRecTime != 0)
                    {
                        m_bTimeReverse = true;
                        m_nTimeReverseCnt++;
                    }
                    m_nStartRecTime = bReplay ? nRecTime : (uint)DateTimeOffset.Now.ToUnixTimeSeconds();
                    m_nStartCamTimeStamp = nRecTime;
                    m_nStartTimeStamp = nTimeStamp;
                    m_nCalibrationValue = 0;
                    // Makes CalibrateRecTimeMeta anchor metadata to the new base.
                    m_nStartRecTimeMeta = 0;
                }

                // Evaluated in long from left to right, so the uint terms do not wrap. For
                // example, base 1000 s, start stamp 5000, stamp 7250 and calibration 0 give
                // 1002250 ms: high 1002, low 250.
                nValue = ((long)m_nStartRecTime * 1000) + nTimeStamp - m_nStartTimeStamp + m_nCalibrationValue;
                nRecTimeHigh = (uint)(nValue / 1000);
                nRecTimeLow = (uint)(nValue - ((long)nRecTimeHigh * 1000));
                m_nLastTimeStamp = nTimeStamp;
                // Only video updates the second that metadata anchors to; every other media type
                // counts as audio.
                if (mediaType == MEDIA_TYPE.VIDEO)
                {
                    m_nCurrentVideoRecTime = nRecTimeHigh;
                    m_nVideoCnt++;
                }
                else
                {
                    m_nAudioCnt++;
                }
            }
            return true;
        }

        //MARSHAL IF
        [return: MarshalAs(UnmanagedType.U1)]
        public bool CalibrateRecTimeMeta(uint nTimeStamp, ref uint nRecTimeHigh, ref uint nRecTimeLow, uint uid)
        {
            long nValue;

            // Checked before taking the lock. The field is a uint, so only 0 fails, which means no
            // video frame has been calibrated yet.
            if (0 >= m_nCurrentVideoRecTime)
            {
                return false;
            }

            lock (this) 
            {
                // Anchors the metadata base at the current video second, and again whenever the
                // metadata stamp goes back.
                if (m_nStartRecTimeMeta == 0 || m_nLastTimeStampMeta > nTimeStamp)
                {
                    m_nStartRecTimeMeta = m_nCurrentVideoRecTime;
                    m_nStartTimeStampMeta = nTimeStamp;
                    m_nLastTimeStampMeta = nTimeStamp;
                }

                // With calibration 0, video second 2000, metadata start stamp 300 and stamp 1800
                // give 2001500 ms: high 2001, low 500.
                nValue = ((long)m_nStartRecTimeMeta * 1000) + nTimeStamp - m_nStartTimeStampMeta + m_nCalibrationValue;
                nRecTimeHigh = (uint)(nValue / 1000);
                nRecTimeLow = (uint)(nValue - ((long)nRecTimeHigh * 1000));
                m_nLastTimeStampMeta = nTimeStamp;
            }
            return true;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// Dispose(bool) is empty, so this call only suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
