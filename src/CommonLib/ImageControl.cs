namespace CommonLib.Control
{
    // REQ_IMG_ENC_*: the levels (get, set) and their range (options)
    public class ImageEnhancement : BaseObj
    {
        public uint m_nUID;
        public int m_nContrast;
        public int m_nSharpness;
        public int m_nLevelMin;
        public int m_nLevelMax;
    }

    // REQ_IMG_CAMERA_*: white balance and shutter (get, set), the white balance modes the
    // camera has (a bit a mode) and the shutter's range (options)
    public class ImageCamera : BaseObj
    {
        public uint m_nUID;
        public int m_nWhiteBalance;
        public int m_nShutter;
        public int m_nWhiteBalanceModes;
        public int m_nShutterMin;
        public int m_nShutterMax;
    }

    // REQ_AUTOTRACKING_*: on/off and sensitivity (get, set), its range (options), and
    // tracking started (1) or stopped (0) (control)
    public class Autotracking : BaseObj
    {
        public uint m_nUID;
        public int m_nEnable;
        public int m_nSensitivity;
        public int m_nSensitivityMin;
        public int m_nSensitivityMax;
        public int m_nControl;
    }

    // REQ_FOCUS_*: the focus mode and position (control), the modes the camera has (a bit a
    // mode) and the position's range (options)
    public class ImageFocus : BaseObj
    {
        public uint m_nUID;
        public int m_nMode;
        public int m_nPosition;
        public int m_nModes;
        public int m_nPositionMin;
        public int m_nPositionMax;
    }

    public class DefogCtrl : BaseObj
    {
        public uint m_nUID;
        public bool m_bGet;
        public uint m_nMode;
        public uint m_nLevel;
    }
}
