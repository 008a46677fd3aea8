/*
 * Plain data carriers for the host's network cards and for devices found by an IP scan or sent new
 * IP settings. Each derives from BaseObj so it can travel in a request's or event's data list, and
 * none holds logic.
 */
using System.Collections.Generic;

namespace CommonLib.Control
{
    public class NicInfo : BaseObj
    {
        public string m_strMACAddress;
        public string m_strIPAddress;
    }

    public class NetworkInfo : BaseObj
    {
        /// <summary>
        /// Set separately from m_lstNicInfo.Count, and nothing here keeps the two equal.
        /// </summary>
        public int m_nNicUseCount;
        public List<NicInfo> m_lstNicInfo = new List<NicInfo>();
    }

    public class DeviceIpScan : BaseObj
    {
        public string m_strMACAddress;
        public string m_strVendorName;
        public string m_strModelName;
        public string m_strModelType;
        public string m_strDeviceName;
        public string m_strIPAddress;
        public string m_strSubnetMask;
        public string m_strGateway;
        public string m_strUUID;
        public ushort m_nPort;
        public ushort m_nHttpPort;
        public bool m_bIpInstall;
        public uint m_nDeviceProtocolType;
    }

    /// <summary>
    /// Unlike the scan payload, the install payload carries a password and a result code.
    /// </summary>
    public class DeviceIpInstall : BaseObj
    {
        public string m_strMACAddress;
        public string m_strVendorName;
        public string m_strModelName;
        public string m_strDeviceName;
        public string m_strIPAddress;
        public string m_strSubnetMask;
        public string m_strGateway;
        public string m_strPassword;
        public ushort m_nPort;
        public ushort m_nHttpPort;
        public RES_CODE m_nResCode;
    }
}
