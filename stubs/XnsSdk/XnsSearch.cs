// Stand-in part of the XNS SDK replacement: searches of what the simulated devices recorded.
public struct xns_search_bitfield_tag
{
    public uint calendar;
}

public struct xns_search_results_tag
{
    public xns_search_bitfield_tag bitfield;
}

public unsafe struct xns_search_query_tag
{
    public fixed byte m_aOID[10];
    public int m_nYear;
    public int m_nMonth;
    public xns_search_results_tag m_unResults;
}
