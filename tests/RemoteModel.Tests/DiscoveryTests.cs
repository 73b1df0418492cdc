/*
 * Checks how Core fills the device repository by discovery: quick queries of single addresses, bus
 * scans with pause and cancel, cluster loading on a Multisense connect, network scans through a
 * command module or display, and updates from unsolicited frames. Each test connects a Harness and
 * starts one operation. It waits for its completion and compares the repository's devices and
 * their settings with the simulated bus devices. Some tests first remove or pre-add repository
 * entries, so the result shows what the operation added, kept or removed.
 */
using System.Linq;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using SenseNET;
using Xunit;
using CommandModuleSettings = RemoteModel.Model.CommandModuleSettings;

namespace RemoteModel.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void QuickQueryAddsPresentDevice()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                SimDevice sim = h.Bus.Find(5);
                h.Core.StartQuickQuery(5);
                var done = h.WaitFinished(MainState.ReadingQuickQuery);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                Device device = h.Repository.GetDevice(5);
                Assert.IsType<TelrovexDetector>(device);
                // The device info taken from the quick query must match the simulated device's
                // type, firmware version and text.
                Assert.Equal(sim.Type, device.Settings.DevInfo.DeviceType);
                Assert.Equal(sim.FwVersion, device.Settings.DevInfo.FwVersion);
                Assert.Equal(sim.DeviceText, device.Settings.DevInfo.DeviceText);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void QuickQueryOfMultisenseDeviceFollowsWithV3()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // Device 3 is removed first, so only the quick query can bring it back.
                h.Repository.RemoveDevice(3);
                h.Core.StartQuickQuery(3);
                var done = h.WaitFinished(MainState.ReadingQuickQuery);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                var info = (Model.DeviceInfoMultisense)h.Repository.GetDevice(3).Settings.DevInfo;
                Assert.Equal(h.Bus.Find(3).SerialNumber, info.SerialNumber);
                // The cluster is whole again after the re-add.
                Assert.Equal(4, h.Repository.DeviceCollection.Count);
            }
        }

        [Fact]
        public void QuickQueryOfEmptyAddressTimesOut()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartQuickQuery(9);
                var done = h.WaitFinished(MainState.ReadingQuickQuery);
                Assert.NotNull(done);
                Assert.IsType<TimeoutRemoteModelException>(done.Error);
                Assert.IsAssignableFrom<RemoteModelException>(done.Error);
                // A Telrovex connect adds no devices, and a timed-out query adds none either.
                Assert.Empty(h.Repository.DeviceCollection);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void MultisenseConnectPutsClusterInRepository()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // The repository holds exactly the bus devices, in the same address order.
                Assert.Equal(h.Bus.Devices.Select(d => d.Address), h.Repository.DeviceCollection.Select(d => d.Address));
                Assert.IsType<MultisenseDisplay>(h.Repository.GetDevice(1));
                Assert.IsType<MultisenseDetector>(h.Repository.GetDevice(4));
                var info = (Model.DeviceInfoMultisense)h.Repository.GetDevice(2).Settings.DevInfo;
                Assert.Equal(h.Bus.Find(2).SerialNumber, info.SerialNumber);
                // The connect leaves the static protocol version at Version351, which every later
                // SenseNETProtocol use reads.
                Assert.Equal(SenseNETVersion.Version351, SenseNETProtocol.SenseNETProtocolVersion);
            }
        }

        [Fact]
        public void BusScanSettlesEachAddressOfTheRange()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                h.Repository.AddDevice(new TelrovexDetector(4));
                // Device 4 lies in the scanned range but is absent on the bus, so the scan removes
                // it. Device 9 lies outside the range and stays.
                h.Repository.AddDevice(new TelrovexDetector(9));
                h.Core.StartScanBus(1, 6, 1, 300);
                var done = h.WaitFinished(MainState.BusScanning);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                Assert.Equal(new byte[] { 1, 2, 3, 5, 9 }, h.Repository.DeviceCollection.Select(d => d.Address));
                Assert.IsType<TelrovexCommandModule>(h.Repository.GetDevice(1));
                // The device found at 5 comes in with the type the bus reports.
                Assert.Equal(DeviceType.StratosNano, h.Repository.GetDevice(5).Settings.DevInfo.DeviceType);
            }
        }

        [Fact]
        public void PausedScanWaitsAndResumes()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartScanBus(2, 5, 0, 300);
                h.Core.PauseScanBus();
                Assert.True(Harness.WaitFor(() => h.Core.UserRequest == AsyncUserRequest.Paused));
                // The address in progress when the pause takes effect must not move during the 700
                // ms delay that follows.
                byte paused = h.Core.CurrentAddressInProgress;
                Harness.WaitFor(() => false, 700);
                Assert.Equal(paused, h.Core.CurrentAddressInProgress);
                // A paused scan still counts as BusScanning.
                Assert.Equal(MainState.BusScanning, h.Core.CurrentState);
                h.Core.ResumeScanBus();
                var done = h.WaitFinished(MainState.BusScanning);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                // The whole range is settled after resuming, so the pause lost no address.
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, h.Repository.DeviceCollection.Select(d => d.Address));
                Assert.IsType<MultisenseDetector>(h.Repository.GetDevice(3));
            }
        }

        [Fact]
        public void CancelledScanEndsAborted()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                var requests = new System.Collections.Generic.List<AsyncUserRequest>();
                // PropertyChanged may be raised on another thread, so the list is locked while it
                // is filled.
                h.Core.PropertyChanged += (s, e) => { if (e.PropertyName == "UserRequest") lock (requests) requests.Add(h.Core.UserRequest); };
                h.Core.StartScanBus(0, 0x7F, 0, 300);
                // The scan is cancelled once it has reached address 2, before address 5.
                Assert.True(Harness.WaitFor(() => h.Core.CurrentAddressInProgress >= 2));
                h.Core.CancelScanBus();
                var done = h.WaitFinished(MainState.BusScanning);
                Assert.NotNull(done);
                // Cancelling ends the scan with no error. The Aborted request is the sign that it
                // was cut short.
                Assert.Null(done.Error);
                Assert.Contains(AsyncUserRequest.Aborted, requests);
                // Device 5 was never reached, so it was not added.
                Assert.DoesNotContain(h.Repository.DeviceCollection, d => d.Address == 5);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void MultisenseNetworkScanRefreshesCluster()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                lock (h.Bus)
                {
                    // Device 3 leaves the cluster and device 2 is renamed on the bus, both under
                    // the lock, before the rescan.
                    h.Bus.Find(3).InCluster = false;
                    h.Bus.Find(2).DeviceText = "Renamed";
                }
                Device display = h.Repository.GetDevice(1);
                h.Core.StartNetworkScan(display);
                var done = h.WaitFinished(MainState.NetworkScanning);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                // The rescan drops device 3 and picks up the new text of device 2.
                Assert.Equal(new byte[] { 1, 2, 4 }, h.Repository.DeviceCollection.Select(d => d.Address));
                Assert.Equal("Renamed", h.Repository.GetDevice(2).Settings.DevInfo.DeviceText);
                var busSetup = (DeviceBusSetupMultisense)((CommandModuleSettings)display.Settings).DevBusSetup;
                Assert.Equal(2, busSetup.Detectors);
                Assert.True(busSetup.BusDevices[3]);
            }
        }

        [Fact]
        public void TelrovexNetworkScanFillsCommandModuleBusSetup()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartQuickQuery(1);
                // The command module at address 1 must be in the repository before it can be asked
                // to scan its network.
                Assert.NotNull(h.WaitFinished(MainState.ReadingQuickQuery));
                Device module = h.Repository.GetDevice(1);
                h.Core.StartNetworkScan(module);
                var done = h.WaitFinished(MainState.NetworkScanning);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                Assert.Equal(new byte[] { 1, 2, 3, 5 }, h.Repository.DeviceCollection.Select(d => d.Address));
                DeviceBusSetup busSetup = ((CommandModuleSettings)module.Settings).DevBusSetup;
                Assert.Equal(3, busSetup.Detectors);
                Assert.Equal(16, busSetup.ScanProgress);
                // The bus setup marks the device at 5 as present and the empty address 4 as
                // absent.
                Assert.True(busSetup.BusDevices[5] && !busSetup.BusDevices[4]);
            }
        }

        [Fact]
        public void UnsolicitedShortResponseUpdatesDetector()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartQuickQuery(2);
                Assert.NotNull(h.WaitFinished(MainState.ReadingQuickQuery));
                var detector = (Detector)h.Repository.GetDevice(2);
                // An unsolicited short frame for address 2 carrying FireAlarm1 is pushed with no
                // operation started.
                h.StandIn.Push(SenseNETFrame.Build((byte)StartChar.Short, 2, null, new byte[] { (byte)BasicStatusFlags.FireAlarm1, 0, 255 }));
                Assert.True(Harness.WaitFor(() => detector.DevHistogram.DetectorOutput == 100.0));
                // The status byte of the frame must show as the Fire1 alarm in the detector's
                // extended status.
                Assert.Equal(AlarmFlags.Fire1, detector.ExtendedStatus.AlarmStatus);
            }
        }
    }
}
