/*
 * Payloads for per-unit device operations: config import and export, software upload, external
 * control lists, time sync and day/night mode. Each names its target by m_nUID and is a BaseObj so
 * it fits a request's data list.
 */
using System;
using System.Collections.Generic;

namespace CommonLib.Control
{
    public class CfgImport : BaseObj
    {
        public uint m_nUID;
        public string m_strFilePath;
        public uint m_nProgress;
    }

    public class CfgExport : BaseObj
    {
        public uint m_nUID;
        public string m_strFilePath;
    }

    public class SwUpload : BaseObj
    {
        public uint m_nUID;
        public string m_strFilePath;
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
        /// <summary>
        /// Set on its own, and nothing here ties it to m_list.Count.
        /// </summary>
        public uint m_nCount;
        public List<ExternalControlUnit> m_list = new List<ExternalControlUnit>();
    }

    public class TimeSync : BaseObj
    {
        public uint m_nUID;
        public DateTime m_tTime;
    }

    public class DayNight : BaseObj
    {
        public uint m_nUID;
        public int m_nMode;
    }
}
