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

    public class MediaReq : BaseObj
    {
        public uint m_nParentUID;
        public uint m_nUID;
        public uint m_nVideoUID;
        public uint m_nMediaID;
        public uint m_nAgentMID;
        public STREAM_TYPE m_nStreamType;
    }

    public class MediaTalkCtrl : BaseObj
    {
    }

    public class MediaMultiTalkCtrl : BaseObj
    {
    }

    public class SearchTime : BaseObj
    {
        public byte[] m_aCalendar = new byte[31];
    }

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

    public class CfgImport : BaseObj
    {
        public uint m_nProgress;
    }

    public class CfgExport : BaseObj
    {
    }

    public class ExternalControlUnit : BaseObj
    {
        public byte[] m_aOID = new byte[10];
        public uint m_nUID;
        public ushort m_nIndex;
        public EXTERNAL_AUX_STATUS m_nStatus;
        public EXTERNAL_CONTROL_TYPE m_nType;
        public string m_strName;
    }

    public class ExternalControlList : BaseObj
    {
        public uint m_nUID;
        public uint m_nCount;
        public List<ExternalControlUnit> m_list = new List<ExternalControlUnit>();
    }

    public class DefogCtrl : BaseObj
    {
        public uint m_nUID;
        public bool m_bGet;
        public uint m_nMode;
        public uint m_nLevel;
    }
}
