// Stand-in for the XNS network SDK's header (the SDK itself cannot be had): the error codes,
// enums, command and event codes and the structures of the SDK's requests, events and
// object lists, laid out at the offsets that DllMediaMan reads. Each group of commands
// keeps its own structures beside its simulation (XnsScan.cs, XnsMedia.cs, ...).
using System.Runtime.InteropServices;

public enum XNSError
{
    XNSE_OK = 0,
    XNSE_NOT_FOUND = 2,
    XNSE_TIMEOUT = 5,
    XNSE_NOT_SUPPORTED = 9,
    XNSE_LOGIN_NOT_ALLOWED = 22,
    XNSE_ALREADY_LOGGED_IN = 23,
    XNSE_BUFFER_SIZE_SHORT = 39,
    XNSE_NOT_CONNECTED = 42,
    XNSE_CONNECT_FAILED = 48,
    XNSE_LIMIT_ALREADY_SET = 54,
    XNSE_DATA_NOT_EXIST97 = 97,
}

public enum XNS_REQ_XET
{
    XNS_REQ_GET = 0,
    XNS_REQ_SET_PARTIAL,
    XNS_REQ_SET,
    XNS_REQ_EXECUTE,
    XNS_REQ_OPTIONS,
}

public enum XNSSTATUS
{
    XNS_NONE = 0,
    XNS_READY = 1,
    XNS_UNAUTH = 2,
}

public enum xns_type_tag
{
    XNS_TYPE_DVR = 1,
    XNS_TYPE_NVR,
    XNS_TYPE_XRN_410S,
    XNS_TYPE_DVRIP,
    XNS_TYPE_NVRIP,
    XNS_TYPE_CAMERA = 10,
    XNS_TYPE_VIDEO,
    XNS_TYPE_ALARM_IN,
    XNS_TYPE_ALARM_OUT,
}

// request codes (xns_request_tag.m_nCmd)
public enum XNS_CMD
{
    XNS_CMD_DEVICE_DISCONNECT = 2,
    XNS_CMD_DEVICE_DELETE = 3,
    XNS_CMD_DEVICE_AUTOSCAN = 4,
    XNS_CMD_OBJECT_LIST = 5,
    XNS_CMD_DEVICE_IPINSTALL = 6,
    XNS_CMD_MEDIA_OPEN = 10,
    XNS_CMD_MEDIA_CLOSE,
    XNS_CMD_MEDIA_CONTROL,
    XNS_CMD_TALK_CONTROL,
    XNS_CMD_TALK_SEND,
    XNS_CMD_MULTI_TALK_SEND,
    XNS_CMD_DIGITAL_AUTO_TRACKING,
    XNS_CMD_SEARCH_CALENDAR = 20,
    XNS_CMD_SEARCH_TIMERECORD,
    XNS_CMD_SEARCH_OVERLAPTRACK,
    XNS_CMD_SEARCH_AUTHORITY,
    XNS_CMD_VIDEO_INFO,
    XNS_CMD_IV_RULE_INFO,
    XNS_CMD_PTZ_CONTROL = 30,
    XNS_CMD_PTZ_GET_POSITION,
    XNS_CMD_PTZ_SET_POSITION,
    XNS_CMD_PTZ_GET_POSITION_SPEED,
    XNS_CMD_PTZ_SET_POSITION_SPEED,
    XNS_CMD_PTZ_GET_POSITION_NORMALIZE,
    XNS_CMD_PTZ_SET_POSITION_NORMALIZE,
    XNS_CMD_PTZIMAGE,
    XNS_CMD_ALARM_OUT = 40,
    XNS_CMD_ALARM_OUT_SETUP,
    XNS_CMD_RESTART_POWER,
    XNS_CMD_SW_UPLOAD,
    XNS_CMD_CFG_IMPORT,
    XNS_CMD_CFG_EXPORT,
    XNS_CMD_EXTERNAL_CONTROL_LIST,
    XNS_CMD_EXTERNAL_CONTROL,
    XNS_CMD_TIMESYNC,
    XNS_CMD_DAY_NIGHT_GET,
    XNS_CMD_DAY_NIGHT_SET,
    XNS_CMD_DOWNLOAD_CANCEL,
    XNS_CMD_IMAGE_ENHANCEMENT = 60,
    XNS_CMD_IMAGE_CAMERA,
    XNS_CMD_AUTOTRACKING,
    XNS_CMD_AUTOTRACKING_CONTROL,
    XNS_CMD_IMAGE_FOCUS,
    XNS_CMD_DEFOG,
    XNS_CMD_DEVICE_CONNECT = 117,
}

// event codes (xns_event_tag.m_nCmd)
public enum XNS_EVT
{
    XNS_EVT_DEVICE_CONNECT = 101,
    XNS_EVT_DEVICE_DISCONNECT = 102,
    XNS_EVT_OBJECT_LIST = 103,
    XNS_EVT_DEVICE_EVENT = 104,
    XNS_EVT_MEDIA_EVENT = 105,
    XNS_EVT_ALARM_OUT = 106,
    XNS_EVT_DEVICE_AUTOSCAN = 107,
    XNS_EVT_DEVICE_IPINSTALL = 108,
    XNS_EVT_ALARM_IN = 109,
    XNS_EVT_VIDEO_INFO = 110,
    XNS_EVT_IV_RULE_INFO = 111,
    XNS_EVT_PTZ_AREA_ZOOM = 113,
    XNS_EVT_CONNECT_FAIL = 143,
}

public unsafe struct xns_body_tag
{
    public void* ptr;
}

public unsafe struct xns_request_tag
{
    public int m_nCmd;
    public int m_nCnxID;
    public int m_nReqType;
    public uint m_nXnsSeqID;
    public int m_xnserr;
    public xns_body_tag m_unReqBody;
    public xns_body_tag m_unResBody;
}

public unsafe struct xns_event_tag
{
    public int m_nCmd;
    public int m_nCnxID;
    public int m_nReserved;
    public xns_body_tag m_unEvtBody;
}

// a device's object OID (what a request for one object carries)
public unsafe struct xns_taget_tag
{
    public fixed byte m_aOID[10];
}

// the login of XNS_CMD_DEVICE_CONNECT
public unsafe struct xns_login_tag
{
    public fixed sbyte m_strAddress[64];
    public int m_nPort;
    public fixed sbyte m_strUser[64];
    public fixed sbyte m_strPassword[64];
}

[StructLayout(LayoutKind.Explicit)]
public unsafe struct xns_objects_tag
{
    [FieldOffset(0)] public int m_nCount;
    [FieldOffset(8)] public xns_object_tag* objs;
}

[StructLayout(LayoutKind.Explicit, Size = 816)]
public unsafe struct xns_object_tag
{
    [FieldOffset(0)] public int m_nStatus;
    [FieldOffset(8)] public fixed byte oid[10];
    [FieldOffset(18)] public fixed sbyte m_strName[64];
    [FieldOffset(82)] public sbyte type;
}
