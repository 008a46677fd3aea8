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
    }

    public class MediaTalkCtrl : BaseObj
    {
    }

    public class MediaMultiTalkCtrl : BaseObj
    {
    }
}
