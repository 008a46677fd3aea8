// Stand-in for the cameras and recorders that the XNS SDK talks to (plain stand-in, no real
// device): simulated devices, in process, on 127.0.0.1, as XnsDevices.xml beside this file
// describes them. Each takes the SDK's requests for its connection, keeps what a set gives
// it and answers from that and from the data file. Each group of commands registers its
// handlers in its own file (XnsScan.cs, XnsMedia.cs, ...); this file has the connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

internal class XnsObject
{
    public byte[] m_aOID;
    public byte[] m_aParentOID;
    public xns_type_tag m_nType;
    public string m_strName;
    public XElement m_xData;
}

internal unsafe partial class XnsDevice
{
    internal delegate void XnsHandler(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes);

    private class XnsCommand
    {
        public XnsHandler m_pHandler;
        public bool m_bConnected;
    }

    private static Dictionary<int, XnsCommand> s_mapCommand;
    private static List<XnsDevice> s_lstDevice;

    public XElement m_xData;
    public string m_strName;
    public string m_strAddress;
    public int m_nPort;
    public string m_strUser;
    public string m_strPassword;
    public string m_strVendor;
    public string m_strModel;
    public string m_strModelType;
    public byte[] m_aMac;
    public List<XnsObject> m_lstObject = new List<XnsObject>();
    // the connection id (the device's UID in DllMediaMan); 0 while not connected
    public int m_nCnxID;

    private static readonly bool s_bCoreCommands =
        Register(XNS_CMD.XNS_CMD_DEVICE_CONNECT, Cmd_Connect, false)
        & Register(XNS_CMD.XNS_CMD_DEVICE_DISCONNECT, Cmd_Disconnect, false)
        & Register(XNS_CMD.XNS_CMD_DEVICE_DELETE, Cmd_Delete, false)
        & Register(XNS_CMD.XNS_CMD_OBJECT_LIST, Cmd_ObjectList, true);

    // pHandler gets the device of the request's connection (null when bConnected is false and
    // there is none); a request that needs a connection and has none is refused
    internal static bool Register(XNS_CMD nCmd, XnsHandler pHandler, bool bConnected)
    {
        if (s_mapCommand == null)
        {
            s_mapCommand = new Dictionary<int, XnsCommand>();
        }
        s_mapCommand[(int)nCmd] = new XnsCommand { m_pHandler = pHandler, m_bConnected = bConnected };
        return true;
    }

    internal static List<XnsDevice> Devices
    {
        get
        {
            if (s_lstDevice == null)
            {
                s_lstDevice = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XnsDevices.xml"));
            }
            return s_lstDevice;
        }
    }

    internal static List<XnsDevice> Load(string strPath)
    {
        XElement xRoot = XElement.Load(strPath);
        return xRoot.Elements("Device").Select(x => new XnsDevice
        {
            m_xData = x,
            m_strName = (string)x.Attribute("name"),
            m_strAddress = (string)x.Attribute("address"),
            m_nPort = (int)x.Attribute("port"),
            m_strUser = (string)x.Attribute("user"),
            m_strPassword = (string)x.Attribute("password"),
            m_strVendor = (string)x.Attribute("vendor"),
            m_strModel = (string)x.Attribute("model"),
            m_strModelType = (string)x.Attribute("modelType"),
            m_aMac = ((string)x.Attribute("mac")).Split(':').Select(s => Convert.ToByte(s, 16)).ToArray(),
            m_lstObject = x.Elements("Object").Select(o => new XnsObject
            {
                m_aOID = ParseOID((string)o.Attribute("oid")),
                m_aParentOID = ParseOID((string)o.Attribute("parent")),
                m_nType = (xns_type_tag)Enum.Parse(typeof(xns_type_tag), (string)o.Attribute("type")),
                m_strName = (string)o.Attribute("name"),
                m_xData = o,
            }).ToList(),
        }).ToList();
    }

    private static byte[] ParseOID(string strOID)
    {
        return (strOID == null) ? new byte[10] : strOID.Split('-').Select(s => Convert.ToByte(s, 16)).ToArray();
    }

    internal static int Execute(xns_request_tag* pReq, XnsPacket pRes)
    {
        lock (Devices)
        {
            XnsCommand pCommand;
            if (!s_mapCommand.TryGetValue(pReq->m_nCmd, out pCommand))
            {
                return (int)XNSError.XNSE_NOT_SUPPORTED;
            }
            XnsDevice pDevice = GetConnected(pReq->m_nCnxID);
            if (pCommand.m_bConnected && pDevice == null)
            {
                return (int)XNSError.XNSE_NOT_CONNECTED;
            }
            pCommand.m_pHandler(pDevice, pReq, pRes);
            return (int)XNSError.XNSE_OK;
        }
    }

