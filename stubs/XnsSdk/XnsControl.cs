// Stand-in part of the XNS SDK replacement: device control and the device's events
// (alarms, power, firmware, configuration, external controls, clock, day/night) of the
// simulated devices. A device keeps what a set gives it in its data (XnsDevices.xml).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

// the body of firmware upload and config import/export (config answers carry the progress)
public unsafe struct xns_cfg_import
{
    public fixed byte m_aOID[10];
    public int m_nProgress;
    public fixed sbyte m_strFilePath[260];
}

[StructLayout(LayoutKind.Explicit)]
public unsafe struct xns_external_control_list
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(12)] public int m_nCount;
    [FieldOffset(16)] public xns_external_control_unit* m_pUnits;
}

[StructLayout(LayoutKind.Explicit, Size = 80)]
public unsafe struct xns_external_control_unit
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(12)] public int m_nIndex;
    [FieldOffset(16)] public int m_nStatus;
    [FieldOffset(20)] public int m_nTypeEx;
    [FieldOffset(24)] public fixed sbyte m_strName[56];
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct xns_device_event_tag
{
    [FieldOffset(0)] public int m_nEventType;
    [FieldOffset(4)] public int m_nStatus;
    [FieldOffset(12)] public fixed byte m_aOID[10];
}

// the body of ALARM_OUT (m_nStatus) and ALARM_OUT_SETUP (m_nDuration: seconds an output stays on, 0 until switched off)
public unsafe struct xns_alarm_out_tag
{
    public fixed byte m_aOID[10];
    public int m_nStatus;
    public int m_nDuration;
}

// the device clock, in seconds since 1970-01-01
public unsafe struct xns_timesync_tag
{
    public fixed byte m_aOID[10];
    public uint m_nTime;
}

public unsafe struct xns_day_night_tag
{
    public fixed byte m_aOID[10];
    public int m_nMode;
}

internal unsafe partial class XnsDevice
{
    private static readonly bool s_bControlCommands =
        Register(XNS_CMD.XNS_CMD_ALARM_OUT, Cmd_AlarmOut, true)
        & Register(XNS_CMD.XNS_CMD_ALARM_OUT_SETUP, Cmd_AlarmOut, true)
        & Register(XNS_CMD.XNS_CMD_RESTART_POWER, Cmd_RestartPower, true)
        & Register(XNS_CMD.XNS_CMD_SW_UPLOAD, Cmd_Transfer, true)
        & Register(XNS_CMD.XNS_CMD_CFG_IMPORT, Cmd_Transfer, true)
        & Register(XNS_CMD.XNS_CMD_CFG_EXPORT, Cmd_Transfer, true)
        & Register(XNS_CMD.XNS_CMD_EXTERNAL_CONTROL_LIST, Cmd_ExternalControlList, true)
        & Register(XNS_CMD.XNS_CMD_EXTERNAL_CONTROL, Cmd_ExternalControl, true)
        & Register(XNS_CMD.XNS_CMD_TIMESYNC, Cmd_TimeSync, true)
        & Register(XNS_CMD.XNS_CMD_DAY_NIGHT_GET, Cmd_DayNight, true)
        & Register(XNS_CMD.XNS_CMD_DAY_NIGHT_SET, Cmd_DayNight, true)
        & Register(XNS_CMD.XNS_CMD_DOWNLOAD_CANCEL, (pDevice, pReq, pRes) => pRes.m_bAnswer = false, true);

    private static XnsPacket DeviceEvent(XNS_EVT nEvent, int nCnxID, byte[] aOID, int nEventType, int nStatus)
    {
        XnsPacket pEvent = XnsPacket.Event(nEvent, nCnxID);
        xns_device_event_tag* pBody = pEvent.Body<xns_device_event_tag>();
        pBody->m_nEventType = nEventType;
        pBody->m_nStatus = nStatus;
        XnsPacket.CopyOID(aOID, pBody->m_aOID);
        return pEvent;
    }

    // what a sensor or the device raises on the object aOID: an alarm in (109), a device event (104),
    // a media event (105); nothing while the device is not connected
    internal static void Sense(string strDevice, XNS_EVT nEvent, byte[] aOID, int nEventType, int nStatus)
    {
        lock (Devices)
        {
            XnsDevice pDevice = Devices.Find(p => p.m_strName == strDevice);
            if (pDevice.m_nCnxID != 0)
            {
                Module1.PostEvent(DeviceEvent(nEvent, pDevice.m_nCnxID, aOID, nEventType, nStatus));
            }
        }
    }

