/*
 * Tests device discovery. An auto scan reports devices through DEVICE_SCAN events, an IP install
 * reports through DEVICE_IPINSTALL events, and DeviceCenter.CheckDeviceSupported decides which
 * registered models count. Each test notes the event count before it sends. After then finds the
 * first event at or past that index with the given type and MAC. A module initializer points
 * registry use at a folder beside the test binaries, and the registry test adds its own model key
 * there.
 */
using System;
using System.IO;
using System.Linq;
using CommonLib;
using CommonLib.Control;
using DllMediaMan;
using Microsoft.Win32;
using Xunit;

// Discovery (auto scan, IP install) and the rules its events rest on
[Collection("host")]
public class ScanTests
{
    private readonly Host m_Host;

    public ScanTests(Host pHost)
    {
        m_Host = pHost;
    }

    // the tests' own registry folder, set before the replacement's first registry use (xns_Init)
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnRegistry()
    {
        // Runs once when the test assembly loads, before any test or fixture code.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
    }

    // the first event of that type and MAC that came after the nFrom first ones
    private T After<T>(int nFrom, EVENT_TYPE nEvent, string strMac, int nWait = 3000) where T : BaseObj
    {
        // Matches by position in the event list, so only events at or after nFrom count. dynamic
        // is used because scan and install events carry different data types that both have
        // m_strMACAddress.
        EventObj pEvt = Host.Wait(m_Host.m_lstEvent, e => m_Host.m_lstEvent.IndexOf(e) >= nFrom && e.m_nCommand == nEvent && ((dynamic)e.m_lstData[0]).m_strMACAddress == strMac, nWait);
        // Null when no such event was found; the cast passes null through.
        return (T)pEvt?.m_lstData[0];
    }

    private int EventCount()
    {
        lock (m_Host.m_lstEvent)
        {
            return m_Host.m_lstEvent.Count;
        }
    }

    [Fact]
    public void AutoScan_ReportsSupportedDevices_AndLeavesOutTheRest()
    {
        // Events before this index belong to earlier tests, and After skips them.
        int nFrom = EventCount();
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_DEVICE_AUTOSCAN, new DeviceIpScan()).m_nResCode);
        DeviceIpScan pOnvif = After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, "00:16:6c:00:03:05");
        Assert.Equal("127.0.0.1", pOnvif.m_strIPAddress);
        Assert.Equal("", pOnvif.m_strGateway);
        // Later lookups wait 0, relying on the scan's events having arrived during the first wait.
        DeviceIpScan pNvr = After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, "00:16:6c:00:00:01", 0);
        Assert.Equal(("127.0.0.1", "XRN-1610", "NVR", (ushort)4520, "255.255.255.0", "uuid-nvr-1", true), (pNvr.m_strIPAddress, pNvr.m_strModelName, pNvr.m_strModelType, pNvr.m_nPort, pNvr.m_strSubnetMask, pNvr.m_strUUID, pNvr.m_bIpInstall));
        Assert.NotNull(After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, "00:16:6c:00:00:02", 0));
        Assert.NotNull(After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, "00:16:6c:00:03:01", 0));
        foreach (string strMac in new[] { "00:16:6c:00:03:02", "00:16:6c:00:03:03", "00:16:6c:00:03:04" })
        {
            Assert.Null(After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, strMac, 0));
        }
    }

    /// <summary>
    /// One install target shared by both install tests; only the password differs.
    /// </summary>
    private static DeviceIpInstall Install(string strPassword)
    {
        return new DeviceIpInstall { m_strMACAddress = "00:16:6c:00:03:01", m_strIPAddress = "127.0.0.31", m_strSubnetMask = "255.255.0.0", m_strGateway = "127.0.0.1", m_strPassword = strPassword, m_nPort = 4530, m_nHttpPort = 8081 };
    }

    [Fact]
    public void IpInstall_SetsTheDevice_AndTheNextScanShowsIt()
    {
        int nFrom = EventCount();
        Assert.Equal(RES_CODE.CMD_OK, m_Host.Send(REQ_TYPE.REQ_DEVICE_INSTALL, Install("5678")).m_nResCode);
        DeviceIpInstall pResult = After<DeviceIpInstall>(nFrom, EVENT_TYPE.DEVICE_IPINSTALL, "00:16:6c:00:03:01");
        Assert.Equal((RES_CODE.CMD_OK, "127.0.0.31"), (pResult.m_nResCode, pResult.m_strIPAddress));
        // A new start index, so the scan result cannot be taken from events sent before the
        // install.
        nFrom = EventCount();
        m_Host.Send(REQ_TYPE.REQ_DEVICE_AUTOSCAN, new DeviceIpScan());
        DeviceIpScan pScan = After<DeviceIpScan>(nFrom, EVENT_TYPE.DEVICE_SCAN, "00:16:6c:00:03:01");
        Assert.Equal(("127.0.0.31", "255.255.0.0", "127.0.0.1", (ushort)8081), (pScan.m_strIPAddress, pScan.m_strSubnetMask, pScan.m_strGateway, pScan.m_nHttpPort));
    }

    [Fact]
    public void IpInstall_WithAWrongPassword_CarriesTheError()
    {
        int nFrom = EventCount();
        m_Host.Send(REQ_TYPE.REQ_DEVICE_INSTALL, Install("wrong"));
        Assert.Equal((RES_CODE)768, After<DeviceIpInstall>(nFrom, EVENT_TYPE.DEVICE_IPINSTALL, "00:16:6c:00:03:01").m_nResCode);
    }

    [Fact]
    public void CheckDeviceSupported_NeedsARegisteredModelWithADeviceID()
    {
        // A registered model whose Device ID is 0, used to show that such a model is not
        // supported.
        using (RegistryKey regModel = Registry.LocalMachine.CreateSubKey(DEF_NETWORK.XNS_REG_SHORT_PATH + "\\Vendor\\Samsung\\NODEVICE"))
        {
            regModel.SetValue("Device ID", 0, RegistryValueKind.DWord);
        }
        Assert.True(DeviceCenter.CheckDeviceSupported("Samsung", "NVR"));
        Assert.False(DeviceCenter.CheckDeviceSupported("Samsung", "XYZ"));
        Assert.False(DeviceCenter.CheckDeviceSupported("Acme", "IPCAM"));
        Assert.False(DeviceCenter.CheckDeviceSupported("Samsung", "NODEVICE"));
        // For a vendor without a key, the ONVIF model is supported but IPCAM is not.
        Assert.True(DeviceCenter.CheckDeviceSupported("Acme", "ONVIF"));
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declares the attribute the compiler recognises for module initializers, for target libraries
    /// that lack it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
