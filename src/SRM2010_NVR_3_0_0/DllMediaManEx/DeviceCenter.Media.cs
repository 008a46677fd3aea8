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
        protected int m_nAgentMID;

        // the OID of the unit nUID into pOID (left zero when no session knows it: the device answers XNSE_NOT_FOUND)
        public void CopyUnitOID(uint nUID, byte* pOID)
        {
            Unit pUnit = GetUnitWithUID(nUID);
            if (pUnit != null)
            {
                Marshal.Copy(pUnit.m_byteOID, 0, (IntPtr)pOID, 10);
            }
        }

        public int Req_MediaOpen(RequestObj ReqObj)
        {
            // REQ_MEDIA_OPEN_FORCE opens as REQ_MEDIA_OPEN and is answered as one (Res_MediaOpen)
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_OPEN;
            MediaReq pMedia = (MediaReq)ReqObj.m_lstData[0];
            pMedia.m_nAgentMID = (uint)Interlocked.Increment(ref m_nAgentMID);

            MediaSession pSession = new MediaSession();
            pSession.m_nMediaID = pMedia.m_nAgentMID;
            pSession.m_nDeviceUID = pMedia.m_nParentUID;
            pSession.m_nUID = pMedia.m_nUID;
            pSession.m_nVideoUID = pMedia.m_nVideoUID;
            pSession.m_nStreamType = pMedia.m_nStreamType;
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
            Monitor.Enter(pMediaCenter.m_lstMedia);
            pMediaCenter.m_lstMedia.Add(pSession);
            Monitor.Exit(pMediaCenter.m_lstMedia);

            xns_media_open_tag tOpen = new xns_media_open_tag();
            CopyUnitOID(pMedia.m_nUID, tOpen.m_aOID);
            tOpen.m_nMediaID = pMedia.m_nAgentMID;
            tOpen.m_nStreamType = (int)pMedia.m_nStreamType;
            tOpen.m_bReplay = (byte)(pMedia.m_bReplay ? 1 : 0);
            tOpen.m_nStartTime = pMedia.m_nStartTime;
            NVRUtil.OutputDebugString(3, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_MediaOpen() UID[{0}],AMID[{1}],REPLAY[{2}]", new object[] { pMedia.m_nUID, pMedia.m_nAgentMID, pMedia.m_bReplay }));
            int nErr = XnsRequest(pMedia.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_OPEN, XNS_REQ_XET.XNS_REQ_EXECUTE, &tOpen, ReqObj);
            if (nErr != (int)XNSError.XNSE_OK)
            {
                pMediaCenter.DeleteMediaSession(pMedia.m_nAgentMID);
            }
            return nErr;
        }

        public int Req_MediaClose(RequestObj ReqObj)
        {
            // REQ_MEDIA_CLOSE_FORCE closes as REQ_MEDIA_CLOSE and is answered as one (Res_MediaClose)
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_CLOSE;
            MediaReq pMedia = (MediaReq)ReqObj.m_lstData[0];
            MediaCenter.GetInstance().DeleteMediaSession(pMedia.m_nAgentMID);

            xns_media_control_tag tClose = new xns_media_control_tag();
            tClose.m_nMediaID = pMedia.m_nAgentMID;
            NVRUtil.OutputDebugString(3, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_MediaClose() UID[{0}],AMID[{1}]", new object[] { pMedia.m_nUID, pMedia.m_nAgentMID }));
            return XnsRequest(pMedia.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_CLOSE, XNS_REQ_XET.XNS_REQ_EXECUTE, &tClose, ReqObj);
        }

        public int Req_MediaControl(RequestObj ReqObj)
        {
            MediaCtrl pCtrl = (MediaCtrl)ReqObj.m_lstData[0];
            xns_media_control_tag tCtrl = new xns_media_control_tag();
            tCtrl.m_nMediaID = pCtrl.m_nAgentMID;
            tCtrl.m_nControl = (int)pCtrl.m_nControl;
            tCtrl.m_nSpeed = pCtrl.m_nSpeed;
            tCtrl.m_nTime = pCtrl.m_nTime;
            NVRUtil.OutputDebugString(3, this, Utility.NiwFormat("[REQ] DeviceCenter::Req_MediaControl() AMID[{0}],CTRL[{1}],SPEED[{2}],TIME[{3}]", new object[] { pCtrl.m_nAgentMID, pCtrl.m_nControl, pCtrl.m_nSpeed, pCtrl.m_nTime }));
            return XnsRequest(pCtrl.m_nParentUID, XNS_CMD.XNS_CMD_MEDIA_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tCtrl, ReqObj);
        }

        public int Res_MediaControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.REQ_MEDIA_CONTROL))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                NVRUtil.OutputDebugString(3, this, Utility.NiwFormat("[RES] DeviceCenter::Res_MediaControl() SEQ[{0}],RES[{1}]", new object[] { pReqObj.m_nSeqID, pReqObj.m_nResCode }));
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        public int Req_MediaTalkControl(RequestObj ReqObj)
        {
            MediaTalkCtrl pTalk = (MediaTalkCtrl)ReqObj.m_lstData[0];
            xns_talk_tag tTalk = new xns_talk_tag();
            CopyUnitOID(pTalk.m_nUID, tTalk.m_aOID);
            tTalk.m_bStart = (byte)(pTalk.m_bStart ? 1 : 0);
            return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_TALK_CONTROL, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
        }

        // answered by Res_Default
        public int Req_MediaTalkSend(RequestObj ReqObj)
        {
            MediaTalkCtrl pTalk = (MediaTalkCtrl)ReqObj.m_lstData[0];
            xns_talk_tag tTalk = new xns_talk_tag();
            CopyUnitOID(pTalk.m_nUID, tTalk.m_aOID);
            fixed (byte* pData = pTalk.m_btData)
            {
                tTalk.m_pData = pData;
                tTalk.m_nDataSize = pTalk.m_btData.Length;
                return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_TALK_SEND, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
            }
        }

        // answered by Res_Default
        public int Req_MediaMultiTalkSend(RequestObj ReqObj)
        {
            MediaMultiTalkCtrl pTalk = (MediaMultiTalkCtrl)ReqObj.m_lstData[0];
            xns_multi_talk_tag tTalk = new xns_multi_talk_tag();
            byte[] aOIDs = new byte[pTalk.m_lstUID.Count * 10];
            fixed (byte* pOIDs = aOIDs, pData = pTalk.m_btData)
            {
                for (int i = 0; i < pTalk.m_lstUID.Count; i++)
                {
                    CopyUnitOID(pTalk.m_lstUID[i], pOIDs + i * 10);
                }
                tTalk.m_nCount = pTalk.m_lstUID.Count;
                tTalk.m_pOIDs = pOIDs;
                tTalk.m_pData = pData;
                tTalk.m_nDataSize = pTalk.m_btData.Length;
                return XnsRequest(pTalk.m_nParentUID, XNS_CMD.XNS_CMD_MULTI_TALK_SEND, XNS_REQ_XET.XNS_REQ_EXECUTE, &tTalk, ReqObj);
            }
        }

        public int Req_SetDigitalAutoTracking(RequestObj ReqObj)
        {
            // REQ_MEDIA_TALK_SEND's third branch comes here too and is answered as this (Res_SetDigitalAutoTracking)
            ReqObj.m_nCommand = REQ_TYPE.eMEDIA_EXECUTE_TRACK;
            DigitalAutoTrackingCtrl pCtrl = (DigitalAutoTrackingCtrl)ReqObj.m_lstData[0];
            xns_digital_auto_tracking_tag tSet = new xns_digital_auto_tracking_tag();
            CopyUnitOID(pCtrl.m_nUID, tSet.m_aOID);
            tSet.m_bEnable = (byte)(pCtrl.m_bEnable ? 1 : 0);
            return XnsRequest(pCtrl.m_nParentUID, XNS_CMD.XNS_CMD_DIGITAL_AUTO_TRACKING, XNS_REQ_XET.XNS_REQ_SET, &tSet, ReqObj);
        }

        // the SDK's media callbacks (its thread): its header and frame are copied, as it frees them
        // when the callback returns, and queued for MediaCenter.SendMediaProc
        public int OnVideo(uint nMediaID, xns_video_header2_tag* pHeader)
        {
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

        // freed by MediaHeader.Clear
        private static T* CopyHeader<T>(T* pHeader) where T : unmanaged
        {
            T* pCopy = (T*)Marshal.AllocHGlobal(sizeof(T));
            *pCopy = *pHeader;
            return pCopy;
        }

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
    }
}
