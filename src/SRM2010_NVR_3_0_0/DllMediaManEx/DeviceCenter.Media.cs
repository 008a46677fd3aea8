// PLACEHOLDER (issue of group D): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_MediaOpen(RequestObj ReqObj) { return -1; }
        public int Req_MediaClose(RequestObj ReqObj) { return -1; }
        public int Req_MediaControl(RequestObj ReqObj) { return -1; }
        public int Req_MediaTalkControl(RequestObj ReqObj) { return -1; }
        public int Req_MediaTalkSend(RequestObj ReqObj) { return -1; }
        public int Req_MediaMultiTalkSend(RequestObj ReqObj) { return -1; }
        public int Req_SetDigitalAutoTracking(RequestObj ReqObj) { return -1; }
        public int Res_MediaControl(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int OnVideo(uint nMediaID, xns_video_header2_tag* pHeader) { return 0; }
        public int OnAudio(uint nMediaID, xns_audio_header2_tag* pHeader) { return 0; }
        public int OnMetaData(uint nMediaID, xns_metadata_header_tag* pHeader) { return 0; }
    }
}
