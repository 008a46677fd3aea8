namespace CommonLib.Control
{
    public class DefogCtrl : BaseObj
    {
        public uint m_nUID;
        public bool m_bGet;
        public uint m_nMode;
        public uint m_nLevel;
    }
}
