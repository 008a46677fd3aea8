// Stand-in part of the XNS SDK replacement: device discovery (auto scan, IP install) of the
// simulated devices.
using System.Runtime.InteropServices;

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
