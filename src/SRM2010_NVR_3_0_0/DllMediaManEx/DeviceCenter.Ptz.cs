using System;
using System.Runtime.InteropServices;

namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;

    unsafe partial class DeviceCenter
    {
        // the UID of the device whose connection reaches the unit nUID (a camera, or a video of
        // one), and the unit's OID into pOID; 0 when no session has the unit, which the SDK
        // refuses as not connected
        public uint GetCnxIDOfUnit(uint nUID, byte* pOID)
        {
            Unit pUnit = GetUnitWithUID(nUID);
            if (pUnit == null)
            {
                return 0;
            }
            Marshal.Copy(pUnit.m_byteOID, 0, (IntPtr)pOID, 10);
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
            uint nCnxID = GetCnxIDOfUnit(pCtrl.m_nUID, tCtrl.m_aOID);
            tCtrl.m_nCommand = (int)pCtrl.m_nCommand;
            tCtrl.m_nPan = pCtrl.m_nPan;
            tCtrl.m_nTilt = pCtrl.m_nTilt;
            tCtrl.m_nZoom = pCtrl.m_nZoom;
            tCtrl.m_nIndex = (int)pCtrl.m_nIndex;
            StrCopy(pCtrl.m_strName, tCtrl.m_strName, 32);
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_PtzControl() UID[{0}] PTZ[{1}]", new object[] { pCtrl.m_nUID, pCtrl.m_nCommand }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_PTZ_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tCtrl, ReqObj);
        }

        protected int Req_PtzPos(RequestObj ReqObj, XNS_CMD nCmd, XNS_REQ_XET nReqType)
        {
            var pPos = (PtzPos)(ReqObj.m_lstData[0]);
            xns_ptz_position_tag tPos = new xns_ptz_position_tag();
            uint nCnxID = GetCnxIDOfUnit(pPos.m_nUID, tPos.m_aOID);
            tPos.m_nPan = pPos.m_nPan;
            tPos.m_nTilt = pPos.m_nTilt;
            tPos.m_nZoom = pPos.m_nZoom;
            tPos.m_nSpeed = pPos.m_nSpeed;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_PtzPos() UID[{0}] XNS_CMD[{1}]", new object[] { pPos.m_nUID, nCmd }));
            return XnsRequest(nCnxID, nCmd, nReqType, &tPos, ReqObj);
        }

        protected int Req_PtzPosNormalize(RequestObj ReqObj, XNS_CMD nCmd, XNS_REQ_XET nReqType)
        {
            var pPos = (PtzPosNormalize)(ReqObj.m_lstData[0]);
            xns_ptz_position_normalize_tag tPos = new xns_ptz_position_normalize_tag();
            uint nCnxID = GetCnxIDOfUnit(pPos.m_nUID, tPos.m_aOID);
            tPos.m_nPan = pPos.m_nPan;
            tPos.m_nTilt = pPos.m_nTilt;
            tPos.m_nZoom = pPos.m_nZoom;
            tPos.m_nSpeed = pPos.m_nSpeed;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_PtzPosNormalize() UID[{0}] XNS_CMD[{1}]", new object[] { pPos.m_nUID, nCmd }));
            return XnsRequest(nCnxID, nCmd, nReqType, &tPos, ReqObj);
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

        // REQ_PTZIMAGE_GET and REQ_PTZIMAGE_SET
        public int Req_PtzImageGet(RequestObj ReqObj)
        {
            var pImage = (PtzImage)(ReqObj.m_lstData[0]);
            xns_ptz_image_tag tImage = new xns_ptz_image_tag();
            uint nCnxID = GetCnxIDOfUnit(pImage.m_nUID, tImage.m_aOID);
            XNS_REQ_XET nReqType = (ReqObj.m_nCommand == REQ_TYPE.REQ_PTZIMAGE_SET) ? XNS_REQ_XET.XNS_REQ_SET : XNS_REQ_XET.XNS_REQ_GET;
            tImage.m_nFlip = pImage.m_nFlip;
            tImage.m_nDigitalZoom = pImage.m_nDigitalZoom;
            NVRUtil.OutputDebugString(5, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_PtzImageGet() UID[{0}] {1}", new object[] { pImage.m_nUID, nReqType }));
            return XnsRequest(nCnxID, XNS_CMD.XNS_CMD_PTZIMAGE, nReqType, &tImage, ReqObj);
        }

        public int Res_PtzImage(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            PtzImage pImage;
            xns_ptz_image_tag* pXnsImage;

            pXnsImage = (xns_ptz_image_tag*)(pReq->m_unResBody.ptr);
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
    }
}
