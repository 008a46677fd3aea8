// PLACEHOLDER (issue of group H): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_ImageEnhancementOptions(RequestObj ReqObj) { return -1; }
        public int Req_ImageEnhancementGet(RequestObj ReqObj) { return -1; }
        public int Req_ImageEnhancementSet(RequestObj ReqObj) { return -1; }
        public int Req_ImageCameraOptions(RequestObj ReqObj) { return -1; }
        public int Req_ImageCameraGet(RequestObj ReqObj) { return -1; }
        public int Req_ImageCameraSet(RequestObj ReqObj) { return -1; }
        public int Req_AutotrackingOptions(RequestObj ReqObj) { return -1; }
        public int Req_AutotrackingGet(RequestObj ReqObj) { return -1; }
        public int Req_AutotrackingSet(RequestObj ReqObj) { return -1; }
        public int Req_AutotrackingControl(RequestObj ReqObj) { return -1; }
        public int Req_ImageFocusOptions(RequestObj ReqObj) { return -1; }
        public int Req_ImageFocusControl(RequestObj ReqObj) { return -1; }
        public int Req_Defog(RequestObj ReqObj) { return -1; }
        public int Res_ImageEnhancement(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Res_ImageCamera(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Res_Autotracking(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Res_ImageFocus(xns_request_tag* pReq) { return Res_Default(pReq); }
    }
}
