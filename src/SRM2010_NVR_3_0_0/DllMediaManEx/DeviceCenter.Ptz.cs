// PLACEHOLDER (issue of group F): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_PtzControl(RequestObj ReqObj) { return -1; }
        public int Req_PtzGetPos(RequestObj ReqObj) { return -1; }
        public int Req_PtzSetPos(RequestObj ReqObj) { return -1; }
        public int Req_PtzGetPosSpeed(RequestObj ReqObj) { return -1; }
        public int Req_PtzSetPosSpeed(RequestObj ReqObj) { return -1; }
        public int Req_PtzGetPosNormalize(RequestObj ReqObj) { return -1; }
        public int Req_PtzSetPosNormalize(RequestObj ReqObj) { return -1; }
        public int Req_PtzImageGet(RequestObj ReqObj) { return -1; }
        public int Res_PtzImage(xns_request_tag* pReq) { return Res_Default(pReq); }
    }
}
