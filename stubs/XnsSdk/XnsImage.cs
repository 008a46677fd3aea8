// Stand-in part of the XNS SDK replacement: the image settings of the simulated cameras. Each
// camera keeps its settings as attributes of its Object in the data (XnsDevices.xml),
// which also gives its options (the ranges and choices it supports). Every body here is the
// object's OID, then the settings, then the options: ints from offset 12.
using System.Xml.Linq;

public unsafe struct xns_image_enhancement_tag
{
    public fixed byte m_aOID[10];
    public int m_nContrast;
    public int m_nSharpness;
    public int m_nLevelMin;
    public int m_nLevelMax;
}

public unsafe struct xns_image_camera_tag
{
    public fixed byte m_aOID[10];
    public int m_nWhiteBalance;
    public int m_nShutter;
    public int m_nWhiteBalanceModes;
    public int m_nShutterMin;
    public int m_nShutterMax;
}

public unsafe struct xns_autotracking_tag
{
    public fixed byte m_aOID[10];
    public int m_nEnable;
    public int m_nSensitivity;
    public int m_nSensitivityMin;
    public int m_nSensitivityMax;
}

public unsafe struct xns_autotracking_control_tag
{
    public fixed byte m_aOID[10];
    public int m_nControl;
}

public unsafe struct xns_image_focus_tag
{
    public fixed byte m_aOID[10];
    public int m_nMode;
    public int m_nPosition;
    public int m_nModes;
    public int m_nPositionMin;
    public int m_nPositionMax;
}

public unsafe struct xns_defog_tag
{
    public fixed byte m_aOID[10];
    public int m_nMode;
    public int m_nLevel;
}

internal unsafe partial class XnsDevice
{
    private static readonly bool s_bImageCommands =
        Register(XNS_CMD.XNS_CMD_IMAGE_ENHANCEMENT, ImageSettings(new[] { "contrast", "sharpness" }, new[] { "levelMin", "levelMax" }), true)
        & Register(XNS_CMD.XNS_CMD_IMAGE_CAMERA, ImageSettings(new[] { "whiteBalance", "shutter" }, new[] { "whiteBalanceModes", "shutterMin", "shutterMax" }), true)
        & Register(XNS_CMD.XNS_CMD_AUTOTRACKING, ImageSettings(new[] { "autoTracking", "trackingSensitivity" }, new[] { "trackingSensitivityMin", "trackingSensitivityMax" }), true)
        & Register(XNS_CMD.XNS_CMD_AUTOTRACKING_CONTROL, ImageSettings(new[] { "tracking" }, new string[0]), true)
        & Register(XNS_CMD.XNS_CMD_IMAGE_FOCUS, ImageSettings(new[] { "focusMode", "focusPosition" }, new[] { "focusModes", "focusMin", "focusMax" }), true)
        & Register(XNS_CMD.XNS_CMD_DEFOG, ImageSettings(new[] { "defogMode", "defogLevel" }, new string[0]), true);

    // a family of settings kept in the attributes astrSetting: a set or an execute keeps what
    // the request gives; the answer has what the camera holds, then its options (astrOption)
    private static XnsHandler ImageSettings(string[] astrSetting, string[] astrOption)
    {
        return (pDevice, pReq, pRes) =>
        {
            int* pIn = (int*)((byte*)pReq->m_unReqBody.ptr + 12);
            // the answer has a body even for an error, as Res_Defog reads it
            byte* pOut = (byte*)pRes.Alloc(12 + 4 * (astrSetting.Length + astrOption.Length));
            pRes.m_pBody = pOut;
            int* pValue = (int*)(pOut + 12);
            XnsObject pObject = pDevice.GetObject((byte*)pReq->m_unReqBody.ptr, 0, pRes);
            if (pObject == null)
            {
                return;
            }
            XElement xData = pObject.m_xData;
            XnsPacket.CopyOID(pObject.m_aOID, pOut);
            for (int i = 0; i < astrSetting.Length; i++)
            {
                if (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET || pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_EXECUTE)
                {
                    xData.SetAttributeValue(astrSetting[i], pIn[i]);
                }
                pValue[i] = IntAttr(xData, astrSetting[i]);
            }
            for (int i = 0; i < astrOption.Length; i++)
            {
                pValue[astrSetting.Length + i] = IntAttr(xData, astrOption[i]);
            }
        };
    }
}