    private static void Cmd_AlarmOut(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_alarm_out_tag* pBody = (xns_alarm_out_tag*)pReq->m_unReqBody.ptr;
        XnsObject pObject = pDevice.GetObject(pBody->m_aOID, xns_type_tag.XNS_TYPE_ALARM_OUT, pRes);
        if (pObject == null)
        {
            return;
        }
        if (pReq->m_nCmd == (int)XNS_CMD.XNS_CMD_ALARM_OUT_SETUP)
        {
            pObject.m_xData.SetAttributeValue("duration", pBody->m_nDuration);
            return;
        }
        int nStatus = pBody->m_nStatus;
        pObject.m_xData.SetAttributeValue("status", nStatus);
        pRes.m_lstFollow.Add(DeviceEvent(XNS_EVT.XNS_EVT_ALARM_OUT, pReq->m_nCnxID, pObject.m_aOID, 0, nStatus));
        int nDuration = (int?)pObject.m_xData.Attribute("duration") ?? 0;
        if (nStatus != 0 && nDuration > 0)
        {
            Module1.Post(() =>
            {
                lock (Devices)
                {
                    if ((int)pObject.m_xData.Attribute("status") == nStatus && pDevice.m_nCnxID != 0)
                    {
                        pObject.m_xData.SetAttributeValue("status", 0);
                        Module1.PostEvent(DeviceEvent(XNS_EVT.XNS_EVT_ALARM_OUT, pDevice.m_nCnxID, pObject.m_aOID, 0, 0));
                    }
                }
            }, nDuration * 1000);
        }
    }

