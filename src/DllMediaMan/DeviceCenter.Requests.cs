/*
 * Connects MediaMan's request objects to the native XNS SDK and carries the SDK's callbacks back
 * to MediaMan. Each Req_ method reads m_lstData[0], fills a native struct on its stack and sends
 * it. XnsCtrlRequest resolves the unit's device connection and OID from the unit tree, and
 * XnsRequest stamps a sequence ID, parks the RequestObj under it and calls xns_Request. The SDK
 * answers through OnResponse, which switches on the command to a Res_ method. That method pops the
 * parked RequestObj by sequence ID, copies result fields into its data, sets m_nResCode and hands
 * it to MediaMan. Events become EventObjs, and video, audio and metadata frames are copied into
 * MediaHeaders queued on MediaCenter; XnsInit must run before any of this.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;

    unsafe partial class DeviceCenter
    {
        /// <summary>
        /// Shared by every media open and incremented with Interlocked, so concurrent opens get
        /// distinct IDs; the first stream gets 1.
        /// </summary>
        protected int m_nAgentMID;
        /// <summary>
        /// Epoch for the SDK's time_t values: a value of 86400 becomes one day after this base.
        /// </summary>
        private static readonly DateTime m_tTimeBase = new DateTime(1970, 1, 1);

        /// <summary>
        /// Disposes the singleton m_Instance.
        /// </summary>
        public static void Release()
        {
            m_Instance.Dispose();
        }

        /// <summary>
        /// The delegates are stored in fields before they go to xns_Init, because native code can
        /// only call them while they stay reachable. The NIC address is kept for the auto-scan log.
        /// </summary>
        public int XnsInit(string strNicAddress, string strReserved)
        {
            m_strNicAddress = strNicAddress;
            OnResponseSink = new Dele_OnResponse(OnResponse);
            OnEventSink = new Dele_OnEvent(OnEvent);
            OnVideoSink = new Dele_OnVideo(OnVideo);
            OnAudioSink = new Dele_OnAudio(OnAudio);
            OnMetaDataSink = new Dele_OnMetaData(OnMetaData);
            NVRUtil.OutputDebugString(3, this, String.Format("[INFO] XnsInit NIC[{0}]", new object[] { strNicAddress }));
            // The SDK's result code is returned unchanged.
            return Module1.xns_Init(strNicAddress, OnResponseSink, OnEventSink, OnVideoSink, OnAudioSink, OnMetaDataSink);
        }

        /// <summary>
        /// The logger delegate is held in a field so it stays reachable while the SDK holds it.
        /// </summary>
        public void SetLogger()
        {
            OnLogSink = new Dele_OnLog(OnLog);
            Module1.xns_SetLogger(OnLogSink);
        }

        /// <summary>
        /// Sends one native request on connection nCnxID, with pBody pointing at a struct that
        /// lives on the caller's stack for the call only. When ReqObj is null, nothing is parked,
        /// so no answer is routed to anyone.
        /// </summary>
        public int XnsRequest(uint nCnxID, XNS_CMD nCmd, XNS_REQ_XET nReqType, void* pBody, RequestObj ReqObj)
        {
            xns_request_tag tReq = new xns_request_tag();
            tReq.m_nCmd = (int)nCmd;
            tReq.m_nCnxID = (int)nCnxID;
            tReq.m_nReqType = (int)nReqType;
            // Each SDK request gets its own sequence ID, and answers are matched to their
            // RequestObj by this ID.
            tReq.m_nXnsSeqID = GetNextSeqID();
            tReq.m_unReqBody.ptr = pBody;
            if (ReqObj != null)
            {
                // Parked before the call, so any answer from the SDK can find the request under
                // its sequence ID.
                PushXnsResData(tReq.m_nXnsSeqID, ReqObj);
            }
            int nErr = Module1.xns_Request(&tReq);
            // On a synchronous failure, the error is answered only if the parked request is still
            // there. If a callback has already popped it, PopXnsResData returns null and no second
            // answer is sent.
            if (nErr != (int)XNSError.XNSE_OK && ReqObj != null && PopXnsResData(tReq.m_nXnsSeqID) != null)
            {
                NVRUtil.OutputDebugString(1, this, String.Format("[ERROR] [REQ] CMD[{0}],XNS_CMD[{1}],ERR[{2}]", new object[] { ReqObj.m_nCommand, nCmd, nErr }));
                ReqObj.m_nResCode = XnsErr2ResCode((uint)nErr);
                MediaMan.GetInstance().OnResponse(ReqObj);
            }
            return nErr;
        }

        // sends a request for the unit nUID to its device, with the unit's OID at the start of pBody
        public int XnsCtrlRequest(uint nUID, XNS_CMD nCmd, XNS_REQ_XET nReqType, void* pBody, RequestObj ReqObj)
        {
            // The connection ID is the UID of the device above the unit; the unit's OID is copied
            // into the first 10 bytes of pBody. An unknown UID gives connection 0 and leaves the
            // body unchanged.
            uint nCnxID = GetCnxIDOfUnit(nUID, (byte*)pBody);
            NVRUtil.OutputDebugString(5, this, String.Format("[REQ] DeviceCenter::XnsCtrlRequest() CMD[{0}] UID[{1}] XNS_CMD[{2}]", new object[] { ReqObj.m_nCommand, nUID, nCmd }));
            return XnsRequest(nCnxID, nCmd, nReqType, pBody, ReqObj);
        }

        /// <summary>
        /// Runs on the SDK's callback thread. Commands without a case here, such as device connect,
        /// go to Res_Default. An exception is logged and turned into -1, and no answer is sent for
        /// it.
        /// </summary>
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
                NVRUtil.OutputDebugString(2, this, String.Format("[EXCEPTION] DeviceCenter::OnResponse() : {0}", new object[] { Exp.Message }));
                return -1;
            }
        }

        /// <summary>
        /// Generic answer carrying only the result code. It returns -1 when no request is parked
        /// under the sequence ID, for example because XnsRequest already answered it.
        /// </summary>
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

        /// <summary>
        /// Copies at most nSize - 1 characters and always writes the closing NUL, so pDst needs
        /// nSize bytes. With nSize 4, "abcdef" becomes "abc" plus NUL. A null string becomes an
        /// empty one, and each char is cast to sbyte, keeping only its low 8 bits.
        /// </summary>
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
            // A device control request arrives on this path and is handed to Req_DeviceControl
            // without any session or login.
            if (ReqObj.m_nCommand == REQ_TYPE.eUDEV_CONTROL)
            {
                return Req_DeviceControl(ReqObj);
            }
            // The device session is added before the connect is sent, so it already exists when
            // the answer comes.
            AddDeviceSession(ReqObj);
            Device pDevice = (Device)ReqObj.m_lstData[0];
            xns_login_tag tLogin = new xns_login_tag();
            StrCopy(pDevice.m_strIPAddress, tLogin.m_strAddress, 64);
            StrCopy(pDevice.m_strUserID, tLogin.m_strUser, 64);
            StrCopy(pDevice.m_strPassword, tLogin.m_strPassword, 64);
            tLogin.m_nPort = pDevice.m_nPort;
            NVRUtil.OutputDebugString(5, this, String.Format("[REQ] DeviceCenter::Req_DeviceConnect() {0} {1}:{2}", new object[] { pDevice.m_strName, pDevice.m_strIPAddress, pDevice.m_nPort }));
            // The device's own UID is used as the connection ID for its login.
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
            // ReqObj is not parked, so neither a device answer nor an xns_Request failure is
            // routed back for a delete.
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_DEVICE_DELETE, XNS_REQ_XET.XNS_REQ_EXECUTE, null, null);
        }

        public int Req_ObjectList(RequestObj ReqObj)
        {
            Unit pDevice = (Unit)ReqObj.m_lstData[0];
            // As with delete, nothing is parked, so the list request itself gets no routed answer.
            return XnsRequest(pDevice.m_nUID, XNS_CMD.XNS_CMD_OBJECT_LIST, XNS_REQ_XET.XNS_REQ_GET, null, null);
        }

        public int Req_DeviceAutoScan(RequestObj ReqObj)
        {
            NVRUtil.OutputDebugString(5, this, String.Format("[REQ] DeviceCenter::Req_DeviceAutoScan() NIC[{0}]", new object[] { m_strNicAddress }));
            // Connection 0: the scan is not bound to a device.
            return XnsRequest(0, XNS_CMD.XNS_CMD_DEVICE_AUTOSCAN, XNS_REQ_XET.XNS_REQ_EXECUTE, null, ReqObj);
        }

        public int Req_DeviceIpInstall(RequestObj ReqObj)
        {
            DeviceIpInstall pInstall = (DeviceIpInstall)ReqObj.m_lstData[0];
            xns_device_ipinstall_tag tInstall = new xns_device_ipinstall_tag();
            // The MAC must have at least six colon-separated hex parts; fewer throws
            // IndexOutOfRangeException, and parts after the sixth are ignored.
            string[] astrMac = pInstall.m_strMACAddress.Split(':');
            for (int n = 0; n < 6; n++)
            {
                tInstall.m_aMac[n] = Convert.ToByte(astrMac[n], 16);
            }
            StrCopy(pInstall.m_strVendorName, tInstall.m_strVendorName, 32);
            StrCopy(pInstall.m_strModelName, tInstall.m_strModelName, 32);
            StrCopy(pInstall.m_strDeviceName, tInstall.m_strDeviceName, 64);
            StrCopy(pInstall.m_strIPAddress, tInstall.m_strIPAddress, 32);
            StrCopy(pInstall.m_strSubnetMask, tInstall.m_strSubnetMask, 32);
            StrCopy(pInstall.m_strGateway, tInstall.m_strGateway, 32);
            StrCopy(pInstall.m_strPassword, tInstall.m_strPassword, 32);
            tInstall.m_nPort = pInstall.m_nPort;
            tInstall.m_nHttpPort = pInstall.m_nHttpPort;
            NVRUtil.OutputDebugString(5, this, String.Format("[REQ] DeviceCenter::Req_DeviceIpInstall() MAC[{0}] {1}:{2}", new object[] { pInstall.m_strMACAddress, pInstall.m_strIPAddress, pInstall.m_nPort }));
            // Connection 0, because the device being installed has no session yet.
            return XnsRequest(0, XNS_CMD.XNS_CMD_DEVICE_IPINSTALL, XNS_REQ_XET.XNS_REQ_SET, &tInstall, ReqObj);
        }

        public int Req_MediaOpen(RequestObj ReqObj)
        {
            // REQ_MEDIA_OPEN_FORCE is answered as REQ_MEDIA_OPEN
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_OPEN;
            MediaReq pMedia = (MediaReq)ReqObj.m_lstData[0];
            // The agent media ID is written back into the caller's MediaReq. A later close that
            // passes this same MediaReq therefore names the stream it opened.
            pMedia.m_nAgentMID = (uint)Interlocked.Increment(ref m_nAgentMID);

            MediaSession pSession = new MediaSession();
            pSession.m_nMediaID = pMedia.m_nAgentMID;
            pSession.m_nDeviceUID = pMedia.m_nParentUID;
            pSession.m_nUID = pMedia.m_nUID;
            pSession.m_nVideoUID = pMedia.m_nVideoUID;
            pSession.m_nStreamType = pMedia.m_nStreamType;
            // Name, OID and the covert, video and audio flags are filled only when the unit is a
            // Camera; other units leave the session's defaults.
            Camera pCamera = GetUnitWithUID(pMedia.m_nUID) as Camera;
            if (pCamera != null)
            {
                pSession.m_sName = pCamera.m_strName;
                Buffer.BlockCopy(pCamera.m_byteOID, 0, pSession.m_aOID, 0, 10);
                pSession.m_bCovert = pCamera.m_bCovert != 0;
                pSession.m_bVideoOn = pCamera.m_bVideoOn != 0;
                pSession.m_bAudioOn = pCamera.m_bAudioOn != 0;
            }
            MediaCenter pMediaCenter = MediaCenter.GetInstance();
            // The session list is locked on itself; the session is registered before the open is
            // sent.
            Monitor.Enter(pMediaCenter.m_lstMedia);
            pMediaCenter.m_lstMedia.Add(pSession);
            Monitor.Exit(pMediaCenter.m_lstMedia);

            xns_media_open_tag tOpen = new xns_media_open_tag();
            // The return value is not used here, because the connection is the MediaReq's
            // m_nParentUID; the call only fills the OID.
            GetCnxIDOfUnit(pMedia.m_nUID, tOpen.m_aOID);
            tOpen.m_nMediaID = pMedia.m_nAgentMID;
            tOpen.m_nStreamType = (int)pMedia.m_nStreamType;
            tOpen.m_bReplay = (byte)(pMedia.m_bReplay ? 1 : 0);
            tOpen.m_nStartTime = pMedia.m_nStartTime;
            NVRUtil.OutputDebugString(3, this, String.Format("[REQ] DeviceCenter::Req_MediaOpen() UID[{0}],AMID[{1}],REPLAY[{2}]", new object[] { pMedia.m_nUID, pMedia.m_nAgentMID, pMedia.m_bReplay }));
            int nErr = XnsRequest(pMedia.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_OPEN, XNS_REQ_XET.XNS_REQ_EXECUTE, &tOpen, ReqObj);
            // XnsRequest has already answered the failure, and the session registered above is
            // removed so none stays behind for an unopened stream.
            if (nErr != (int)XNSError.XNSE_OK)
            {
                pMediaCenter.DeleteMediaSession(pMedia.m_nAgentMID);
            }
            return nErr;
        }

        public int Req_MediaClose(RequestObj ReqObj)
        {
            // REQ_MEDIA_CLOSE_FORCE is answered as REQ_MEDIA_CLOSE
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_CLOSE;
            MediaReq pMedia = (MediaReq)ReqObj.m_lstData[0];
            // The session is removed before the close is sent, whatever the device answers.
            MediaCenter.GetInstance().DeleteMediaSession(pMedia.m_nAgentMID);

            xns_media_control_tag tClose = new xns_media_control_tag();
            tClose.m_nMediaID = pMedia.m_nAgentMID;
            NVRUtil.OutputDebugString(3, this, String.Format("[REQ] DeviceCenter::Req_MediaClose() UID[{0}],AMID[{1}]", new object[] { pMedia.m_nUID, pMedia.m_nAgentMID }));
            return XnsRequest(pMedia.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_CLOSE, XNS_REQ_XET.XNS_REQ_EXECUTE, &tClose, ReqObj);
        }

        public int Req_MediaControl(RequestObj ReqObj)
        {
            MediaCtrl pCtrl = (MediaCtrl)ReqObj.m_lstData[0];
            xns_media_control_tag tCtrl = new xns_media_control_tag();
            // m_nAgentMID names the stream the control acts on.
            tCtrl.m_nMediaID = pCtrl.m_nAgentMID;
            tCtrl.m_nControl = (int)pCtrl.m_nControl;
            tCtrl.m_nSpeed = pCtrl.m_nSpeed;
            tCtrl.m_nTime = pCtrl.m_nTime;
            NVRUtil.OutputDebugString(3, this, String.Format("[REQ] DeviceCenter::Req_MediaControl() AMID[{0}],CTRL[{1}],SPEED[{2}],TIME[{3}]", new object[] { pCtrl.m_nAgentMID, pCtrl.m_nControl, pCtrl.m_nSpeed, pCtrl.m_nTime }));
            return XnsRequest(pCtrl.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tCtrl, ReqObj);
        }

        public int Res_MediaControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            // The request is answered only if it is still a REQ_MEDIA_CONTROL. Otherwise it has
            // been popped and is dropped with -1.
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.REQ_MEDIA_CONTROL))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                NVRUtil.OutputDebugString(3, this, String.Format("[RES] DeviceCenter::Res_MediaControl() SEQ[{0}],RES[{1}]", new object[] { pReqObj.m_nSeqID, pReqObj.m_nResCode }));
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        public int Req_MediaTalkControl(RequestObj ReqObj)
        {
            MediaTalkCtrl pTalk = (MediaTalkCtrl)ReqObj.m_lstData[0];
            xns_talk_tag tTalk = new xns_talk_tag();
            GetCnxIDOfUnit(pTalk.m_nUID, tTalk.m_aOID);
            // Only the camera's OID and the start flag are sent; m_btData is not used for talk
            // control.
            tTalk.m_bStart = (byte)(pTalk.m_bStart ? 1 : 0);
            return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_TALK_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
        }

        public int Req_MediaTalkSend(RequestObj ReqObj)
        {
            MediaTalkCtrl pTalk = (MediaTalkCtrl)ReqObj.m_lstData[0];
            xns_talk_tag tTalk = new xns_talk_tag();
            GetCnxIDOfUnit(pTalk.m_nUID, tTalk.m_aOID);
            // fixed pins m_btData only for the duration of the call, which is also the only time
            // the SDK may use the pointer. m_btData must not be null, because its Length is read.
            fixed (byte* pData = pTalk.m_btData)
            {
                tTalk.m_pData = pData;
                tTalk.m_nDataSize = pTalk.m_btData.Length;
                return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_TALK_SEND, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
            }
        }

        public int Req_MediaMultiTalkSend(RequestObj ReqObj)
        {
            MediaMultiTalkCtrl pTalk = (MediaMultiTalkCtrl)ReqObj.m_lstData[0];
            xns_multi_talk_tag tTalk = new xns_multi_talk_tag();
            // Ten bytes per camera: with three UIDs the array holds 30 bytes, camera i at offset i
            // * 10.
            byte[] aOIDs = new byte[pTalk.m_lstUID.Count * 10];
            fixed (byte* pOIDs = aOIDs, pData = pTalk.m_btData)
            {
                for (int i = 0; i < pTalk.m_lstUID.Count; i++)
                {
                    // A UID that is not known leaves its 10 bytes zero, because the new array
                    // starts zeroed.
                    GetCnxIDOfUnit(pTalk.m_lstUID[i], pOIDs + i * 10);
                }
                tTalk.m_nCount = pTalk.m_lstUID.Count;
                tTalk.m_pOIDs = pOIDs;
                tTalk.m_pData = pData;
                // Like the single talk send, m_btData must not be null, because its Length is
                // read.
                tTalk.m_nDataSize = pTalk.m_btData.Length;
                return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_MULTI_TALK_SEND, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
            }
        }

        public int Req_SetDigitalAutoTracking(RequestObj ReqObj)
        {
            // REQ_MEDIA_TALK_SEND's third branch comes here too
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_EXECUTE_TRACK;
            DigitalAutoTrackingCtrl pCtrl = (DigitalAutoTrackingCtrl)ReqObj.m_lstData[0];
            xns_digital_auto_tracking_tag tSet = new xns_digital_auto_tracking_tag();
            GetCnxIDOfUnit(pCtrl.m_nUID, tSet.m_aOID);
            tSet.m_bEnable = (byte)(pCtrl.m_bEnable ? 1 : 0);
            // Sent as a SET on the device connection m_nParentUID, with the camera's OID in the
            // struct.
            return XnsRequest(pCtrl.m_nParentUID, XNS_CMD.XNS_CMD_DIGITAL_AUTO_TRACKING, XNS_REQ_XET.XNS_REQ_SET, &tSet, ReqObj);
        }

        // the SDK frees its header and frame when the callback returns
        public int OnVideo(uint nMediaID, xns_video_header2_tag* pHeader)
        {
            // The header is copied into unmanaged memory, and its data pointer is cleared, because
            // the SDK's frame buffer is gone once this returns. The payload itself is copied into
            // a managed array by QueueMedia.
            MediaHeader BMO = new MediaHeader();
            BMO.m_pVideo = CopyHeader(pHeader);
            BMO.m_pVideo->m_pData = null;
            return QueueMedia(BMO, nMediaID, pHeader->m_pData, pHeader->m_nDataSize);
        }

        public int OnAudio(uint nMediaID, xns_audio_header2_tag* pHeader)
        {
            MediaHeader BMO = new MediaHeader();
            BMO.m_pAudio = CopyHeader(pHeader);
            BMO.m_pAudio->m_pData = null;
            return QueueMedia(BMO, nMediaID, pHeader->m_pData, pHeader->m_nDataSize);
        }

        public int OnMetaData(uint nMediaID, xns_metadata_header_tag* pHeader)
        {
            MediaHeader BMO = new MediaHeader();
            BMO.m_pMetaData = CopyHeader(pHeader);
            BMO.m_pMetaData->m_pData = null;
            return QueueMedia(BMO, nMediaID, pHeader->m_pData, pHeader->m_nDataSize);
        }

        /// <summary>
        /// Bitwise copy of one T into memory from AllocHGlobal; the caller owns the copy.
        /// </summary>
        private static T* CopyHeader<T>(T* pHeader) where T : unmanaged
        {
            T* pCopy = (T*)Marshal.AllocHGlobal(sizeof(T));
            *pCopy = *pHeader;
            return pCopy;
        }

        /// <summary>
        /// Copies nDataSize bytes from the SDK's buffer into a new array and enqueues the header
        /// under the queue's own lock. A size of 0 gives an empty array, and a negative size
        /// throws. It always returns 0 to the SDK.
        /// </summary>
        private int QueueMedia(MediaHeader BMO, uint nMediaID, byte* pData, int nDataSize)
        {
            BMO.m_nMID = nMediaID;
            BMO.m_btFrameData = new byte[nDataSize];
            Marshal.Copy((IntPtr)pData, BMO.m_btFrameData, 0, nDataSize);
            MediaCenter pMediaCenter = MediaCenter.GetInstance();
            Monitor.Enter(pMediaCenter.m_lstMediaObj);
            pMediaCenter.m_lstMediaObj.Enqueue(BMO);
            Monitor.Exit(pMediaCenter.m_lstMediaObj);
            return 0;
        }

        protected int Req_Search(RequestObj ReqObj, XNS_CMD nCmd)
        {
            // Only year, month and day are sent; the answer comes back in the same query struct
            // type.
            SearchTime pSearch = (SearchTime)ReqObj.m_lstData[0];
            xns_search_query_tag tQuery = new xns_search_query_tag();
            tQuery.m_nYear = pSearch.m_nYear;
            tQuery.m_nMonth = pSearch.m_nMonth;
            tQuery.m_nDay = pSearch.m_nDay;
            return XnsCtrlRequest(pSearch.m_nUID, nCmd, XNS_REQ_XET.XNS_REQ_GET, &tQuery, ReqObj);
        }

        protected int Req_CameraInfo(RequestObj ReqObj, XNS_CMD nCmd)
        {
            // The target struct is empty apart from the OID that XnsCtrlRequest copies into its
            // start.
            xns_taget_tag tTarget = new xns_taget_tag();
            return XnsCtrlRequest(((Unit)ReqObj.m_lstData[0]).m_nUID, nCmd, XNS_REQ_XET.XNS_REQ_GET, &tTarget, ReqObj);
        }

        public int Req_SearchCalendar(RequestObj ReqObj)
        {
            return Req_Search(ReqObj, XNS_CMD.XNS_CMD_SEARCH_CALENDAR);
        }

        public int Req_SearchTimeRecord(RequestObj ReqObj)
        {
            return Req_Search(ReqObj, XNS_CMD.XNS_CMD_SEARCH_TIMERECORD);
        }

        public int Req_SearchOverlapTrack(RequestObj ReqObj)
        {
            return Req_Search(ReqObj, XNS_CMD.XNS_CMD_SEARCH_OVERLAPTRACK);
        }

        public int Req_SearchAuthority(RequestObj ReqObj)
        {
            return Req_Search(ReqObj, XNS_CMD.XNS_CMD_SEARCH_AUTHORITY);
        }

        public int Req2_VideoInfo(RequestObj ReqObj)
        {
            return Req_CameraInfo(ReqObj, XNS_CMD.XNS_CMD_VIDEO_INFO);
        }

        public int Req_IVRuleInfo(RequestObj ReqObj)
        {
            return Req_CameraInfo(ReqObj, XNS_CMD.XNS_CMD_IV_RULE_INFO);
        }

        /// <summary>
        /// The record list is cleared first, so each answer replaces earlier results. With no
        /// result body the list stays empty, but the request is still answered with the SDK's error
        /// code.
        /// </summary>
        public int Res_SearchTimeRecord(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                return -1;
            }
            var pXnsRes = (xns_search_query_tag*)(pReq->m_unResBody.ptr);
            var pSearchTime = (SearchTime)(pReqObj.m_lstData[0]);
            pSearchTime.m_lstRecord.Clear();
            for (int n = 0; pXnsRes != null && n < pXnsRes->m_unResults.timerecords.m_nCount; n++)
            {
                // Records are read as a contiguous array from m_pRecords. Their times are seconds
                // from m_tTimeBase: a start of 3600 becomes one hour after it.
                xns_search_timerecord_tag* pRecord = pXnsRes->m_unResults.timerecords.m_pRecords + n;
                pSearchTime.m_lstRecord.Add(new TimeRecord { m_nTrackID = pRecord->m_nTrackID, m_tStart = m_tTimeBase.AddSeconds(pRecord->m_tStart), m_tEnd = m_tTimeBase.AddSeconds(pRecord->m_tEnd) });
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponse(pReqObj);
        }

        public int Res_SearchOverlapTrack(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                return -1;
            }
            var pXnsRes = (xns_search_query_tag*)(pReq->m_unResBody.ptr);
            var pSearchTime = (SearchTime)(pReqObj.m_lstData[0]);
            // Cleared first, as with the time records, so a missing body answers with an empty
            // track list.
            pSearchTime.m_lstTrack.Clear();
            for (int n = 0; pXnsRes != null && n < pXnsRes->m_unResults.tracks.m_nCount; n++)
            {
                pSearchTime.m_lstTrack.Add(pXnsRes->m_unResults.tracks.m_pTrackIDs[n]);
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponse(pReqObj);
        }

        public int Evt_VideoInfo(xns_event_tag* pEvent)
        {
            // The unit is found by the OID in the event body. An unknown OID gives -1, and no
            // event is raised.
            var pXnsEvent = (xns_video_info_tag*)(pEvent->m_unEvtBody.ptr);
            Unit pUnit = GetUnitWithOID(pXnsEvent->m_aOID);
            if (pUnit == null)
            {
                return -1;
            }
            var pInfo = new VideoInfo();
            // A null codec pointer becomes an empty string.
            NVRUtil.ConvertCharToString(pXnsEvent->m_strCodec, ref pInfo.m_strCodec);
            pInfo.m_nWidth = pXnsEvent->m_nWidth;
            pInfo.m_nHeight = pXnsEvent->m_nHeight;
            pInfo.m_nFrameRate = pXnsEvent->m_nFrameRate;
            var pMyEvent = new EventObj();
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_VIDEO_INFO;
            pMyEvent.m_nUID = pUnit.m_nUID;
            pMyEvent.m_lstData.Add(pInfo);
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        public int Evt_IVRuleInfo(xns_event_tag* pEvent)
        {
            var pXnsEvent = (xns_iv_rule_info_tag*)(pEvent->m_unEvtBody.ptr);
            Unit pUnit = GetUnitWithOID(pXnsEvent->m_aOID);
            if (pUnit == null)
            {
                return -1;
            }
            var pMyEvent = new EventObj();
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_IV_RULE_INFO;
            pMyEvent.m_nUID = pUnit.m_nUID;
            // One IVRule is added per rule in the SDK array; a count of 0 still raises the event,
            // with no data.
            for (int n = 0; n < pXnsEvent->m_nCount; n++)
            {
                var pRule = new IVRule { m_nIndex = pXnsEvent->m_pRules[n].m_nIndex, m_bEnable = pXnsEvent->m_pRules[n].m_bEnable != 0 };
                NVRUtil.ConvertCharToString(pXnsEvent->m_pRules[n].m_strName, ref pRule.m_strName);
                pMyEvent.m_lstData.Add(pRule);
            }
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        // the UID of the device whose connection reaches the unit nUID, and the unit's OID into pOID
        public uint GetCnxIDOfUnit(uint nUID, byte* pOID)
        {
            // An unknown UID returns 0 and leaves pOID untouched.
            Unit pUnit = GetUnitWithUID(nUID);
            if (pUnit == null)
            {
                return 0;
            }
            // pOID must have room for 10 bytes. The OID is the unit's own, copied before the walk
            // up the parents.
            Marshal.Copy(pUnit.m_byteOID, 0, (IntPtr)pOID, 10);
            // Climbs parents until a unit whose type is exactly Device is found. For camera UID 2
            // with parent 1, a Device, the result is 1. A parent that is not found ends the walk
            // with 0, and the OID is already copied by then.
            while (pUnit != null && pUnit.GetType() != typeof(Device))
            {
                pUnit = GetUnitWithUID(pUnit.m_nParentPID);
            }
            return (pUnit == null) ? 0 : pUnit.m_nUID;
        }

        public int Req_PtzControl(RequestObj ReqObj)
        {
            var pCtrl = (PtzCtrl)(ReqObj.m_lstData[0]);
            xns_ptz_control_tag tCtrl = new xns_ptz_control_tag();
            tCtrl.m_nCommand = (int)pCtrl.m_nCommand;
            tCtrl.m_nPan = pCtrl.m_nPan;
            tCtrl.m_nTilt = pCtrl.m_nTilt;
            tCtrl.m_nZoom = pCtrl.m_nZoom;
            tCtrl.m_nIndex = (int)pCtrl.m_nIndex;
            // The preset name is cut to 31 characters plus NUL.
            StrCopy(pCtrl.m_strName, tCtrl.m_strName, 32);
            return XnsCtrlRequest(pCtrl.m_nUID, XNS_CMD.XNS_CMD_PTZ_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tCtrl, ReqObj);
        }

        protected int Req_PtzPos(RequestObj ReqObj, XNS_CMD nCmd, XNS_REQ_XET nReqType)
        {
            var pPos = (PtzPos)(ReqObj.m_lstData[0]);
            xns_ptz_position_tag tPos = new xns_ptz_position_tag();
            tPos.m_nPan = pPos.m_nPan;
            tPos.m_nTilt = pPos.m_nTilt;
            tPos.m_nZoom = pPos.m_nZoom;
            tPos.m_nSpeed = pPos.m_nSpeed;
            // Get and set share the same body: for a get the caller's values go out and the
            // answer's come back.
            return XnsCtrlRequest(pPos.m_nUID, nCmd, nReqType, &tPos, ReqObj);
        }

        protected int Req_PtzPosNormalize(RequestObj ReqObj, XNS_CMD nCmd, XNS_REQ_XET nReqType)
        {
            var pPos = (PtzPosNormalize)(ReqObj.m_lstData[0]);
            xns_ptz_position_normalize_tag tPos = new xns_ptz_position_normalize_tag();
            tPos.m_nPan = pPos.m_nPan;
            tPos.m_nTilt = pPos.m_nTilt;
            tPos.m_nZoom = pPos.m_nZoom;
            tPos.m_nSpeed = pPos.m_nSpeed;
            return XnsCtrlRequest(pPos.m_nUID, nCmd, nReqType, &tPos, ReqObj);
        }

        public int Req_PtzGetPos(RequestObj ReqObj)
        {
            return Req_PtzPos(ReqObj, XNS_CMD.XNS_CMD_PTZ_GET_POSITION, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_PtzSetPos(RequestObj ReqObj)
        {
            return Req_PtzPos(ReqObj, XNS_CMD.XNS_CMD_PTZ_SET_POSITION, XNS_REQ_XET.XNS_REQ_SET);
        }

        public int Req_PtzGetPosSpeed(RequestObj ReqObj)
        {
            return Req_PtzPos(ReqObj, XNS_CMD.XNS_CMD_PTZ_GET_POSITION_SPEED, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_PtzSetPosSpeed(RequestObj ReqObj)
        {
            return Req_PtzPos(ReqObj, XNS_CMD.XNS_CMD_PTZ_SET_POSITION_SPEED, XNS_REQ_XET.XNS_REQ_SET);
        }

        public int Req_PtzGetPosNormalize(RequestObj ReqObj)
        {
            return Req_PtzPosNormalize(ReqObj, XNS_CMD.XNS_CMD_PTZ_GET_POSITION_NORMALIZE, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_PtzSetPosNormalize(RequestObj ReqObj)
        {
            return Req_PtzPosNormalize(ReqObj, XNS_CMD.XNS_CMD_PTZ_SET_POSITION_NORMALIZE, XNS_REQ_XET.XNS_REQ_SET);
        }

        public int Req_PtzImageGet(RequestObj ReqObj)
        {
            var pImage = (PtzImage)(ReqObj.m_lstData[0]);
            xns_ptz_image_tag tImage = new xns_ptz_image_tag();
            // Get and set both come here; only REQ_PTZIMAGE_SET is sent as a SET.
            XNS_REQ_XET nReqType = (ReqObj.m_nCommand == REQ_TYPE.REQ_PTZIMAGE_SET) ? XNS_REQ_XET.XNS_REQ_SET : XNS_REQ_XET.XNS_REQ_GET;
            tImage.m_nFlip = pImage.m_nFlip;
            tImage.m_nDigitalZoom = pImage.m_nDigitalZoom;
            return XnsCtrlRequest(pImage.m_nUID, XNS_CMD.XNS_CMD_PTZIMAGE, nReqType, &tImage, ReqObj);
        }

        public int Res_PtzImage(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            PtzImage pImage;
            xns_ptz_image_tag* pXnsImage;

            pXnsImage = (xns_ptz_image_tag*)(pReq->m_unResBody.ptr);
            // The request is answered only when it is still a PTZ image get or set. The flip and
            // zoom values are copied only when the SDK returned a body.
            if ((pReqObj != null) && ((pReqObj.m_nCommand == REQ_TYPE.REQ_PTZIMAGE_GET) || (pReqObj.m_nCommand == REQ_TYPE.REQ_PTZIMAGE_SET)))
            {
                pImage = (PtzImage)(pReqObj.m_lstData[0]);
                if (pXnsImage != null)
                {
                    pImage.m_nFlip = pXnsImage->m_nFlip;
                    pImage.m_nDigitalZoom = pXnsImage->m_nDigitalZoom;
                }
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        // ReqObj.m_nParam: the status the alarm out takes
        public int Req_AlarmOut(RequestObj ReqObj)
        {
            xns_alarm_out_tag tAlarmOut = new xns_alarm_out_tag();
            tAlarmOut.m_nStatus = ReqObj.m_nParam;
            return XnsCtrlRequest(((Unit)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_ALARM_OUT, XNS_REQ_XET.XNS_REQ_SET, &tAlarmOut, ReqObj);
        }

        public int Req_AlarmOutSetup(RequestObj ReqObj)
        {
            xns_alarm_out_tag tAlarmOut = new xns_alarm_out_tag();
            // For the setup request, m_nParam is sent as the alarm out's duration.
            tAlarmOut.m_nDuration = ReqObj.m_nParam;
            return XnsCtrlRequest(((Unit)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_ALARM_OUT_SETUP, XNS_REQ_XET.XNS_REQ_SET, &tAlarmOut, ReqObj);
        }

        public int Req_RestartDevicePower(RequestObj ReqObj)
        {
            xns_taget_tag tTarget = new xns_taget_tag();
            // m_lstData[0] must be a Device, so the cast fails for any other unit.
            return XnsCtrlRequest(((Device)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_RESTART_POWER, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTarget, ReqObj);
        }

        public int Req_SwUpload(RequestObj ReqObj)
        {
            SwUpload pUpload = (SwUpload)ReqObj.m_lstData[0];
            return Req_Transfer(pUpload.m_nUID, pUpload.m_strFilePath, XNS_CMD.XNS_CMD_SW_UPLOAD, XNS_REQ_XET.XNS_REQ_EXECUTE, ReqObj);
        }

        public int Req_ConfigImport(RequestObj ReqObj)
        {
            CfgImport pImport = (CfgImport)ReqObj.m_lstData[0];
            return Req_Transfer(pImport.m_nUID, pImport.m_strFilePath, XNS_CMD.XNS_CMD_CFG_IMPORT, XNS_REQ_XET.XNS_REQ_SET, ReqObj);
        }

        public int Req_ConfigExport(RequestObj ReqObj)
        {
            CfgExport pExport = (CfgExport)ReqObj.m_lstData[0];
            return Req_Transfer(pExport.m_nUID, pExport.m_strFilePath, XNS_CMD.XNS_CMD_CFG_EXPORT, XNS_REQ_XET.XNS_REQ_GET, ReqObj);
        }

        private int Req_Transfer(uint nUID, string strFilePath, XNS_CMD nCmd, XNS_REQ_XET nReqType, RequestObj ReqObj)
        {
            xns_cfg_import tTransfer = new xns_cfg_import();
            // Upload, import and export all use the import struct. The path is cut to 259
            // characters plus NUL.
            StrCopy(strFilePath, tTransfer.m_strFilePath, 260);
            return XnsCtrlRequest(nUID, nCmd, nReqType, &tTransfer, ReqObj);
        }

        public int Req_GetExternalControlInfo(RequestObj ReqObj)
        {
            xns_taget_tag tTarget = new xns_taget_tag();
            return XnsCtrlRequest(((ExternalControlList)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_EXTERNAL_CONTROL_LIST, XNS_REQ_XET.XNS_REQ_GET, &tTarget, ReqObj);
        }

        public int Req_ExternalControl(RequestObj ReqObj)
        {
            ExternalControlUnit pCtrl = (ExternalControlUnit)ReqObj.m_lstData[0];
            xns_external_control_unit tCtrl = new xns_external_control_unit();
            tCtrl.m_nIndex = pCtrl.m_nIndex;
            tCtrl.m_nStatus = (int)pCtrl.m_nStatus;
            tCtrl.m_nTypeEx = (int)pCtrl.m_nType;
            // The control name is cut to 55 characters plus NUL.
            StrCopy(pCtrl.m_strName, tCtrl.m_strName, 56);
            return XnsCtrlRequest(pCtrl.m_nUID, XNS_CMD.XNS_CMD_EXTERNAL_CONTROL, XNS_REQ_XET.XNS_REQ_SET, &tCtrl, ReqObj);
        }

        public int Req_TimeSyncGet(RequestObj ReqObj)
        {
            TimeSync pTimeSync = (TimeSync)ReqObj.m_lstData[0];
            xns_timesync_tag tTime = new xns_timesync_tag();
            XNS_REQ_XET nReqType = XNS_REQ_XET.XNS_REQ_GET;
            // Only eUDEV_TIMESYNC_SET sends a time. It is converted to seconds from m_tTimeBase,
            // so a time one day after the base is sent as 86400.
            if (ReqObj.m_nCommand == REQ_TYPE.eUDEV_TIMESYNC_SET)
            {
                tTime.m_nTime = (uint)(pTimeSync.m_tTime - m_tTimeBase).TotalSeconds;
                nReqType = XNS_REQ_XET.XNS_REQ_SET;
            }
            return XnsCtrlRequest(pTimeSync.m_nUID, XNS_CMD.XNS_CMD_TIMESYNC, nReqType, &tTime, ReqObj);
        }

        public int Req_DayNight_Get(RequestObj ReqObj)
        {
            xns_day_night_tag tDayNight = new xns_day_night_tag();
            return XnsCtrlRequest(((DayNight)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_DAY_NIGHT_GET, XNS_REQ_XET.XNS_REQ_GET, &tDayNight, ReqObj);
        }

        public int Req_DayNight_Set(RequestObj ReqObj)
        {
            DayNight pDayNight = (DayNight)ReqObj.m_lstData[0];
            xns_day_night_tag tDayNight = new xns_day_night_tag();
            tDayNight.m_nMode = pDayNight.m_nMode;
            return XnsCtrlRequest(pDayNight.m_nUID, XNS_CMD.XNS_CMD_DAY_NIGHT_SET, XNS_REQ_XET.XNS_REQ_SET, &tDayNight, ReqObj);
        }

        // a download cancel is never answered by the device: Proc_ResDataTimeOut answers it after 40 s
        public int Req_DeviceControl(RequestObj ReqObj)
        {
            xns_taget_tag tTarget = new xns_taget_tag();
            // Only the download cancel is sent to the device.
            switch (ReqObj.m_nSubCommand)
            {
            case SUB_REQ_TYPE.eUDEV_DOWNLOAD_CANCEL:
                return XnsCtrlRequest(((Device)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_DOWNLOAD_CANCEL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTarget, ReqObj);
            default:
                // Any other sub-command is answered at once with ReqObj as it came in and returns
                // -1, without reaching the SDK.
                MediaMan.GetInstance().OnResponse(ReqObj);
                return -1;
            }
        }

        public int Res_TimeSync(xns_request_tag* pReq)
        {
            // SET answers go to Res_TimeSyncSet. This path handles only gets, and it answers only
            // when the request is still REQ_TIMESYNC_GET.
            if (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET)
            {
                return Res_TimeSyncSet(pReq);
            }
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.REQ_TIMESYNC_GET))
            {
                if (pReq->m_unResBody.ptr != null)
                {
                    ((TimeSync)pReqObj.m_lstData[0]).m_tTime = m_tTimeBase.AddSeconds(((xns_timesync_tag*)pReq->m_unResBody.ptr)->m_nTime);
                }
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        public int Evt_DeviceEvent(xns_event_tag* pEvent)
        {
            return Evt_UnitEvent(pEvent, EVENT_TYPE.DEVICE_EVENT);
        }

        public int Evt_MediaEvent(xns_event_tag* pEvent)
        {
            return Evt_UnitEvent(pEvent, EVENT_TYPE.MEDIA_EVENT);
        }

        private int Evt_UnitEvent(xns_event_tag* pEvent, EVENT_TYPE nCommand)
        {
            var pMyEvent = new EventObj();
            var pXnsEvent = (xns_device_event_tag*)(pEvent->m_unEvtBody.ptr);
            // The unit's OID is read 12 bytes into the event body; an unknown OID gives -1 and no
            // event.
            Unit pUnit = GetUnitWithOID((byte*)pXnsEvent + 12);
            if (pUnit == null)
            {
                return -1;
            }
            pMyEvent.m_nUID = pUnit.m_nUID;
            pMyEvent.m_nCommand = nCommand;
            // The SDK's event type is passed on in m_nParam.
            pMyEvent.m_nParam = pXnsEvent->m_nEventType;
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        protected int Req_ImageEnhancement(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pImage = (ImageEnhancement)(ReqObj.m_lstData[0]);
            xns_image_enhancement_tag tImage = new xns_image_enhancement_tag();
            tImage.m_nContrast = pImage.m_nContrast;
            tImage.m_nSharpness = pImage.m_nSharpness;
            // Options, get and set share this body; only contrast and sharpness are sent, and the
            // answer adds the level range.
            return XnsCtrlRequest(pImage.m_nUID, XNS_CMD.XNS_CMD_IMAGE_ENHANCEMENT, nReqType, &tImage, ReqObj);
        }

        public int Req_ImageEnhancementOptions(RequestObj ReqObj)
        {
            return Req_ImageEnhancement(ReqObj, XNS_REQ_XET.XNS_REQ_OPTIONS);
        }

        public int Req_ImageEnhancementGet(RequestObj ReqObj)
        {
            return Req_ImageEnhancement(ReqObj, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_ImageEnhancementSet(RequestObj ReqObj)
        {
            return Req_ImageEnhancement(ReqObj, XNS_REQ_XET.XNS_REQ_SET);
        }

        protected int Req_ImageCamera(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pImage = (ImageCamera)(ReqObj.m_lstData[0]);
            xns_image_camera_tag tImage = new xns_image_camera_tag();
            tImage.m_nWhiteBalance = pImage.m_nWhiteBalance;
            tImage.m_nShutter = pImage.m_nShutter;
            return XnsCtrlRequest(pImage.m_nUID, XNS_CMD.XNS_CMD_IMAGE_CAMERA, nReqType, &tImage, ReqObj);
        }

        public int Req_ImageCameraOptions(RequestObj ReqObj)
        {
            return Req_ImageCamera(ReqObj, XNS_REQ_XET.XNS_REQ_OPTIONS);
        }

        public int Req_ImageCameraGet(RequestObj ReqObj)
        {
            return Req_ImageCamera(ReqObj, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_ImageCameraSet(RequestObj ReqObj)
        {
            return Req_ImageCamera(ReqObj, XNS_REQ_XET.XNS_REQ_SET);
        }

        protected int Req_Autotracking(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pTracking = (Autotracking)(ReqObj.m_lstData[0]);
            xns_autotracking_tag tTracking = new xns_autotracking_tag();
            tTracking.m_nEnable = pTracking.m_nEnable;
            tTracking.m_nSensitivity = pTracking.m_nSensitivity;
            return XnsCtrlRequest(pTracking.m_nUID, XNS_CMD.XNS_CMD_AUTOTRACKING, nReqType, &tTracking, ReqObj);
        }

        public int Req_AutotrackingOptions(RequestObj ReqObj)
        {
            return Req_Autotracking(ReqObj, XNS_REQ_XET.XNS_REQ_OPTIONS);
        }

        public int Req_AutotrackingGet(RequestObj ReqObj)
        {
            return Req_Autotracking(ReqObj, XNS_REQ_XET.XNS_REQ_GET);
        }

        public int Req_AutotrackingSet(RequestObj ReqObj)
        {
            return Req_Autotracking(ReqObj, XNS_REQ_XET.XNS_REQ_SET);
        }

        public int Req_AutotrackingControl(RequestObj ReqObj)
        {
            var pTracking = (Autotracking)(ReqObj.m_lstData[0]);
            xns_autotracking_control_tag tControl = new xns_autotracking_control_tag();
            tControl.m_nControl = pTracking.m_nControl;
            return XnsCtrlRequest(pTracking.m_nUID, XNS_CMD.XNS_CMD_AUTOTRACKING_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tControl, ReqObj);
        }

        protected int Req_ImageFocus(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pFocus = (ImageFocus)(ReqObj.m_lstData[0]);
            xns_image_focus_tag tFocus = new xns_image_focus_tag();
            tFocus.m_nMode = pFocus.m_nMode;
            tFocus.m_nPosition = pFocus.m_nPosition;
            return XnsCtrlRequest(pFocus.m_nUID, XNS_CMD.XNS_CMD_IMAGE_FOCUS, nReqType, &tFocus, ReqObj);
        }

        public int Req_ImageFocusOptions(RequestObj ReqObj)
        {
            return Req_ImageFocus(ReqObj, XNS_REQ_XET.XNS_REQ_OPTIONS);
        }

        public int Req_ImageFocusControl(RequestObj ReqObj)
        {
            return Req_ImageFocus(ReqObj, XNS_REQ_XET.XNS_REQ_EXECUTE);
        }

        public int Req_Defog(RequestObj ReqObj)
        {
            var pCtrl = (DefogCtrl)(ReqObj.m_lstData[0]);
            xns_defog_tag tDefog = new xns_defog_tag();
            tDefog.m_nMode = (int)pCtrl.m_nMode;
            tDefog.m_nLevel = (int)pCtrl.m_nLevel;
            return XnsCtrlRequest(pCtrl.m_nUID, XNS_CMD.XNS_CMD_DEFOG, pCtrl.m_bGet ? XNS_REQ_XET.XNS_REQ_GET : XNS_REQ_XET.XNS_REQ_SET, &tDefog, ReqObj);
        }

        public int Res_ImageEnhancement(xns_request_tag* pReq)
        {
            // SET answers go to the set handler; GET and OPTIONS both go to the get handler, which
            // copies the range fields as well.
            return (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET) ? Res_ImageEnhancementSet(pReq) : Res_ImageEnhancementGet(pReq);
        }

        public int Res_ImageEnhancementGet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_image_enhancement_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageEnhancementGet() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pImage = (ImageEnhancement)(pReqObj.m_lstData[0]);
                pImage.m_nContrast = pXnsRes->m_nContrast;
                pImage.m_nSharpness = pXnsRes->m_nSharpness;
                pImage.m_nLevelMin = pXnsRes->m_nLevelMin;
                pImage.m_nLevelMax = pXnsRes->m_nLevelMax;
            }
            // The error code is set even when no body came back, so the caller sees the failure
            // with its data unchanged.
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_ImageCamera(xns_request_tag* pReq)
        {
            // As for enhancement: SET has its own handler, and GET and OPTIONS share the get
            // handler, which also fills the modes and shutter range.
            return (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET) ? Res_ImageCameraSet(pReq) : Res_ImageCameraGet(pReq);
        }

        public int Res_ImageCameraGet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_image_camera_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageCameraGet() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pImage = (ImageCamera)(pReqObj.m_lstData[0]);
                pImage.m_nWhiteBalance = pXnsRes->m_nWhiteBalance;
                pImage.m_nShutter = pXnsRes->m_nShutter;
                pImage.m_nWhiteBalanceModes = pXnsRes->m_nWhiteBalanceModes;
                pImage.m_nShutterMin = pXnsRes->m_nShutterMin;
                pImage.m_nShutterMax = pXnsRes->m_nShutterMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_Autotracking(xns_request_tag* pReq)
        {
            // SET goes to its own handler; GET and OPTIONS both fill the level and the sensitivity
            // range.
            return (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET) ? Res_AutotrackingSet(pReq) : Res_AutotrackingGet(pReq);
        }

        public int Res_AutotrackingGet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_autotracking_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_AutotrackingGet() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pTracking = (Autotracking)(pReqObj.m_lstData[0]);
                pTracking.m_nEnable = pXnsRes->m_nEnable;
                pTracking.m_nSensitivity = pXnsRes->m_nSensitivity;
                pTracking.m_nSensitivityMin = pXnsRes->m_nSensitivityMin;
                pTracking.m_nSensitivityMax = pXnsRes->m_nSensitivityMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_ImageFocus(xns_request_tag* pReq)
        {
            // Focus has no get or set: OPTIONS answers go to the options handler and everything
            // else, such as EXECUTE, to the control handler.
            return (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_OPTIONS) ? Res_ImageFocusOptions(pReq) : Res_ImageFocusControl(pReq);
        }

        public int Res_ImageFocusOptions(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_image_focus_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageFocusOptions() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pFocus = (ImageFocus)(pReqObj.m_lstData[0]);
                // An options answer fills only the modes and the position range; the mode and
                // position stay as the caller sent them.
                pFocus.m_nModes = pXnsRes->m_nModes;
                pFocus.m_nPositionMin = pXnsRes->m_nPositionMin;
                pFocus.m_nPositionMax = pXnsRes->m_nPositionMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }
    }
}
