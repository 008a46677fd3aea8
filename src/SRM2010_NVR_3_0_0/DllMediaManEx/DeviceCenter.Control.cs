using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;

    // device control and the device's events: alarm out, restart, firmware upload, config
    // import/export, external controls, time sync, day/night, download cancel
    unsafe partial class DeviceCenter
    {
        private static readonly DateTime m_tTimeBase = new DateTime(1970, 1, 1);

        // sends a request for the unit nUID to the device whose session holds it, with the unit's
        // OID at the start of pBody (a unit no session holds has no connection: the SDK refuses it)
        public int XnsCtrlRequest(uint nUID, XNS_CMD nCmd, XNS_REQ_XET nReqType, void* pBody, RequestObj ReqObj)
        {
            uint nCnxID = 0;
            Monitor.Enter(m_lstDevice);
            foreach (DeviceSession pXnsSess in m_lstDevice)
            {
                Unit pUnit = pXnsSess.GetObject(nUID);
                if (pUnit != null)
                {
                    Marshal.Copy(pUnit.m_byteOID, 0, (IntPtr)pBody, 10);
                    nCnxID = pXnsSess.m_nUID;
                    break;
                }
            }
            Monitor.Exit(m_lstDevice);
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::XnsCtrlRequest() CMD[{0}] UID[{1}] XNS_CMD[{2}]", new object[] { ReqObj.m_nCommand, nUID, nCmd }));
            return XnsRequest(nCnxID, nCmd, nReqType, pBody, ReqObj);
        }

        // ReqObj.m_nParam: the status the alarm out takes
        public int Req_AlarmOut(RequestObj ReqObj)
        {
            xns_alarm_out_tag tAlarmOut = new xns_alarm_out_tag();
            tAlarmOut.m_nStatus = ReqObj.m_nParam;
            return XnsCtrlRequest(((Unit)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_ALARM_OUT, XNS_REQ_XET.XNS_REQ_SET, &tAlarmOut, ReqObj);
        }

        // ReqObj.m_nParam: the seconds the alarm out stays on once switched on (0: until switched off)
        public int Req_AlarmOutSetup(RequestObj ReqObj)
        {
            xns_alarm_out_tag tAlarmOut = new xns_alarm_out_tag();
            tAlarmOut.m_nDuration = ReqObj.m_nParam;
            return XnsCtrlRequest(((Unit)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_ALARM_OUT_SETUP, XNS_REQ_XET.XNS_REQ_SET, &tAlarmOut, ReqObj);
        }

        public int Req_RestartDevicePower(RequestObj ReqObj)
        {
            xns_taget_tag tTarget = new xns_taget_tag();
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
            StrCopy(pCtrl.m_strName, tCtrl.m_strName, 56);
            return XnsCtrlRequest(pCtrl.m_nUID, XNS_CMD.XNS_CMD_EXTERNAL_CONTROL, XNS_REQ_XET.XNS_REQ_SET, &tCtrl, ReqObj);
        }

        // REQ_TIMESYNC_GET and REQ_TIMESYNC_SET (eUDEV_TIMESYNC_SET)
        public int Req_TimeSyncGet(RequestObj ReqObj)
        {
            TimeSync pTimeSync = (TimeSync)ReqObj.m_lstData[0];
            xns_timesync_tag tTime = new xns_timesync_tag();
            XNS_REQ_XET nReqType = XNS_REQ_XET.XNS_REQ_GET;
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

        // REQ_DEVICE_CONTROL (eUDEV_CONTROL) with a Device, from Req_DeviceConnect; a download
        // cancel is never answered by the device: Proc_ResDataTimeOut answers it after 40 s
        public int Req_DeviceControl(RequestObj ReqObj)
        {
            xns_taget_tag tTarget = new xns_taget_tag();
            switch (ReqObj.m_nSubCommand)
            {
            case SUB_REQ_TYPE.eUDEV_DOWNLOAD_CANCEL:
                return XnsCtrlRequest(((Device)ReqObj.m_lstData[0]).m_nUID, XNS_CMD.XNS_CMD_DOWNLOAD_CANCEL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTarget, ReqObj);
            default:
                MediaMan.GetInstance().OnResponse(ReqObj);
                return -1;
            }
        }

        // answers with XNSE_DATA_NOT_EXIST97 are progress: the request stays, the host gets a copy
        public int Res_SwUpload(xns_request_tag* pReq)
        {
            RequestObj pReqObj;
            bool bProgress = (pReq->m_xnserr == (int)XNSError.XNSE_DATA_NOT_EXIST97);
            pReqObj = bProgress ? PeekXnsResData(pReq->m_nXnsSeqID) : PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.REQ_SW_UPLOAD))
            {
                ((SwUpload)pReqObj.m_lstData[0]).m_nProgress = (uint)((xns_cfg_import*)pReq->m_unResBody.ptr)->m_nProgress;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(bProgress ? pReqObj.Copy() : pReqObj);
            }
            return -1;
        }

        // a get carries the device clock to the host; a set is answered by Res_TimeSyncSet
        public int Res_TimeSync(xns_request_tag* pReq)
        {
            if (pReq->m_nReqType == (int)XNS_REQ_XET.XNS_REQ_SET)
            {
                return Res_TimeSyncSet(pReq);
            }
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.REQ_TIMESYNC_GET))
            {
                ((TimeSync)pReqObj.m_lstData[0]).m_tTime = m_tTimeBase.AddSeconds(((xns_timesync_tag*)pReq->m_unResBody.ptr)->m_nTime);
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

        // the event of the unit at +12 of xns_device_event_tag, with its event type
        private int Evt_UnitEvent(xns_event_tag* pEvent, EVENT_TYPE nCommand)
        {
            var pMyEvent = new EventObj();
            var pXnsEvent = (xns_device_event_tag*)(pEvent->m_unEvtBody.ptr);
            Unit pUnit = GetUnitWithOID2((byte*)pXnsEvent + 12);
            if (pUnit == null)
            {
                return -1;
            }
            pMyEvent.m_nUID = pUnit.m_nUID;
            pMyEvent.m_nCommand = nCommand;
            pMyEvent.m_nParam = pXnsEvent->m_nEventType;
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }
    }
}
