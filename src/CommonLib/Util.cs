using System;
using System.Diagnostics;

namespace CommonLib
{
    public static class NVRUtil
    {
        public static void OutputDebugString(string strMsg)
        {
            Trace.WriteLine(strMsg);
        }

        public static void OutputDebugString(int nLevel, object pSender, string strMsg)
        {
            Trace.WriteLine(string.Format("[{0}] {1} {2}", nLevel, pSender?.GetType().Name, strMsg));
        }

        public static void OutputDebugString(int nLevel, object pSender, StackFrame pFrame, string strMsg)
        {
            OutputDebugString(nLevel, pSender, pFrame.GetMethod()?.Name + " " + strMsg);
        }

        // a C string (NUL-terminated, ANSI) into a .NET string
        public static unsafe void ConvertCharToString(sbyte* pStr, ref string strRes)
        {
            // A null pointer gives an empty string, never null.
            strRes = (pStr == null) ? "" : new string(pStr);
        }
    }

    public static class DEF_NETWORK
    {
        // where the XNS SDK's installation lists the vendors and models it supports (under HKLM)
        public const string XNS_REG_SHORT_PATH = "SOFTWARE\\XnsSdkDevice";
    }
}

namespace CommonUtil
{
    public static class Win32API
    {
        public static uint GetTickCount()
        {
            // The signed tick count turns negative after about 24.9 days; the cast keeps its bits,
            // so the value runs on through 0..2^32-1.
            return (uint)Environment.TickCount;
        }

        // ms from nPre to nCur, across the wrap of the 32-bit tick count
        public static uint GetTickDiff(uint nPre, uint nCur)
        {
            // nPre 0xFFFFFFF0 and nCur 0x10 give 0x20, that is 32 ms; spans of 2^32 ms or more
            // cannot be told apart.
            return unchecked(nCur - nPre);
        }
    }
}
