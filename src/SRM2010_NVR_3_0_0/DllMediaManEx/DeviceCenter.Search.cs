using System;
using System.Runtime.InteropServices;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;

    unsafe partial class DeviceCenter
    {
        // a search of the SearchTime's camera (its OID) on its device's connection
        protected int Req_Search(RequestObj ReqObj, XNS_CMD nCmd)
        {
            SearchTime pSearch = (SearchTime)ReqObj.m_lstData[0];
            Unit pCamera = GetUnitWithUID(pSearch.m_nUID);
            xns_search_query_tag tQuery = new xns_search_query_tag();
            Marshal.Copy(pCamera.m_byteOID, 0, (IntPtr)tQuery.m_aOID, 10);
            tQuery.m_nYear = pSearch.m_nYear;
            tQuery.m_nMonth = pSearch.m_nMonth;
            tQuery.m_nDay = pSearch.m_nDay;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_Search() CMD[{0}] UID[{1}] {2}-{3}-{4}", new object[] { ReqObj.m_nCommand, pSearch.m_nUID, pSearch.m_nYear, pSearch.m_nMonth, pSearch.m_nDay }));
            return XnsRequest(pCamera.m_nParentPID, nCmd, XNS_REQ_XET.XNS_REQ_GET, &tQuery, ReqObj);
        }

        // a request for the unit's camera(s) (a camera, or a device's cameras); the data comes as events
        protected int Req_CameraInfo(RequestObj ReqObj, XNS_CMD nCmd)
        {
            Unit pUnit = (Unit)ReqObj.m_lstData[0];
            xns_taget_tag tTarget = new xns_taget_tag();
            Marshal.Copy(pUnit.m_byteOID, 0, (IntPtr)tTarget.m_aOID, 10);
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_CameraInfo() CMD[{0}] UID[{1}]", new object[] { nCmd, pUnit.m_nUID }));
            return XnsRequest((pUnit.GetType() == typeof(Device)) ? pUnit.m_nUID : pUnit.m_nParentPID, nCmd, XNS_REQ_XET.XNS_REQ_GET, &tTarget, ReqObj);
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

        // answered by its result alone: CMD_OK when the device's user may search the camera
        public int Req_SearchAuthority(RequestObj ReqObj)
        {
            return Req_Search(ReqObj, XNS_CMD.XNS_CMD_SEARCH_AUTHORITY);
        }

        // GET_OBJECT/UPDATE_OBJECT with XNAS_VIDEO_INFO; each camera's info comes as event 110
        public int Req2_VideoInfo(RequestObj ReqObj)
        {
            return Req_CameraInfo(ReqObj, XNS_CMD.XNS_CMD_VIDEO_INFO);
        }

        // each camera's IV rules come as event 111
        public int Req_IVRuleInfo(RequestObj ReqObj)
        {
            return Req_CameraInfo(ReqObj, XNS_CMD.XNS_CMD_IV_RULE_INFO);
        }

        public int Res_SearchTimeRecord(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                return -1;
            }
            var pXnsRes = (xns_search_query_tag*)(pReq->m_unResBody.ptr);
            var pSearchTime = (SearchTime)(pReqObj.m_lstData[0]);
            for (int n = 0; n < pXnsRes->m_unResults.timerecords.m_nCount; n++)
            {
                xns_search_timerecord_tag* pRecord = pXnsRes->m_unResults.timerecords.m_pRecords + n;
                pSearchTime.m_lstRecord.Add(new TimeRecord { m_nTrackID = pRecord->m_nTrackID, m_tStart = new DateTime(1970, 1, 1).AddSeconds(pRecord->m_tStart), m_tEnd = new DateTime(1970, 1, 1).AddSeconds(pRecord->m_tEnd) });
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
            for (int n = 0; n < pXnsRes->m_unResults.tracks.m_nCount; n++)
            {
                pSearchTime.m_lstTrack.Add(pXnsRes->m_unResults.tracks.m_pTrackIDs[n]);
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponse(pReqObj);
        }

        public int Evt_VideoInfo(xns_event_tag* pEvent)
        {
            var pXnsEvent = (xns_video_info_tag*)(pEvent->m_unEvtBody.ptr);
            Unit pUnit = GetUnitWithOID2(pXnsEvent->m_aOID);
            if (pUnit == null)
            {
                return -1;
            }
            var pInfo = new VideoInfo();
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
            Unit pUnit = GetUnitWithOID2(pXnsEvent->m_aOID);
            if (pUnit == null)
            {
                return -1;
            }
            var pMyEvent = new EventObj();
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_IV_RULE_INFO;
            pMyEvent.m_nUID = pUnit.m_nUID;
            for (int n = 0; n < pXnsEvent->m_nCount; n++)
            {
                var pRule = new IVRule { m_nIndex = pXnsEvent->m_pRules[n].m_nIndex, m_bEnable = pXnsEvent->m_pRules[n].m_bEnable != 0 };
                NVRUtil.ConvertCharToString(pXnsEvent->m_pRules[n].m_strName, ref pRule.m_strName);
                pMyEvent.m_lstData.Add(pRule);
            }
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }
    }
}
