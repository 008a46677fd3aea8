/*
 * Runs as one shared instance that takes RequestObj commands, dispatches each by command code
 * (mostly to DeviceCenter) and sends replies back to the requesting manager's input sink. Add,
 * delete, update and get requests for cameras, videos and alarms are handled here by finding the
 * owning DeviceSession. The system sink registered through AcceptInput receives the events and
 * media passed to OnEventEx and OnMediaEx. Req_DeviceAutoScan and the timer callback share the
 * auto-scan timer and its run counter. Dispose runs Destroy, which stops the timer before it
 * releases the device and media centers.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.IManager;
using CommonLib.Units;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace DllMediaMan
{
	public class MediaMan : BaseMan
	{
		/// <summary>
		/// Set once by the static constructor, so GetInstance always returns this object unless
		/// other code assigns the public field.
		/// </summary>
		public static MediaMan m_Instance;

		/// <summary>
		/// Stays null until AcceptInput gets a SYSTEM_MAN input. While it is null, OnEventEx and
		/// OnMediaEx return 1311. Destroy clears it again.
		/// </summary>
		private IManInputSink m_ISystemSink;

		private DeviceCenter m_DevCenter;

		private MediaCenter m_MedCenter;

		/// <summary>
		/// One-shot timer (period 0). OnTimer_AutoScan re-arms it while m_nAutoScanIterator is
		/// still positive.
		/// </summary>
		private System.Threading.Timer m_hAutoScanTimer;

		/// <summary>
		/// Number of timed scans left. Req_DeviceAutoScan sets it to 2, and each callback lowers it
		/// by one. Starting at 2, the first callback leaves 1 and re-arms, and the second leaves 0
		/// and stops.
		/// </summary>
		private int m_nAutoScanIterator;

		private MediaMan()
		{
			// If any step below throws, bConstructed stays false and the finally block disposes
			// the base before the exception leaves the constructor.
			bool bConstructed = false;
			try
			{
				m_nManType = MAN_TYPE.MEDIA_MAN;
				
				// Both centers are fetched through GetInstance here and released through their
				// static Release methods in Destroy.
				m_DevCenter = DeviceCenter.GetInstance();
				m_MedCenter = MediaCenter.GetInstance();

				m_ISystemSink = null;

				// Auto Scan.
				m_hAutoScanTimer = null;
				m_nAutoScanIterator = 0;
				bConstructed = true;
			}
			finally
			{
				if (!bConstructed)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Tears down in this order: input sinks, then the auto-scan timer, then the two centers.
		/// The centers must go last because a running timer callback still uses m_DevCenter.
		/// </summary>
		private void Destroy()
		{
			NVRUtil.OutputDebugString("[ENTER] MediaMan::~MediaMan()");
			// The sink reference and the sink list are cleared while holding the list's lock, so
			// other code that locks the same list never sees half-cleared state.
			lock (m_lstInputSink)
			{
				m_ISystemSink = null;
				m_lstInputSink.Clear();
			}

			// Auto Scan.
			if (m_hAutoScanTimer != null)
			{
				// Timer.Dispose(WaitHandle) signals the handle once any queued callback has
				// finished. The wait is capped at 2000 ms, after which teardown goes on
				// regardless.
				EventWaitHandle w = new AutoResetEvent(false);
				m_hAutoScanTimer.Dispose(w);
				w.WaitOne(2000, false);
				w.Close();
			}
			m_hAutoScanTimer = null;

			DeviceCenter.Release();
			MediaCenter.Release();

			Thread.Sleep(500);
			NVRUtil.OutputDebugString("[EXIT] MediaMan::~MediaMan()");
		}

		/// <summary>
		/// The runtime runs the static constructor once, before MediaMan is first used, so the
		/// single instance exists before GetInstance can be called.
		/// </summary>
		static MediaMan()
		{
			NVRUtil.OutputDebugString("2-[Constructor] MediaMan");
			m_Instance = new MediaMan();
		}

		public static MediaMan GetInstance()
		{
			return m_Instance;
		}

		/// <summary>
		/// Maps the command code to a handler and returns that handler's status. The local handlers
		/// return -1 for an empty data list. Most device and media commands are passed straight to
		/// DeviceCenter with the request unchanged.
		/// </summary>
		public override int Request(RequestObj ReqObj)
		{
			int result;
			switch (ReqObj.m_nCommand)
			{
			case REQ_TYPE.ADD_OBJECT:
				result = Req_AddObject(ReqObj);
				break;
			case REQ_TYPE.DELETE_OBJECT:
				result = Req_DeleteObject(ReqObj);
				break;
			case REQ_TYPE.UPDATE_OBJECT:
			{
				// An UPDATE_OBJECT carrying the SERVICE_ON sub-command is handled as a service
				// start, not an object update.
				result = ((ReqObj.m_nSubCommand != SUB_REQ_TYPE.SERVICE_ON) ? Req_UpdateObject(ReqObj) : Req_ServiceStart(ReqObj));
				break;
			}
			case REQ_TYPE.GET_OBJECT:
				result = Req_GetObject(ReqObj);
				break;
			case REQ_TYPE.HEART_BEAT:
				result = Req_HeartBeat(ReqObj);
				break;
			case REQ_TYPE.REQ_DEVICE_CONNECT:
			case REQ_TYPE.REQ_DEVICE_CONTROL:
				// Connect and control requests choose their path from the exact runtime type of
				// the first data item. A Device goes to the connect call; any other type is
				// treated as an auto-scan request.
				if (ReqObj.m_lstData.Count == 0)
				{
					result = -1;
				}
				else if (ReqObj.m_lstData[0].GetType() == typeof(Device))
				{
					result = m_DevCenter.Req_DeviceConnect(ReqObj);
				}
				else
				{
					result = Req_DeviceAutoScan(ReqObj);
				}
				break;
			case REQ_TYPE.REQ_DEVICE_DISCONNECT:
				// Same split as above: a Device item is disconnected, and anything else starts an
				// auto-scan.
				if (ReqObj.m_lstData.Count == 0)
				{
					result = -1;
				}
				else if (ReqObj.m_lstData[0].GetType() == typeof(Device))
				{
					result = m_DevCenter.Req_DeviceDisConnect(ReqObj);
				}
				else
				{
					result = Req_DeviceAutoScan(ReqObj);
				}
				break;
			case REQ_TYPE.REQ_DEVICE_AUTOSCAN:
				result = Req_DeviceAutoScan(ReqObj);
				break;
			case REQ_TYPE.REQ_DEVICE_INSTALL:
				result = m_DevCenter.Req_DeviceIpInstall(ReqObj);
				break;
			case REQ_TYPE.REQ_MEDIA_OPEN:
			case REQ_TYPE.REQ_MEDIA_OPEN_FORCE:
				result = m_DevCenter.Req_MediaOpen(ReqObj);
				break;
			case REQ_TYPE.REQ_MEDIA_CLOSE:
			case REQ_TYPE.REQ_MEDIA_CLOSE_FORCE:
				result = m_DevCenter.Req_MediaClose(ReqObj);
				break;
			case REQ_TYPE.REQ_MEDIA_CONTROL:
				result = m_DevCenter.Req_MediaControl(ReqObj);
				break;
			case REQ_TYPE.REQ_MEDIA_TALK_CONTROL:
				result = m_DevCenter.Req_MediaTalkControl(ReqObj);
				break;
			case REQ_TYPE.REQ_MEDIA_TALK_SEND:
				// Uses exact type matches, so subclasses of these controls fall through to the
				// last branch. Any type other than the two talk controls goes to digital
				// auto-tracking.
				if (ReqObj.m_lstData[0].GetType() == typeof(MediaTalkCtrl))
				{
					result = m_DevCenter.Req_MediaTalkSend(ReqObj);
				}
				else if (ReqObj.m_lstData[0].GetType() == typeof(MediaMultiTalkCtrl))
				{
					result = m_DevCenter.Req_MediaMultiTalkSend(ReqObj);
				}
				else
				{
					result = m_DevCenter.Req_SetDigitalAutoTracking(ReqObj);
				}
				break;
			case REQ_TYPE.REQ_SEARCH_CALENDAR:
				result = m_DevCenter.Req_SearchCalendar(ReqObj);
				break;
			case REQ_TYPE.REQ_SEARCH_TIMERECORD:
				result = m_DevCenter.Req_SearchTimeRecord(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_CONTROL:
				result = m_DevCenter.Req_PtzControl(ReqObj);
				break;
			case REQ_TYPE.REQ_ALARM_OUT:
				result = m_DevCenter.Req_AlarmOut(ReqObj);
				break;
			case REQ_TYPE.REQ_SW_UPLOAD:
				result = m_DevCenter.Req_SwUpload(ReqObj);
				break;
			case REQ_TYPE.REQ_CONFIG_IMPORT:
				result = m_DevCenter.Req_ConfigImport(ReqObj);
				break;
			case REQ_TYPE.REQ_CONFIG_EXPORT:
				result = m_DevCenter.Req_ConfigExport(ReqObj);
				break;
			case REQ_TYPE.REQ_SERVICE_START:
			case REQ_TYPE.REQ_SERVICE_RESTART:
				result = Req_ServiceStart(ReqObj);
				break;
			case REQ_TYPE.REQ_SERVICE_STOP:
				result = Req_ServiceStop(ReqObj);
				break;
			case REQ_TYPE.REQ_IV_RULE_INFO:
				result = m_DevCenter.Req_IVRuleInfo(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZIMAGE_GET:
			case REQ_TYPE.REQ_PTZIMAGE_SET:
				result = m_DevCenter.Req_PtzImageGet(ReqObj);
				break;
			case REQ_TYPE.REQ_SEARCH_EXTERNAL_CONTROL:
				result = m_DevCenter.Req_GetExternalControlInfo(ReqObj);
				break;
			case REQ_TYPE.REQ_EXTERNAL_CONTROL:
				result = m_DevCenter.Req_ExternalControl(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_GET_POSITION:
				result = m_DevCenter.Req_PtzGetPos(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_SET_POSITION:
				result = m_DevCenter.Req_PtzSetPos(ReqObj);
				break;
			case REQ_TYPE.REQ_RESTART_DEVICE_POWER:
				result = m_DevCenter.Req_RestartDevicePower(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_GET_POSSPEED:
				result = m_DevCenter.Req_PtzGetPosSpeed(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_SET_POSSPEED:
				result = m_DevCenter.Req_PtzSetPosSpeed(ReqObj);
				break;
			case REQ_TYPE.REQ_DAYNIGHT_GET:
				result = m_DevCenter.Req_DayNight_Get(ReqObj);
				break;
			case REQ_TYPE.REQ_DAYNIGHT_SET:
				result = m_DevCenter.Req_DayNight_Set(ReqObj);
				break;
			case REQ_TYPE.REQ_SEARCH_AUTHORITY:
				result = m_DevCenter.Req_SearchAuthority(ReqObj);
				break;
			case REQ_TYPE.REQ_TIMESYNC_GET:
			case REQ_TYPE.REQ_TIMESYNC_SET:
				result = m_DevCenter.Req_TimeSyncGet(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_ENC_OPTIONS:
				result = m_DevCenter.Req_ImageEnhancementOptions(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_ENC_GET:
				result = m_DevCenter.Req_ImageEnhancementGet(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_ENC_SET:
				result = m_DevCenter.Req_ImageEnhancementSet(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_CAMERA_OPTIONS:
				result = m_DevCenter.Req_ImageCameraOptions(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_CAMERA_GET:
				result = m_DevCenter.Req_ImageCameraGet(ReqObj);
				break;
			case REQ_TYPE.REQ_IMG_CAMERA_SET:
				result = m_DevCenter.Req_ImageCameraSet(ReqObj);
				break;
			case REQ_TYPE.REQ_AUTOTRACKING_OPTIONS:
				result = m_DevCenter.Req_AutotrackingOptions(ReqObj);
				break;
			case REQ_TYPE.REQ_AUTOTRACKING_GET:
				result = m_DevCenter.Req_AutotrackingGet(ReqObj);
				break;
			case REQ_TYPE.REQ_AUTOTRACKING_SET:
				result = m_DevCenter.Req_AutotrackingSet(ReqObj);
				break;
			case REQ_TYPE.REQ_AUTOTRACKING_CONTROL:
				result = m_DevCenter.Req_AutotrackingControl(ReqObj);
				break;
			case REQ_TYPE.REQ_FOCUS_OPTION:
				result = m_DevCenter.Req_ImageFocusOptions(ReqObj);
				break;
			case REQ_TYPE.REQ_FOCUS_CONTROL:
				result = m_DevCenter.Req_ImageFocusControl(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_GET_POSITION_NORMALIZE:
				result = m_DevCenter.Req_PtzGetPosNormalize(ReqObj);
				break;
			case REQ_TYPE.REQ_PTZ_SET_POSITION_NORMALIZE:
				result = m_DevCenter.Req_PtzSetPosNormalize(ReqObj);
				break;
			case REQ_TYPE.REQ_DEFOG:
				result = m_DevCenter.Req_Defog(ReqObj);
				break;
			case REQ_TYPE.REQ_SEARCH_OVERLAPTRACK:
				result = m_DevCenter.Req_SearchOverlapTrack(ReqObj);
				break;
			case REQ_TYPE.REQ_DIGITAL_AUTO_TRACKING_SET:
				result = m_DevCenter.Req_SetDigitalAutoTracking(ReqObj);
				break;
			case REQ_TYPE.REQ_ALARM_OUT_SETUP:
				result = m_DevCenter.Req_AlarmOutSetup(ReqObj);
				break;
			default:
				// Unknown commands still receive a reply through OnResponse, and the caller gets
				// -1.
				OnResponse(ReqObj);
				result = -1;
				break;
			}
			return result;
		}

		/// <summary>
		/// Sends a reply back to whoever issued the request. PopRequestor yields that requester's
		/// manager type and sequence id; if it fails, the result is 1. If no sink is registered for
		/// that manager type, the result is 1311. Otherwise the sink's handler is started
		/// asynchronously, and 0 is returned without waiting for the handler's result.
		/// </summary>
		public int OnResponseEx(RequestObj ResObj)
		{
			int result;
			try
			{
				MAN_TYPE nManType = MAN_TYPE.UNDEFINED;
				uint nSeqID = 0u;
				if (ResObj.PopRequestor(ref nManType, ref nSeqID) < 0)
				{
					result = 1;
					return result;
				}
				IManInputSink inputSink = base.GetInputSink(nManType);
				if (inputSink == null)
				{
					result = 1311;
					return result;
				}
				// BeginInvoke runs the handler on a pool thread. AC_OnResponse is the completion
				// callback and must call EndInvoke to finish the call. ResObj is passed along as
				// the async state.
				inputSink.OnResponse.BeginInvoke(ResObj, AC_OnResponse, ResObj);
			}
			catch (Exception)
			{
				// Any exception from popping the requestor, looking up the sink or starting the
				// call is reported as RES_UNKNOWN.
				result = (int)RES_CODE.RES_UNKNOWN;
				return result;
			}
			result = 0;
			return result;
		}

		public int OnEventEx(EventObj EvtObj)
		{
			int result;
			// Reading the field once into a local means a concurrent Destroy that sets it to null
			// cannot cause a null dereference between the check and the call.
			IManInputSink iSystemSink = m_ISystemSink;
			if (iSystemSink == null)
			{
				result = 1311;
			}
			else
			{
				result = iSystemSink.OnEvent.Invoke(EvtObj);
			}
			return result;
		}

		public int OnMediaEx(MediaObj MedObj)
		{
			int result;
			// Same single read of the sink as in OnEventEx. The media handler's return value is
			// passed straight back to the caller.
			IManInputSink iSystemSink = m_ISystemSink;
			if (iSystemSink == null)
			{
				result = 1311;
			}
			else
			{
				result = iSystemSink.OnMedia.Invoke(MedObj);
			}
			return result;
		}

		/// <summary>
		/// Recovers the original delegate from the AsyncResult and calls EndInvoke. This completes
		/// the asynchronous call and rethrows any exception from the handler here, where it is only
		/// logged.
		/// </summary>
		public void AC_OnResponse(IAsyncResult ar)
		{
			try
			{
				((OnResponseHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
			}
			catch (Exception Exp)
			{
				NVRUtil.OutputDebugString(2, this, "[EXCEPTION] MediaMan::AC_OnResponse() : " + Exp.Message);
			}
		}

		/// <summary>
		/// Only changes the status. Network setup for the device center happens in
		/// Req_ServiceStart.
		/// </summary>
		public override int StartService()
		{
			NVRUtil.OutputDebugString("3-[Start Service] MediaMan");
			m_nStatus = SERVICE_STATUS.SERVICE_RUNNING;
			return 0;
		}

		public override int PauseService()
		{
			m_nStatus = SERVICE_STATUS.SERVICE_PAUSE;
			return 0;
		}

		public override int ContinueService()
		{
			m_nStatus = SERVICE_STATUS.SERVICE_RUNNING;			
			return 0;
		}

		public override int StopService()
		{
			// Media sessions are deleted before device sessions, and the status is set to stopped
			// first.
			NVRUtil.OutputDebugString(3, this, string.Format("[Stop Service (MediaMan_5) - Start] : {0}", DateTime.Now));

			m_nStatus = SERVICE_STATUS.SERVICE_STOP;
			m_MedCenter.DeleteAllMediaSession();
			m_DevCenter.DeleteAllDeviceSession();

			NVRUtil.OutputDebugString(3, this, string.Format("[Stop Service (MediaMan_5) - End] : {0}", DateTime.Now));

			return 0;
		}

		/// <summary>
		/// Accepts input only from the system manager and returns -1 for any other manager type.
		/// Each accepted call builds a new sink, stores it in m_ISystemSink, registers it with the
		/// base and hands the input to it.
		/// </summary>
		public override int AcceptInput(IManInput Input)
		{
			int result;
			if (Input.ManType != MAN_TYPE.SYSTEM_MAN)
			{
				result = -1;
			}
			else
			{
				m_ISystemSink = new ISystemInputSink(this);
				base.AddInputSink(m_ISystemSink);
				m_ISystemSink.AcceptInput(Input);
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Restarts the service if it is already running, then initialises the device center with
		/// an optional local IP. The IP comes from the NetworkInfo data item, if one is present,
		/// and the reply goes out through OnResponseEx.
		/// </summary>
		protected int Req_ServiceStart(RequestObj ReqObj)
		{
			if (m_nStatus == SERVICE_STATUS.SERVICE_RUNNING)
			{
				StopService();
			}
			StartService();
			if (ReqObj.m_lstData.Count > 0 && ReqObj.m_lstData[0].GetType() == typeof(NetworkInfo))
			{
				NetworkInfo networkInfo = (NetworkInfo)ReqObj.m_lstData[0];
				string opt_ip = null;
				// The NIC in use is picked by count. For example, m_nNicUseCount 2 takes list
				// entry 1's IP address, unless that entry's MAC string equals the literal compared
				// below, which leaves opt_ip null. Counts other than 1 or 2 also leave it null.
				int nNicUseCount = networkInfo.m_nNicUseCount;
				if (nNicUseCount == 1)
				{
					opt_ip = ((networkInfo.m_lstNicInfo[0].m_strMACAddress == "00:00:00:00:00:00") ? null : networkInfo.m_lstNicInfo[0].m_strIPAddress);
				}
				else if (nNicUseCount == 2)
				{
					opt_ip = ((networkInfo.m_lstNicInfo[1].m_strMACAddress == "00:00:00:00:00:00") ? null : networkInfo.m_lstNicInfo[1].m_strIPAddress);
				}
				m_DevCenter.XnsInit(opt_ip, null);
				// SetLogger is called only on this NetworkInfo path, not in the else branch.
				m_DevCenter.SetLogger();
			}
			else
			{
				m_DevCenter.XnsInit(null, null);
			}
			return OnResponseEx(ReqObj);
		}

		protected int Req_ServiceStop(RequestObj ReqObj)
		{
			StopService();
			return OnResponseEx(ReqObj);
		}

		/// <summary>
		/// A Device as the first item hands the whole request to DeviceConnect. Otherwise every
		/// item is cast to Unit and added to its owning DeviceSession, and the reply goes out
		/// through OnResponse. Items of other types, and units whose session is not found, are
		/// skipped without an error code.
		/// </summary>
		protected int Req_AddObject(RequestObj ReqObj)
		{
			int result;
			if (ReqObj.m_lstData.Count == 0)
			{
				result = -1;
			}
			else
			{
				Unit unit = (Unit)ReqObj.m_lstData[0];
				if (unit.GetType() == typeof(Device))
				{
					result = m_DevCenter.Req_DeviceConnect(ReqObj);
				}
				else
				{
					foreach (var item in ReqObj.m_lstData)
					{
						unit = (Unit)item;
						if (unit.GetType() == typeof(Camera))
						{
							// For cameras and alarms, m_nParentPID is used directly as the key of
							// the owning device session.
							DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
							if (deviceSession != null)
							{
								deviceSession.AddObject(unit);
							}
						}
						else if (unit.GetType() == typeof(Video))
						{
							// A Video's parent is a Camera, so the device session is found in two
							// steps: video to camera, then camera's parent to session.
							Unit unitWithUID = DeviceCenter.GetInstance().GetUnitWithUID(unit.m_nParentPID);
							if (unitWithUID != null && unitWithUID.GetType() == typeof(Camera))
							{
								DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(((Camera)unitWithUID).m_nParentPID);
								if (deviceSession != null)
								{
									deviceSession.AddObject(unit);
								}
							}
							else
							{
								NVRUtil.OutputDebugString(1, this, "[ERROR] ParentPID is not matched!");
							}
						}
						else if (unit.GetType() == typeof(AlarmIn) || unit.GetType() == typeof(AlarmOut))
						{
							DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
							if (deviceSession != null)
							{
								deviceSession.AddObject(unit);
							}
						}
					}
					result = OnResponse(ReqObj);
				}
			}
			return result;
		}

		/// <summary>
		/// Mirrors Req_AddObject: a leading Device disconnects the device, and other units are
		/// removed from their owning DeviceSession before the reply is sent.
		/// </summary>
		protected int Req_DeleteObject(RequestObj ReqObj)
		{
			int result;
			if (ReqObj.m_lstData.Count == 0)
			{
				result = -1;
			}
			else if (((Unit)ReqObj.m_lstData[0]).GetType() == typeof(Device))
			{
				result = m_DevCenter.Req_DeviceDisConnect(ReqObj);
			}
			else
			{
				foreach (var item in ReqObj.m_lstData)
				{
					Unit unit = (Unit)item;
					if (unit.GetType() == typeof(Camera))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
						if (deviceSession != null)
						{
							deviceSession.DeleteObject(unit);
						}
					}
					else if (unit.GetType() == typeof(Video))
					{
						Unit unitWithUID = DeviceCenter.GetInstance().GetUnitWithUID(unit.m_nParentPID);
						if (unitWithUID != null && unitWithUID.GetType() == typeof(Camera))
						{
							DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(((Camera)unitWithUID).m_nParentPID);
							if (deviceSession != null)
							{
								deviceSession.DeleteObject(unit);
							}
						}
						else
						{
							NVRUtil.OutputDebugString(1, this, "[ERROR] ParentPID is not matched!");
						}
					}
					else if (unit.GetType() == typeof(AlarmIn) || unit.GetType() == typeof(AlarmOut))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
						if (deviceSession != null)
						{
							deviceSession.DeleteObject(unit);
						}
					}
				}
				result = OnResponse(ReqObj);
			}
			return result;
		}

		/// <summary>
		/// Applies unit changes to their sessions. A Device item ends the method on the spot: the
		/// session is updated, then the device either reconnects or, for CFG_UPLOAD, is
		/// disconnected with the reconnect queued. In that case later items are not processed and
		/// this method does not call OnResponse.
		/// </summary>
		protected int Req_UpdateObject(RequestObj ReqObj)
		{
			int result;
			if (ReqObj.m_lstData.Count == 0)
			{
				result = -1;
			}
			else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.XNAS_VIDEO_INFO)
			{
				result = m_DevCenter.Req2_VideoInfo(ReqObj);
			}
			else
			{
				foreach (var item in ReqObj.m_lstData)
				{
					Unit unit = (Unit)item;
					if (unit.GetType() == typeof(Device))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nUID);
						if (deviceSession != null)
						{
							deviceSession.UpdateObject(unit);
						}
						if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.CFG_UPLOAD)
						{
							// For CFG_UPLOAD, a disconnect request is built with the same data,
							// and the original request is queued to wait for the XNS
							// device-connect command. The caller gets 0 right away.
							RequestObj requestObj = new RequestObj();
							requestObj.m_nCommand = REQ_TYPE.REQ_DEVICE_DISCONNECT;
							foreach (var item2 in ReqObj.m_lstData)
							{
								requestObj.m_lstData.Add(item2);
							}
							m_DevCenter.Req_DeviceDisConnect(requestObj);
							m_DevCenter.PushWaitXnsReqData((uint)XNS_CMD.XNS_CMD_DEVICE_CONNECT, ReqObj);
							result = 0;
							return result;
						}
						result = m_DevCenter.Req_DeviceConnect(ReqObj);
						return result;
					}
					if (unit.GetType() == typeof(Camera))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
						if (deviceSession != null)
						{
							deviceSession.UpdateObject(unit);
							// Each stream falls back to the camera's own UID when no separate
							// source is set. For example, with no live source and camera UID 17,
							// nLiveUID is 17. The record stream is tested against a zero UID
							// rather than a VIDEO_SOURCE value.
							uint nLiveUID;
							if (((Camera)unit).m_LiveVideoSource != VIDEO_SOURCE.NONE)
							{
								nLiveUID = ((Camera)unit).m_nLiveVideoSourceUID;
							}
							else
							{
								nLiveUID = ((Camera)unit).m_nUID;
							}
							uint nLive2UID;
							if (((Camera)unit).m_LiveVideoSource2 != VIDEO_SOURCE.NONE)
							{
								nLive2UID = ((Camera)unit).m_nLiveVideoSource2UID;
							}
							else
							{
								nLive2UID = ((Camera)unit).m_nUID;
							}
							uint nRecordUID;
							if (((Camera)unit).m_nRecordVideoSourceUID != 0)
							{
								nRecordUID = ((Camera)unit).m_nRecordVideoSourceUID;
							}
							else
							{
								nRecordUID = ((Camera)unit).m_nUID;
							}
							uint nMobileUID;
							if (((Camera)unit).m_MobileVideoSource != VIDEO_SOURCE.NONE)
							{
								nMobileUID = ((Camera)unit).m_nMobileVideoSourceUID;
							}
							else
							{
								nMobileUID = ((Camera)unit).m_nUID;
							}
							// The camera's covert, video-on and audio-on flags are copied into
							// each matching video media session, with nonzero meaning true.
							MediaSession mediaSession = MediaCenter.GetInstance().GetMediaSession(nLiveUID, STREAM_TYPE.VIDEO_STREAM);
							if (mediaSession != null)
							{
								mediaSession.m_bCovert = ((Camera)unit).m_bCovert != 0;
								mediaSession.m_bVideoOn = ((Camera)unit).m_bVideoOn != 0;
								mediaSession.m_bAudioOn = ((Camera)unit).m_bAudioOn != 0;
							}
							MediaSession mediaSession2 = MediaCenter.GetInstance().GetMediaSession(nLive2UID, STREAM_TYPE.VIDEO_STREAM);
							if (mediaSession2 != null)
							{
								mediaSession2.m_bCovert = ((Camera)unit).m_bCovert != 0;
								mediaSession2.m_bVideoOn = ((Camera)unit).m_bVideoOn != 0;
								mediaSession2.m_bAudioOn = ((Camera)unit).m_bAudioOn != 0;
							}
							// The record session is skipped when it shares the live UID, because
							// that session was already updated above.
							if (nLiveUID != nRecordUID)
							{
								mediaSession2 = MediaCenter.GetInstance().GetMediaSession(nRecordUID, STREAM_TYPE.VIDEO_STREAM);
								if (mediaSession2 != null)
								{
									mediaSession2.m_bCovert = ((Camera)unit).m_bCovert != 0;
									mediaSession2.m_bVideoOn = ((Camera)unit).m_bVideoOn != 0;
									mediaSession2.m_bAudioOn = ((Camera)unit).m_bAudioOn != 0;
								}
							}
							MediaSession mediaSession3 = MediaCenter.GetInstance().GetMediaSession(nMobileUID, STREAM_TYPE.VIDEO_STREAM);
							if (mediaSession3 != null)
							{
								mediaSession3.m_bCovert = ((Camera)unit).m_bCovert != 0;
								mediaSession3.m_bVideoOn = ((Camera)unit).m_bVideoOn != 0;
								mediaSession3.m_bAudioOn = ((Camera)unit).m_bAudioOn != 0;
							}
						}
					}
					else if (unit.GetType() == typeof(Video))
					{
						Unit unitWithUID = DeviceCenter.GetInstance().GetUnitWithUID(unit.m_nParentPID);
						if (unitWithUID != null && unitWithUID.GetType() == typeof(Camera))
						{
							DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(((Camera)unitWithUID).m_nParentPID);
							if (deviceSession != null)
							{
								deviceSession.UpdateObject(unit);
							}
						}
						else
						{
							NVRUtil.OutputDebugString(1, this, "[ERROR] ParentPID is not matched!");
						}
					}
					else if (unit.GetType() == typeof(AlarmIn) || unit.GetType() == typeof(AlarmOut))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nParentPID);
						if (deviceSession != null)
						{
							deviceSession.UpdateObject(unit);
						}
					}
				}
				result = OnResponse(ReqObj);
			}
			return result;
		}

		/// <summary>
		/// For XNAS_VIDEO_INFO, the request goes to DeviceCenter. Otherwise m_nParam selects the
		/// query, any error is recorded in m_nResCode, and every path then replies through
		/// OnResponse.
		/// </summary>
		protected int Req_GetObject(RequestObj ReqObj)
		{
			int result;
			if (ReqObj.m_lstData.Count == 0)
			{
				result = -1;
			}
			else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.XNAS_VIDEO_INFO)
			{
				result = m_DevCenter.Req2_VideoInfo(ReqObj);
			}
			else
			{
				Unit unit = (Unit)ReqObj.m_lstData[0];
				switch (ReqObj.m_nParam)
				{
				case 1:
					DeviceCenter.GetInstance().GetUnitWithUID(unit.m_nUID);
					break;
				case 2:
					// Mode 2 appends every non-Device unit of the device's session to the
					// request's own data list, so the reply carries the device's children after
					// the original item.
					if (unit.GetType() == typeof(Device))
					{
						DeviceSession deviceSession = DeviceCenter.GetInstance().GetDeviceSession(unit.m_nUID);
						if (deviceSession == null)
						{
							ReqObj.m_nResCode = RES_CODE.ID_DEVOBJ_NOT_FOUND;
							break;
						}
						// The session's unit list is locked while it is iterated, so other code
						// that locks the same list cannot change it mid-loop.
						Monitor.Enter(deviceSession.m_lstUnit);
						foreach (Unit item in deviceSession.m_lstUnit)
						{
							if (item.GetType() != typeof(Device))
							{
								ReqObj.m_lstData.Add(item);
							}
						}
						Monitor.Exit(deviceSession.m_lstUnit);
					}
					break;
				case 3:
					break;
				case 4:
					break;
				default:
					// Values other than 1 to 4 are reported as invalid, but the reply is still
					// sent.
					ReqObj.m_nResCode = RES_CODE.RES_INVALID_PARAM;
					break;
				}
				result = OnResponse(ReqObj);
			}
			return result;
		}

		protected int Req_HeartBeat(RequestObj ReqObj)
		{
			// Logs the command and echoes the request back as the heartbeat reply.
			NVRUtil.OutputDebugString(9, this, $"[REQ] CMD[{ReqObj.m_nCommand}]");
			return OnResponse(ReqObj);
		}

		/// <summary>
		/// Runs one scan at once, then schedules more. Any earlier timer is disposed so only one
		/// schedule exists. The new one-shot timer fires after 4000 ms with the first data item as
		/// its state, and with the counter at 2 it gives two timed scans about 4 seconds apart.
		/// </summary>
		protected int Req_DeviceAutoScan(RequestObj ReqObj)
		{
			m_DevCenter.Req_DeviceAutoScan(ReqObj);
			m_nAutoScanIterator = 2;
			m_hAutoScanTimer?.Dispose();
			m_hAutoScanTimer = new System.Threading.Timer(OnTimer_AutoScan, ReqObj.m_lstData[0], 4000, 0);
			return 0;
		}
		/// <summary>
		/// Sends the request back to its requester unchanged through OnResponseEx.
		/// </summary>
		protected int Res_TimeSyncSet(RequestObj ReqObj)
		{
			return OnResponseEx(ReqObj);
		}

		/// <summary>
		/// Each firing builds a fresh auto-scan request from the stored DeviceIpScan state.
		/// Exceptions are swallowed. The finally block still runs after the early return, so the
		/// counter is always decremented and the timer is re-armed while runs remain.
		/// </summary>
		protected void OnTimer_AutoScan(object state)
		{
			try
			{
				NVRUtil.OutputDebugString(5, this, "[INFO] OnTimer_AutoScan : Start");
				RequestObj requestObj = new RequestObj();
				requestObj.m_nCommand = REQ_TYPE.REQ_DEVICE_AUTOSCAN;
				requestObj.m_lstData.Add((DeviceIpScan)state);
				m_DevCenter.Req_DeviceAutoScan(requestObj);
				return;
			}
			catch (Exception)
			{
			}
			finally
			{
				this.m_nAutoScanIterator--;
				// The field is copied into a local because Destroy or a new auto-scan may replace
				// or clear it concurrently.
				System.Threading.Timer hAutoScanTimer = this.m_hAutoScanTimer;
				if (hAutoScanTimer != null && this.m_nAutoScanIterator > 0)
				{
					hAutoScanTimer.Change(4000, 0);
				}
				NVRUtil.OutputDebugString(5, this, "[INFO] OnTimer_AutoScan : End");
			}
		}


		/// <summary>
		/// When disposing is true, Destroy runs first, and the finally block then calls
		/// base.Dispose(true) even if Destroy throws. The return stops the base from being disposed
		/// a second time below. When disposing is false, only the base is disposed.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					Destroy();
					return;
				}
				finally
				{
					base.Dispose(disposing: true);
				}
			}
			base.Dispose(disposing: false);
		}
	}
}
