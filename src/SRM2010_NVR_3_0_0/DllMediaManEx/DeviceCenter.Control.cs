// PLACEHOLDER (issue of group G): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_AlarmOut(RequestObj ReqObj) { return -1; }
        public int Req_AlarmOutSetup(RequestObj ReqObj) { return -1; }
        public int Req_RestartDevicePower(RequestObj ReqObj) { return -1; }
        public int Req_SwUpload(RequestObj ReqObj) { return -1; }
        public int Req_ConfigImport(RequestObj ReqObj) { return -1; }
        public int Req_ConfigExport(RequestObj ReqObj) { return -1; }
        public int Req_GetExternalControlInfo(RequestObj ReqObj) { return -1; }
        public int Req_ExternalControl(RequestObj ReqObj) { return -1; }
        public int Req_TimeSyncGet(RequestObj ReqObj) { return -1; }
        public int Req_DayNight_Get(RequestObj ReqObj) { return -1; }
        public int Req_DayNight_Set(RequestObj ReqObj) { return -1; }
        public int Req_DeviceControl(RequestObj ReqObj) { return -1; }
        public int Res_SwUpload(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Res_TimeSync(xns_request_tag* pReq) { return Res_Default(pReq); }
        public int Evt_DeviceEvent(xns_event_tag* pEvent) { return -1; }
        public int Evt_MediaEvent(xns_event_tag* pEvent) { return -1; }
    }
}
