// Stand-in part of the XNS SDK replacement: the media streams of the simulated devices.
public unsafe struct xns_video_header2_tag
{
    public ushort m_nFrameType;
    public ushort m_nGOPSize;
    public ushort m_nPGroupCount;
    public uint m_nSequence;
    public uint m_nTimeStamp;
    public uint m_nRecTime;
    public int m_nDataSize;
    public byte* m_pData;
}

public unsafe struct xns_audio_header2_tag
{
    public uint m_nTimeStamp;
    public int m_nDataSize;
    public byte* m_pData;
}

public unsafe struct xns_metadata_header_tag
{
    public uint m_nTimeStamp;
    public int m_nDataSize;
    public byte* m_pData;
}
