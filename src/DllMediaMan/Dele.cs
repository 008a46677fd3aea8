using System;
namespace DllMediaMan
{
    public  unsafe delegate int Dele_OnAudio(UInt32 p0, xns_audio_header2_tag* p1);
    public  unsafe delegate int Dele_OnEvent(xns_event_tag* p0);
    public  unsafe delegate int Dele_OnLog(UInt32 p0, sbyte* p1, sbyte* p2);
    public  unsafe delegate int Dele_OnMetaData(UInt32 p0, xns_metadata_header_tag* p1);
    public  unsafe delegate int Dele_OnResponse(xns_request_tag* p0);
    public  unsafe delegate int Dele_OnVideo(UInt32 p0, xns_video_header2_tag* p1);
}
