/*
 * Keeps a process-wide list of media sessions and a queue of received media headers, both shared
 * by callers and by two background threads started when the singleton is created. Lookups and
 * removals lock the session list with Monitor. Closing a session removes it from the list first
 * and then sends a close request through DeviceCenter. SendMediaProc drains the header queue,
 * turning each header into a media object for MediaMan. The static m_bMediaThread flag keeps that
 * loop running until Release, Dispose or the finalizer clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLib;
using CommonLib.Control;

namespace DllMediaMan
{
    partial class MediaCenter : IDisposable
    {
        /// <summary>
        /// Sessions, guarded by locking this list object itself in the lookup and delete methods.
        /// </summary>
        public List<MediaSession> m_lstMedia;
        public BANDWIDTH_TYPE m_nBandWidthType;
        unsafe xns_video_header2_tag* old;

        /// <summary>
        /// Headers waiting for SendMediaProc; the consumer locks on this queue object while
        /// dequeuing.
        /// </summary>
        public Queue<MediaHeader> m_lstMediaObj;
        public Thread m_OnMediaThread;
        public Thread m_OnTimerThread;
        /// <summary>
        /// Static so Release can stop the loop without an instance; once it is false, SendMediaProc
        /// exits after its current pass.
        /// </summary>
        public static bool m_bMediaThread;

        public int m_tCurTimePre;
        /// <summary>
        /// Private, so m_Instance is the only instance; both threads start here, so they run as
        /// soon as the class is first used.
        /// </summary>
        private MediaCenter()
        {
            m_lstMedia = new List<MediaSession>();
            // Set before the threads start so SendMediaProc's first check sees true.
            m_bMediaThread = true;
            m_lstMediaObj = new Queue<MediaHeader>();

            m_OnMediaThread = new Thread(SendMediaProc);
            m_OnMediaThread.Start();
            m_OnTimerThread = new Thread(OnTimer);
            m_OnTimerThread.Start();

            m_tCurTimePre = 0;
        }
        ~MediaCenter()
        {
            m_bMediaThread = false;
        }

        #region 싱글톤
        /// <summary>
        /// Created in the static initializer, which also starts the background threads.
        /// </summary>
        public static MediaCenter m_Instance = new MediaCenter();
        public static MediaCenter GetInstance()
        {
            return m_Instance;
        }
        public static void Release()
        {
            m_bMediaThread = false;
        }

        #endregion
        #region CRUD
        public MediaSession GetMediaSession(UInt32 nVideoUID, STREAM_TYPE nType)
        {
            // No try/finally is used, so each early return exits the monitor itself.
            Monitor.Enter(m_lstMedia);
            foreach (MediaSession media in m_lstMedia)
            {
                if (media.m_nVideoUID == nVideoUID && media.m_nStreamType == nType)
                {
                    Monitor.Exit(m_lstMedia);
                    return media;
                }
            }
            Monitor.Exit(m_lstMedia);
            return null;
        }
        public MediaSession GetMediaSession(UInt32 nMediaID)
        {
            Monitor.Enter(m_lstMedia);
            foreach (MediaSession media in m_lstMedia)
            {
                if (media.m_nMediaID == nMediaID)
                {
                    Monitor.Exit(m_lstMedia);
                    return media;
                }
            }
            Monitor.Exit(m_lstMedia);
            return null;
        }
        /// <summary>
        /// Returns -1 when no session has this media ID. Otherwise it removes the session, sends
        /// REQ_MEDIA_CLOSE with a fresh sequence ID from DeviceCenter, and returns 0.
        /// </summary>
        public int CloseMediaSession(UInt32 nMediaID)
        {
            MediaSession pSession = GetMediaSession(nMediaID);
            if (null == pSession) return -1;

            RequestObj req = new RequestObj();
            MediaReq pMediaCtrl = new MediaReq();
            pMediaCtrl.m_nParentUID = pSession.m_nDeviceUID;
            pMediaCtrl.m_nUID = pSession.m_nUID;
            pMediaCtrl.m_nVideoUID = pSession.m_nVideoUID;
            pMediaCtrl.m_nAgentMID = pSession.m_nMediaID;
            pMediaCtrl.m_nStreamType = pSession.m_nStreamType;
            req.m_nCommand = REQ_TYPE.REQ_MEDIA_CLOSE;
            req.m_nSeqID = DeviceCenter.GetInstance().GetNextSeqID();
            req.m_lstData.Add(pMediaCtrl);

            pMediaCtrl.m_nParentUID = pSession.m_nDeviceUID;
            pMediaCtrl.m_nUID = pSession.m_nUID;
            pMediaCtrl.m_nVideoUID = pSession.m_nVideoUID;
            pMediaCtrl.m_nStreamType = pSession.m_nStreamType;

            // The session leaves the list before the close request goes out, so a lookup made
            // during the request finds nothing.
            DeleteMediaSession(nMediaID);
            DeviceCenter.GetInstance().Req_MediaClose(req);

            return 0;
        }
        public int DeleteMediaSession(UInt32 nVideoUID, STREAM_TYPE nType)
        {
            Monitor.Enter(m_lstMedia);
            // Monitor is reentrant, so GetMediaSession can enter the lock this thread already
            // holds; the lookup and the removal therefore form one atomic step.
            MediaSession pSession = GetMediaSession(nVideoUID, nType);
            if (null == pSession)
            {
                Monitor.Exit(m_lstMedia);
                return -1;
            }
            m_lstMedia.Remove(pSession);
            Monitor.Exit(m_lstMedia);

            return 0;
        }
        public int DeleteMediaSession(UInt32 nMediaID)
        {
            Monitor.Enter(m_lstMedia);
            MediaSession pSession = GetMediaSession(nMediaID);
            if (null == pSession)
            {
                Monitor.Exit(m_lstMedia);
                return -1;
            }
            m_lstMedia.Remove(pSession);
            Monitor.Exit(m_lstMedia);

            return 0;
        }
        public void DeleteAllMediaSession()
        {
            // Runs at most as many times as the count read here. Each pass takes the head under
            // the lock and checks again for emptiness, because another thread may remove sessions
            // between passes. With 3 sessions and one deleted elsewhere, the third pass finds the
            // list empty and breaks.
            for (int i = m_lstMedia.Count - 1; i >= 0; i--)
            {
                Monitor.Enter(m_lstMedia);
                if (0 == m_lstMedia.Count)
                {
                    Monitor.Exit(m_lstMedia);
                    break;
                }
                MediaSession pSession = m_lstMedia[0];
                m_lstMedia.RemoveAt(0);
                // The lock is released before the close request, so sending does not block other
                // users of the list.
                Monitor.Exit(m_lstMedia);

                RequestObj req = new RequestObj();
                MediaReq pMediaCtrl = new MediaReq();

                req.m_nCommand = REQ_TYPE.REQ_MEDIA_CLOSE;
                req.m_nSeqID = DeviceCenter.GetInstance().GetNextSeqID();
                req.m_lstData.Add(pMediaCtrl);

                pMediaCtrl.m_nParentUID = pSession.m_nDeviceUID;
                pMediaCtrl.m_nUID = pSession.m_nUID;
                pMediaCtrl.m_nVideoUID = pSession.m_nVideoUID;
                pMediaCtrl.m_nAgentMID = pSession.m_nMediaID;
                pMediaCtrl.m_nStreamType = pSession.m_nStreamType;

                DeviceCenter.GetInstance().Req_MediaClose(req);
            }
        }
        #endregion

        #region Media Process

        public unsafe void SendMediaProc()
        {
            if (m_bMediaThread)
            {
                do
                {

                    // The lock covers only the dequeue; conversion and delivery run outside it.
                    Monitor.Enter(m_lstMediaObj);
                    if (m_lstMediaObj.Count > 0)
                    {
                        MediaHeader BMO = m_lstMediaObj.Dequeue();
                        Monitor.Exit(m_lstMediaObj);

                        // Pointers are checked in the order video, audio, metadata, and only the
                        // first one set is used; a header with none set is dropped.
                        if (BMO.m_pVideo != null)
                        {
                            MediaObj mobj = ConvVideoMediaObj(BMO);
                            if (null != mobj)
                                MediaMan.GetInstance().OnMediaEx(mobj);
                        }
                        else

                            if (BMO.m_pAudio != null)
                        {
                            MediaObj mobj = ConvAudioMediaObj(BMO);
                            if (null != mobj)
                                MediaMan.GetInstance().OnMediaEx(mobj);
                        }
                        else

                            if (BMO.m_pMetaData != null)
                        {
                            MediaObj mobj = ConvMetaDataMediaObj(BMO);
                            if (null != mobj)
                                MediaMan.GetInstance().OnMediaEx(mobj);
                        }
                    }
                    else
                    {
                        Monitor.Exit(m_lstMediaObj);
                        // A 1 ms sleep keeps the loop from spinning while the queue is empty.
                        Thread.Sleep(1);
                    }
                }
                while (m_bMediaThread);
            }
        }
        #endregion
        #region IDisposable 멤버

        /// <summary>
        /// Disposing only clears the shared static run flag, which ends the SendMediaProc loop for
        /// every user of the singleton.
        /// </summary>
        protected virtual void Dispose(bool _Disposing)
        {
            if (_Disposing)
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion
    }
}
