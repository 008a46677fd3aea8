using System;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;

    unsafe partial class DeviceCenter
    {
        // the SDK scans on the NIC of XnsInit; each device found comes as event 107 (Evt_DeviceAutoScan)
        public int Req_DeviceAutoScan(RequestObj ReqObj)
        {
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_DeviceAutoScan() NIC[{0}]", new object[] { m_strNicAddress }));
            return XnsRequest(0, XNS_CMD.XNS_CMD_DEVICE_AUTOSCAN, XNS_REQ_XET.XNS_REQ_EXECUTE, null, ReqObj);
        }

        // the device with that MAC gets the new settings; its result comes as event 108 (Evt_DeviceIPInstall)
        public int Req_DeviceIpInstall(RequestObj ReqObj)
        {
            DeviceIpInstall pInstall = (DeviceIpInstall)ReqObj.m_lstData[0];
            xns_device_ipinstall_tag tInstall = new xns_device_ipinstall_tag();
            string[] astrMac = pInstall.m_strMACAddress.Split(':');
            for (int n = 0; n < 6; n++)
            {
                tInstall.m_aMac[n] = Convert.ToByte(astrMac[n], 16);
            }
            StrCopy(pInstall.m_strVendorName, tInstall.m_strVendorName, 32);
            StrCopy(pInstall.m_strModelName, tInstall.m_strModelName, 32);
            StrCopy(pInstall.m_strDeviceName, tInstall.m_strDeviceName, 64);
            StrCopy(pInstall.m_strIPAddress, tInstall.m_strIPAddress, 32);
            StrCopy(pInstall.m_strSubnetMask, tInstall.m_strSubnetMask, 32);
            StrCopy(pInstall.m_strGateway, tInstall.m_strGateway, 32);
            StrCopy(pInstall.m_strPassword, tInstall.m_strPassword, 32);
            tInstall.m_nPort = pInstall.m_nPort;
            tInstall.m_nHttpPort = pInstall.m_nHttpPort;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_DeviceIpInstall() MAC[{0}] {1}:{2}", new object[] { pInstall.m_strMACAddress, pInstall.m_strIPAddress, pInstall.m_nPort }));
            return XnsRequest(0, XNS_CMD.XNS_CMD_DEVICE_IPINSTALL, XNS_REQ_XET.XNS_REQ_SET, &tInstall, ReqObj);
        }
    }
}
