using System;
using System.Threading;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Units;

    unsafe partial class DeviceCenter
    {
        public static void Release()
        {
            m_Instance.Dispose();
        }

        public int XnsInit(string strNicAddress, string strReserved)
        {
            m_strNicAddress = strNicAddress;
            OnResponseSink = new Dele_OnResponse(OnResponse);
            OnEventSink = new Dele_OnEvent(OnEvent);
            OnVideoSink = new Dele_OnVideo(OnVideo);
            OnAudioSink = new Dele_OnAudio(OnAudio);
            OnMetaDataSink = new Dele_OnMetaData(OnMetaData);
            NVRUtil.OutputDebugString(3, this, Utility.NiwFormat("[INFO] XnsInit NIC[{0}]", new object[] { strNicAddress }));
            return Module1.xns_Init(strNicAddress, OnResponseSink, OnEventSink, OnVideoSink, OnAudioSink, OnMetaDataSink);
        }

        public void SetLogger()
        {
            OnLogSink = new Dele_OnLog(OnLog);
            Module1.xns_SetLogger(OnLogSink);
        }

        // Sends an XNS request for the connection nCnxID (a device's UID). ReqObj waits in
        // m_lstXnsResData until the answer of that sequence id; when the SDK refuses the
        // request at once, ReqObj is answered with the error now.
        public int XnsRequest(uint nCnxID, XNS_CMD nCmd, XNS_REQ_XET nReqType, void* pBody, RequestObj ReqObj)
        {
            xns_request_tag tReq = new xns_request_tag();
            tReq.m_nCmd = (int)nCmd;
            tReq.m_nCnxID = (int)nCnxID;
            tReq.m_nReqType = (int)nReqType;
            tReq.m_nXnsSeqID = GetNextSeqID();
            tReq.m_unReqBody.ptr = pBody;
            if (ReqObj != null)
            {
                PushXnsResData(tReq.m_nXnsSeqID, ReqObj);
            }
            int nErr = Module1.xns_Request(&tReq);
            if (nErr != (int)XNSError.XNSE_OK && ReqObj != null && PopXnsResData(tReq.m_nXnsSeqID) != null)
            {
                NVRUtil.OutputDebugString(1, this, Utility.NiwFormat("[ERROR] [REQ] CMD[{0}],XNS_CMD[{1}],ERR[{2}]", new object[] { ReqObj.m_nCommand, nCmd, nErr }));
                ReqObj.m_nResCode = XnsErr2ResCode((uint)nErr);
                MediaMan.GetInstance().OnResponse(ReqObj);
            }
            return nErr;
        }

        // the XNS SDK's answers, each to the Res_ of its command
        public int OnResponse(xns_request_tag* pReq)
        {
            try
            {
                switch ((XNS_CMD)pReq->m_nCmd)
                {
                case XNS_CMD.XNS_CMD_DEVICE_DISCONNECT:
                    return Res_DeviceDisConnect(pReq);
                case XNS_CMD.XNS_CMD_MEDIA_OPEN:
                    return Res_MediaOpen(pReq);
                case XNS_CMD.XNS_CMD_MEDIA_CLOSE:
                    return Res_MediaClose(pReq);
                case XNS_CMD.XNS_CMD_MEDIA_CONTROL:
                    return Res_MediaControl(pReq);
                case XNS_CMD.XNS_CMD_TALK_CONTROL:
                    return Res_MediaTalkControl(pReq);
                case XNS_CMD.XNS_CMD_DIGITAL_AUTO_TRACKING:
                    return Res_SetDigitalAutoTracking(pReq);
                case XNS_CMD.XNS_CMD_SEARCH_CALENDAR:
                    return Res_SearchCalendar(pReq);
                case XNS_CMD.XNS_CMD_SEARCH_TIMERECORD:
                    return Res_SearchTimeRecord(pReq);
                case XNS_CMD.XNS_CMD_SEARCH_OVERLAPTRACK:
                    return Res_SearchOverlapTrack(pReq);
                case XNS_CMD.XNS_CMD_SEARCH_AUTHORITY:
                    return Res_SearchAuthority(pReq);
                case XNS_CMD.XNS_CMD_PTZ_CONTROL:
                    return Res_PtzControl(pReq);
                case XNS_CMD.XNS_CMD_PTZ_GET_POSITION:
                    return Res_PtzGetPos(pReq);
                case XNS_CMD.XNS_CMD_PTZ_SET_POSITION:
                    return Res_PtzSetPos(pReq);
                case XNS_CMD.XNS_CMD_PTZ_GET_POSITION_SPEED:
                    return Res_PtzGetPosSpeed(pReq);
                case XNS_CMD.XNS_CMD_PTZ_SET_POSITION_SPEED:
                    return Res_PtzSetPosSpeed(pReq);
                case XNS_CMD.XNS_CMD_PTZ_GET_POSITION_NORMALIZE:
                    return Res_PtzGetPosNormalize(pReq);
                case XNS_CMD.XNS_CMD_PTZ_SET_POSITION_NORMALIZE:
                    return Res_PtzSetPosNormalize(pReq);
                case XNS_CMD.XNS_CMD_PTZIMAGE:
                    return Res_PtzImage(pReq);
                case XNS_CMD.XNS_CMD_ALARM_OUT:
                    return Res_AlarmOut(pReq);
                case XNS_CMD.XNS_CMD_RESTART_POWER:
                    return Res_RestartDevicePower(pReq);
                case XNS_CMD.XNS_CMD_SW_UPLOAD:
                    return Res_SwUpload(pReq);
                case XNS_CMD.XNS_CMD_CFG_IMPORT:
                    return Res_ConfigImport(pReq);
                case XNS_CMD.XNS_CMD_CFG_EXPORT:
                    return Res_ConfigExport(pReq);
                case XNS_CMD.XNS_CMD_EXTERNAL_CONTROL_LIST:
                    return Res_GetExternalControlInfo(pReq);
                case XNS_CMD.XNS_CMD_EXTERNAL_CONTROL:
                    return Res_ExternalControl(pReq);
                case XNS_CMD.XNS_CMD_TIMESYNC:
                    return Res_TimeSync(pReq);
                case XNS_CMD.XNS_CMD_DAY_NIGHT_GET:
                    return Res_DayNight_Get(pReq);
                case XNS_CMD.XNS_CMD_DAY_NIGHT_SET:
                    return Res_DayNight_Set(pReq);
                case XNS_CMD.XNS_CMD_IMAGE_ENHANCEMENT:
                    return Res_ImageEnhancement(pReq);
                case XNS_CMD.XNS_CMD_IMAGE_CAMERA:
                    return Res_ImageCamera(pReq);
                case XNS_CMD.XNS_CMD_AUTOTRACKING:
                    return Res_Autotracking(pReq);
                case XNS_CMD.XNS_CMD_AUTOTRACKING_CONTROL:
                    return Res_AutotrackingControl(pReq);
                case XNS_CMD.XNS_CMD_IMAGE_FOCUS:
                    return Res_ImageFocus(pReq);
                case XNS_CMD.XNS_CMD_DEFOG:
                    return Res_Defog(pReq);
                default:
                    return Res_Default(pReq);
                }
            }
            catch (Exception Exp)
            {
                NVRUtil.OutputDebugString(2, this, Utility.NiwFormat("[EXCEPTION] DeviceCenter::OnResponse() : {0}", new object[] { Exp.Message }));
                return -1;
            }
        }

        // an answer that carries only its result
        public int Res_Default(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponse(pReqObj);
        }

        public static void StrCopy(string strSrc, sbyte* pDst, int nSize)
        {
            int n = 0;
            foreach (char c in strSrc ?? "")
            {
                if (n >= nSize - 1)
                {
                    break;
                }
                pDst[n++] = (sbyte)c;
            }
            pDst[n] = 0;
        }

        public int Req_DeviceConnect(RequestObj ReqObj)
        {
            if (ReqObj.m_nCommand == REQ_TYPE.eUDEV_CONTROL)
            {
                return Req_DeviceControl(ReqObj);
            }
            AddDeviceSesssion(ReqObj);
            Device pDevice = (Device)ReqObj.m_lstData[0];
            xns_login_tag tLogin = new xns_login_tag();
            StrCopy(pDevice.m_strIPAddress, tLogin.m_strAddress, 64);
            StrCopy(pDevice.m_strUserID, tLogin.m_strUser, 64);
            StrCopy(pDevice.m_strPassword, tLogin.m_strPassword, 64);
            tLogin.m_nPort = pDevice.m_nPort;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_DeviceConnect() {0} {1}:{2}", new object[] { pDevice.m_strName, pDevice.m_strIPAddress, pDevice.m_nPort }));
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_DEVICE_CONNECT, XNS_REQ_XET.XNS_REQ_EXECUTE, &tLogin, ReqObj);
        }

        public int Req_DeviceDisConnect(RequestObj ReqObj)
        {
            Unit pDevice = (Unit)ReqObj.m_lstData[0];
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_DEVICE_DISCONNECT, XNS_REQ_XET.XNS_REQ_EXECUTE, null, ReqObj);
        }

        public int Req_DeviceDelete(RequestObj ReqObj)
        {
            Unit pDevice = (Unit)ReqObj.m_lstData[0];
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_DEVICE_DELETE, XNS_REQ_XET.XNS_REQ_EXECUTE, null, null);
        }

        // the device answers with its object list event (103, Evt_ObjectList)
        public int Req_ObjectList(RequestObj ReqObj)
        {
            Unit pDevice = (Unit)ReqObj.m_lstData[0];
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_OBJECT_LIST, XNS_REQ_XET.XNS_REQ_GET, null, null);
        }
    }
}
