/*
 * Exercises the core's settings operations against a harness-driven bus of either kind: reading
 * and writing one device's settings, saving the whole bus to a file and restoring it, factory
 * default, and reconnecting after a TCP/IP change. Each test opens a Harness in a using block,
 * starts an operation on h.Core, then blocks on h.WaitFinished for the matching MainState. Results
 * are checked twice: through the repository via Read, and directly on h.Bus. Telrovex tests
 * quick-query each address through QueryTelrovex before using its device, while Multisense tests
 * take devices from the repository after ConnectAndWaitIdle. State flattens a bus device into one
 * string, so a saved bus and a restored one compare as plain string arrays.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Model;
using Xunit;
using SN = SenseNET;

namespace RemoteModel.Tests
{
    /// <summary>
    /// Every test disposes its Harness at the end of a using block. Tests that write a temporary
    /// file delete it in a finally block, so the file is removed even when an assertion fails.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// A detector write on Telrovex is checked three ways: the repository after a re-read, the
        /// raw level held on the bus, and a second address that must stay untouched.
        /// </summary>
        [Fact]
        public void TelrovexDetectorSettingIsWrittenAndReadBack()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = QueryTelrovex(h, 2);
                // Read refreshes the settings from the device first, so old is the device's actual
                // state and becomes the baseline the write is compared against.
                DeviceSettings old = Read(h, device);
                // The edits go to a clone so that old keeps the previous values; editing old
                // itself would leave ArePendingSettingsChanges with nothing to find.
                var changed = (DeviceSettings)old.Clone();
                ((DetectorSettings)changed).DevLevels.Fire1Level = 60;
                ((DetectorSettings)changed).DevLevels.Fire2LevelCombined = 80.996;   // 81.00 in hundredths
                // This guard shows the edits count as a change before anything is written, so a
                // write that sends nothing cannot pass the later assertions.
                Assert.True(h.Core.ArePendingSettingsChanges(device, changed, old));

                // The Telrovex tests pass false as the last argument, while the Multisense tests
                // pass null.
                h.Core.StartWriteDeviceSettings(device, changed, old, false);
                Assert.True(h.WaitFinished(MainState.WritingSettings).IsFinishedCorrectly);

                // The value is re-read from the device rather than taken from changed, so it
                // proves the write actually reached the device.
                Assert.Equal(60, ((DetectorSettings)Read(h, device)).DevLevels.Fire1Level);
                // Rounded to hundredths, 80.996 becomes 81.00, and the bus device's own Fire2Level
                // reads 81.
                Assert.Equal(81, h.Bus.Find(2).Levels.Fire2Level);
                // Address 3 still reads 50 after the write, so writing address 2 left other
                // devices alone.
                Assert.Equal(50, ((DetectorSettings)Read(h, QueryTelrovex(h, 3))).DevLevels.Fire1Level);
            }
        }

        [Fact]
        public void TelrovexCommandModuleSettingIsWrittenAndReadBack()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                // The casts below require the device at address 1 to carry
                // TelrovexCommandModuleSettings with a DeviceBusSetupTelrovex bus setup.
                Device device = QueryTelrovex(h, 1);
                DeviceSettings old = Read(h, device);
                var changed = (DeviceSettings)old.Clone();
                ((DeviceBusSetupTelrovex)((TelrovexCommandModuleSettings)changed).DevBusSetup).PollTimeout = 300;
                Assert.True(h.Core.ArePendingSettingsChanges(device, changed, old));

                h.Core.StartWriteDeviceSettings(device, changed, old, false);
                Assert.True(h.WaitFinished(MainState.WritingSettings).IsFinishedCorrectly);

                // The same cast chain is applied to the freshly read settings, so the 300 must
                // have come back from the device.
                Assert.Equal(300, ((DeviceBusSetupTelrovex)((TelrovexCommandModuleSettings)Read(h, device)).DevBusSetup).PollTimeout);
            }
        }

        [Fact]
        public void MultisenseDetectorSettingIsWrittenAndReadBack()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                // On Multisense, connecting alone fills the repository, so no quick query is
                // needed before GetDevice.
                h.ConnectAndWaitIdle();
                Device device = h.Repository.GetDevice(2);
                DeviceSettings old = Read(h, device);
                var changed = (DeviceSettings)old.Clone();
                ((DetectorSettings)changed).DevLevels.Fire1Level = 60;

                h.Core.StartWriteDeviceSettings(device, changed, old, null);
                var written = h.WaitFinished(MainState.WritingSettings);
                // Error is asserted before the flag so that a failing run reports the core's error
                // rather than only false.
                Assert.Null(written.Error);
                Assert.True(written.IsFinishedCorrectly);

                Assert.Equal(60, ((DetectorSettings)Read(h, device)).DevLevels.Fire1Level);
                // The bus device itself holds 60, not just the repository copy.
                Assert.Equal(60, h.Bus.Find(2).Levels.Fire1Level);
            }
        }

        /// <summary>
        /// Two parameters are changed at once, and one of them is rejected by the device. The write
        /// is reported as failed, and the rejected parameter's id is returned. The other parameter
        /// is still applied.
        /// </summary>
        [Fact]
        public void MultisensePutTheDeviceRejectsIsReportedWithItsId()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                Device device = h.Repository.GetDevice(3);
                DeviceSettings old = Read(h, device);
                var changed = (DeviceSettings)old.Clone();
                ((DetectorSettings)changed).DevLevels.Fire1Level = 10;   // below the pre-alarm level (30)
                ((DetectorSettings)changed).DevReference.ReferenceLevel = 7;

                h.Core.StartWriteDeviceSettings(device, changed, old, null);
                var written = h.WaitFinished(MainState.WritingSettings);

                Assert.False(written.IsFinishedCorrectly);
                // ErrorId holds exactly one id, the alarm-thresholds parameter. The
                // reference-level change did not add an entry.
                Assert.Equal(new[] { (int)SN.ProgrammableParameters.SN_ALARM_THRESHOLDS }, written.ErrorId);
                // The rejected level stays at its old value of 50 on the device.
                Assert.Equal(50, h.Bus.Find(3).Levels.Fire1Level);
                // The reference level was written even though the thresholds were refused.
                Assert.Equal(7, ((DetectorSettings)Read(h, device)).DevReference.ReferenceLevel);
            }
        }

        [Fact]
        public void SavedBusIsRestoredOntoChangedDevice()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = QueryTelrovex(h, 2);
                QueryTelrovex(h, 1);
                // All three addresses are queried so that the save covers them.
                QueryTelrovex(h, 5);   // a StratosNano: it has no access code
                // Every setting, the clock, matrix and access codes the file does not hold included,
                // away from what an empty one gives.
                lock (h.Bus)
                    foreach (SimDevice d in h.Bus.Devices)
                        foreach (byte id in d.Functions.Keys.Where(k => k < (byte)SN.FuncID.PO2MaxErr || k > (byte)SN.FuncID.Configured).ToList())
                            d.Functions[id]++;
                // GetTempFileName creates an empty file, and the core's save then writes into it.
                string path = Path.GetTempFileName();
                try
                {
                    h.Core.StartSaveFunctionSettings(path);
                    Assert.Null(h.WaitFinished(MainState.SavingFunctionSettings).Error);
                    // These snapshots are taken right after the save, so they are what a restore
                    // must reproduce.
                    string[] saved = new byte[] { 1, 2, 5 }.Select(a => State(h, a)).ToArray();
                    // old is the repository's current copy, taken without a fresh read.
                    DeviceSettings old = device.Settings;
                    var changed = (DeviceSettings)old.Clone();
                    ((DetectorSettings)changed).DevLevels.Fire2Level = 99;
                    h.Core.StartWriteDeviceSettings(device, changed, old, false);
                    h.WaitFinished(MainState.WritingSettings);
                    Assert.Equal(99, ((DetectorSettings)Read(h, device)).DevLevels.Fire2Level);

                    h.Core.StartRestoreFunctionSettings(path, null);
                    // Restores get a 30000 timeout, longer than the other operations are given.
                    Assert.Null(h.WaitFinished(MainState.RestoringFunctionSettings, 30000).Error);
                    // Addresses 1, 2 and 5 must match their saved strings exactly: functions, both
                    // access codes and parameters.
                    Assert.Equal(saved, new byte[] { 1, 2, 5 }.Select(a => State(h, a)).ToArray());

                    // This time the restore is given the code 4321.
                    h.Core.StartRestoreFunctionSettings(path, 4321);
                    Assert.Null(h.WaitFinished(MainState.RestoringFunctionSettings, 30000).Error);
                    // Device 2 reads back 4321 as its access code. It is therefore left out of the
                    // state comparison that follows, while addresses 1 and 5 must still equal what
                    // was saved.
                    Assert.Equal(4321, ((DeviceMiscellaneousTelrovex)((DetectorSettings)Read(h, device)).DevMiscellaneous).AccessCode);
                    Assert.Equal(new[] { saved[0], saved[2] }, new byte[] { 1, 5 }.Select(a => State(h, a)).ToArray());
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void SavedMultisenseBusIsRestoredOntoChangedDevice()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                string path = Path.GetTempFileName();
                try
                {
                    h.Core.StartSaveFunctionSettings(path);
                    Assert.Null(h.WaitFinished(MainState.SavingFunctionSettings).Error);
                    string[] saved = h.Bus.Devices.Select(d => State(h, d.Address)).ToArray();
                    // The file is read back with DeviceSettingsSerializer. DevicesAddress and
                    // Settings are parallel lists, so IndexOf maps the head's address to its slot.
                    // If the head were missing, IndexOf would return -1 and the indexer would
                    // throw.
                    SerializableDeviceSettings file = new DeviceSettingsSerializer().Deserialize(path);
                    Assert.Equal(((MultisenseDisplaySettings)h.Repository.GetDevice(h.Bus.Head.Address).Settings).DevTCPIP,
                        ((MultisenseDisplaySettings)file.Settings[file.DevicesAddress.IndexOf(h.Bus.Head.Address)]).DevTCPIP);
                    Device device = h.Repository.GetDevice(2);
                    DeviceSettings old = Read(h, device);
                    var changed = (DeviceSettings)old.Clone();
                    ((DetectorSettings)changed).DevLevels.Fire1Level = 60;
                    // The level change must be undone by the restore, and the next assertions
                    // check that it was.
                    h.Core.StartWriteDeviceSettings(device, changed, old, null);
                    Assert.Null(h.WaitFinished(MainState.WritingSettings).Error);

                    // The display's e-mail and passwords are not in the file, and its TCP/IP is left as the display has it.
                    h.Core.StartRestoreFunctionSettings(path, 4321);
                    Assert.Null(h.WaitFinished(MainState.RestoringFunctionSettings, 30000).Error);
                    // Every bus device, head included, is back to its saved string.
                    Assert.Equal(saved, h.Bus.Devices.Select(d => State(h, d.Address)).ToArray());
                    // Although 4321 was passed in, the bus keeps the harness's access code.
                    Assert.Equal(Harness.AccessCode, h.Bus.AccessCode);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void LegacyFileIsRestored()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = QueryTelrovex(h, 3);
                // FuncIdOf finds which Telrovex function Fire1Level lives in, so the hand-built
                // record targets it without a hard-coded id.
                SN.FuncID fire1 = FuncIdOf(s => ((SN.DetectorSettings)s).DevLevels.Fire1Level = 1);
                string path = Path.GetTempFileName();
                try
                {
                    // "Remote 3.X" records: address, FuncID and value as three decimal digits each.
                    string records = string.Concat(new[] { new[] { 17, (int)SN.DeviceType.Stratos }, new[] { (int)fire1, 42 } }
                        .Select(r => string.Format("003,{0:D3},{1:D3}\r\n", r[0], r[1])));
                    // An eight-byte header is placed before the ASCII records, and together they
                    // form the file that is restored.
                    File.WriteAllBytes(path, new byte[] { 0x21, 0, 0, 0, 0, 0, 0, 0 }.Concat(System.Text.Encoding.ASCII.GetBytes(records)).ToArray());

                    h.Core.StartRestoreFunctionSettings(path);
                    Assert.Null(h.WaitFinished(MainState.RestoringFunctionSettings).Error);
                    // The 42 from the record shows up as the device's Fire1Level after a re-read.
                    Assert.Equal(42, ((DetectorSettings)Read(h, device)).DevLevels.Fire1Level);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void RestoreFromMissingFileReportsTheError()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartRestoreFunctionSettings(Path.Combine(Path.GetTempPath(), "no-such-settings.dfs"));
                // A missing file gives an error result instead of an exception. The core then
                // returns to Idle, so it is not left stuck in the restore state.
                Assert.NotNull(h.WaitFinished(MainState.RestoringFunctionSettings).Error);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void SaveBeforeAnyDeviceIsFoundWritesAnEmptyBus()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                h.ConnectAndWaitIdle();
                string path = Path.GetTempFileName();
                try
                {
                    h.Core.StartSaveFunctionSettings(path);
                    Assert.Null(h.WaitFinished(MainState.SavingFunctionSettings).Error);
                    Assert.Equal(MainState.Idle, h.Core.CurrentState);
                    // With nothing queried yet, the save still succeeds and writes a file whose
                    // settings list is empty.
                    Assert.Empty(new DeviceSettingsSerializer().Deserialize(path).Settings);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void FactoryDefaultOfDisplayResetsItAndReconnects()
        {
            // The default address and port are static, so the originals are kept here and put back
            // in the finally block. This keeps the change from leaking into other tests.
            IPAddress address = ApplyFactoryDefaultOperation.DefaultIpAddress;
            int port = ApplyFactoryDefaultOperation.DefaultTcpPort;
            using (var h = new Harness(BusKind.Multisense))
            {
                try
                {
                    // Pointing the defaults at loopback and the harness port lets the core's
                    // reconnect after the reset reach the harness again.
                    ApplyFactoryDefaultOperation.DefaultIpAddress = IPAddress.Loopback;
                    ApplyFactoryDefaultOperation.DefaultTcpPort = h.Port;
                    h.ConnectAndWaitIdle();
                    byte[] localization = h.Bus.Head.Parameters[0x0D];
                    // Every byte of the localization parameter is overwritten with 1, an array of
                    // the same length. A reset that restores the original then shows up in the
                    // comparison below.
                    h.Bus.Head.Parameters[0x0D] = localization.Select(b => (byte)1).ToArray();

                    h.Core.StartFactoryDefault(h.Repository.GetDevice(h.Bus.Head.Address), false);
                    // The waits run in order: the factory-default result, then Connecting, then
                    // Idle. Together they prove the core reconnected by itself.
                    Assert.NotNull(h.WaitFinished(MainState.StartingFactoryDefault));
                    Assert.True(h.WaitState(MainState.Connecting));
                    Assert.True(h.WaitState(MainState.Idle));

                    Assert.Equal(localization, h.Bus.Head.Parameters[0x0D]);
                    Assert.True(h.StandIn.SessionOpen);
                    // Two connection changes carry a display address, the first connect and the
                    // reconnect after the reset.
                    Assert.Equal(2, h.ConnectionChanges.Count(e => e.DisplayAddress.HasValue));
                }
                finally
                {
                    ApplyFactoryDefaultOperation.DefaultIpAddress = address;
                    ApplyFactoryDefaultOperation.DefaultTcpPort = port;
                }
            }
        }

        [Fact]
        public void TcpIpChangeOfDisplayReconnectsToTheNewAddress()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                Device display = h.Repository.GetDevice(h.Bus.Head.Address);
                DeviceSettings old = Read(h, display);
                var changed = (DeviceSettings)old.Clone();
                ((MultisenseDisplaySettings)changed).DevTCPIP.TCPPort = h.Port;
                ((MultisenseDisplaySettings)changed).DevScreenProps.Brightness = 9;

                h.Core.StartWriteDeviceSettings(display, changed, old, null);
                Assert.True(h.WaitFinished(MainState.WritingSettings).IsFinishedCorrectly);
                Assert.NotNull(h.WaitFinished(MainState.Connecting));
                Assert.True(h.WaitState(MainState.Idle));

                Assert.Equal(2, h.ConnectionChanges.Count(e => e.DisplayAddress.HasValue));
                var read = (MultisenseDisplaySettings)Read(h, display);
                Assert.Equal(h.Port, read.DevTCPIP.TCPPort);
                Assert.Equal(9, read.DevScreenProps.Brightness);
            }
        }

        [Fact]
        public void SettingsCloneKeepsWhatItsSourceHoldsAndEditsAreChanges()
        {
            // Access codes a settings file leaves out stay out of the clone.
            var passwords = new DeviceMultisensePasswords();
            var passwordsCopy = (DeviceMultisensePasswords)passwords.Clone();
            // AccessCode2 is null in a new instance and stays null in the clone, and the two
            // compare equal.
            Assert.Null(passwordsCopy.AccessCode2);
            Assert.Equal(passwords, passwordsCopy);

            var levels = new DeviceLevelsMultisenseStandard { Fire2Level = 80, Fire2Level2 = 46 };
            Assert.Equal(46, ((DeviceLevelsMultisenseStandard)levels.Clone()).Fire2Level2);
            // Two instances that differ only in Fire2Level2 (46 against 47) must be unequal, so
            // equality covers that field.
            Assert.NotEqual(levels, new DeviceLevelsMultisenseStandard { Fire2Level = 80, Fire2Level2 = 47 });
            Assert.NotEqual(new DeviceInfoMultisense { PCIProtocolVersion = "2" }, new DeviceInfoMultisense { PCIProtocolVersion = "3" });

            // A pipe or an APIC more is a change, whichever side holds it.
            var flow = new DeviceFlowHSSD2();
            flow.FlowRate.Add(new PipeFlowRateHSSD2());
            var morePipes = (DeviceFlowHSSD2)flow.Clone();
            morePipes.FlowRate.Add(new PipeFlowRateHSSD2());
            Assert.NotEqual(flow, morePipes);
            // Both orders are asserted because the extra pipe sits on one side only. Equality must
            // catch it whichever side is compared from.
            Assert.NotEqual(morePipes, flow);
            var io = new DeviceInputOutputDisplay();
            var moreApics = (DeviceInputOutputDisplay)io.Clone();
            moreApics.ApicsList.Add(SN.ApicFunction.None);
            Assert.NotEqual(io, moreApics);
            Assert.NotEqual(moreApics, io);

            // Multisense flows as new settings hold them, with no flow rate yet.
            Assert.Equal(new DeviceFlowMultisense(), new DeviceFlowMultisense());
        }

        /// <summary>Connects to the Telrovex bus and quick-queries one address into the repository.</summary>
        private static Device QueryTelrovex(Harness h, byte address)
        {
            // The bus is only connected when the core is disconnected, so repeated calls within
            // one test reuse the open session.
            if (h.Core.CurrentState == MainState.Disconnected)
                h.ConnectAndWaitIdle();
            h.Core.StartQuickQuery(address);
            // Only the presence of a result is checked here; a quick-query error does not fail the
            // test at this point.
            Assert.NotNull(h.WaitFinished(MainState.ReadingQuickQuery));
            return h.Repository.GetDevice(address);
        }

        /// <summary>Reads the device's settings into the repository and returns them.</summary>
        private static DeviceSettings Read(Harness h, Device device)
        {
            h.Core.StartReadDeviceSettings(device);
            var read = h.WaitFinished(MainState.ReadingSettings);
            Assert.Null(read.Error);
            // The device is fetched again by address, so the result is what the repository holds
            // after the read, not whatever the passed Device object carried.
            return h.Repository.GetDevice(device.Address).Settings;
        }

        /// <summary>The settings the stand-in holds for a device: Telrovex functions, Multisense parameters and codes.</summary>
        private static string State(Harness h, byte address)
        {
            SimDevice d = h.Bus.Find(address);
            // The lock on h.Bus is held while the dictionaries are enumerated, the same lock the
            // device edits in SavedBusIsRestoredOntoChangedDevice take. Functions {1:5, 2:60},
            // null codes and Parameters {3:[0x0A,0x0B]} give "1=5;2=60|,|3=0A-0B". A null code
            // becomes an empty string.
            lock (h.Bus)
                return string.Join(";", d.Functions.Select(f => f.Key + "=" + f.Value)) + "|" + d.AccessCode2 + "," + d.AccessCode3 + "|" +
                    string.Join(";", d.Parameters.Select(p => p.Key + "=" + System.BitConverter.ToString(p.Value)));
        }

        /// <summary>The Telrovex function that carries what the change sets.</summary>
        private static SN.FuncID FuncIdOf(System.Action<SN.DeviceSettings> change)
        {
            // Both settings objects are built from the same one-entry dictionary, so before the
            // change they differ nowhere.
            var values = new Dictionary<SN.FuncID, byte> { { SN.FuncID.Device, (byte)SN.DeviceType.Stratos } };
            SN.DeviceSettings plain = SN.TelrovexSettingsDictionary.GetSettingsFromDictionary(values);
            SN.DeviceSettings changed = SN.TelrovexSettingsDictionary.GetSettingsFromDictionary(values);
            change(changed);
            var ids = new List<SN.FuncID>();
            // AreSettingChanges adds the function ids where changed and plain differ. Single
            // throws unless exactly one differs, for example when the change sets a value the
            // plain settings already hold.
            SN.SenseNETProtocol.AreSettingChanges(changed, plain, ids);
            return ids.Single();
        }
    }
}
