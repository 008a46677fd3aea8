using System.Collections.Generic;

namespace CommonLib.Control
{
    public class PtzCtrl : BaseObj
    {
        public class ListItem
        {
            public uint m_nIndex;
            public string m_strName;
        }

        public List<ListItem> m_lstItem = new List<ListItem>();
    }

    public class PtzPos : BaseObj
    {
        public byte[] m_aOID = new byte[10];
        public int m_nPan;
        public int m_nTilt;
        public int m_nZoom;
        public int m_nSpeed;
    }

    public class PtzPosNormalize : BaseObj
    {
        public byte[] m_aOID = new byte[10];
        public float m_nPan;
        public float m_nTilt;
        public float m_nZoom;
        public int m_nSpeed;
    }
}
