// PLACEHOLDER (issue of group E): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_SearchCalendar(RequestObj ReqObj) { return -1; }
        public int Req_SearchTimeRecord(RequestObj ReqObj) { return -1; }
        public int Req_SearchOverlapTrack(RequestObj ReqObj) { return -1; }
        public int Req_SearchAuthority(RequestObj ReqObj) { return -1; }
        public int Req2_VideoInfo(RequestObj ReqObj) { return -1; }
        public int Req_IVRuleInfo(RequestObj ReqObj) { return -1; }
        public int Res_SearchTimeRecord(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Res_SearchOverlapTrack(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Evt_VideoInfo(xns_event_tag* pEvent) { return -1; }
        public int Evt_IVRuleInfo(xns_event_tag* pEvent) { return -1; }
    }
}
