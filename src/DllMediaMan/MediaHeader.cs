/*
 * Represents one received media frame: a time, a media ID, frame bytes, and pointers to unmanaged
 * video, audio or metadata header structures allocated with HGlobal that this object owns. Clear
 * frees any pointer that is still set, and it runs on Dispose or on finalization.
 */
using System;
using System.Runtime.InteropServices;
using CommonLib;

namespace DllMediaMan
{
    class MediaHeader : IDisposable
    {
        public uint m_nMID;// 미디어 아이디
        public unsafe xns_video_header2_tag* m_pVideo;
        public unsafe xns_audio_header2_tag* m_pAudio;
        public unsafe xns_metadata_header_tag* m_pMetaData;
        public byte[] m_btFrameData;

        public Int64 m_i64Time = 0;
        public unsafe MediaHeader()
        {
            m_pVideo = null;
            m_pAudio = null;
            m_nMID = 0;
            m_i64Time = 0;
        }
        ~MediaHeader()
        {
            Clear();
        }
        /// <summary>
        /// Each pointer is set to null after it is freed, so calling Clear again, or finalizing
        /// after Dispose, frees nothing twice.
        /// </summary>
        public unsafe void Clear()
        {
            if (m_pVideo != null)
                Marshal.FreeHGlobal((IntPtr)m_pVideo);
            m_pVideo = null;
            if (m_pAudio != null)
                Marshal.FreeHGlobal((IntPtr)m_pAudio);
            m_pAudio = null;
            if (m_pMetaData != null)
                Marshal.FreeHGlobal((IntPtr)m_pMetaData);
            m_pMetaData = null;
        }

        #region IDisposable 멤버

        protected virtual void Dispose(bool _Disposing)
        {
            if (_Disposing)
            {
                Clear();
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