    // the device powers off (its connection drops) and comes back on half a second later
    private static void Cmd_RestartPower(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        *pRes.Body<xns_taget_tag>() = *(xns_taget_tag*)pReq->m_unReqBody.ptr;
        int nCnxID = pReq->m_nCnxID;
        pDevice.m_nCnxID = 0;
        pRes.m_lstFollow.Add(XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_DISCONNECT, nCnxID));
        Module1.Post(() =>
        {
            lock (Devices)
            {
                if (pDevice.m_nCnxID == 0)
                {
                    pDevice.m_nCnxID = nCnxID;
                    Module1.PostEvent(XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_CONNECT, nCnxID));
                }
            }
        }, 500);
    }

    // firmware upload, config import and export; a config is sent in four parts, each answered
    // with its progress (XNSE_DATA_NOT_EXIST97), the last with the end once the work is done
    private static void Cmd_Transfer(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_cfg_import tBody = *(xns_cfg_import*)pReq->m_unReqBody.ptr;
        string strPath = XnsPacket.ReadString(((xns_cfg_import*)pReq->m_unReqBody.ptr)->m_strFilePath);
        Action pEnd;
        if (pReq->m_nCmd == (int)XNS_CMD.XNS_CMD_CFG_EXPORT)
        {
            pEnd = () => pDevice.m_xData.Element("Config").Save(strPath);
        }
        else if (!File.Exists(strPath))
        {
            *pRes.Body<xns_cfg_import>() = tBody;
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
            return;
        }
        else if (pReq->m_nCmd == (int)XNS_CMD.XNS_CMD_CFG_IMPORT)
        {
            pEnd = () => pDevice.m_xData.Element("Config").ReplaceAttributes(XElement.Load(strPath).Attributes());
        }
        else
        {
            pDevice.m_xData.SetAttributeValue("firmware", Path.GetFileName(strPath));
            return;
        }
        Transfer(pRes, tBody, 0, pEnd);
    }

    private static void Transfer(XnsPacket pRes, xns_cfg_import tBody, int nProgress, Action pEnd)
    {
        xns_cfg_import* pBody = pRes.Body<xns_cfg_import>();
        *pBody = tBody;
        pBody->m_nProgress = nProgress;
        pRes.m_nErr = (nProgress < 100) ? (int)XNSError.XNSE_DATA_NOT_EXIST97 : (int)XNSError.XNSE_OK;
        if (nProgress < 100)
        {
            XnsPacket pNext = new XnsPacket(pRes.m_nCmd, pRes.m_nCnxID, 0) { m_nReqType = pRes.m_nReqType, m_nSeqID = pRes.m_nSeqID };
            Module1.Post(() =>
            {
                lock (Devices)
                {
                    Transfer(pNext, tBody, nProgress + 25, pEnd);
                    try
                    {
                        if (nProgress + 25 == 100)
                        {
                            pEnd();
                        }
                    }
                    catch (Exception e) when (e is IOException || e is XmlException)
                    {
                        // a file the device cannot write or read ends the transfer with an error
                        pNext.m_nErr = (int)((e is XmlException) ? XNSError.XNSE_NOT_SUPPORTED : XNSError.XNSE_NOT_FOUND);
                    }
                }
                Module1.PostEvent(pNext);
            }, 20);
        }
    }

    private static void Cmd_ExternalControlList(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_external_control_list* pList = pRes.Body<xns_external_control_list>();
        XnsObject pObject = pDevice.GetObject(((xns_taget_tag*)pReq->m_unReqBody.ptr)->m_aOID, 0, pRes);
        if (pObject == null)
        {
            return;
        }
        XElement[] axAux = pObject.m_xData.Elements("Aux").ToArray();
        XnsPacket.CopyOID(pObject.m_aOID, pList->m_aOID);
        pList->m_nCount = axAux.Length;
        pList->m_pUnits = (xns_external_control_unit*)pRes.Alloc(sizeof(xns_external_control_unit) * axAux.Length);
        for (int i = 0; i < axAux.Length; i++)
        {
            AuxUnit(pObject, axAux[i], pList->m_pUnits + i);
        }
    }

    private static void AuxUnit(XnsObject pObject, XElement xAux, xns_external_control_unit* pUnit)
    {
        XnsPacket.CopyOID(pObject.m_aOID, pUnit->m_aOID);
        pUnit->m_nIndex = (int)xAux.Attribute("index");
        pUnit->m_nStatus = (int)xAux.Attribute("status");
        pUnit->m_nTypeEx = (int)xAux.Attribute("type");
        XnsPacket.CopyString((string)xAux.Attribute("name"), pUnit->m_strName, 56);
    }

    private static void Cmd_ExternalControl(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_external_control_unit* pBody = (xns_external_control_unit*)pReq->m_unReqBody.ptr;
        xns_external_control_unit* pUnit = pRes.Body<xns_external_control_unit>();
        XnsObject pObject = pDevice.GetObject(pBody->m_aOID, 0, pRes);
        XElement xAux = pObject?.m_xData.Elements("Aux").FirstOrDefault(x => (int)x.Attribute("index") == pBody->m_nIndex);
        if (xAux == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
            return;
        }
        xAux.SetAttributeValue("status", pBody->m_nStatus);
        AuxUnit(pObject, xAux, pUnit);
    }

    // the device clock runs from what the last set gave it; an object the device does not
    // have is answered with the error only
    private static void Cmd_TimeSync(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        if (pDevice.GetObject((byte*)pReq->m_unReqBody.ptr, 0, pRes) == null)
        {
            return;
        }
        xns_timesync_tag* pTime = pRes.Body<xns_timesync_tag>();
        *pTime = *(xns_timesync_tag*)pReq->m_unReqBody.ptr;
        long nNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        if (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET)
        {
            pDevice.m_xData.Element("Clock").SetAttributeValue("offset", pTime->m_nTime - nNow);
        }
        pTime->m_nTime = (uint)(nNow + (long)pDevice.m_xData.Element("Clock").Attribute("offset"));
    }

    private static void Cmd_DayNight(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_day_night_tag* pDayNight = pRes.Body<xns_day_night_tag>();
        *pDayNight = *(xns_day_night_tag*)pReq->m_unReqBody.ptr;
        XnsObject pObject = pDevice.GetObject(pDayNight->m_aOID, xns_type_tag.XNS_TYPE_CAMERA, pRes);
        if (pObject == null)
        {
            return;
        }
        if (pReq->m_nCmd == (int)XNS_CMD.XNS_CMD_DAY_NIGHT_SET)
        {
            pObject.m_xData.SetAttributeValue("dayNight", pDayNight->m_nMode);
        }
        pDayNight->m_nMode = (int)pObject.m_xData.Attribute("dayNight");
    }
}
