using System.Collections.Generic;

namespace CommonLib.Control
{
    public class MediaReq : BaseObj
    {
        public uint m_nParentUID;
        public uint m_nUID;
        public uint m_nVideoUID;
        public uint m_nMediaID;
        public uint m_nAgentMID;
        public STREAM_TYPE m_nStreamType;
        // replay of what the device recorded from m_nStartTime (time_t), else live
        public bool m_bReplay;
        public uint m_nStartTime;
    }

    public enum MEDIA_CONTROL
    {
        PLAY = 0,
        PAUSE,
        SPEED,
        SEEK,
    }

    // REQ_MEDIA_CONTROL: a replay stream (m_nAgentMID) of the device m_nParentUID
    public class MediaCtrl : BaseObj
    {
        public uint m_nParentUID;
        public uint m_nAgentMID;
        public MEDIA_CONTROL m_nControl;
        public int m_nSpeed;
        public uint m_nTime;
    }

    // REQ_MEDIA_TALK_CONTROL (m_bStart) and REQ_MEDIA_TALK_SEND (m_btData) to the camera m_nUID
    public class MediaTalkCtrl : BaseObj
    {
        public uint m_nParentUID;
        public uint m_nUID;
        public bool m_bStart;
        public byte[] m_btData;
    }

    // REQ_MEDIA_TALK_SEND of one audio to several cameras of the device m_nParentUID
    public class MediaMultiTalkCtrl : BaseObj
    {
        public uint m_nParentUID;
        public List<uint> m_lstUID = new List<uint>();
        public byte[] m_btData;
    }

    // REQ_DIGITAL_AUTO_TRACKING_SET (or REQ_MEDIA_TALK_SEND with this)
    public class DigitalAutoTrackingCtrl : BaseObj
    {
        public uint m_nParentUID;
        public uint m_nUID;
        public bool m_bEnable;
    }
}
