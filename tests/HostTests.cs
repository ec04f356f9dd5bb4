/*
 * Runs iTunesController and DeviceScanner against the iTunesLib and System.Management classes this
 * project builds with. Before each scan, the scan tests choose the WMI instance file through an
 * environment variable.
 */
using System;
using System.IO;
using barracudalib;
using barracudalib.wmi;
using iTunesLib;
using Xunit;

namespace barracuda.Tests
{
    public class HostTests
    {
        [Fact]
        public void RefreshDeletesTheLibraryPlaylistAndASecondFindsNone()
        {
            new iTunesController().RefreshITunesPlaylistLibrary();
            // The library playlist is held in a static field, so a new iTunesAppClass sees the
            // deletion made by the first refresh.
            Assert.Null(new iTunesAppClass().LibraryPlaylist);

            // With no library playlist left, this refresh passes only if it returns without
            // throwing.
            new iTunesController().RefreshITunesPlaylistLibrary();
        }

        [Fact]
        public void ScanReportsTheAttachedPhoneAmongOtherUsbDevices()
        {
            // The variable is process-wide, so each scan test sets its own file instead of relying
            // on another test's.
            Environment.SetEnvironmentVariable("WMI_INSTANCES_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "usb-devices.xml"));
            DeviceScanner.ScanResult result = new DeviceScanner().Scan();

            Assert.Equal("SmartPhone USB Sync", result.DeviceName);
            Assert.Equal(@"USB\VID_0BB4&PID_0A07\5&1A2B&0&2", result.PnpDeviceID);
            Assert.Equal("{6d14b2a8-4e6a-4c4b-9d2e-3b3f4b4c6a01}", result.ClassGuid);
        }

        [Fact]
        public void ScanFallsBackWhenNoPhoneIsAttached()
        {
            Environment.SetEnvironmentVariable("WMI_INSTANCES_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "none.xml"));
            DeviceScanner.ScanResult result = new DeviceScanner().Scan();

            Assert.Equal(DeviceScanner.DEVICE_DESCRIPTIONS[0], result.DeviceName);
            Assert.Equal(DeviceScanner.DEVICE_DESCRIPTIONS[0], result.PnpDeviceID);
            Assert.Equal(DeviceScanner.DEVICE_DESCRIPTIONS[0], result.ClassGuid);
        }
    }
}
