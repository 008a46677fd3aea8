/*
 * Tests that image, autotracking, focus and defog settings on CAM-1 of the simulated NVR-1
 * round-trip: option requests report ranges, and a set is returned by the next get. xUnit makes a
 * new instance for each test, so the constructor connects NVR-1 at base UID 700 before every test,
 * and CAM-1 then has UID 701. Each request is checked only for CMD_OK through Ok. The values are
 * read back from the object that was sent, so the answer is expected to fill that same object in
 * place.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using Xunit;

// Image settings of the simulated camera CAM-1 (NVR-1)
[Collection("host")]
public class ImageTests
{
    private const uint CAM = 701;
    private readonly Host m_Host;

    public ImageTests(Host pHost)
    {
        m_Host = pHost;
        m_Host.Connect("NVR-1", 700);
    }

    private void Ok(REQ_TYPE nCommand, BaseObj pData)
    {
        // Send waits up to 5 s, and a null answer makes this throw rather than fail the assertion.
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(nCommand, pData).m_nResCode);
    }

    [Fact]
    public void ImageEnhancement_OptionsGiveTheRange_SetIsReturnedByTheNextGet()
    {
        ImageEnhancement pOptions = new ImageEnhancement { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_IMG_ENC_OPTIONS, pOptions);
        // The range is read from the same object that was sent, not from the answer's data list.
        Assert.Equal((1, 100), (pOptions.m_nLevelMin, pOptions.m_nLevelMax));
        Ok(REQ_TYPE.REQ_IMG_ENC_SET, new ImageEnhancement { m_nUID = CAM, m_nContrast = 70, m_nSharpness = 25 });
        ImageEnhancement pGet = new ImageEnhancement { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_IMG_ENC_GET, pGet);
        Assert.Equal((70, 25), (pGet.m_nContrast, pGet.m_nSharpness));
    }

    [Fact]
    public void ImageCamera_OptionsGiveModesAndRange_SetIsReturnedByTheNextGet()
    {
        ImageCamera pOptions = new ImageCamera { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_IMG_CAMERA_OPTIONS, pOptions);
        Assert.Equal((7, 1, 10000), (pOptions.m_nWhiteBalanceModes, pOptions.m_nShutterMin, pOptions.m_nShutterMax));
        Ok(REQ_TYPE.REQ_IMG_CAMERA_SET, new ImageCamera { m_nUID = CAM, m_nWhiteBalance = 2, m_nShutter = 250 });
        ImageCamera pGet = new ImageCamera { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_IMG_CAMERA_GET, pGet);
        Assert.Equal((2, 250), (pGet.m_nWhiteBalance, pGet.m_nShutter));
    }

    [Fact]
    public void Autotracking_OptionsSetGetAndControl()
    {
        Autotracking pOptions = new Autotracking { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_AUTOTRACKING_OPTIONS, pOptions);
        Assert.Equal((1, 10), (pOptions.m_nSensitivityMin, pOptions.m_nSensitivityMax));
        Ok(REQ_TYPE.REQ_AUTOTRACKING_SET, new Autotracking { m_nUID = CAM, m_nEnable = 1, m_nSensitivity = 8 });
        Autotracking pGet = new Autotracking { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_AUTOTRACKING_GET, pGet);
        Assert.Equal((1, 8), (pGet.m_nEnable, pGet.m_nSensitivity));
        Ok(REQ_TYPE.REQ_AUTOTRACKING_CONTROL, new Autotracking { m_nUID = CAM, m_nControl = 1 });
    }

    [Fact]
    public void ImageFocus_OptionsGiveModesAndRange_ControlAnswers()
    {
        ImageFocus pOptions = new ImageFocus { m_nUID = CAM };
        Ok(REQ_TYPE.REQ_FOCUS_OPTION, pOptions);
        Assert.Equal((3, 0, 1000), (pOptions.m_nModes, pOptions.m_nPositionMin, pOptions.m_nPositionMax));
        Ok(REQ_TYPE.REQ_FOCUS_CONTROL, new ImageFocus { m_nUID = CAM, m_nMode = 1, m_nPosition = 400 });
    }

    [Fact]
    public void Defog_SetIsReturnedByTheNextGet()
    {
        Ok(REQ_TYPE.REQ_DEFOG, new DefogCtrl { m_nUID = CAM, m_nMode = 2, m_nLevel = 5 });
        // Get and set share REQ_DEFOG; m_bGet chooses the get, and the answer fills pGet.
        DefogCtrl pGet = new DefogCtrl { m_nUID = CAM, m_bGet = true };
        Ok(REQ_TYPE.REQ_DEFOG, pGet);
        Assert.Equal((2u, 5u), (pGet.m_nMode, pGet.m_nLevel));
    }
}
