// PLACEHOLDER (issue of group C): replaced when that issue lands.
namespace DllMediaMan
{
    using CommonLib;

    unsafe partial class DeviceCenter
    {
        public int Req_DeviceAutoScan(RequestObj ReqObj) { return -1; }
        public int Req_DeviceIpInstall(RequestObj ReqObj) { return -1; }
    }
}
