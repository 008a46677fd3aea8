// Stand-in part of the XNS SDK replacement: the image settings of the simulated cameras.
public unsafe struct xns_defog_tag
{
    public fixed byte m_aOID[10];
    public int m_nMode;
    public int m_nLevel;
}
