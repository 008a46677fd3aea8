/*
 * Tests pan-tilt-zoom handling for unit PTZ under device 600. Requests go through the shared Host
 * fixture, and answers are read back from the request objects the service fills in. Most tests set
 * a value and read it back with the matching get request. The area-zoom test watches the events
 * the host collects. The last test calls DeviceCenter's answer handlers directly with a hand-made
 * XNS request.
 */
using System.Linq;
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using DllMediaMan;
using Xunit;

// PTZ of the simulated PTZ camera PTZ-1 (IPCAM-1)
[Collection("host")]
public unsafe class PtzTests
{
    /// <summary>
    /// UID of the PTZ unit on device 600; every request here targets it.
    /// </summary>
    private const uint PTZ = 601;
    private readonly Host m_Host;

    public PtzTests(Host pHost)
    {
        m_Host = pHost;
        // xUnit builds a new instance for each test, so this connect runs before every test.
        m_Host.Connect("IPCAM-1", 600);
    }

    /// <summary>
    /// Returns the sent object itself, because the answer is read from its fields, as the preset
    /// test does with m_lstItem.
    /// </summary>
    private PtzCtrl Control(PTZ_COMMAND nCommand, uint nIndex = 0, string strName = null)
    {
        PtzCtrl pCtrl = new PtzCtrl { m_nUID = PTZ, m_nCommand = nCommand, m_nIndex = nIndex, m_strName = strName };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_CONTROL, pCtrl).m_nResCode);
        return pCtrl;
    }

    [Fact]
    public void PtzControl_SavedPresetIsInTheNextListWithItsName()
    {
        Control(PTZ_COMMAND.PRESET_SET, 2, "Gate");
        PtzCtrl pList = Control(PTZ_COMMAND.PRESET_LIST);
        // The list holds at least preset 1 named Home and the preset just saved; others may be
        // there too.
        Assert.True(pList.m_lstItem.Count >= 2);
        Assert.Contains(pList.m_lstItem, p => p.m_nIndex == 1 && p.m_strName == "Home");
        Assert.Contains(pList.m_lstItem, p => p.m_nIndex == 2 && p.m_strName == "Gate");
    }

    [Fact]
    public void PtzControl_MoveAnswersWithoutList()
    {
        // The position is read first, so the move can be checked against wherever earlier tests
        // left the camera.
        PtzPos pBefore = new PtzPos { m_nUID = PTZ };
        m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSITION, pBefore);
        PtzCtrl pMove = new PtzCtrl { m_nUID = PTZ, m_nCommand = PTZ_COMMAND.MOVE, m_nPan = 100, m_nTilt = -50 };
        // A stale item is put in to show that a MOVE answer empties m_lstItem.
        pMove.m_lstItem.Add(new PtzCtrl.ListItem { m_nIndex = 9, m_strName = "old" });
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_CONTROL, pMove).m_nResCode);
        Assert.Empty(pMove.m_lstItem);
        PtzPos pAfter = new PtzPos { m_nUID = PTZ };
        m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSITION, pAfter);
        // The move is relative: pan rises by 100 and tilt falls by 50 from the earlier position.
        Assert.Equal((pBefore.m_nPan + 100, pBefore.m_nTilt - 50), (pAfter.m_nPan, pAfter.m_nTilt));
    }

    [Fact]
    public void PtzPosition_SetIsReturnedByTheNextGet_RawWithSpeedNormalised()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_SET_POSITION, new PtzPos { m_nUID = PTZ, m_nPan = 1000, m_nTilt = 2000, m_nZoom = 10 }).m_nResCode);
        PtzPos pPos = new PtzPos { m_nUID = PTZ };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSITION, pPos).m_nResCode);
        Assert.Equal((1000, 2000, 10), (pPos.m_nPan, pPos.m_nTilt, pPos.m_nZoom));
        // The get answer also fills the object's OID with this ten-byte value.
        Assert.Equal(new byte[] { 2, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, pPos.m_aOID);

        PtzPos pSpeed = new PtzPos { m_nUID = PTZ, m_nPan = 3000, m_nTilt = 100, m_nZoom = 20, m_nSpeed = 30 };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_SET_POSSPEED, pSpeed).m_nResCode);
        pPos = new PtzPos { m_nUID = PTZ };
        m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSSPEED, pPos);
        Assert.Equal((3000, 100, 20, 30), (pPos.m_nPan, pPos.m_nTilt, pPos.m_nZoom, pPos.m_nSpeed));

        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_SET_POSITION_NORMALIZE, new PtzPosNormalize { m_nUID = PTZ, m_nPan = 0.25f, m_nTilt = 0.5f, m_nZoom = 0.1f, m_nSpeed = 20 }).m_nResCode);
        PtzPosNormalize pNorm = new PtzPosNormalize { m_nUID = PTZ };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSITION_NORMALIZE, pNorm).m_nResCode);
        Assert.Equal((0.25f, 0.5f, 0.1f, 20), (pNorm.m_nPan, pNorm.m_nTilt, pNorm.m_nZoom, pNorm.m_nSpeed));
        m_Host.Send(REQ_TYPE.REQ_PTZ_GET_POSITION, pPos);
        // The same normalised position read raw: pan 0.25 gives 9000, tilt 0.5 gives 4500 and zoom
        // 0.1 gives 100.
        Assert.Equal((9000, 4500, 100), (pPos.m_nPan, pPos.m_nTilt, pPos.m_nZoom));
    }

    [Fact]
    public void PtzImage_SetIsReturnedByTheNextGet()
    {
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZIMAGE_SET, new PtzImage { m_nUID = PTZ, m_nFlip = 1, m_nDigitalZoom = 8 }).m_nResCode);
        PtzImage pImage = new PtzImage { m_nUID = PTZ };
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZIMAGE_GET, pImage).m_nResCode);
        Assert.Equal((1, 8), (pImage.m_nFlip, pImage.m_nDigitalZoom));
    }

    [Fact]
    public void AreaZoom_ReachesTheHostWithItsStatus()
    {
        EventObj[] aOld;
        // Events already collected are copied under the lock, so area-zoom events from earlier
        // tests are not matched.
        lock (m_Host.m_lstEvent)
        {
            aOld = m_Host.m_lstEvent.ToArray();
        }
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_PTZ_CONTROL, new PtzCtrl { m_nUID = PTZ, m_nCommand = PTZ_COMMAND.AREA_ZOOM, m_nPan = 500, m_nTilt = 600, m_nZoom = 50 }).m_nResCode);
        // The moving event has m_nParam 1 and the arrival has 0; each must be new since the
        // snapshot.
        EventObj pMoving = Host.Wait(m_Host.m_lstEvent, e => e.m_nCommand == EVENT_TYPE.DEVICE_PTZ_AREA_ZOOM && e.m_nParam == 1 && !aOld.Contains(e));
        EventObj pArrived = Host.Wait(m_Host.m_lstEvent, e => e.m_nCommand == EVENT_TYPE.DEVICE_PTZ_AREA_ZOOM && e.m_nParam == 0 && !aOld.Contains(e));
        Assert.NotNull(pMoving);
        Assert.NotNull(pArrived);
        Assert.Equal("PTZ-1", DeviceCenter.GetInstance().GetUnitWithUID(pArrived.m_nUID).m_strName);
    }

    [Fact]
    public void PtzAnswers_WhoseRequestIsGoneOrOfAnotherCommand_AreNotTaken()
    {
        DeviceCenter pCenter = DeviceCenter.GetInstance();
        // An answer for sequence ID 70001 with no request waiting under it is refused with -1.
        xns_request_tag tReq = new xns_request_tag { m_nCmd = (int)XNS_CMD.XNS_CMD_PTZ_CONTROL, m_nXnsSeqID = 70001 };
        Assert.Equal(-1, pCenter.Res_PtzControl(&tReq));
        // A waiting request of another command under the same ID must not be taken as the PTZ
        // answer.
        RequestObj pOther = new RequestObj { m_nCommand = REQ_TYPE.HEART_BEAT };
        pOther.PushRequestor(MAN_TYPE.SYSTEM_MAN, 0);
        pCenter.PushXnsResData(70001, pOther);
        Assert.Equal(-1, pCenter.Res_PtzControl(&tReq));
        // Pushed again so Res_PtzImage also meets a waiting entry; afterwards nothing is left
        // under the ID and nothing reached the host.
        pCenter.PushXnsResData(70001, pOther);
        Assert.Equal(-1, pCenter.Res_PtzImage(&tReq));
        Assert.Null(pCenter.PeekXnsResData(70001));
        Assert.DoesNotContain(pOther, m_Host.m_lstResponse);
    }
}
