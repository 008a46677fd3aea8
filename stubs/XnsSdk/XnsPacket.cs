// Stand-in part of the XNS SDK replacement: one answer or event of a simulated device,
// with the unmanaged memory its body points into (freed once the callback has returned).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe class XnsPacket : IDisposable
{
    public bool m_bEvent;
    public bool m_bAnswer = true;
    public int m_nCmd;
    public int m_nCnxID;
    public int m_nReqType;
    public uint m_nSeqID;
    public int m_nErr;
    public void* m_pBody;
    // events the device raises after this answer
    public List<XnsPacket> m_lstFollow = new List<XnsPacket>();
    private readonly List<IntPtr> m_lstMem = new List<IntPtr>();

    public XnsPacket(int nCmd, int nCnxID, int nErr)
    {
        m_nCmd = nCmd;
        m_nCnxID = nCnxID;
        m_nErr = nErr;
    }

    public static XnsPacket Event(XNS_EVT nEvent, int nCnxID, int nReserved = 0)
    {
        return new XnsPacket((int)nEvent, nCnxID, nReserved) { m_bEvent = true };
    }

    public void* Alloc(int nSize)
    {
        IntPtr p = Marshal.AllocHGlobal(Math.Max(nSize, 1));
        byte* pByte = (byte*)p;
        for (int i = 0; i < nSize; i++)
        {
            pByte[i] = 0;
        }
        m_lstMem.Add(p);
        return (void*)p;
    }

    public T* Body<T>() where T : unmanaged
    {
        T* p = (T*)Alloc(sizeof(T));
        m_pBody = p;
        return p;
    }

    public static void CopyOID(byte[] aOID, byte* pDst)
    {
        Marshal.Copy(aOID, 0, (IntPtr)pDst, 10);
    }

    public static void CopyString(string str, sbyte* pDst, int nSize)
    {
        int n = 0;
        foreach (byte b in System.Text.Encoding.ASCII.GetBytes(str ?? ""))
        {
            if (n >= nSize - 1)
            {
                break;
            }
            pDst[n++] = (sbyte)b;
        }
        pDst[n] = 0;
    }

    public static string ReadString(sbyte* pStr)
    {
        return new string(pStr);
    }

    public void Dispose()
    {
        foreach (IntPtr p in m_lstMem)
        {
            Marshal.FreeHGlobal(p);
        }
        m_lstMem.Clear();
    }
}
