// Stand-in part of the XNS SDK replacement: the PTZ of the simulated cameras. A PTZ camera
// keeps its position, speed, PTZ image settings (attributes of its Object in the data,
// XnsDevices.xml) and presets (its <Preset> children); its normalised position is the
// raw one over panMax, tiltMax, zoomMax.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct xns_ptz_hot_list_tag
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(16)] public int m_nCount;
    // m_nCount xns_ptz_hot_list_item_tag follow
}

[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct xns_ptz_hot_list_item_tag
{
    [FieldOffset(0)] public int m_nIndex;
    [FieldOffset(4)] public fixed sbyte m_strName[32];
}

public unsafe struct xns_ptz_position_tag
{
    public fixed byte m_aOID[10];
    public int m_nPan;
    public int m_nTilt;
    public int m_nZoom;
    public int m_nSpeed;
}

public unsafe struct xns_ptz_position_normalize_tag
{
    public fixed byte m_aOID[10];
    public float m_nPan;
    public float m_nTilt;
    public float m_nZoom;
    public int m_nSpeed;
}

public unsafe struct xns_area_zoom_moving_tag
{
    public fixed byte m_aOID[10];
    public int m_nStatus;
}

public enum XNS_PTZ_CMD
{
    XNS_PTZ_MOVE = 1,
    XNS_PTZ_STOP,
    XNS_PTZ_PRESET_GOTO,
    XNS_PTZ_PRESET_SET,
    XNS_PTZ_PRESET_DELETE,
    XNS_PTZ_PRESET_LIST,
    XNS_PTZ_AREA_ZOOM,
}

// the request of XNS_CMD_PTZ_CONTROL
public unsafe struct xns_ptz_control_tag
{
    public fixed byte m_aOID[10];
    public int m_nCommand;
    public int m_nPan;
    public int m_nTilt;
    public int m_nZoom;
    public int m_nIndex;
    public fixed sbyte m_strName[32];
}

// XNS_CMD_PTZIMAGE, get and set
public unsafe struct xns_ptz_image_tag
{
    public fixed byte m_aOID[10];
    public int m_nFlip;
    public int m_nDigitalZoom;
}

internal unsafe partial class XnsDevice
{
    private static readonly bool s_bPtzCommands =
        Register(XNS_CMD.XNS_CMD_PTZ_CONTROL, Cmd_PtzControl, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_GET_POSITION, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_SET_POSITION, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_GET_POSITION_SPEED, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_SET_POSITION_SPEED, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_GET_POSITION_NORMALIZE, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZ_SET_POSITION_NORMALIZE, Cmd_PtzPosition, true)
        & Register(XNS_CMD.XNS_CMD_PTZIMAGE, Cmd_PtzImage, true);

    internal static int IntAttr(XElement xData, string strName)
    {
        return (int?)xData.Attribute(strName) ?? 0;
    }

    private static void MoveTo(XElement xData, int nPan, int nTilt, int nZoom)
    {
        xData.SetAttributeValue("pan", nPan);
        xData.SetAttributeValue("tilt", nTilt);
        xData.SetAttributeValue("zoom", nZoom);
    }

    private static void Cmd_PtzControl(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_ptz_control_tag* pCtrl = (xns_ptz_control_tag*)pReq->m_unReqBody.ptr;
        XnsObject pObject = pDevice.GetObject((byte*)pCtrl, 0, pRes);
        if (pObject == null)
        {
            return;
        }
        XElement xData = pObject.m_xData;
        XElement xPreset = xData.Elements("Preset").FirstOrDefault(x => (int)x.Attribute("index") == pCtrl->m_nIndex);
        switch ((XNS_PTZ_CMD)pCtrl->m_nCommand)
        {
        // a move goes by the steps given and ends there, so XNS_PTZ_STOP has nothing left to stop
        case XNS_PTZ_CMD.XNS_PTZ_MOVE:
            MoveTo(xData, IntAttr(xData, "pan") + pCtrl->m_nPan, IntAttr(xData, "tilt") + pCtrl->m_nTilt, IntAttr(xData, "zoom") + pCtrl->m_nZoom);
            break;
        case XNS_PTZ_CMD.XNS_PTZ_PRESET_GOTO:
            if (xPreset == null)
            {
                pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
                return;
            }
            MoveTo(xData, IntAttr(xPreset, "pan"), IntAttr(xPreset, "tilt"), IntAttr(xPreset, "zoom"));
            break;
        case XNS_PTZ_CMD.XNS_PTZ_PRESET_SET:
            xPreset?.Remove();
            xData.Add(new XElement("Preset", new XAttribute("index", pCtrl->m_nIndex), new XAttribute("name", XnsPacket.ReadString(pCtrl->m_strName)),
                new XAttribute("pan", IntAttr(xData, "pan")), new XAttribute("tilt", IntAttr(xData, "tilt")), new XAttribute("zoom", IntAttr(xData, "zoom"))));
            break;
        case XNS_PTZ_CMD.XNS_PTZ_PRESET_DELETE:
            xPreset?.Remove();
            break;
        case XNS_PTZ_CMD.XNS_PTZ_AREA_ZOOM:
            // the camera moves onto the area: moving (1), then arrived (0)
            MoveTo(xData, pCtrl->m_nPan, pCtrl->m_nTilt, pCtrl->m_nZoom);
            for (int nStatus = 1; nStatus >= 0; nStatus--)
            {
                XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_PTZ_AREA_ZOOM, pReq->m_nCnxID);
                xns_area_zoom_moving_tag* pMoving = pEvent.Body<xns_area_zoom_moving_tag>();
                XnsPacket.CopyOID(pObject.m_aOID, pMoving->m_aOID);
                pMoving->m_nStatus = nStatus;
                pRes.m_lstFollow.Add(pEvent);
            }
            break;
        }
        if (pCtrl->m_nCommand >= (int)XNS_PTZ_CMD.XNS_PTZ_PRESET_SET && pCtrl->m_nCommand <= (int)XNS_PTZ_CMD.XNS_PTZ_PRESET_LIST)
        {
            // the presets answer with the camera's list
            XElement[] axPreset = xData.Elements("Preset").OrderBy(x => (int)x.Attribute("index")).ToArray();
            xns_ptz_hot_list_tag* pList = (xns_ptz_hot_list_tag*)pRes.Alloc(sizeof(xns_ptz_hot_list_tag) + sizeof(xns_ptz_hot_list_item_tag) * axPreset.Length);
            pRes.m_pBody = pList;
            XnsPacket.CopyOID(pObject.m_aOID, pList->m_aOID);
            pList->m_nCount = axPreset.Length;
            xns_ptz_hot_list_item_tag* pItem = (xns_ptz_hot_list_item_tag*)(pList + 1);
            for (int i = 0; i < axPreset.Length; i++, pItem++)
            {
                pItem->m_nIndex = IntAttr(axPreset[i], "index");
                XnsPacket.CopyString((string)axPreset[i].Attribute("name"), pItem->m_strName, 32);
            }
        }
    }

    // get and set of the position (the set ones answer what the camera then holds)
    private static void Cmd_PtzPosition(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        XNS_CMD nCmd = (XNS_CMD)pReq->m_nCmd;
        bool bNormalize = nCmd == XNS_CMD.XNS_CMD_PTZ_GET_POSITION_NORMALIZE || nCmd == XNS_CMD.XNS_CMD_PTZ_SET_POSITION_NORMALIZE;
        // the answer has a body even for an error, as the code reads it
        void* pOut = bNormalize ? (void*)pRes.Body<xns_ptz_position_normalize_tag>() : pRes.Body<xns_ptz_position_tag>();
        XnsObject pObject = pDevice.GetObject((byte*)pReq->m_unReqBody.ptr, 0, pRes);
        if (pObject == null)
        {
            return;
        }
        XElement xData = pObject.m_xData;
        XnsPacket.CopyOID(pObject.m_aOID, (byte*)pOut);
        if (bNormalize)
        {
            xns_ptz_position_normalize_tag* pIn = (xns_ptz_position_normalize_tag*)pReq->m_unReqBody.ptr;
            if (nCmd == XNS_CMD.XNS_CMD_PTZ_SET_POSITION_NORMALIZE)
            {
                MoveTo(xData, (int)Math.Round(pIn->m_nPan * IntAttr(xData, "panMax")), (int)Math.Round(pIn->m_nTilt * IntAttr(xData, "tiltMax")), (int)Math.Round(pIn->m_nZoom * IntAttr(xData, "zoomMax")));
                xData.SetAttributeValue("speed", pIn->m_nSpeed);
            }
            xns_ptz_position_normalize_tag* pPos = (xns_ptz_position_normalize_tag*)pOut;
            pPos->m_nPan = IntAttr(xData, "pan") / (float)IntAttr(xData, "panMax");
            pPos->m_nTilt = IntAttr(xData, "tilt") / (float)IntAttr(xData, "tiltMax");
            pPos->m_nZoom = IntAttr(xData, "zoom") / (float)IntAttr(xData, "zoomMax");
            pPos->m_nSpeed = IntAttr(xData, "speed");
        }
        else
        {
            xns_ptz_position_tag* pIn = (xns_ptz_position_tag*)pReq->m_unReqBody.ptr;
            if (nCmd == XNS_CMD.XNS_CMD_PTZ_SET_POSITION || nCmd == XNS_CMD.XNS_CMD_PTZ_SET_POSITION_SPEED)
            {
                MoveTo(xData, pIn->m_nPan, pIn->m_nTilt, pIn->m_nZoom);
            }
            if (nCmd == XNS_CMD.XNS_CMD_PTZ_SET_POSITION_SPEED)
            {
                xData.SetAttributeValue("speed", pIn->m_nSpeed);
            }
            xns_ptz_position_tag* pPos = (xns_ptz_position_tag*)pOut;
            pPos->m_nPan = IntAttr(xData, "pan");
            pPos->m_nTilt = IntAttr(xData, "tilt");
            pPos->m_nZoom = IntAttr(xData, "zoom");
            pPos->m_nSpeed = IntAttr(xData, "speed");
        }
    }

    private static void Cmd_PtzImage(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_ptz_image_tag* pIn = (xns_ptz_image_tag*)pReq->m_unReqBody.ptr;
        XnsObject pObject = pDevice.GetObject((byte*)pIn, 0, pRes);
        if (pObject == null)
        {
            return;
        }
        XElement xData = pObject.m_xData;
        if (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET)
        {
            xData.SetAttributeValue("flip", pIn->m_nFlip);
            xData.SetAttributeValue("digitalZoom", pIn->m_nDigitalZoom);
        }
        xns_ptz_image_tag* pOut = pRes.Body<xns_ptz_image_tag>();
        XnsPacket.CopyOID(pObject.m_aOID, pOut->m_aOID);
        pOut->m_nFlip = IntAttr(xData, "flip");
        pOut->m_nDigitalZoom = IntAttr(xData, "digitalZoom");
    }
}
