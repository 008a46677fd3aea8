namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;

    unsafe partial class DeviceCenter
    {
        // options, get and set of a camera's image settings: one XNS command a family, the
        // request type telling which

        protected int Req_ImageEnhancement(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pImage = (ImageEnhancement)(ReqObj.m_lstData[0]);
            xns_image_enhancement_tag tImage = new xns_image_enhancement_tag();
            uint nCnxID = GetCnxIDOfUnit(pImage.m_nUID, tImage.m_aOID);
            tImage.m_nContrast = pImage.m_nContrast;
            tImage.m_nSharpness = pImage.m_nSharpness;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_ImageEnhancement() UID[{0}] {1}", new object[] { pImage.m_nUID, nReqType }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_IMAGE_ENHANCEMENT, nReqType, &tImage, ReqObj);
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
            uint nCnxID = GetCnxIDOfUnit(pImage.m_nUID, tImage.m_aOID);
            tImage.m_nWhiteBalance = pImage.m_nWhiteBalance;
            tImage.m_nShutter = pImage.m_nShutter;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_ImageCamera() UID[{0}] {1}", new object[] { pImage.m_nUID, nReqType }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_IMAGE_CAMERA, nReqType, &tImage, ReqObj);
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
            uint nCnxID = GetCnxIDOfUnit(pTracking.m_nUID, tTracking.m_aOID);
            tTracking.m_nEnable = pTracking.m_nEnable;
            tTracking.m_nSensitivity = pTracking.m_nSensitivity;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_Autotracking() UID[{0}] {1}", new object[] { pTracking.m_nUID, nReqType }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_AUTOTRACKING, nReqType, &tTracking, ReqObj);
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
            uint nCnxID = GetCnxIDOfUnit(pTracking.m_nUID, tControl.m_aOID);
            tControl.m_nControl = pTracking.m_nControl;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_AutotrackingControl() UID[{0}] Control[{1}]", new object[] { pTracking.m_nUID, pTracking.m_nControl }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_AUTOTRACKING_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tControl, ReqObj);
        }

        protected int Req_ImageFocus(RequestObj ReqObj, XNS_REQ_XET nReqType)
        {
            var pFocus = (ImageFocus)(ReqObj.m_lstData[0]);
            xns_image_focus_tag tFocus = new xns_image_focus_tag();
            uint nCnxID = GetCnxIDOfUnit(pFocus.m_nUID, tFocus.m_aOID);
            tFocus.m_nMode = pFocus.m_nMode;
            tFocus.m_nPosition = pFocus.m_nPosition;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_ImageFocus() UID[{0}] {1}", new object[] { pFocus.m_nUID, nReqType }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_IMAGE_FOCUS, nReqType, &tFocus, ReqObj);
        }

        public int Req_ImageFocusOptions(RequestObj ReqObj)
        {
            return Req_ImageFocus(ReqObj, XNS_REQ_XET.XNS_REQ_OPTIONS);
        }

        public int Req_ImageFocusControl(RequestObj ReqObj)
        {
            return Req_ImageFocus(ReqObj, XNS_REQ_XET.XNS_REQ_EXECUTE);
        }

        // DefogCtrl.m_bGet: get, else set
        public int Req_Defog(RequestObj ReqObj)
        {
            var pCtrl = (DefogCtrl)(ReqObj.m_lstData[0]);
            xns_defog_tag tDefog = new xns_defog_tag();
            uint nCnxID = GetCnxIDOfUnit(pCtrl.m_nUID, tDefog.m_aOID);
            tDefog.m_nMode = (int)pCtrl.m_nMode;
            tDefog.m_nLevel = (int)pCtrl.m_nLevel;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_Defog() UID[{0}] Get[{1}]", new object[] { pCtrl.m_nUID, pCtrl.m_bGet }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_DEFOG, pCtrl.m_bGet ? XNS_REQ_XET.XNS_REQ_GET : XNS_REQ_XET.XNS_REQ_SET, &tDefog, ReqObj);
        }

        public int Res_ImageEnhancement(xns_request_tag* pReq)
        {
            switch (pReq->m_nReqType)
            {
            case (int)XNS_REQ_XET.XNS_REQ_SET:
                return Res_ImageEnhancementSet(pReq);
            case (int)XNS_REQ_XET.XNS_REQ_OPTIONS:
                return Res_ImageEnhancementOptions(pReq);
            default:
                return Res_ImageEnhancementGet(pReq);
            }
        }

        public int Res_ImageEnhancementOptions(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_image_enhancement_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageEnhancementOptions() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pImage = (ImageEnhancement)(pReqObj.m_lstData[0]);
                pImage.m_nLevelMin = pXnsRes->m_nLevelMin;
                pImage.m_nLevelMax = pXnsRes->m_nLevelMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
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
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_ImageCamera(xns_request_tag* pReq)
        {
            switch (pReq->m_nReqType)
            {
            case (int)XNS_REQ_XET.XNS_REQ_SET:
                return Res_ImageCameraSet(pReq);
            case (int)XNS_REQ_XET.XNS_REQ_OPTIONS:
                return Res_ImageCameraOptions(pReq);
            default:
                return Res_ImageCameraGet(pReq);
            }
        }

        public int Res_ImageCameraOptions(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_image_camera_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageCameraOptions() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pImage = (ImageCamera)(pReqObj.m_lstData[0]);
                pImage.m_nWhiteBalanceModes = pXnsRes->m_nWhiteBalanceModes;
                pImage.m_nShutterMin = pXnsRes->m_nShutterMin;
                pImage.m_nShutterMax = pXnsRes->m_nShutterMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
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
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_Autotracking(xns_request_tag* pReq)
        {
            switch (pReq->m_nReqType)
            {
            case (int)XNS_REQ_XET.XNS_REQ_SET:
                return Res_AutotrackingSet(pReq);
            case (int)XNS_REQ_XET.XNS_REQ_OPTIONS:
                return Res_AutotrackingOptions(pReq);
            default:
                return Res_AutotrackingGet(pReq);
            }
        }

        public int Res_AutotrackingOptions(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pXnsRes = (xns_autotracking_tag*)(pReq->m_unResBody.ptr);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_AutotrackingOptions() - ResObj == nullptr");
                return -1;
            }
            if (pXnsRes != null)
            {
                var pTracking = (Autotracking)(pReqObj.m_lstData[0]);
                pTracking.m_nSensitivityMin = pXnsRes->m_nSensitivityMin;
                pTracking.m_nSensitivityMax = pXnsRes->m_nSensitivityMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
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
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        public int Res_ImageFocus(xns_request_tag* pReq)
        {
            switch (pReq->m_nReqType)
            {
            case (int)XNS_REQ_XET.XNS_REQ_OPTIONS:
                return Res_ImageFocusOptions(pReq);
            default:
                return Res_ImageFocusControl(pReq);
            }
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
                pFocus.m_nModes = pXnsRes->m_nModes;
                pFocus.m_nPositionMin = pXnsRes->m_nPositionMin;
                pFocus.m_nPositionMax = pXnsRes->m_nPositionMax;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }
    }
}
