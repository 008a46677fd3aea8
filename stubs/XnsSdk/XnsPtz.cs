// Stand-in part of the XNS SDK replacement: the PTZ of the simulated cameras.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Explicit, Size = 20)]
public unsafe struct xns_ptz_hot_list_tag
{
    [FieldOffset(0)] public fixed byte m_aOID[10];
    [FieldOffset(16)] public int m_nCount;
    // m_nCount xns_ptz_hot_list_item_tag follow
}

[StructLayout(LayoutKind.Explicit, Size = 36)]
public unsafe struct xns_ptz_hot_list_item_tag
{
    [FieldOffset(0)] public int m_nIndex;
    [FieldOffset(4)] public fixed sbyte m_strName[32];
}

public unsafe struct xns_ptz_position_tag
{
    public fixed byte m_aOID[10];
    public int m_nPan;
    public int m_nTilt;
    public int m_nZoom;
    public int m_nSpeed;
}

public unsafe struct xns_ptz_position_normalize_tag
{
    public fixed byte m_aOID[10];
    public float m_nPan;
    public float m_nTilt;
    public float m_nZoom;
    public int m_nSpeed;
}

public unsafe struct xns_area_zoom_moving_tag
{
    public fixed byte m_aOID[10];
    public int m_nStatus;
}
