using System.Collections.Generic;

namespace CommonLib.Control
{
    // what a PTZ control asks the camera to do
    public enum PTZ_COMMAND
    {
        MOVE = 1,
        STOP,
        PRESET_GOTO,
        PRESET_SET,
        PRESET_DELETE,
        PRESET_LIST,
        AREA_ZOOM,
    }

    public class PtzCtrl : BaseObj
    {
        public class ListItem
        {
            public uint m_nIndex;
            public string m_strName;
        }

        public uint m_nUID;
        public PTZ_COMMAND m_nCommand;
        // MOVE: the steps to move by; AREA_ZOOM: the position of the area
        public int m_nPan;
        public int m_nTilt;
        public int m_nZoom;
        // the preset of PRESET_GOTO, _SET, _DELETE
        public uint m_nIndex;
        public string m_strName;
        // the camera's presets, in the answer
        public List<ListItem> m_lstItem = new List<ListItem>();
    }

    public class PtzPos : BaseObj
    {
        public uint m_nUID;
        public byte[] m_aOID = new byte[10];
        public int m_nPan;
        public int m_nTilt;
        public int m_nZoom;
        public int m_nSpeed;
    }

    public class PtzPosNormalize : BaseObj
    {
        public uint m_nUID;
        public byte[] m_aOID = new byte[10];
        public float m_nPan;
        public float m_nTilt;
        public float m_nZoom;
        public int m_nSpeed;
    }

    public class PtzImage : BaseObj
    {
        public uint m_nUID;
        public int m_nFlip;
        public int m_nDigitalZoom;
    }
}
