// Stand-in part of the XNS SDK replacement: device control and the device's events
// (alarms, power, firmware, configuration, external controls, clock, day/night).
using System.Runtime.InteropServices;

public unsafe struct xns_cfg_import
{
    public fixed byte m_aOID[10];
    public int m_nProgress;
}

[StructLayout(LayoutKind.Explicit)]
public unsafe struct xns_external_control_list
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(12)] public int m_nCount;
    [FieldOffset(16)] public xns_external_control_unit* m_pUnits;
}

[StructLayout(LayoutKind.Explicit, Size = 80)]
public unsafe struct xns_external_control_unit
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(12)] public int m_nIndex;
    [FieldOffset(16)] public int m_nStatus;
    [FieldOffset(20)] public int m_nTypeEx;
    [FieldOffset(24)] public fixed sbyte m_strName[56];
}

[StructLayout(LayoutKind.Explicit, Size = 24)]
public unsafe struct xns_device_event_tag
{
    [FieldOffset(0)] public int m_nEventType;
    [FieldOffset(4)] public int m_nStatus;
    [FieldOffset(12)] public fixed byte m_aOID[10];
}
