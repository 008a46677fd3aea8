/*
 * DeviceCenter is a single shared object that sits between the native XNS library and MediaMan,
 * turning native responses and events into RequestObj and EventObj messages. It keeps three shared
 * collections, each guarded by its own lock. The first holds the device sessions, each with its
 * own unit list. The second holds requests sent to the library and still waiting for a reply,
 * keyed by sequence ID. The third is a queue of deferred commands that a worker thread, started by
 * the constructor, drains and runs. Res_* handlers pop the pending request for a reply, copy
 * result fields out of the native struct, map the native error through XnsErr2ResCode and pass the
 * request to MediaMan. Evt_* handlers are chosen by OnEvent and build an EventObj for
 * MediaMan.OnEventEx. When both locks are needed, the device list lock is taken before a session's
 * unit list lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;


namespace DllMediaMan
{
    using CommonLib;
    using CommonLib.Control;
    using CommonLib.Units;
    using CommonUtil;

    unsafe partial class DeviceCenter : IDisposable
    {
        /// <summary>
        /// Callback sinks, one per delegate type: response, event, video, audio, metadata and log.
        /// They are protected, so derived classes can reach them.
        /// </summary>
        protected Dele_OnResponse OnResponseSink;

        protected Dele_OnEvent OnEventSink;

        protected Dele_OnVideo OnVideoSink;

        protected Dele_OnAudio OnAudioSink;

        protected Dele_OnMetaData OnMetaDataSink;

        protected Dele_OnLog OnLogSink;

        /// <summary>
        /// Run flag for the worker loop. The constructor sets it before starting the thread, and
        /// Dispose(true) clears it so ThreadWaitReqDataProc leaves its loop on its next check.
        /// </summary>
        protected bool m_bInit;

        /// <summary>
        /// Last sequence ID handed out by GetNextSeqID. After the first call it stays in 1..65535,
        /// and it is only changed while holding the lock on this object.
        /// </summary>
        protected ushort m_nSeqID;

        /// <summary>
        /// One DeviceSession per device, found by m_nUID. Code that also needs a session's
        /// m_lstUnit locks this list first and the unit list second, as GetUnitWithUID and
        /// GetUnitWithOID do.
        /// </summary>
        protected List<DeviceSession> m_lstDevice;

        /// <summary>
        /// Requests sent to the native library whose reply has not been handled yet, matched by
        /// m_nSeqID. PushXnsResData adds entries and PopXnsResData removes them. PeekXnsResData
        /// reads without removing. The sweeps in PushXnsResData and Proc_ResDataTimeOut drop stale
        /// entries.
        /// </summary>
        protected List<XnsReqData> m_lstXnsResData;

        /// <summary>
        /// FIFO of deferred commands (object list, connect, delete). Event and response handlers
        /// push work here instead of issuing it inline, and the worker thread runs it.
        /// </summary>
        protected Queue<XnsReqData> m_quWaitReqData;

        protected string m_strNicAddress;

        /// <summary>
        /// The worker thread running ThreadWaitReqDataProc; the constructor creates and starts it.
        /// </summary>
        protected Thread m_thWaitReqData;

        /// <summary>
        /// Private, so the only instance is m_Instance. The collections are created before the
        /// thread starts because the worker touches m_quWaitReqData and m_lstXnsResData on its
        /// first pass. m_bInit must already be true, otherwise the loop would end at once.
        /// </summary>
        private DeviceCenter()
        {
            m_strNicAddress = null;
            m_lstDevice = new List<DeviceSession>();
            m_lstXnsResData = new List<XnsReqData>();
            m_quWaitReqData = new Queue<XnsReqData>();
            m_bInit = true;
            m_nSeqID = 0;
            Thread thObject = new Thread(ThreadWaitReqDataProc);
            m_thWaitReqData = thObject;
            thObject.Start();
        }

        /// <summary>
        /// Only the disposing path does any work. Clearing m_bInit stops the worker loop. Then
        /// every session gets a disconnect request through DeleteAllDeviceSession. xns_Release on
        /// Module1 runs last, so the disconnects are issued before that release call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_bInit = false;
                DeleteAllDeviceSession();
                Module1.xns_Release();
            }
        }

        /// <summary>
        /// Releases all resources used by this object. Calls the protected Dispose method.
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize tells the runtime that no finalizer run is needed for this
            // object once cleanup has been done here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Created when the class's static fields are initialised, which also starts the worker
        /// thread at that point. GetInstance returns this same object every time.
        /// </summary>
        public static DeviceCenter m_Instance = new DeviceCenter();

        public static DeviceCenter GetInstance()
        {
            return m_Instance;
        }

        /// <summary>
        /// Calls xns_Release on Module1 directly. Unlike Dispose, it leaves m_bInit, the worker
        /// thread and the session list untouched.
        /// </summary>
        public void XnsRelease()
        {
            Module1.xns_Release();
        }

        /// <summary>
        /// Equality test for 10-byte object IDs. It returns 0 only when both arrays are exactly 10
        /// bytes long and all 10 bytes match; in every other case it returns -1. It never returns a
        /// positive value, so it can't order IDs. Example: two identical 9-byte arrays still give
        /// -1, because the length check fails first.
        /// </summary>
        public static int CompareOID(byte[] btOID1, byte[] btOID2)
        {
            if ((btOID1.Length == 10) && (btOID2.Length == 10))
            {
                int ucIndex = 0;
                do
                {
                    if (btOID1[ucIndex] != btOID2[ucIndex])
                    {
                        return -1;
                    }
                    ucIndex++;
                } while (ucIndex < 10);
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Pointer overload used when the other ID lives inside a native struct. Only the managed
        /// array's length is checked, and exactly 10 bytes are read from ucOID, so the caller must
        /// point at 10 readable bytes.
        /// </summary>
        public static int CompareOID(byte[] btOID, byte* ucOID)
        {
            if (btOID.Length != 10)
            {
                return -1;
            }
            int ucIndex = 0;
            do
            {
                if (btOID[ucIndex] != ucOID[ucIndex])
                {
                    return -1;
                }
                ucIndex++;
            } while (ucIndex < 10);
            return 0;
        }

        /// <summary>
        /// Maps a native XNS error number onto a RES_CODE. A few cases use named members; the rest
        /// are cast from numbers. Several native codes share one result. Any number not listed
        /// gives RES_UNKNOWN. Example: 0 gives CMD_OK, 42 gives ID_NOT_CONNECTED, and 11 is not
        /// listed, so it gives RES_UNKNOWN.
        /// </summary>
        public static RES_CODE XnsErr2ResCode(uint nErrCode)
        {
            switch (nErrCode)
            {
            case 0:
                return RES_CODE.CMD_OK;
            case 2:
                return RES_CODE.ID_DEVOBJ_NOT_FOUND;
            case 3:
                return (RES_CODE)775;
            case 4:
                return (RES_CODE)512;
            case 5:
                return (RES_CODE)513;
            case 6:
                return (RES_CODE)1036;
            case 7:
                return (RES_CODE)1289;
            case 8:
                return (RES_CODE)1037;
            case 9:
                return (RES_CODE)515;
            case 10:
                return (RES_CODE)4407;
            case 16:
                return (RES_CODE)1038;
            case 18:
                return (RES_CODE)1027;
            case 19:
                return (RES_CODE)4353;
            case 20:
                return (RES_CODE)4354;
            case 21:
                return (RES_CODE)4413;
            case 22:
                return (RES_CODE)768;
            case 23:
                return (RES_CODE)769;
            case 32:
                return (RES_CODE)1029;
            case 33:
                return (RES_CODE)4356;
            case 34:
                return (RES_CODE)4355;
            case 35:
                return (RES_CODE)1030;
            case 36:
                return (RES_CODE)1035;
            case 37:
                return (RES_CODE)1033;
            case 38:
                return (RES_CODE)1032;
            case 39:
                return (RES_CODE)1024;
            case 40:
                return (RES_CODE)1034;
            case 41:
                return (RES_CODE)17;
            case 42:
                return RES_CODE.ID_NOT_CONNECTED;
            case 48:
                return (RES_CODE)1025;
            case 49:
                return (RES_CODE)1280;
            case 50:
                return (RES_CODE)1281;
            case 51:
                return (RES_CODE)1282;
            case 52:
                return (RES_CODE)1285;
            case 53:
                return (RES_CODE)1286;
            case 54:
                return (RES_CODE)1287;
            case 81:
                return (RES_CODE)1290;
            case 82:
                return (RES_CODE)1291;
            case 83:
                return (RES_CODE)1292;
            case 84:
                return (RES_CODE)1293;
            case 85:
                return (RES_CODE)1294;
            case 86:
                return (RES_CODE)1295;
            case 87:
                return (RES_CODE)1296;
            case 88:
                return (RES_CODE)1297;
            case 89:
                return (RES_CODE)1298;
            case 90:
                return (RES_CODE)1299;
            case 97:
                return (RES_CODE)16;
            case 771:
                return (RES_CODE)1303;
            case 772:
                return (RES_CODE)1304;
            case 773:
                return (RES_CODE)1305;
            case 774:
                return (RES_CODE)1307;
            case 789:
                return (RES_CODE)4377;
            case 1025:
                return (RES_CODE)1308;
            case 1026:
                return (RES_CODE)1309;
            case 1027:
                return (RES_CODE)1310;
            case 1029:
                return (RES_CODE)4402;
            case 4097:
                return (RES_CODE)771;
            case 4098:
                return (RES_CODE)779;
            case 4099:
                return (RES_CODE)780;
            case 4100:
                return (RES_CODE)774;
            // 4101 and 4103 fall through to the same result, as do 4104 and 4105; the value
            // returned for the second pair is also the one case 35 returns.
            case 4101:
            case 4103:
                return (RES_CODE)777;
            case 4104:
            case 4105:
                return (RES_CODE)1030;
            case 4107:
                return (RES_CODE)778;
            case 65548:
                return (RES_CODE)1336;
            case 65549:
                return (RES_CODE)1337;
            case 65550:
                return (RES_CODE)1338;
            case 65551:
                return (RES_CODE)1339;
            case 65554:
                return (RES_CODE)4381;
            case 65555:
                return (RES_CODE)4382;
            case 65557:
                return (RES_CODE)4394;
            case 65569:
                return (RES_CODE)4403;
            case 65574:
                return (RES_CODE)4411;
            case 65595:
                return (RES_CODE)4412;
            // Any native error not matched above, including values added to the library later, is
            // reported as RES_UNKNOWN instead of throwing.
            default:
                return RES_CODE.RES_UNKNOWN;
            }
        }

        /// <summary>
        /// Return marshalled as a one-byte bool for native callers. Checks the local-machine
        /// registry for a subkey named after the vendor, under the XNS registry path. The model
        /// "ONVIF" (exact, case-sensitive match) passes without any lookup. Otherwise the vendor
        /// key must exist and must contain a subkey whose name matches strModel, ignoring case.
        /// That subkey's "Device ID" value must be non-zero. Example: vendor key with subkeys "A1"
        /// and "B2", model "b2" matches B2; if Device ID is 0 or absent, the answer is false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckDeviceSupported(string strVendor, string strModel)
        {
            RegistryKey regVendor = null;
            string strRegName;
            int nIndex;
            string[] astrVendorModel;
            string strRes;
            if (strModel == "ONVIF")
            {
                return true;
            }
            try
            {
                // Relative path under HKEY_LOCAL_MACHINE; GetValue later needs the full path with
                // the hive name, built below.
                strRegName = String.Format("{0}\\Vendor\\{1}", new object[] { DEF_NETWORK.XNS_REG_SHORT_PATH, strVendor });
                regVendor = Registry.LocalMachine.OpenSubKey(strRegName);
                if (regVendor == null)
                {
                    // An unknown vendor has no key, which counts as unsupported.
                    return false;
                }
                astrVendorModel = regVendor.GetSubKeyNames();
                nIndex = 0;
                while (nIndex < astrVendorModel.Length)
                {
                    strRes = astrVendorModel[nIndex];
                    // Case-insensitive compare, so the model's letter case as reported by the
                    // device does not matter.
                    if (String.Compare(strRes, strModel, true) == 0)
                    {
                        // GetValue takes an absolute key path, so the hive name and the model
                        // subkey are added to the relative path used for OpenSubKey.
                        strRegName = (("HKEY_LOCAL_MACHINE\\" + strRegName) + "\\") + strModel;
                        // A missing value falls back to the default 0 and so means unsupported. A
                        // value that is not a 32-bit integer makes the unboxing cast throw, and
                        // the catch below then returns false.
                        if ((int)Registry.GetValue(strRegName, "Device ID", 0) == 0)
                        {
                            return false;
                        }
                        return true;
                    }
                    nIndex++;
                }
            }
            catch (Exception Exp)
            {
                // Any registry or cast failure is logged at level 2 and treated as unsupported, so
                // a scan result is filtered out rather than crashing the event path.
                NVRUtil.OutputDebugString(2, m_Instance, String.Format("[EXCEPTION] DeviceCenter::CheckDeviceSupported() : {0}", new object[] { Exp.Message }));
                return false;
            }
            finally
            {
                // Runs on every return path, including the early returns inside the try, so the
                // opened vendor key is always closed.
                if (regVendor != null)
                {
                    regVendor.Close();
                }
            }
            // The vendor key exists but has no subkey matching the model.
            return false;
        }

        /// <summary>
        /// Works the other way round from CheckDeviceSupported: it only affects devices whose model
        /// is exactly "ONVIF". Any other model passes. For an ONVIF device, the device name is
        /// compared, ignoring case, with the subkey names under one fixed vendor key. A match
        /// rejects the device, as does a missing vendor key or any exception; otherwise it passes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckDeviceSupportedOnvif(string strModel, string strDeviceName)
        {
            RegistryKey regVendor = null;
            string strRegName;
            int nIndex;
            string[] astrVendorModel;
            string strRegModel;
            if (strModel != "ONVIF")
            {
                // Non-ONVIF models are judged only by CheckDeviceSupported, so this check lets
                // them through.
                return true;
            }
            try
            {
                strRegName = String.Format("{0}\\Vendor\\Quavilor", DEF_NETWORK.XNS_REG_SHORT_PATH);
                regVendor = Registry.LocalMachine.OpenSubKey(strRegName);
                if (regVendor == null)
                {
                    return false;
                }
                astrVendorModel = regVendor.GetSubKeyNames();
                nIndex = 0;
                while (nIndex < astrVendorModel.Length)
                {
                    strRegModel = astrVendorModel[nIndex];
                    if (String.Compare(strRegModel, strDeviceName, true) == 0)
                    {
                        // An ONVIF device whose name is listed under the fixed vendor key is
                        // rejected.
                        return false;
                    }
                    nIndex++;
                }
            }
            catch (Exception Exp)
            {
                NVRUtil.OutputDebugString(2, m_Instance, String.Format("[EXCEPTION] DeviceCenter::CheckDeviceSupportedOnvif() : {0}", Exp.Message));
                return false;
            }
            finally
            {
                if (regVendor != null)
                {
                    regVendor.Close();
                }
            }
            // No listed name matched, so the ONVIF device is accepted.
            return true;
        }

        /// <summary>
        /// Worker loop, run on m_thWaitReqData until m_bInit turns false. Roughly once per second
        /// of tick count it runs Proc_ResDataTimeOut. It then takes at most one item from
        /// m_quWaitReqData per pass and runs the matching Req_* method on this thread. When the
        /// queue is empty it sleeps 5 ms, so it does not spin. ulPreTime starts at 0, so the first
        /// sweep runs on the first pass.
        /// </summary>
        public void ThreadWaitReqDataProc()
        {
            XnsReqData pReqData;
            uint ulTime;
            uint ulPreTime = 0;

            while (m_bInit)
            {
                ulTime = Win32API.GetTickCount();
                // Compares the current tick with the time of the last sweep. With millisecond tick
                // counts, a gap over 1000 triggers the next timeout sweep.
                if (Win32API.GetTickDiff(ulPreTime, ulTime) > 1000)
                {
                    Proc_ResDataTimeOut();
                    ulPreTime = ulTime;
                }
                pReqData = null;
                // The queue lock is held only for the dequeue, so handlers can keep calling
                // PushWaitXnsReqData while a long Req_* call runs below.
                Monitor.Enter(m_quWaitReqData);
                if (m_quWaitReqData.Count > 0)
                {
                    pReqData = m_quWaitReqData.Dequeue();
                }
                Monitor.Exit(m_quWaitReqData);
                if (pReqData == null)
                {
                    Thread.Sleep(5);
                    continue;
                }
                // Only object list, connect and delete commands are handled. Any other command
                // value is dequeued and dropped without a response.
                switch (pReqData.m_nXnsCmd)
                {
                case (uint)XNS_CMD.XNS_CMD_OBJECT_LIST:
                    Req_ObjectList(pReqData.m_ReqObj);
                    break;
                case (uint)XNS_CMD.XNS_CMD_DEVICE_CONNECT:
                    Req_DeviceConnect(pReqData.m_ReqObj);
                    break;
                case (uint)XNS_CMD.XNS_CMD_DEVICE_DELETE:
                    Req_DeviceDelete(pReqData.m_ReqObj);
                    break;
                default:
                    break;
                }
            }
        }

        /// <summary>
        /// Records a request sent to the native library under its sequence ID, so the later reply
        /// can be matched back to it. While the lock is held, it also prunes stale entries.
        /// Requests for eMEDIA_LOOP_BACK_START are skipped. The first other entry whose tick gap
        /// exceeds 1,800,000 (30 minutes with millisecond ticks) is logged and removed. The list
        /// accepts duplicate IDs; Pop and Peek find the oldest one.
        /// </summary>
        public void PushXnsResData(uint nSeqID, RequestObj ReqObj)
        {
            Monitor.Enter(m_lstXnsResData);
            var pXnsReqData = new XnsReqData();
            pXnsReqData.m_nSeqID = nSeqID;
            pXnsReqData.m_ReqObj = ReqObj;
            m_lstXnsResData.Add(pXnsReqData);

            uint ulCurTime = Win32API.GetTickCount();
            foreach (XnsReqData pReqData in m_lstXnsResData)
            {
                if (pReqData.m_ReqObj.m_nCommand == REQ_TYPE.eMEDIA_LOOP_BACK_START)
                {
                    continue;
                }

                // Compares the entry's registration time with now. One removal per push at most,
                // because the loop stops right after the removal.
                if (Win32API.GetTickDiff(pReqData.m_tRegTime, ulCurTime) > 1800000)
                {
                    var strDbgParam = new object[] { pReqData.m_ReqObj.m_nCommand };
                    NVRUtil.OutputDebugString(1, this, String.Format("[ERROR] Timeout ({0})", strDbgParam));
                    m_lstXnsResData.Remove(pReqData);
                    // Leaving the foreach at once is required; continuing after Remove would make
                    // the List enumerator throw.
                    break;
                }
            }
            Monitor.Exit(m_lstXnsResData);
        }

        /// <summary>
        /// Finds the first pending entry with this sequence ID, removes it and returns its
        /// RequestObj. Returns null when no entry matches, for example when the reply was already
        /// handled, a sweep pruned it, or the ID was never pushed. Removing inside the foreach is
        /// fine only because the method returns straight away.
        /// </summary>
        public RequestObj PopXnsResData(uint nSeqID)
        {
            Monitor.Enter(m_lstXnsResData);
            foreach (XnsReqData pResData in m_lstXnsResData)
            {
                if (pResData.m_nSeqID == nSeqID)
                {
                    m_lstXnsResData.Remove(pResData);
                    // The lock is released before returning on the match path as well as on the
                    // not-found path below.
                    Monitor.Exit(m_lstXnsResData);
                    return pResData.m_ReqObj;
                }
            }
            Monitor.Exit(m_lstXnsResData);
            return null;
        }

        /// <summary>
        /// Same lookup as PopXnsResData but keeps the entry. Used for progress-style replies where
        /// more replies with the same sequence ID will follow and must still find the request.
        /// </summary>
        public RequestObj PeekXnsResData(uint nSeqID)
        {
            Monitor.Enter(m_lstXnsResData);
            foreach (XnsReqData pResData in m_lstXnsResData)
            {
                if (pResData.m_nSeqID == nSeqID)
                {
                    Monitor.Exit(m_lstXnsResData);
                    return pResData.m_ReqObj;
                }
            }
            Monitor.Exit(m_lstXnsResData);
            return null;
        }

        /// <summary>
        /// Queues a deferred command for the worker thread. The RequestObj goes in as the same
        /// reference, so the worker sees any later changes the caller makes to it.
        /// </summary>
        public void PushWaitXnsReqData(uint nXnsCmd, RequestObj ReqObj)
        {
            Monitor.Enter(m_quWaitReqData);
            var pXnsReqData = new XnsReqData();
            pXnsReqData.m_nXnsCmd = nXnsCmd;
            pXnsReqData.m_ReqObj = ReqObj;
            m_quWaitReqData.Enqueue(pXnsReqData);
            Monitor.Exit(m_quWaitReqData);
        }

        /// <summary>
        /// Same dequeue the worker loop does inline. Returns null when the queue is empty, so
        /// callers can poll without blocking.
        /// </summary>
        public XnsReqData PopWaitXnsReqData()
        {
            XnsReqData pReqData = null;
            Monitor.Enter(m_quWaitReqData);
            if (m_quWaitReqData.Count > 0)
            {
                pReqData = m_quWaitReqData.Dequeue();
            }
            Monitor.Exit(m_quWaitReqData);
            return pReqData;
        }

        /// <summary>
        /// Finds the first unit in any session whose m_nUID matches, in session order and then unit
        /// order. This can be a device or one of its child units. Locks are taken in the shared
        /// order (device list, then unit list) and released in reverse on each return path.
        /// </summary>
        public Unit GetUnitWithUID(uint nUID)
        {
            Monitor.Enter(m_lstDevice);
            foreach (DeviceSession session in m_lstDevice)
            {
                Monitor.Enter(session.m_lstUnit);
                foreach (Unit ret in session.m_lstUnit)
                {
                    if (ret.m_nUID == nUID)
                    {
                        Monitor.Exit(session.m_lstUnit);
                        Monitor.Exit(m_lstDevice);
                        return ret;
                    }
                }
                Monitor.Exit(session.m_lstUnit);
            }
            Monitor.Exit(m_lstDevice);
            return null;
        }

        /// <summary>
        /// Finds a unit by its 10-byte object ID. The type test uses exact GetType equality, so
        /// only Device, Camera, Video, AlarmIn and AlarmOut take part; a subclass of one of them is
        /// skipped. An exception while scanning one session is logged, that session's lock is still
        /// released, and the search goes on with the next session.
        /// </summary>
        public Unit GetUnitWithOID(byte[] btOID)
        {
            Unit pRes = null;
            Monitor.Enter(m_lstDevice);
            try
            {
                byte[] aOID;
                foreach (DeviceSession pXnsSess in m_lstDevice)
                {
                    Monitor.Enter(pXnsSess.m_lstUnit);
                    try
                    {
                        foreach (Unit pUnit in pXnsSess.m_lstUnit)
                        {
                            if (pUnit.GetType() == typeof(Device))
                            {
                                aOID = ((Device)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(Camera))
                            {
                                aOID = ((Camera)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(Video))
                            {
                                aOID = ((Video)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(AlarmIn))
                            {
                                aOID = ((AlarmIn)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(AlarmOut))
                            {
                                aOID = ((AlarmOut)pUnit).m_byteOID;
                            }
                            else
                            {
                                aOID = null;
                            }

                            if (aOID == null)
                            {
                                continue;
                            }
                            // CompareOID also rejects IDs that are not 10 bytes long, so such
                            // units never match.
                            if (CompareOID(aOID, btOID) == 0)
                            {
                                pRes = pUnit;
                                // This break only leaves the current session's unit loop. Later
                                // sessions are still scanned, so if several sessions hold the same
                                // ID, the match found last is returned.
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        NVRUtil.OutputDebugString(2, this, new StackFrame(true), String.Format("[Exception] : {0}", new object[1] { e }));
                    }
                    finally
                    {
                        Monitor.Exit(pXnsSess.m_lstUnit);
                    }
                }
            }
            catch (Exception e)
            {
                NVRUtil.OutputDebugString(2, this, new StackFrame(true), String.Format("[Exception] : {0}", new object[1] { e }));
            }
            finally
            {
                // Released in finally so the device list lock is freed even if the outer loop
                // throws.
                Monitor.Exit(m_lstDevice);
            }

            return pRes;
        }

        /// <summary>
        /// Same search as the array overload, but compares against 10 bytes read from a native
        /// pointer. Event handlers pass an address inside the event body here.
        /// </summary>
        public Unit GetUnitWithOID(byte* ucOID)
        {
            Unit pRes = null;
            Monitor.Enter(m_lstDevice);
            try
            {
                byte[] aOID;
                foreach (DeviceSession pXnsSess in m_lstDevice)
                {
                    Monitor.Enter(pXnsSess.m_lstUnit);
                    try
                    {
                        foreach (Unit pUnit in pXnsSess.m_lstUnit)
                        {
                            if (pUnit.GetType() == typeof(Device))
                            {
                                aOID = ((Device)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(Camera))
                            {
                                aOID = ((Camera)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(Video))
                            {
                                aOID = ((Video)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(AlarmIn))
                            {
                                aOID = ((AlarmIn)pUnit).m_byteOID;
                            }
                            else if (pUnit.GetType() == typeof(AlarmOut))
                            {
                                aOID = ((AlarmOut)pUnit).m_byteOID;
                            }
                            else
                            {
                                aOID = null;
                            }

                            if (aOID == null)
                            {
                                continue;
                            }
                            // Matching works just as in the array overload: each session's last
                            // match overwrites pRes.
                            if (CompareOID(aOID, ucOID) == 0)
                            {
                                pRes = pUnit;
                                break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        NVRUtil.OutputDebugString(2, this, new StackFrame(true), String.Format("[Exception] : {0}", new object[1] { e }));
                    }
                    finally
                    {
                        Monitor.Exit(pXnsSess.m_lstUnit);
                    }
                }
            }
            catch (Exception e)
            {
                NVRUtil.OutputDebugString(2, this, new StackFrame(true), String.Format("[Exception] : {0}", new object[1] { e }));
            }
            finally
            {
                Monitor.Exit(m_lstDevice);
            }

            return pRes;
        }

        /// <summary>
        /// Returns the next 16-bit sequence ID and keeps zero out of the range. Example: from
        /// 65535, 65536 &amp; 0xFFFF gives 0, which becomes 1. The very first call, from 0, also
        /// gives 1. Locking this object keeps two callers from getting the same value. After 65,535
        /// calls the same ID comes round again.
        /// </summary>
        public ushort GetNextSeqID()
        {
            Monitor.Enter(this);

            int nSeq = (m_nSeqID + 1) & 0xFFFF;
            // Since it's a 16 bits unsigned field,
            // zero is not allowed
            ushort res = (ushort)((nSeq == 0) ? 1 : nSeq);
            m_nSeqID = res;

            Monitor.Exit(this);
            return res;
        }

        /// <summary>
        /// Entry point for native events. The session is looked up by the event's connection ID,
        /// which is compared with each session's m_nUID. Without a session, only autoscan and
        /// IP-install events are handled, since they concern devices that have no session yet.
        /// Everything else returns ID_DEVOBJ_NOT_FOUND. With a session, the event is routed by its
        /// command. Unknown commands return RES_UNKNOWN, and any exception is logged and turned
        /// into -1.
        /// </summary>
        public int OnEvent(xns_event_tag* pEvent)
        {
            int nRes;
            object[] astObject;
            try
            {
                DeviceSession pXnsSess = GetDeviceSession((uint)pEvent->m_nCnxID);
                if (pXnsSess == null)
                {
                    switch (pEvent->m_nCmd)
                    {
                    case (int)XNS_EVT.XNS_EVT_DEVICE_AUTOSCAN:
                        nRes = Evt_DeviceAutoScan(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_DEVICE_IPINSTALL:
                        nRes = Evt_DeviceIPInstall(pEvent);
                        break;
                    default:
                        nRes = (int)RES_CODE.ID_DEVOBJ_NOT_FOUND;
                        break;
                    }
                }
                else
                {
                    // Autoscan and IP-install are listed here too, so they are handled whether or
                    // not the connection ID matches a session.
                    switch (pEvent->m_nCmd)
                    {
                    case (int)XNS_EVT.XNS_EVT_DEVICE_CONNECT:
                        nRes = Evt_DeviceConnect(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_DEVICE_DISCONNECT:
                        nRes = Evt_DeviceDisConnect(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_OBJECT_LIST:
                        nRes = Evt_ObjectList(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_DEVICE_EVENT:
                        nRes = Evt_DeviceEvent(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_MEDIA_EVENT:
                        nRes = Evt_MediaEvent(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_ALARM_OUT:
                        nRes = Evt_AlarmOut(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_DEVICE_AUTOSCAN:
                        nRes = Evt_DeviceAutoScan(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_DEVICE_IPINSTALL:
                        nRes = Evt_DeviceIPInstall(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_ALARM_IN:
                        nRes = Evt_AlarmIn(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_VIDEO_INFO:
                        nRes = Evt_VideoInfo(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_IV_RULE_INFO:
                        nRes = Evt_IVRuleInfo(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_PTZ_AREA_ZOOM:
                        nRes = Evt_PTZ_AREA_ZOOM(pEvent);
                        break;
                    case (int)XNS_EVT.XNS_EVT_CONNECT_FAIL:
                        nRes = Evt_ConnectFail(pEvent);
                        break;
                    default:
                        nRes = (int)RES_CODE.RES_UNKNOWN;
                        break;
                    }
                }
            }
            catch (Exception Exp)
            {
                astObject = new object[1] { Exp.Message };
                NVRUtil.OutputDebugString(2, this, String.Format("[EXCEPTION] DeviceCenter::OnEvent() : {0}", astObject));
                nRes = -1;
            }

            return nRes;
        }

        /// <summary>
        /// Log callback for the native library. It converts the two native char strings and writes
        /// "module message" at the given level. It always returns 0.
        /// </summary>
        public int OnLog(uint level, sbyte* moduleName, sbyte* logMessage)
        {
            string strModule = null;
            string strLog = null;
            NVRUtil.ConvertCharToString(moduleName, ref strModule);
            NVRUtil.ConvertCharToString(logMessage, ref strLog);
            NVRUtil.OutputDebugString((int)level, this, strModule + " " + strLog);
            return 0;
        }

        /// <summary>
        /// Linear search by m_nUID under the device list lock; returns null when none matches.
        /// Native events pass their connection ID here, so a session's UID also acts as its
        /// connection ID. Monitor locks can be re-entered, so callers already holding the list
        /// lock, such as AddDeviceSession, can call this.
        /// </summary>
        public DeviceSession GetDeviceSession(uint nUID)
        {
            Monitor.Enter(m_lstDevice);
            foreach (DeviceSession pRes in m_lstDevice)
            {
                if (pRes.m_nUID == nUID)
                {
                    Monitor.Exit(m_lstDevice);
                    return pRes;
                }
            }
            Monitor.Exit(m_lstDevice);
            return null;
        }

        /// <summary>
        /// Finds or creates the session for the request's first data item. That item must be a
        /// Device: the cast throws otherwise, and an empty list throws on index 0. Lookup and
        /// insert happen under one hold of the device list lock, so two concurrent calls can't
        /// create two sessions for the same UID. Every item in the request, the device included, is
        /// then handed to AddObject outside that lock, whether the session is new or existing.
        /// </summary>
        public DeviceSession AddDeviceSession(RequestObj ReqObj)
        {
            DeviceSession pRes;
            Unit pMyUnit = (Device)(ReqObj.m_lstData[0]);
            Monitor.Enter(m_lstDevice);
            pRes = GetDeviceSession(pMyUnit.m_nUID);
            if (pRes == null)
            {
                pRes = new DeviceSession();
                // A device with no object ID gets a new 10-byte array, so the copy below has a
                // source of the right length.
                if (((Device)pMyUnit).m_byteOID == null)
                    ((Device)pMyUnit).m_byteOID = new byte[10];

                // Copies exactly 10 bytes, so a device ID shorter than 10 bytes makes BlockCopy
                // throw here.
                Buffer.BlockCopy(((Device)pMyUnit).m_byteOID, 0, pRes.m_aOID, 0, 10);
                pRes.m_nUID = pMyUnit.m_nUID;
                m_lstDevice.Add(pRes);
            }
            Monitor.Exit(m_lstDevice);
            foreach (BaseObj pObj in ReqObj.m_lstData)
            {
                var pUnit = (Unit)pObj;
                pRes.AddObject(pUnit);
            }
            return pRes;
        }

        /// <summary>
        /// Removes the first session with this UID and returns 0, or -1 when none exists. It sends
        /// nothing to the device; disconnecting is left to the caller.
        /// </summary>
        public int DeleteDeviceSession(uint nUID)
        {
            Monitor.Enter(m_lstDevice);
            foreach (DeviceSession pRes in m_lstDevice)
            {
                if (pRes.m_nUID == nUID)
                {
                    m_lstDevice.Remove(pRes);
                    Monitor.Exit(m_lstDevice);
                    return 0;
                }
            }
            Monitor.Exit(m_lstDevice);
            return -1;
        }

        /// <summary>
        /// Disconnects every session, then empties the list. The sessions are copied into an array
        /// under the lock, and the lock is released before the disconnects, so Req_DeviceDisConnect
        /// runs without holding the device list lock. Each disconnect gets a new eUDEV_DELETE
        /// request with its own sequence ID and a new Device whose only set field is the session's
        /// UID.
        /// </summary>
        public void DeleteAllDeviceSession()
        {
            Monitor.Enter(m_lstDevice);
            var aSessions = new DeviceSession[m_lstDevice.Count];
            m_lstDevice.CopyTo(aSessions);
            Monitor.Exit(m_lstDevice);

            foreach (DeviceSession pXnsSess in aSessions)
            {
                var pReq = new RequestObj();
                var pDev = new Device();
                pReq.m_nCommand = REQ_TYPE.eUDEV_DELETE;
                pReq.m_nSeqID = GetNextSeqID();
                pReq.m_lstData.Add(pDev);
                pDev.m_nUID = pXnsSess.m_nUID;
                Req_DeviceDisConnect(pReq);
            }

            Monitor.Enter(m_lstDevice);
            // Cleared here instead of per session, because the delete replies may arrive after
            // this method has returned.
            m_lstDevice.Clear();
            Monitor.Exit(m_lstDevice);
        }

        /// <summary>
        /// Handles a disconnect reply. The pending request must exist and carry at least one unit;
        /// otherwise the method logs and returns -1. Every unit in the request has its status reset
        /// to 0. A request whose result was already set to ID_NOT_CONNECTED before sending (as
        /// Evt_ConnectFail does) ends here without telling MediaMan. For a delete, the outcome is
        /// reported as CMD_OK whatever the native error was. Other commands report the mapped
        /// native error.
        /// </summary>
        public int Res_DeviceDisConnect(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            Unit pDevice;
            object[] strDbgParam;
            if ((pReqObj != null) && (pReqObj.m_lstData.Count != 0))
            {
                pDevice = (Unit)(pReqObj.m_lstData[0]);
                strDbgParam = new object[2] { pDevice.m_strName, pDevice.m_nStatus };
                NVRUtil.OutputDebugString(5, this, String.Format("[XYZ-2010/11/18] DeviceCenter::Res_DeviceDisConnect() {0} {1} ", strDbgParam));
                pDevice.m_nStatus = 0;
                foreach (BaseObj pObj in pReqObj.m_lstData)
                {
                    ((Unit)pObj).m_nStatus = 0;
                }
                if (pReqObj.m_nResCode == RES_CODE.ID_NOT_CONNECTED)
                {
                    return 0;
                }

                // Order for a delete: report success, drop the session, then queue
                // XNS_CMD_DEVICE_DELETE so the worker thread finishes the delete through
                // Req_DeviceDelete.
                if (pReqObj.m_nCommand == REQ_TYPE.eUDEV_DELETE)
                {
                    pReqObj.m_nResCode = RES_CODE.CMD_OK;
                    MediaMan.GetInstance().OnResponse(pReqObj);
                    DeleteDeviceSession(pDevice.m_nUID);
                    PushWaitXnsReqData((uint)XNS_CMD.XNS_CMD_DEVICE_DELETE, pReqObj);
                }
                else
                {
                    pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                    MediaMan.GetInstance().OnResponse(pReqObj);
                }
                return 0;
            }
            NVRUtil.OutputDebugString(1, this, "[XYZ-2010/11/18] DeviceCenter::Res_DeviceDisConnect() UnHandled 1");
            return -1;
        }

        /// <summary>
        /// Handles a media-open reply. The pending request must be an eMEDIA_OPEN, or the method
        /// logs and returns -1. The native error is mapped, except XNSE_LIMIT_ALREADY_SET, which
        /// gets its own result code. MediaMan hears the result first, then cleanup runs depending
        /// on the native error. The value returned is MediaMan's OnResponse result.
        /// </summary>
        public int Res_MediaOpen(xns_request_tag* pXnsReq)
        {
            RequestObj pReqObj = PopXnsResData(pXnsReq->m_nXnsSeqID);
            int nRes;
            object[] strDbgMedia, strDbgReq;
            MediaReq pMediaUnit;
            Unit pUnit;
            RequestObj pReq;
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eMEDIA_OPEN))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pXnsReq->m_xnserr);
                if (pXnsReq->m_xnserr == (int)XNSError.XNSE_LIMIT_ALREADY_SET)
                {
                    pReqObj.m_nResCode = RES_CODE.CMD_MEDIA_LIMIT_ALREADY_SET;
                }

                // The first data item must be a MediaReq; its unit UID is used only to find a name
                // for the log line.
                pMediaUnit = (MediaReq)(pReqObj.m_lstData[0]);
                pUnit = GetUnitWithUID(pMediaUnit.m_nUID);
                if (pUnit != null)
                {
                    strDbgMedia = new object[4];
                    strDbgMedia[0] = pMediaUnit.m_nMediaID;
                    strDbgMedia[1] = pMediaUnit.m_nAgentMID;
                    strDbgMedia[2] = pReqObj.m_nResCode;
                    strDbgMedia[3] = pUnit.m_strName;
                    strDbgReq = new object[5];
                    strDbgReq[0] = pReqObj.m_nCommand;
                    strDbgReq[1] = pReqObj.m_nSubCommand;
                    strDbgReq[2] = pReqObj.m_nSeqID;
                    strDbgReq[3] = pReqObj.PeekLastManType();
                    strDbgReq[4] = pReqObj.m_lSessionID;
                    NVRUtil.OutputDebugString(3, this, String.Format("6--- [RES] CMD[{0}],SUB_CMD[{1}],SEQ[{2}],ReqMan[{3}],SID[{4}]", strDbgReq)
                        //뒤에 다른 포맷 추가 
                        + String.Format(" : MID[{0}],AMID[{1}],XNS_RES[{2}],NAME[{3}]", strDbgMedia));
                }

                nRes = MediaMan.GetInstance().OnResponse(pReqObj);
                // Cleanup depends on the raw native error, not on the mapped result.
                switch (pXnsReq->m_xnserr)
                {
                case (int)XNSError.XNSE_OK:
                case (int)XNSError.XNSE_ALREADY_LOGGED_IN:
                {
                    // For OK or already-logged-in replies whose mapped result is not CMD_OK, an
                    // eMEDIA_CLOSE request is built from the same MediaReq with a new sequence ID
                    // and sent. This closes the stream the device opened but the caller was told
                    // failed.
                    if (pReqObj.m_nResCode != RES_CODE.CMD_OK)
                    {
                        pReq = new RequestObj();
                        pReq.m_nCommand = REQ_TYPE.eMEDIA_CLOSE;
                        pReq.m_nSeqID = GetNextSeqID();
                        pReq.m_lstData.Add(pMediaUnit);
                        strDbgMedia = new object[3];
                        strDbgMedia[0] = pMediaUnit.m_nMediaID;
                        strDbgMedia[1] = pMediaUnit.m_nAgentMID;
                        strDbgMedia[2] = pReqObj.m_nResCode;
                        strDbgReq = new object[5];
                        strDbgReq[0] = pReqObj.m_nCommand;
                        strDbgReq[1] = pReqObj.m_nSubCommand;
                        strDbgReq[2] = pReqObj.m_nSeqID;
                        strDbgReq[3] = pReqObj.PeekLastManType();
                        strDbgReq[4] = pReqObj.m_lSessionID;
                        NVRUtil.OutputDebugString(1, this, String.Format("[ERROR] [RES] CMD[{0}],SUB_CMD[{1}],SEQ[{2}],ReqMan[{3}],SID[{4}]", strDbgReq)
                            //뒤에 다른 포맷 추가 
                            + String.Format(" : MID[{0}],AMID[{1}],XNS_RES[{2}]", strDbgMedia));
                        Req_MediaClose(pReq);
                    }
                    break;
                }
                default:
                {
                    // Any other native error removes the media session from MediaCenter, keyed by
                    // the agent media ID, so no stale entry stays after a failed open.
                    MediaCenter.GetInstance().DeleteMediaSession(pMediaUnit.m_nAgentMID);
                    break;
                }
                }
                return nRes;
            }

            NVRUtil.OutputDebugString(1, this, new StackFrame(true), "[ERROR] [XYZ-2010/11/18] DeviceCenter::Res_MediaOpen() Unhandled 1");
            return -1;
        }

        /// <summary>
        /// Handles a media-close reply. The pending request must be an eMEDIA_CLOSE. Its result is
        /// the mapped native error. If the unit can be found by the MediaReq's UID, a detailed log
        /// line is written, then MediaMan is told. A missing or mismatched request is logged and
        /// returns -1.
        /// </summary>
        public int Res_MediaClose(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            object[] strDbgParam;
            MediaReq pMedia;
            Unit pUnit;
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eMEDIA_CLOSE))
            {
                pMedia = (MediaReq)(pReqObj.m_lstData[0]);
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                pUnit = GetUnitWithUID(pMedia.m_nUID);
                if (pUnit != null)
                {
                    strDbgParam = new object[8];
                    strDbgParam[0] = pReqObj.m_nCommand;
                    strDbgParam[1] = pReqObj.m_nSubCommand;
                    strDbgParam[2] = pUnit.m_nUID;
                    strDbgParam[3] = pUnit.m_strName;
                    strDbgParam[4] = pMedia.m_nMediaID;
                    strDbgParam[5] = pReqObj.m_nSeqID;
                    strDbgParam[6] = pMedia.m_nAgentMID;
                    strDbgParam[7] = pReqObj.m_nResCode;
                    NVRUtil.OutputDebugString(3, this, String.Format("[RES]-4--- CMD[{0}],SUB_CMD[{1}],UID[{2}],NAME[{3}],MID[{4}],Seq[{5}],AMID[{6}],RES[{7}],DeviceCenter", strDbgParam));
                }

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }

            NVRUtil.OutputDebugString(1, this, "[XYZ-2010/11/18] DeviceCenter::Res_MediaClose() Unhandled 1");
            return -1;
        }

        /// <summary>
        /// Talk-control reply. It only reports the mapped error for an eMEDIA_TALK request. A
        /// mismatch or a missing request returns -1 without logging, and the popped entry is not
        /// put back.
        /// </summary>
        public int Res_MediaTalkControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eMEDIA_TALK))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Calendar search reply. The command type is not checked. Bits 0 to 30 of the native
        /// calendar bitfield are spread into m_aCalendar[0..30], one byte per bit. Example:
        /// calendar 0b101 sets index 0 to 1, index 1 to 0, index 2 to 1 and the rest to 0. A null
        /// body skips the loop and leaves the array as it was, but the mapped error is still
        /// reported. m_aCalendar must hold at least 31 bytes.
        /// </summary>
        public int Res_SearchCalendar(xns_request_tag* pReq)
        {
            int n;
            RequestObj pReqObj;
            var pXnsRes = (xns_search_query_tag*)(pReq->m_unResBody.ptr);

            pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            if (pReqObj == null)
            {
                return -1;
            }

            var pSearchTime = (SearchTime)(pReqObj.m_lstData[0]);

            for (n = 0; pXnsRes != null && n < 31; n++)
            {
                pSearchTime.m_aCalendar[n] = (byte)((pXnsRes->m_unResults.bitfield.calendar >> n) & 1);
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponse(pReqObj);
        }

        /// <summary>
        /// Digital auto-tracking reply; it only accepts eMEDIA_EXECUTE_TRACK requests and reports
        /// the mapped native error.
        /// </summary>
        public int Res_SetDigitalAutoTracking(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eMEDIA_EXECUTE_TRACK))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// PTZ control reply for ePTZ_EXECUTE requests. For get, set, partial-set and execute
        /// request types, the request's hot list is rebuilt from the native reply. Any other
        /// request type leaves the list untouched. Either way, MediaMan gets the mapped result.
        /// </summary>
        public int Res_PtzControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.ePTZ_EXECUTE))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                switch (pReq->m_nReqType)
                {
                case (int)XNS_REQ_XET.XNS_REQ_GET:
                case (int)XNS_REQ_XET.XNS_REQ_SET_PARTIAL:
                case (int)XNS_REQ_XET.XNS_REQ_SET:
                case (int)XNS_REQ_XET.XNS_REQ_EXECUTE:
                {
                    var pMyXnsRes = (xns_ptz_hot_list_tag*)(pReq->m_unResBody.ptr);
                    var pMyReq = (PtzCtrl)(pReqObj.m_lstData[0]);
                    PtzCtrl.ListItem pCtrlItem;
                    int n;

                    // The list is cleared before the null check, so a reply without a body ends up
                    // with an empty list, not the previous items.
                    pMyReq.m_lstItem.Clear();
                    if (pMyXnsRes != null)
                    {
                        n = 0;
                        if (n < pMyXnsRes->m_nCount)
                        {
                            // The item array is read with raw offsets: the first item starts 20
                            // bytes after the list header and items are 36 bytes apart. Example:
                            // the third item is at header + 20 + 72. These numbers must match the
                            // native struct layout.
                            var pList = (xns_ptz_hot_list_item_tag*)((byte*)pMyXnsRes + 20);
                            do
                            {
                                pCtrlItem = new PtzCtrl.ListItem();
                                pCtrlItem.m_nIndex = (uint)pList->m_nIndex;
                                NVRUtil.ConvertCharToString((sbyte*)(pList->m_strName), ref pCtrlItem.m_strName);
                                pMyReq.m_lstItem.Add(pCtrlItem);
                                n++;
                                pList = (xns_ptz_hot_list_item_tag*)((byte*)pList + 36);
                            } while (n < pMyXnsRes->m_nCount);
                        }
                    }
                    break;
                }
                default:
                {
                    break;
                }
                }
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Config import reply, where one request gets several replies. While the native error is
        /// XNSE_DATA_NOT_EXIST97, the reply is treated as a progress step: the entry is only
        /// peeked, so it stays pending. MediaMan gets a Copy of the request, not the object still
        /// in the pending list. Any other error pops the entry and reports the request itself as
        /// the final reply. The progress value is read from the native body on every reply.
        /// </summary>
        public int Res_ConfigImport(xns_request_tag* pReq)
        {
            RequestObj pReqObj;
            if (pReq->m_xnserr == (int)XNSError.XNSE_DATA_NOT_EXIST97)
            {
                pReqObj = PeekXnsResData(pReq->m_nXnsSeqID);
            }
            else
            {
                pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            }

            RequestObj pReqObj2;
            var pXnsRes = (xns_cfg_import*)(pReq->m_unResBody.ptr);

            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eCFG_IMPORT))
            {
                var pMyReq = (CfgImport)(pReqObj.m_lstData[0]);
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                // Progress is stored on the CfgImport before either branch, so both the copy and
                // the final request carry the latest value.
                pMyReq.m_nProgress = (uint)pXnsRes->m_nProgress;

                if (pReq->m_xnserr == (int)XNSError.XNSE_DATA_NOT_EXIST97)
                {
                    pReqObj2 = pReqObj.Copy();
                    return MediaMan.GetInstance().OnResponse(pReqObj2);
                }
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Config export reply, with the same progress handling as Res_ConfigImport:
        /// XNSE_DATA_NOT_EXIST97 peeks and reports a copy, any other error pops and reports the
        /// pending request itself. No progress field is read here; only the mapped result changes.
        /// </summary>
        public int Res_ConfigExport(xns_request_tag* pReq)
        {
            RequestObj pReqObj;
            if (pReq->m_xnserr == (int)XNSError.XNSE_DATA_NOT_EXIST97)
            {
                pReqObj = PeekXnsResData(pReq->m_nXnsSeqID);
            }
            else
            {
                pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            }
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eCFG_EXPORT))
            {
                CfgExport pMyReq = (CfgExport)(pReqObj.m_lstData[0]);
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                if (pReq->m_xnserr == (int)XNSError.XNSE_DATA_NOT_EXIST97)
                {
                    RequestObj pReqObj2 = pReqObj.Copy();
                    return MediaMan.GetInstance().OnResponse(pReqObj2);
                }
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Alarm output reply for eUDEV_ALARM_OUT requests; only the mapped native error is passed
        /// on.
        /// </summary>
        public int Res_AlarmOut(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_ALARM_OUT))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Reply to a get request for external controls. The native count is stored on the request
        /// list. Then one ExternalControlUnit is appended per native entry, after any items already
        /// in m_list. The native entry array is reached through a pointer stored 16 bytes into the
        /// list header, and entries are 80 bytes apart. Example: a count of 3 reads entries at
        /// offsets 0, 80 and 160. Each new unit takes its UID from the request, not from the reply.
        /// </summary>
        public int Res_GetExternalControlInfo(xns_request_tag* pReq)
        {
            ExternalControlUnit last;
            xns_external_control_unit* aCtrl;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            var pExtCtrlRes = (xns_external_control_list*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_EXTERNAL_CTRL_GET))
            {
                var pExtCtrlReq = (ExternalControlList)(pReqObj.m_lstData[0]);
                pExtCtrlReq.m_nCount = (uint)pExtCtrlRes->m_nCount;

                uint nLoop = 0;
                if ((uint)pExtCtrlRes->m_nCount > 0)
                {
                    byte* pUnits = *(byte**)((byte*)pExtCtrlRes + 16);
                    int idx = 0;
                    do
                    {
                        aCtrl = (xns_external_control_unit*)(pUnits + idx);

                        last = new ExternalControlUnit();

                        // The unit's object ID is the first m_aOID.Length bytes of the native
                        // entry.
                        Marshal.Copy((IntPtr)aCtrl, last.m_aOID, 0, last.m_aOID.Length);
                        last.m_nUID = pExtCtrlReq.m_nUID;
                        last.m_nIndex = (ushort)aCtrl->m_nIndex;
                        last.m_nStatus = (EXTERNAL_AUX_STATUS)aCtrl->m_nStatus;
                        last.m_nType = (EXTERNAL_CONTROL_TYPE)aCtrl->m_nTypeEx;
                        NVRUtil.ConvertCharToString((sbyte*)(aCtrl->m_strName), ref last.m_strName);
                        pExtCtrlReq.m_list.Add(last);
                        nLoop++;

                        idx += 80;
                    } while (nLoop < (uint)pExtCtrlRes->m_nCount);
                }
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Reply to a single external-control command. The request's own ExternalControlUnit is
        /// overwritten with the device's reported object ID, index, status, type and name. The
        /// object ID comes from the start of the native body.
        /// </summary>
        public int Res_ExternalControl(xns_request_tag* pReq)
        {
            ExternalControlUnit pExtCtrlReq;
            xns_external_control_unit* pXnsCtrl;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            pXnsCtrl = (xns_external_control_unit*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_EXTERNAL_CTRL))
            {
                pExtCtrlReq = (ExternalControlUnit)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsCtrl, pExtCtrlReq.m_aOID, 0, pExtCtrlReq.m_aOID.Length);
                pExtCtrlReq.m_nIndex = (ushort)pXnsCtrl->m_nIndex;
                pExtCtrlReq.m_nStatus = (EXTERNAL_AUX_STATUS)pXnsCtrl->m_nStatus;
                pExtCtrlReq.m_nType = (EXTERNAL_CONTROL_TYPE)pXnsCtrl->m_nTypeEx;
                NVRUtil.ConvertCharToString((sbyte*)(pXnsCtrl->m_strName), ref pExtCtrlReq.m_strName);
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// PTZ position reply. The object ID comes from the start of the native position struct.
        /// Pan, tilt and zoom are copied into the request's PtzPos as integers.
        /// </summary>
        public int Res_PtzGetPos(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            PtzPos pPtzPos;
            xns_ptz_position_tag* pXnsPos;

            pXnsPos = (xns_ptz_position_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.ePTZ_GET_POSITION))
            {
                pPtzPos = (PtzPos)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nPan = (int)pXnsPos->m_nPan;
                pPtzPos.m_nTilt = (int)pXnsPos->m_nTilt;
                pPtzPos.m_nZoom = (int)pXnsPos->m_nZoom;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Set-position reply. It writes the position the device reports back into the request, the
        /// same way the get reply does.
        /// </summary>
        public int Res_PtzSetPos(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            PtzPos pPtzPos;
            xns_ptz_position_tag* pXnsPos;

            pXnsPos = (xns_ptz_position_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.ePTZ_SET_POSITION))
            {
                pPtzPos = (PtzPos)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nPan = (int)pXnsPos->m_nPan;
                pPtzPos.m_nTilt = (int)pXnsPos->m_nTilt;
                pPtzPos.m_nZoom = (int)pXnsPos->m_nZoom;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Restart-power reply. The device's existing m_byteOID array is overwritten with as many
        /// bytes of the native target as that array holds.
        /// </summary>
        public int Res_RestartDevicePower(xns_request_tag* pReq)
        {
            xns_taget_tag* pXnsDOid;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            pXnsDOid = (xns_taget_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_RESTART_POWER))
            {
                var pDevice = (Device)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsDOid, pDevice.m_byteOID, 0, pDevice.m_byteOID.Length);
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Position-with-speed reply. Like Res_PtzGetPos, but it also copies the speed.
        /// </summary>
        public int Res_PtzGetPosSpeed(xns_request_tag* pReq)
        {
            PtzPos pPtzPos;
            xns_ptz_position_tag* pXnsPos;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            pXnsPos = (xns_ptz_position_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.ePTZ_GET_POSITION_SPEED))
            {
                pPtzPos = (PtzPos)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nPan = (int)pXnsPos->m_nPan;
                pPtzPos.m_nTilt = (int)pXnsPos->m_nTilt;
                pPtzPos.m_nZoom = (int)pXnsPos->m_nZoom;
                pPtzPos.m_nSpeed = (int)pXnsPos->m_nSpeed;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Set-position-with-speed reply. Only the object ID and the speed are copied back; pan,
        /// tilt and zoom keep the values the caller sent.
        /// </summary>
        public int Res_PtzSetPosSpeed(xns_request_tag* pReq)
        {
            PtzPos pPtzPos;
            xns_ptz_position_tag* pXnsPos;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            pXnsPos = (xns_ptz_position_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.ePTZ_SET_POSITION_SPEED))
            {
                pPtzPos = (PtzPos)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nSpeed = (int)pXnsPos->m_nSpeed;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Normalized position reply. Pan, tilt and zoom are stored as floats and speed as an
        /// integer.
        /// </summary>
        public int Res_PtzGetPosNormalize(xns_request_tag* pReq)
        {
            PtzPosNormalize pPtzPos;
            xns_ptz_position_normalize_tag* pXnsPos;

            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            pXnsPos = (xns_ptz_position_normalize_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_PTZ_GET_POS_NORMALIZE))
            {
                pPtzPos = (PtzPosNormalize)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nPan = (float)pXnsPos->m_nPan;
                pPtzPos.m_nTilt = (float)pXnsPos->m_nTilt;
                pPtzPos.m_nZoom = (float)pXnsPos->m_nZoom;
                pPtzPos.m_nSpeed = (int)pXnsPos->m_nSpeed;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Normalized set reply. It copies back only the object ID and the speed, as
        /// Res_PtzSetPosSpeed does.
        /// </summary>
        public int Res_PtzSetPosNormalize(xns_request_tag* pReq)
        {
            PtzPosNormalize pPtzPos;
            xns_ptz_position_normalize_tag* pXnsPos;
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);

            pXnsPos = (xns_ptz_position_normalize_tag*)(pReq->m_unResBody.ptr);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_PTZ_SET_POS_NORMALIZE))
            {
                pPtzPos = (PtzPosNormalize)(pReqObj.m_lstData[0]);

                Marshal.Copy((IntPtr)pXnsPos, pPtzPos.m_aOID, 0, pPtzPos.m_aOID.Length);
                pPtzPos.m_nSpeed = (int)pXnsPos->m_nSpeed;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Image enhancement set reply. No command check and no struct copy; it pops the request,
        /// maps the error and reports through OnResponseEx instead of OnResponse. The four handlers
        /// below follow the same pattern.
        /// </summary>
        public int Res_ImageEnhancementSet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                // debug message
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageEnhancementSet() - ResObj == nullptr");
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// Camera image set reply. It reports only the mapped native error through OnResponseEx.
        /// </summary>
        public int Res_ImageCameraSet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                // debug message
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageCameraSet() - ResObj == nullptr");
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// Auto-tracking control reply. It reports only the mapped native error through
        /// OnResponseEx.
        /// </summary>
        public int Res_AutotrackingControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                // debug message
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_AutotrackingControl() - ResObj == nullptr");
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// Auto-tracking settings reply. It reports only the mapped native error through
        /// OnResponseEx.
        /// </summary>
        public int Res_AutotrackingSet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                // debug message
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_AutotrackingSet() - ResObj == nullptr");
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// Focus control reply. It reports only the mapped native error through OnResponseEx.
        /// </summary>
        public int Res_ImageFocusControl(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                // debug message
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_ImageFocusControl() - ResObj == nullptr");
                return -1;
            }
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// Defog reply for both get and set. Mode and level are read back from the native body in
        /// either case. The command type is not checked. m_bGet only picks the label in the log
        /// line. The result goes out through OnResponseEx.
        /// </summary>
        public int Res_Defog(xns_request_tag* pReq)
        {
            bool bGet;
            string strCmd;
            object[] strDbgParam;
            xns_defog_tag* pXnsRes;
            RequestObj pReqObj;
            DefogCtrl pCtrl;

            bGet = true;

            pXnsRes = (xns_defog_tag*)(pReq->m_unResBody.ptr);
            pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if (pReqObj == null)
            {
                NVRUtil.OutputDebugString("[ERROR] DeviceCenter::Res_Defog() - ResObj == nullptr");
                return -1;
            }
            pCtrl = (DefogCtrl)(pReqObj.m_lstData[0]);

            pCtrl.m_nMode = (uint)pXnsRes->m_nMode;
            pCtrl.m_nLevel = (uint)pXnsRes->m_nLevel;

            strDbgParam = new object[4];
            // bGet is always true, so this is just a test of m_bGet.
            if (pCtrl.m_bGet == bGet)
            {
                strCmd = "XNS_CMD_DEFOG_GET";
            }
            else
            {
                strCmd = "XNS_CMD_DEFOG_SET";
            }
            strDbgParam[0] = strCmd;
            strDbgParam[1] = pCtrl.m_nUID;
            strDbgParam[2] = pCtrl.m_nMode;
            strDbgParam[3] = pCtrl.m_nLevel;
            NVRUtil.OutputDebugString(string.Format("[Res_Defog] xns_execute {0} UID[{1}] Mode[{2}] Level[{3}]", strDbgParam));
            pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);

            return MediaMan.GetInstance().OnResponseEx(pReqObj);
        }

        /// <summary>
        /// The device has connected. The session is marked XNS_READY. An eUDEV_UPDATE request is
        /// built around the session's first Device unit and queued as XNS_CMD_OBJECT_LIST, so the
        /// worker thread fetches the object list. The method returns 0 before that fetch happens. A
        /// missing session, or a session without a Device, returns ID_DEVOBJ_NOT_FOUND and queues
        /// nothing.
        /// </summary>
        public int Evt_DeviceConnect(xns_event_tag* pEvent)
        {
            RequestObj pMyReq;
            DeviceSession pXnsSess;
            object[] strDbgCnxID, strDbgName, strDbgParam;
            pXnsSess = GetDeviceSession((uint)pEvent->m_nCnxID);

            if (pXnsSess == null)
            {
                strDbgCnxID = new object[1];
                strDbgCnxID[0] = (uint)pEvent->m_nCnxID;
                NVRUtil.OutputDebugString(1, this, String.Format("[XYZ-2010/11/18] DeviceCenter::Evt_DeviceConnect() pEvent->m_nCnxID[{0}] ERR_NO_OBJECT 1", strDbgCnxID));
                return (int)RES_CODE.ID_DEVOBJ_NOT_FOUND;
            }

            pXnsSess.nStatus = (uint)XNSSTATUS.XNS_READY;

            pMyReq = new RequestObj();
            pMyReq.m_nCommand = REQ_TYPE.eUDEV_UPDATE;
            pMyReq.m_nSeqID = GetNextSeqID();
            // Locks the unit list so the scan can't race with AddObject or UpdateObjects changing
            // it.
            lock (pXnsSess.m_lstUnit)
            {
                foreach (Unit pUnit in pXnsSess.m_lstUnit)
                {
                    if (pUnit.GetType() == typeof(Device))
                    {
                        pMyReq.m_lstData.Add(pUnit);
                        strDbgName = new object[] { pUnit.m_strName };
                        NVRUtil.OutputDebugString(5,
                            this, String.Format(
                                "[XYZ-2010/11/18] DeviceCenter::Evt_DeviceConnect() {0}"
                                                , strDbgName));
                        break;
                    }
                }
            }

            if (pMyReq.m_lstData.Count == 0)
            {
                strDbgParam = new object[1];
                strDbgParam[0] = (uint)pEvent->m_nCnxID;
                NVRUtil.OutputDebugString(1, this, String.Format("[XYZ-2010/11/18] DeviceCenter::Evt_DeviceConnect() pEvent->m_nCnxID[{0}] ERR_NO_DEVICE 2", strDbgParam));
                return (int)RES_CODE.ID_DEVOBJ_NOT_FOUND;
            }

            PushWaitXnsReqData((uint)XNS_CMD.XNS_CMD_OBJECT_LIST, pMyReq);
            return 0;
        }

        /// <summary>
        /// The device has disconnected. An event whose reserved field is XNSE_BUFFER_SIZE_SHORT is
        /// logged and dropped, and the session status is left unchanged. Otherwise the session is
        /// marked XNS_NONE. MediaMan gets a DEVICE_DISCONNECT event whose UID is the connection ID
        /// and whose data lists every unit of the session.
        /// </summary>
        public int Evt_DeviceDisConnect(xns_event_tag* pEvent)
        {
            DeviceSession pXnsSess;
            EventObj pMyEvent;
            object[] strDbgName;
            object[] strDbgParam;

            if (pEvent->m_nReserved == (int)XNSError.XNSE_BUFFER_SIZE_SHORT)
            {
                strDbgParam = new object[3];
                strDbgParam[0] = (uint)pEvent->m_nCmd;
                strDbgParam[1] = (uint)pEvent->m_nCnxID;
                strDbgParam[2] = (uint)pEvent->m_nReserved;
                NVRUtil.OutputDebugString(1, this, String.Format("[ERROR] [EVT] CMD[{0}],CNX[{1}],RES[{2}]", strDbgParam));
                return -1;
            }

            pMyEvent = new EventObj();
            pXnsSess = GetDeviceSession((uint)pEvent->m_nCnxID);

            if (pXnsSess == null)
            {
                NVRUtil.OutputDebugString(1, this, "[XYZ-2010/11/18] DeviceCenter::Evt_DeviceDisConnect() UnHandled 1");
                return -1;
            }

            if (pXnsSess.m_lstUnit.Count > 0)
            {
                strDbgName = new object[1] { pXnsSess.m_lstUnit[0].m_strName };
                NVRUtil.OutputDebugString(5, this, String.Format("DeviceCenter::Evt_DeviceConnect(Received XNS_EVT_DEVICE_DISCONNECT) {0}", strDbgName));
            }

            pXnsSess.nStatus = (uint)XNSSTATUS.XNS_NONE;
            pMyEvent.m_nUID = (uint)pEvent->m_nCnxID;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_DISCONNECT;
            // The units are added to the event under the unit list lock, so the event gets a
            // consistent snapshot.
            lock (pXnsSess.m_lstUnit)
            {
                foreach (Unit pUnit in pXnsSess.m_lstUnit)
                {
                    pMyEvent.m_lstData.Add(pUnit);
                }
            }

            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Object list event. The session is refreshed with UpdateObjects first, so the GetObject
        /// lookups below see the new units. Then the native object array is walked and each object
        /// that maps to a known unit is added to a DEVICE_OBJECTS event with m_nParam 2. Objects
        /// with no matching unit are left out of the event but still logged.
        /// </summary>
        public int Evt_ObjectList(xns_event_tag* pEvent)
        {
            xns_objects_tag* pXnsRes;
            EventObj pMyEvent;
            int n, i;
            DeviceSession pXnsSess;
            Unit pUnit;
            byte[] aOID;
            xns_object_tag* pXnsDev;
            byte* pObjects;
            object[] strDbgParam;
            string strName = null;
            pMyEvent = new EventObj();
            pXnsRes = (xns_objects_tag*)(pEvent->m_unEvtBody.ptr);
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_OBJECTS;
            pMyEvent.m_nParam = 2;
            pXnsSess = GetDeviceSession((uint)pEvent->m_nCnxID);

            if (pXnsSess == null)
            {
                NVRUtil.OutputDebugString(1, this, "[XYZ-2010/11/18] DeviceCenter::Evt_ObjectList() Unhandled 1");
                return -1;
            }

            pXnsSess.UpdateObjects(pXnsRes);

            n = 0;
            if (n < pXnsRes->m_nCount)
            {
                i = 0;
                // Raw layout: the array pointer sits 8 bytes into the header, and objects are 816
                // bytes apart. Within an object, the ID is 10 bytes at offset 8 and the name
                // starts at offset 18. Example: the third object starts at base + 1632.
                pObjects = *(byte**)((byte*)pXnsRes + 8);
                do
                {
                    pXnsDev = (xns_object_tag*)(pObjects + i);
                    aOID = new byte[10];
                    Marshal.Copy((IntPtr)((byte*)pXnsDev + 8), aOID, 0, 10);

                    NVRUtil.ConvertCharToString((sbyte*)pXnsDev + 18, ref strName);
                    strDbgParam = new object[2];
                    strDbgParam[0] = strName;
                    // The byte at offset 82 is only logged; nothing else reads it.
                    strDbgParam[1] = *((sbyte*)pXnsDev + 82);
                    NVRUtil.OutputDebugString(String.Format("[XYZ-2010/11/18] DeviceCenter::Evt_ObjectList() {0} {1}", strDbgParam));
                    pUnit = pXnsSess.GetObject(aOID);
                    if (pUnit != null)
                    {
                        pMyEvent.m_lstData.Add(pUnit);
                    }
                    n++;
                    i += 816;
                } while (n < pXnsRes->m_nCount);
            }
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Autoscan result. The native scan record is copied into a DeviceIpScan. The MAC becomes
        /// six lowercase two-digit hex pairs, so bytes 0, 26, 255, ... become "00:1a:ff:...". The
        /// IP address, subnet mask and gateway are each blanked when ChkIpAddress rejects them.
        /// Three filters can stop the event (listed below). Results that pass go to MediaMan as a
        /// DEVICE_SCAN event with UID 0.
        /// </summary>
        public int Evt_DeviceAutoScan(xns_event_tag* pEvent)
        {
            DeviceIpScan pScanInfo;
            EventObj pMyEvent;
            xns_device_autoscan_tag* pXnsEvent;
            object[] strDbgParam;
            pMyEvent = new EventObj();
            pXnsEvent = (xns_device_autoscan_tag*)(pEvent->m_unEvtBody.ptr);

            pScanInfo = new DeviceIpScan();
            strDbgParam = new object[6];
            strDbgParam[0] = pXnsEvent->m_aMac[0];
            strDbgParam[1] = pXnsEvent->m_aMac[1];
            strDbgParam[2] = pXnsEvent->m_aMac[2];
            strDbgParam[3] = pXnsEvent->m_aMac[3];
            strDbgParam[4] = pXnsEvent->m_aMac[4];
            strDbgParam[5] = pXnsEvent->m_aMac[5];
            pScanInfo.m_strMACAddress = String.Format("{0:x02}:{1:x02}:{2:x02}:{3:x02}:{4:x02}:{5:x02}", strDbgParam);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strVendorName), ref pScanInfo.m_strVendorName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strModelName), ref pScanInfo.m_strModelName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strDeviceName), ref pScanInfo.m_strDeviceName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strIPAddress), ref pScanInfo.m_strIPAddress);
            // Bad address fields are replaced with empty strings; the scan result is still
            // reported, not dropped.
            if (!Module1.ChkIpAddress(pScanInfo.m_strIPAddress))
            {
                pScanInfo.m_strIPAddress = "";
            }
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strSubnetMask), ref pScanInfo.m_strSubnetMask);
            if (!Module1.ChkIpAddress(pScanInfo.m_strSubnetMask))
            {
                pScanInfo.m_strSubnetMask = "";
            }
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strGateway), ref pScanInfo.m_strGateway);
            if (!Module1.ChkIpAddress(pScanInfo.m_strGateway))
            {
                pScanInfo.m_strGateway = "";
            }
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strModelType), ref pScanInfo.m_strModelType);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_szUUID), ref pScanInfo.m_strUUID);

            pScanInfo.m_nPort = (ushort)pXnsEvent->m_nPort;
            pScanInfo.m_nHttpPort = (ushort)pXnsEvent->m_nHttpPort;
            pScanInfo.m_bIpInstall = pXnsEvent->m_bIpInstall != 0;
            pScanInfo.m_nDeviceProtocolType = (uint)pXnsEvent->m_cProtoType;

            // Three filters each return 1285 without raising an event: a model name containing
            // "SRN" (case-sensitive), a vendor/model-type pair that CheckDeviceSupported rejects,
            // and an ONVIF device name that CheckDeviceSupportedOnvif rejects.
            if (pScanInfo.m_strModelName.Contains("SRN"))
            {
                return 1285;
            }

            // The model type is passed here, not the model name, so the ONVIF shortcut in
            // CheckDeviceSupported depends on the model type being "ONVIF".
            if (CheckDeviceSupported(pScanInfo.m_strVendorName, pScanInfo.m_strModelType) == false)
            {
                return 1285;
            }

            if (CheckDeviceSupportedOnvif(pScanInfo.m_strModelType, pScanInfo.m_strDeviceName) == false)
            {
                return 1285;
            }
            pMyEvent.m_nUID = 0;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_SCAN;
            pMyEvent.m_lstData.Add(pScanInfo);
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// IP install result. A null body returns ID_REJECTED. Otherwise the native record is
        /// copied into a DeviceIpInstall, and MediaMan gets a DEVICE_IPINSTALL event with UID 0.
        /// Unlike autoscan, the address fields are not validated. The install outcome comes from
        /// the event's reserved field, mapped through XnsErr2ResCode.
        /// </summary>
        public int Evt_DeviceIPInstall(xns_event_tag* pEvent)
        {
            xns_device_ipinstall_tag* pXnsEvent;
            DeviceIpInstall pIpInstallInfo;
            EventObj pMyEvent;
            object[] strDbgParam;
            pMyEvent = new EventObj();
            pXnsEvent = (xns_device_ipinstall_tag*)(pEvent->m_unEvtBody.ptr);

            pIpInstallInfo = new DeviceIpInstall();
            if (pXnsEvent == null)
            {
                return (int)RES_CODE.ID_REJECTED;
            }
            strDbgParam = new object[6];
            strDbgParam[0] = pXnsEvent->m_aMac[0];
            strDbgParam[1] = pXnsEvent->m_aMac[1];
            strDbgParam[2] = pXnsEvent->m_aMac[2];
            strDbgParam[3] = pXnsEvent->m_aMac[3];
            strDbgParam[4] = pXnsEvent->m_aMac[4];
            strDbgParam[5] = pXnsEvent->m_aMac[5];
            pIpInstallInfo.m_strMACAddress = String.Format("{0:x02}:{1:x02}:{2:x02}:{3:x02}:{4:x02}:{5:x02}", strDbgParam);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strVendorName), ref pIpInstallInfo.m_strVendorName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strModelName), ref pIpInstallInfo.m_strModelName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strDeviceName), ref pIpInstallInfo.m_strDeviceName);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strIPAddress), ref pIpInstallInfo.m_strIPAddress);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strSubnetMask), ref pIpInstallInfo.m_strSubnetMask);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strGateway), ref pIpInstallInfo.m_strGateway);
            NVRUtil.ConvertCharToString((sbyte*)(pXnsEvent->m_strPassword), ref pIpInstallInfo.m_strPassword);
            pIpInstallInfo.m_nPort = (ushort)pXnsEvent->m_nPort;
            pIpInstallInfo.m_nHttpPort = (ushort)pXnsEvent->m_nHttpPort;
            // The native result for this event travels in m_nReserved, not in a separate error
            // field.
            pIpInstallInfo.m_nResCode = XnsErr2ResCode((uint)pEvent->m_nReserved);
            pMyEvent.m_nUID = 0;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_IPINSTALL;
            pMyEvent.m_lstData.Add(pIpInstallInfo);
            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Alarm input event. The unit's 10-byte object ID sits 12 bytes into the device event
        /// body. Any of the five unit types may match. MediaMan gets a DEVICE_ALARM event carrying
        /// only the unit's UID, with no status. An unknown ID returns -1.
        /// </summary>
        public int Evt_AlarmIn(xns_event_tag* pEvent)
        {
            Unit pUnit;
            var pMyEvent = new EventObj();
            var pXnsEvent = (xns_device_event_tag*)(pEvent->m_unEvtBody.ptr);

            pUnit = GetUnitWithOID((byte*)pXnsEvent + 12);
            if (pUnit == null)
            {
                return -1;
            }
            pMyEvent.m_nUID = pUnit.m_nUID;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_ALARM;

            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Alarm output change. The object ID is read 12 bytes into the body and must belong to an
        /// AlarmOut unit. The new status is stored on the unit and sent as the event parameter. Any
        /// other match, or none, returns ID_DEVOBJ_NOT_FOUND.
        /// </summary>
        public int Evt_AlarmOut(xns_event_tag* pEvent)
        {
            Unit pUnit;
            var pMyEvent = new EventObj();
            var pXnsEvent = (xns_device_event_tag*)(pEvent->m_unEvtBody.ptr);

            pUnit = GetUnitWithOID((byte*)pXnsEvent + 12);
            if ((pUnit != null) && (pUnit.GetType() == typeof(AlarmOut)))
            {
                pMyEvent.m_nUID = pUnit.m_nUID;
                pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_ALARM_CHANGED;
                pMyEvent.m_nParam = pXnsEvent->m_nStatus;
                ((AlarmOut)pUnit).m_nEventStatus = pXnsEvent->m_nStatus;
                return MediaMan.GetInstance().OnEventEx(pMyEvent);
            }
            return (int)RES_CODE.ID_DEVOBJ_NOT_FOUND;
        }

        /// <summary>
        /// PTZ area zoom event. The object ID is at the very start of the body, and the zoom status
        /// is sent as the DEVICE_PTZ_AREA_ZOOM parameter.
        /// </summary>
        public int Evt_PTZ_AREA_ZOOM(xns_event_tag* pEvent)
        {
            Unit pUnit;
            var pMyEvent = new EventObj();
            var pXnsEvent = (xns_area_zoom_moving_tag*)(pEvent->m_unEvtBody.ptr);

            pUnit = GetUnitWithOID((byte*)pXnsEvent);
            if (pUnit == null)
            {
                return -1;
            }
            pMyEvent.m_nUID = pUnit.m_nUID;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_PTZ_AREA_ZOOM;
            pMyEvent.m_nParam = pXnsEvent->m_nStatus;

            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Connection failure event. Only XNSE_LOGIN_NOT_ALLOWED in the reserved field is handled;
        /// other codes are logged and return -1, and the session is left as it was. For a refused
        /// login, the session and every unit are marked XNS_UNAUTH. An ePING disconnect request is
        /// sent for the session's Device. A DEVICE_CONNECT_FAIL event with all units then goes to
        /// MediaMan.
        /// </summary>
        public int Evt_ConnectFail(xns_event_tag* pEvent)
        {
            DeviceSession pXnsSess;
            RequestObj pMyReqObj;
            var pMyEvent = new EventObj();
            Device pDevice;
            object[] strDbgParam;
            pXnsSess = GetDeviceSession((uint)pEvent->m_nCnxID);

            if (pXnsSess == null)
            {
                NVRUtil.OutputDebugString(1, this, "[XYZ-2010/11/18] DeviceCenter::Evt_ConnectFail() UnHandled 1");
                return -1;
            }

            if (pXnsSess.m_lstUnit.Count > 0)
            {
                strDbgParam = new object[] { pXnsSess.m_lstUnit[0].m_strName };
                NVRUtil.OutputDebugString(1, this, String.Format("DeviceCenter::Evt_ConnectFail(Received XNS_EVT_CONNECT_FAIL) {0}", strDbgParam));
            }

            uint nReserved = (uint)pEvent->m_nReserved;
            if (nReserved != (uint)XNSError.XNSE_LOGIN_NOT_ALLOWED)
            {
                strDbgParam = new object[] { nReserved };
                NVRUtil.OutputDebugString(1, this, String.Format(
                        "Connect Fail Event - pEvent->m_nErrCode != XNSE_ERR_LOGIN_NOT_ALLOWED , ERR_CODE is {0}"
                                                              , strDbgParam));
                return -1;
            }
            pXnsSess.nStatus = (uint)XNSSTATUS.XNS_UNAUTH;
            pMyEvent.m_nUID = (uint)pEvent->m_nCnxID;
            pMyEvent.m_nCommand = EVENT_TYPE.DEVICE_CONNECT_FAIL;
            pDevice = null;
            lock (pXnsSess.m_lstUnit)
            {
                // The loop does not stop at the first Device, so if several Device units exist,
                // the last one becomes the disconnect target.
                foreach (Unit pUnit in pXnsSess.m_lstUnit)
                {
                    if (pUnit.GetType() == typeof(Device))
                    {
                        pDevice = (Device)pUnit;
                    }
                    pUnit.m_nStatus = (int)XNSSTATUS.XNS_UNAUTH;
                    pMyEvent.m_lstData.Add(pUnit);
                }
            }

            pMyReqObj = new RequestObj();
            pMyReqObj.m_nCommand = REQ_TYPE.ePING;

            if (pDevice != null)
            {
                pMyReqObj.m_lstData.Add(pDevice);
                // ID_NOT_CONNECTED is set before sending, so Res_DeviceDisConnect resets unit
                // status but sends no second response for this request.
                pMyReqObj.m_nResCode = RES_CODE.ID_NOT_CONNECTED;

                Req_DeviceDisConnect(pMyReqObj);
            }

            return MediaMan.GetInstance().OnEventEx(pMyEvent);
        }

        /// <summary>
        /// Day/night get reply. The mode is copied from the native body into the request's
        /// DayNight, then the mapped error is reported.
        /// </summary>
        public int Res_DayNight_Get(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eVIDEO_DAY_NIGHT_GET))
            {
                ((DayNight)pReqObj.m_lstData[0]).m_nMode = ((xns_day_night_tag*)pReq->m_unResBody.ptr)->m_nMode;
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Day/night set reply for eVIDEO_DAY_NIGHT requests; only the mapped native error is
        /// passed on.
        /// </summary>
        public int Res_DayNight_Set(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eVIDEO_DAY_NIGHT))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Search authority reply for eMEDIA_SEARCH_AUTH requests; only the mapped native error is
        /// passed on.
        /// </summary>
        public int Res_SearchAuthority(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eMEDIA_SEARCH_AUTH))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Time sync reply for eUDEV_TIMESYNC_SET requests; only the mapped native error is passed
        /// on.
        /// </summary>
        public int Res_TimeSyncSet(xns_request_tag* pReq)
        {
            RequestObj pReqObj = PopXnsResData(pReq->m_nXnsSeqID);
            if ((pReqObj != null) && (pReqObj.m_nCommand == REQ_TYPE.eUDEV_TIMESYNC_SET))
            {
                pReqObj.m_nResCode = XnsErr2ResCode((uint)pReq->m_xnserr);
                return MediaMan.GetInstance().OnResponse(pReqObj);
            }
            return -1;
        }

        /// <summary>
        /// Timeout sweep run by the worker thread about once per second. It only looks at
        /// eUDEV_CONTROL requests with sub-command eUDEV_DOWNLOAD_CANCEL that have waited more than
        /// 40,000 ticks. It removes the first one found and answers it through OnResponseEx with a
        /// fixed result code. Example: registered at tick 10,000 and swept at 50,001, the gap of
        /// 40,001 is over the limit. At most one entry times out per sweep. Other requests are
        /// pruned only by the 30-minute check in PushXnsResData.
        /// </summary>
        public void Proc_ResDataTimeOut()
        {
            Monitor.Enter(m_lstXnsResData);
            XnsReqData pTimeoutData = null;
            RequestObj pReqObj;
            uint ulCurTime = Win32API.GetTickCount();
            foreach (XnsReqData pReqData in m_lstXnsResData)
            {
                pReqObj = pReqData.m_ReqObj;
                if ((pReqObj.m_nCommand == REQ_TYPE.eUDEV_CONTROL)
                            && (pReqObj.m_nSubCommand == SUB_REQ_TYPE.eUDEV_DOWNLOAD_CANCEL)
                            && (Win32API.GetTickDiff(pReqData.m_tRegTime, ulCurTime) > 40000))
                {
                    pTimeoutData = pReqData;
                    break;
                }
            }

            // Removal happens after the loop has ended, so the enumerator is not invalidated.
            if (pTimeoutData != null)
            {
                m_lstXnsResData.Remove(pTimeoutData);
                pTimeoutData.m_ReqObj.m_nResCode = (RES_CODE)513;
                // MediaMan is called while the pending-list lock is still held, so a handler that
                // calls back into PushXnsResData or PopXnsResData re-enters the same Monitor on
                // this thread.
                MediaMan.GetInstance().OnResponseEx(pTimeoutData.m_ReqObj);
            }
            Monitor.Exit(m_lstXnsResData);
        }
    }
}
