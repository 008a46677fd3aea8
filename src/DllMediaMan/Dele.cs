/*
 * Delegate signatures that take raw pointers to the SDK's structures (audio, video and metadata
 * headers, events, requests, or log text as sbyte pointers) and return an int.
 */
using System;
namespace DllMediaMan
{
    public  unsafe delegate int Dele_OnAudio(UInt32 nMediaID, xns_audio_header2_tag* pHeader);
    public  unsafe delegate int Dele_OnEvent(xns_event_tag* pEvent);
    public  unsafe delegate int Dele_OnLog(UInt32 nLevel, sbyte* pModule, sbyte* pLog);
    public  unsafe delegate int Dele_OnMetaData(UInt32 nMediaID, xns_metadata_header_tag* pHeader);
    public  unsafe delegate int Dele_OnResponse(xns_request_tag* pReq);
    public  unsafe delegate int Dele_OnVideo(UInt32 nMediaID, xns_video_header2_tag* pHeader);
}
