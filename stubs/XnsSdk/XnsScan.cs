// Stand-in part of the XNS SDK replacement: device discovery (auto scan, IP install) of the
// simulated devices, and the vendors and models the SDK's installation registers as supported.
using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Win32;

public unsafe struct xns_device_autoscan_tag
{
    public fixed byte m_aMac[6];
    public fixed sbyte m_strVendorName[32];
    public fixed sbyte m_strModelName[32];
    public fixed sbyte m_strModelType[32];
    public fixed sbyte m_strDeviceName[64];
    public fixed sbyte m_strIPAddress[32];
    public fixed sbyte m_strSubnetMask[32];
    public fixed sbyte m_strGateway[32];
    public fixed sbyte m_szUUID[64];
    public int m_nPort;
    public int m_nHttpPort;
    public byte m_bIpInstall;
    public sbyte m_cProtoType;
}

public unsafe struct xns_device_ipinstall_tag
{
    public fixed byte m_aMac[6];
    public fixed sbyte m_strVendorName[32];
    public fixed sbyte m_strModelName[32];
    public fixed sbyte m_strDeviceName[64];
    public fixed sbyte m_strIPAddress[32];
    public fixed sbyte m_strSubnetMask[32];
    public fixed sbyte m_strGateway[32];
    public fixed sbyte m_strPassword[32];
    public int m_nPort;
    public int m_nHttpPort;
}

public static partial class Module1
{
    // where the SDK's installation lists what it supports (DllMediaMan: DEF_NETWORK.XNS_REG_SHORT_PATH)
    internal const string XNS_REG_SHORT_PATH = "SOFTWARE\\XnsSdkDevice";
    // vendor, model type, "Device ID"
    private static readonly object[][] s_aSupported =
    {
        new object[] { "Samsung", "NVR", 1 },
        new object[] { "Samsung", "IPCAM", 3 },
    };
    // the ONVIF device names listed under Quavilor (devices DllMediaMan leaves out of a scan)
    private static readonly string[] s_aQuavilor = { "QUAV-ONVIF" };

    // the installation's registry keys (under Mono a folder that MONO_REGISTRY_PATH picks); a
    // registry this process may not write keeps what the installation left there
    static partial void OnInit()
    {
        try
        {
            foreach (object[] aModel in s_aSupported)
            {
                using (RegistryKey regModel = Registry.LocalMachine.CreateSubKey(XNS_REG_SHORT_PATH + "\\Vendor\\" + aModel[0] + "\\" + aModel[1]))
                {
                    regModel.SetValue("Device ID", aModel[2], RegistryValueKind.DWord);
                }
            }
            foreach (string strName in s_aQuavilor)
            {
                Registry.LocalMachine.CreateSubKey(XNS_REG_SHORT_PATH + "\\Vendor\\Quavilor\\" + strName).Close();
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine("[XnsSdk] registry: " + e.Message);
        }
    }
}

internal unsafe partial class XnsDevice
{
    private static readonly bool s_bScanCommands =
        Register(XNS_CMD.XNS_CMD_DEVICE_AUTOSCAN, Cmd_AutoScan, false)
        & Register(XNS_CMD.XNS_CMD_DEVICE_IPINSTALL, Cmd_IpInstall, false);

    // every device answers the scan with an event of what it is and how it is set
    private static void Cmd_AutoScan(XnsDevice pNone, xns_request_tag* pReq, XnsPacket pRes)
    {
        foreach (XnsDevice pDevice in Devices)
        {
            XElement xNetwork = pDevice.m_xData.Element("Network");
            XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_AUTOSCAN, pReq->m_nCnxID);
            xns_device_autoscan_tag* pScan = pEvent.Body<xns_device_autoscan_tag>();
            Marshal.Copy(pDevice.m_aMac, 0, (IntPtr)pScan->m_aMac, 6);
            XnsPacket.CopyString(pDevice.m_strVendor, pScan->m_strVendorName, 32);
            XnsPacket.CopyString(pDevice.m_strModel, pScan->m_strModelName, 32);
            XnsPacket.CopyString(pDevice.m_strModelType, pScan->m_strModelType, 32);
            XnsPacket.CopyString(pDevice.m_strName, pScan->m_strDeviceName, 64);
            XnsPacket.CopyString(pDevice.m_strAddress, pScan->m_strIPAddress, 32);
            XnsPacket.CopyString((string)xNetwork.Attribute("mask"), pScan->m_strSubnetMask, 32);
            XnsPacket.CopyString((string)xNetwork.Attribute("gateway"), pScan->m_strGateway, 32);
            XnsPacket.CopyString((string)xNetwork.Attribute("uuid"), pScan->m_szUUID, 64);
            pScan->m_nPort = pDevice.m_nPort;
            pScan->m_nHttpPort = (int?)xNetwork.Attribute("httpPort") ?? 0;
            pScan->m_bIpInstall = (byte)((bool?)xNetwork.Attribute("ipInstall") == true ? 1 : 0);
            pScan->m_cProtoType = (sbyte)((int?)xNetwork.Attribute("protocol") ?? 0);
            pRes.m_lstFollow.Add(pEvent);
        }
    }

    // the device with that MAC takes the new settings when the password is its own
    private static void Cmd_IpInstall(XnsDevice pNone, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_device_ipinstall_tag* pInstall = (xns_device_ipinstall_tag*)pReq->m_unReqBody.ptr;
        XnsDevice pDevice = Devices.Find(p =>
        {
            for (int i = 0; i < 6; i++)
            {
                if (p.m_aMac[i] != pInstall->m_aMac[i])
                {
                    return false;
                }
            }
            return true;
        });
        XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_IPINSTALL, pReq->m_nCnxID);
        *pEvent.Body<xns_device_ipinstall_tag>() = *pInstall;
        if (pDevice == null)
        {
            pEvent.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
        }
        else if (pDevice.m_strPassword != XnsPacket.ReadString(pInstall->m_strPassword))
        {
            pEvent.m_nErr = (int)XNSError.XNSE_LOGIN_NOT_ALLOWED;
        }
        else
        {
            XElement xNetwork = pDevice.m_xData.Element("Network");
            pDevice.m_strAddress = XnsPacket.ReadString(pInstall->m_strIPAddress);
            pDevice.m_nPort = pInstall->m_nPort;
            xNetwork.SetAttributeValue("mask", XnsPacket.ReadString(pInstall->m_strSubnetMask));
            xNetwork.SetAttributeValue("gateway", XnsPacket.ReadString(pInstall->m_strGateway));
            xNetwork.SetAttributeValue("httpPort", pInstall->m_nHttpPort);
        }
        pRes.m_lstFollow.Add(pEvent);
    }
}
