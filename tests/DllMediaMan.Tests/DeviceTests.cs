/*
 * Tests of how devices and their child units are connected, updated, deleted and disconnected,
 * checked through the Host's answers and events, DeviceCenter's sessions and the simulated
 * XnsDevice. Most tests use the shared Host with their own base UID, so the events they wait for
 * are told apart by UID. Some call DeviceCenter or DeviceSession directly to reach cases a host
 * request does not produce. Host.Units builds the unit objects without connecting them, and
 * Host.Connect also adds them and waits for their DEVICE_OBJECTS event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonLib;
using CommonLib.Units;
using DllMediaMan;
using Xunit;

// Devices and their objects
[Collection("host")]
public class DeviceTests
{
    private readonly Host m_Host;

    public DeviceTests(Host pHost)
    {
        m_Host = pHost;
    }

    [Fact]
    public void Connect_ReportsTheUnitsTheDeviceHasWithTheirStatus()
    {
        List<Unit> lstUnit = Host.Units("NVR-1", 200);
        // The device, CAM-1, CAM-2 and the alarm in are sent. The objects event is expected to
        // list the same UIDs in the same order.
        Unit[] aSent = { lstUnit[0], lstUnit[1], lstUnit[2], lstUnit[4] };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.ADD_OBJECT, aSent).m_nResCode);
        EventObj pEvent = m_Host.WaitEvent(EVENT_TYPE.DEVICE_OBJECTS, 200);
        Assert.Equal(aSent.Select(pUnit => pUnit.m_nUID), pEvent.m_lstData.OfType<Unit>().Select(pUnit => pUnit.m_nUID));
        Assert.Equal(new[] { 1, 1, 0, 1 }, pEvent.m_lstData.OfType<Unit>().Select(pUnit => pUnit.m_nStatus)); // XNS_READY, CAM-2 XNS_NONE
        Assert.Equal((uint)XNSSTATUS.XNS_READY, DeviceCenter.GetInstance().GetDeviceSession(200).nStatus);
    }

    [Fact]
    public void WrongPassword_FailsTheConnectAndLeavesTheUnitsUnauthorised()
    {
        List<Unit> lstUnit = Host.Units("NVR-1", 210);
        ((Device)lstUnit[0]).m_strPassword = "wrong";
        m_Host.Send(REQ_TYPE.REQ_DEVICE_CONNECT, lstUnit.ToArray());
        EventObj pEvent = m_Host.WaitEvent(EVENT_TYPE.DEVICE_CONNECT_FAIL, 210);
        // The failure event is expected to carry every unit sent, with CAM-1 (index 1) marked
        // XNS_UNAUTH.
        Assert.Equal(lstUnit.Count, pEvent.m_lstData.Count);
        Assert.Equal((int)XNSSTATUS.XNS_UNAUTH, ((Unit)pEvent.m_lstData[1]).m_nStatus);
        Assert.Null(XnsDevice.GetConnected(210));
    }

    [Fact]
    public void Disconnect_AnswersWithTheXnsResult()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 220);
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_DEVICE_DISCONNECT, lstUnit[0]).m_nResCode);
        // A second disconnect of the same device is expected to fail with ID_NOT_CONNECTED.
        Assert.Equal(RES_CODE.ID_NOT_CONNECTED, m_Host.Send(REQ_TYPE.REQ_DEVICE_DISCONNECT, lstUnit[0]).m_nResCode);
    }

    [Fact]
    public void Delete_AnswersAndDropsTheSession()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 230);
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.DELETE_OBJECT, lstUnit[0]).m_nResCode);
        // The session is polled for up to 2 s, because it is checked after the answer has arrived
        // rather than assumed to be gone by then.
        Assert.True(SpinWait.SpinUntil(() => DeviceCenter.GetInstance().GetDeviceSession(230) == null, 2000));
        Assert.Null(XnsDevice.GetConnected(230));
    }

    [Fact]
    public void Drop_ReportsTheDisconnectWithTheUnits()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 240);
        // Drops the simulator's side of the connection at the address and port the device uses, so
        // the disconnect starts from the device side.
        XnsDevice.Drop("127.0.0.1", 4520);
        EventObj pEvent = m_Host.WaitEvent(EVENT_TYPE.DEVICE_DISCONNECT, 240);
        Assert.Equal(240u, pEvent.m_nUID);
        Assert.Equal(lstUnit.Count, pEvent.m_lstData.Count);
        // The session stays after a drop, with its status reset to XNS_NONE.
        Assert.Equal((uint)XNSSTATUS.XNS_NONE, DeviceCenter.GetInstance().GetDeviceSession(240).nStatus);
    }

    [Fact]
    public void ChildUnits_AreAddedUpdatedAndDeletedInTheirDevicesSession()
    {
        // These are separate objects from the ones Connect creates, with the same UIDs and OIDs.
        // 251 is CAM-1, 253 the video, 254 the alarm in and 255 the alarm out.
        List<Unit> lstUnit = Host.Units("NVR-1", 250);
        m_Host.Connect("NVR-1", 250);
        DeviceSession pSession = DeviceCenter.GetInstance().GetDeviceSession(250);
        Unit pCamera = lstUnit[1];
        pCamera.m_strName = "renamed";
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.UPDATE_OBJECT, pCamera, lstUnit[3], lstUnit[5]).m_nResCode);
        // The session's own copy shows the new name, so the update was applied to the session's
        // copy rather than just stored as the sent object.
        Assert.Equal("renamed", pSession.GetObject(251).m_strName);
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.DELETE_OBJECT, lstUnit[3], pCamera, lstUnit[4]).m_nResCode);
        Assert.Null(pSession.GetObject(251));
        Assert.Null(pSession.GetObject(253));
        Assert.Null(pSession.GetObject(254));
        // Re-adding two deleted units is expected to put them back in the same session.
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.ADD_OBJECT, pCamera, lstUnit[3]).m_nResCode);
        Assert.NotNull(pSession.GetObject(251));
        Assert.NotNull(pSession.GetObject(253));
    }

    [Fact]
    public void GetObject_ListsTheDevicesChildUnits_ADeviceWithoutSessionIsNotFound()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 260);
        RequestObj pReq = new RequestObj { m_nCommand = REQ_TYPE.GET_OBJECT, m_nParam = 2 };
        pReq.m_lstData.Add(lstUnit[0]);
        // With m_nParam 2 the answer is expected to list every unit of the device, the device
        // included, in order. An m_nParam of 9 is expected to be rejected, and a device without a
        // session is not found.
        Assert.Equal(lstUnit.Select(pUnit => pUnit.m_nUID), m_Host.Request(pReq).m_lstData.OfType<Unit>().Select(pUnit => pUnit.m_nUID));
        pReq = new RequestObj { m_nCommand = REQ_TYPE.GET_OBJECT, m_nParam = 9 };
        pReq.m_lstData.Add(lstUnit[0]);
        Assert.Equal(RES_CODE.RES_INVALID_PARAM, m_Host.Request(pReq).m_nResCode);
        pReq = new RequestObj { m_nCommand = REQ_TYPE.GET_OBJECT, m_nParam = 2 };
        pReq.m_lstData.Add(new Device { m_nUID = 269 });
        Assert.Equal(RES_CODE.ID_DEVOBJ_NOT_FOUND, m_Host.Request(pReq).m_nResCode);
    }

    [Fact]
    public void ConfigUpload_ReconnectsTheDevice()
    {
        List<Unit> lstUnit = m_Host.Connect("NVR-1", 270);
        lock (m_Host.m_lstEvent)
        {
            // WaitEvent takes no start index, so the events are cleared under the lock the Host's
            // callbacks add under. Otherwise the DEVICE_OBJECTS event from the connect above would
            // satisfy the wait.
            m_Host.m_lstEvent.Clear();
        }
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.CFG_UPLOAD, lstUnit[0]).m_nResCode);
        Assert.NotNull(m_Host.WaitEvent(EVENT_TYPE.DEVICE_OBJECTS, 270));
        Assert.NotNull(XnsDevice.GetConnected(270));
    }

    [Fact]
    public void DeviceSession_KeepsOneCopyAUnitByOID()
    {
        List<Unit> lstUnit = Host.Units("NVR-1", 280);
        // A standalone session, not registered with DeviceCenter. Adding CAM-1 a second time is
        // expected not to change the count, because units are keyed by OID. An update of an
        // unknown OID returns -1, and a delete returns 0 the first time and -1 once the unit is
        // gone.
        DeviceSession pSession = new DeviceSession();
        lstUnit.ForEach(pSession.AddObject);
        pSession.AddObject(lstUnit[1]);
        Assert.Equal(lstUnit.Count, pSession.m_lstUnit.Count);
        Assert.Equal(-1, pSession.UpdateObject(new Camera { m_byteOID = new byte[] { 9, 9, 9, 9, 9, 9, 9, 9, 9, 9 } }));
        Assert.Equal(0, pSession.DeleteObject(lstUnit[5]));
        Assert.Equal(-1, pSession.DeleteObject(lstUnit[5]));
    }

    [Fact]
    public void DisconnectOfANotConnectedDevice_IsNotAnswered()
    {
        List<Unit> lstUnit = Host.Units("IPCAM-1", 295);
        // Built by hand as an already-failed ping with ID_NOT_CONNECTED and given straight to
        // DeviceCenter, bypassing Host.Request. The status is set to 1 first so that its reset to
        // 0 shows.
        RequestObj pReq = new RequestObj { m_nCommand = REQ_TYPE.ePING, m_nResCode = RES_CODE.ID_NOT_CONNECTED, m_nSeqID = 295 };
        pReq.m_lstData.Add(lstUnit[0]);
        pReq.PushRequestor(MAN_TYPE.SYSTEM_MAN, 295);
        lstUnit[0].m_nStatus = 1;
        DeviceCenter.GetInstance().Req_DeviceDisConnect(pReq);
        Assert.Null(Host.Wait(m_Host.m_lstResponse, pRes => pRes == pReq, 500));
        Assert.Equal(0, lstUnit[0].m_nStatus);
    }

    [Fact]
    public unsafe void ConnectFailOfAnotherError_IsOnlyLogged()
    {
        m_Host.Connect("IPCAM-1", 296);
        // The event struct lives on the stack and is passed by address. The error in m_nReserved
        // is a timeout, not a failed login, so OnEvent is expected to return -1, leave the session
        // XNS_READY and raise no DEVICE_CONNECT_FAIL within 200 ms.
        xns_event_tag tEvent = new xns_event_tag { m_nCmd = (int)XNS_EVT.XNS_EVT_CONNECT_FAIL, m_nCnxID = 296, m_nReserved = (int)XNSError.XNSE_TIMEOUT };
        Assert.Equal(-1, DeviceCenter.GetInstance().OnEvent(&tEvent));
        Assert.Equal((uint)XNSSTATUS.XNS_READY, DeviceCenter.GetInstance().GetDeviceSession(296).nStatus);
        Assert.Null(m_Host.WaitEvent(EVENT_TYPE.DEVICE_CONNECT_FAIL, 296, 200));
    }
}