    internal static XnsDevice GetConnected(int nCnxID)
    {
        return (nCnxID == 0) ? null : Devices.Find(pDevice => pDevice.m_nCnxID == nCnxID);
    }

    internal XnsObject GetObject(byte* pOID)
    {
        return m_lstObject.Find(pObject =>
        {
            for (int i = 0; i < 10; i++)
            {
                if (pObject.m_aOID[i] != pOID[i])
                {
                    return false;
                }
            }
            return true;
        });
    }

    // the object aOID of the device (of that type, unless 0); none: the answer is XNSE_NOT_FOUND
    internal XnsObject GetObject(byte* pOID, xns_type_tag nType, XnsPacket pRes)
    {
        XnsObject pObject = GetObject(pOID);
        if (pObject == null || (nType != 0 && pObject.m_nType != nType))
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_FOUND;
            return null;
        }
        return pObject;
    }

    internal static void DisconnectAll()
    {
        lock (Devices)
        {
            foreach (XnsDevice pDevice in Devices)
            {
                pDevice.m_nCnxID = 0;
            }
        }
    }

    // the device at that address drops its connection, as when its cable is pulled
    internal static void Drop(string strAddress, int nPort)
    {
        lock (Devices)
        {
            XnsDevice pDevice = Devices.Find(p => p.m_strAddress == strAddress && p.m_nPort == nPort);
            if (pDevice != null && pDevice.m_nCnxID != 0)
            {
                Module1.PostEvent(XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_DISCONNECT, pDevice.m_nCnxID));
                pDevice.m_nCnxID = 0;
            }
        }
    }

    private static void Cmd_Connect(XnsDevice pNone, xns_request_tag* pReq, XnsPacket pRes)
    {
        xns_login_tag* pLogin = (xns_login_tag*)pReq->m_unReqBody.ptr;
        string strAddress = XnsPacket.ReadString(pLogin->m_strAddress);
        XnsDevice pDevice = Devices.Find(p => p.m_strAddress == strAddress && p.m_nPort == pLogin->m_nPort);
        if (pDevice == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_CONNECT_FAILED;
            return;
        }
        if (pDevice.m_strUser != XnsPacket.ReadString(pLogin->m_strUser) || pDevice.m_strPassword != XnsPacket.ReadString(pLogin->m_strPassword))
        {
            pRes.m_lstFollow.Add(XnsPacket.Event(XNS_EVT.XNS_EVT_CONNECT_FAIL, pReq->m_nCnxID, (int)XNSError.XNSE_LOGIN_NOT_ALLOWED));
            return;
        }
        pDevice.m_nCnxID = pReq->m_nCnxID;
        pRes.m_lstFollow.Add(XnsPacket.Event(XNS_EVT.XNS_EVT_DEVICE_CONNECT, pReq->m_nCnxID));
    }

    private static void Cmd_Disconnect(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        if (pDevice == null)
        {
            pRes.m_nErr = (int)XNSError.XNSE_NOT_CONNECTED;
            return;
        }
        pDevice.m_nCnxID = 0;
    }

    private static void Cmd_Delete(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        if (pDevice != null)
        {
            pDevice.m_nCnxID = 0;
        }
    }

    private static void Cmd_ObjectList(XnsDevice pDevice, xns_request_tag* pReq, XnsPacket pRes)
    {
        XnsPacket pEvent = XnsPacket.Event(XNS_EVT.XNS_EVT_OBJECT_LIST, pReq->m_nCnxID);
        xns_objects_tag* pList = pEvent.Body<xns_objects_tag>();
        pList->m_nCount = pDevice.m_lstObject.Count;
        pList->objs = (xns_object_tag*)pEvent.Alloc(sizeof(xns_object_tag) * pList->m_nCount);
        for (int i = 0; i < pList->m_nCount; i++)
        {
            XnsObject pObject = pDevice.m_lstObject[i];
            xns_object_tag* pXnsObj = pList->objs + i;
            pXnsObj->m_nStatus = (int)Enum.Parse(typeof(XNSSTATUS), (string)pObject.m_xData.Attribute("objectStatus") ?? "XNS_READY");
            pXnsObj->type = (sbyte)pObject.m_nType;
            XnsPacket.CopyOID(pObject.m_aOID, pXnsObj->oid);
            XnsPacket.CopyString(pObject.m_strName, pXnsObj->m_strName, 64);
        }
        pRes.m_lstFollow.Add(pEvent);
    }
}
