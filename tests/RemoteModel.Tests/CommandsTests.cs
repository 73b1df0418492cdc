/*
 * Drives device commands through Core against a simulated bus and checks that each one changes the
 * simulated device's state. Each test opens a Harness for one bus kind and gets a device through
 * Connect. It starts a command on Core and waits through Finished until that operation ends
 * without error and Core is Idle again. Because the simulated devices apply polls on their own
 * thread, every read or write of h.Bus state is done under a lock on h.Bus, either directly or
 * through Shows. The last test holds that lock on purpose to stall the display.
 */
using System;
using System.Threading;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using SenseNET;
using Xunit;

namespace RemoteModel.Tests
{
    /// <summary>
    /// Device commands through Core: each poll changes the stand-in device's state.
    /// </summary>
    public class CommandsTests
    {
        /// <summary>Connects, puts the device in the repository as the program does and returns it.</summary>
        private static Device Connect(Harness h, byte address)
        {
            h.ConnectAndWaitIdle();
            // A Telrovex connect leaves the repository empty (see
            // QuickQueryOfEmptyAddressTimesOut), so a quick query at the address must add the
            // device first. A Multisense connect already loads the whole cluster, so its device
            // can be read straight away.
            if (h.Bus.Kind == BusKind.Telrovex)
            {
                h.Core.StartQuickQuery(address);
                Assert.Null(h.WaitFinished(MainState.ReadingQuickQuery).Error);
            }
            // Returns null when no device was added at the address. GetDevice(4) on an empty slot
            // gives null in DeviceRepositoryTests.
            return h.Repository.GetDevice(address);
        }

        private static void Finished(Harness h, MainState operation)
        {
            // WaitFinished can return null when no completion arrives in time, so the NotNull
            // check turns a missing completion into a failure instead of a null dereference.
            var done = h.WaitFinished(operation);
            Assert.NotNull(done);
            Assert.Null(done.Error);
            // Waiting for Idle means the next Start call made by a test begins from Idle, not
            // while Core is still leaving this operation.
            Assert.True(h.WaitState(MainState.Idle));
        }

        /// <summary>Status byte of the device as a short poll through Core reads it.</summary>
        private static BasicStatusFlags ShortPoll(Harness h, Device device)
        {
            h.Core.StartShortPoll(device);
            Finished(h, MainState.ReadingShortPoll);
            // The device is looked up again by address rather than read from the argument. The raw
            // status is cast to BasicStatusFlags so that callers can mask single bits. The cast to
            // Detector throws if the address holds another kind of device.
            return (BasicStatusFlags)((Detector)h.Repository.GetDevice(device.Address)).ShortPoll.Status;
        }

        /// <summary>Status of a Multisense detector as a status read through Core reads it.</summary>
        private static Model.DeviceStatus ReadStatus(Harness h, Device device)
        {
            h.Core.StartReadStatus((MultisenseDetector)device);
            Finished(h, MainState.ReadingStatus);
            // As in ShortPoll, the result is taken from the repository's current entry for the
            // address.
            return ((MultisenseDetector)h.Repository.GetDevice(device.Address)).DevStatus;
        }

        /// <summary>Waits until the stand-in shows the condition (its polls are applied on its own thread).</summary>
        private static bool Shows(Harness h, Func<bool> condition)
        {
            // Reading under the same lock the tests use for writes keeps the condition from seeing
            // a device halfway through applying a poll. WaitFor retries it, and callers assert its
            // result.
            return Harness.WaitFor(() => { lock (h.Bus) return condition(); });
        }

        [Fact]
        public void TelrovexGlobalResetClearsAlarmsAndResetsCommandModule()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = Connect(h, 2);
                // Every device gets the latched alarm under the bus lock, so the simulated
                // devices' thread never sees a partial change.
                lock (h.Bus)
                    foreach (var d in h.Bus.Devices)
                        d.LatchedAlarms = BasicStatusFlags.FireAlarm1;
                // Only the FireAlarm1 bit is compared, so other status bits the device reports do
                // not matter.
                Assert.Equal(BasicStatusFlags.FireAlarm1, ShortPoll(h, device) & BasicStatusFlags.FireAlarm1);
                h.Core.StartGlobalReset();
                Finished(h, MainState.Resetting);
                // Device reset to address 0, then the command-module reset.
                Assert.True(Shows(h, () => h.Bus.Head.Resets == 2 && h.Bus.Find(3).Resets == 1));
                // After the global reset, the same short poll must no longer carry FireAlarm1, and
                // no device keeps any latched alarm.
                Assert.Equal(BasicStatusFlags.None, ShortPoll(h, device) & BasicStatusFlags.FireAlarm1);
                lock (h.Bus)
                    Assert.All(h.Bus.Devices, d => Assert.Equal(BasicStatusFlags.None, d.LatchedAlarms));
            }
        }

        [Fact]
        public void MultisenseResetClearsOnlyThatDevice()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device device = Connect(h, 2);
                lock (h.Bus)
                    foreach (var d in h.Bus.Devices)
                        d.LatchedAlarms = BasicStatusFlags.PreAlarm;
                // A Multisense reset is sent to one device, unlike the Telrovex global reset.
                h.Core.StartReset(device);
                Finished(h, MainState.Resetting);
                Assert.True(Shows(h, () => h.Bus.Find(2).LatchedAlarms == BasicStatusFlags.None));
                Assert.Equal(BasicStatusFlags.None, ShortPoll(h, device) & BasicStatusFlags.PreAlarm);
                // Device 3 was latched too but not reset, so its PreAlarm bit must still show.
                Assert.Equal(BasicStatusFlags.PreAlarm, ShortPoll(h, h.Repository.GetDevice(3)) & BasicStatusFlags.PreAlarm);
                lock (h.Bus)
                    Assert.Equal(0, h.Bus.Head.Resets);
            }
        }

        [Fact]
        public void TelrovexIsolateAndDeisolate()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = Connect(h, 3);
                h.Core.StartIsolate(device);
                Finished(h, MainState.Isolating);
                Assert.True(Shows(h, () => h.Bus.Find(3).Isolated));
                h.Core.StartDeisolate(device);
                // De-isolating ends under the same MainState.Isolating as isolating, so both waits
                // name that state.
                Finished(h, MainState.Isolating);
                Assert.True(Shows(h, () => !h.Bus.Find(3).Isolated));
            }
        }

        [Fact]
        public void MultisenseIsolateAndDeisolate()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device device = Connect(h, 4);
                h.Core.StartIsolate(device);
                Finished(h, MainState.Isolating);
                Assert.True(Shows(h, () => h.Bus.Find(4).Isolated));
                h.Core.StartDeisolate(device);
                Finished(h, MainState.Isolating);
                Assert.True(Shows(h, () => !h.Bus.Find(4).Isolated));
            }
        }

        [Fact]
        public void PipeCalibrationStartsOnDetector()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device device = Connect(h, 2);
                h.Core.StartPipeCalibration(device);
                Finished(h, MainState.StartingPipeCalibration);
                Assert.True(Shows(h, () => h.Bus.Find(2).PipeCalibration));
                // The status read through Core must show the calibration flag and no learning
                // period.
                Model.DeviceStatus status = ReadStatus(h, device);
                Assert.Equal(StatusFlagsCode.PipeCalibration, status.StatusFlags);
                Assert.Equal(StatusLearning.None, status.LearningPeriod);
            }
        }

        [Fact]
        public void FastLearnStartsOnDetector()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device device = Connect(h, 3);
                h.Core.StartFastLearn(device);
                Finished(h, MainState.StartingFastLearn);
                Assert.True(Shows(h, () => h.Bus.Find(3).FastLearn));
                Model.DeviceStatus status = ReadStatus(h, device);
                // The mirror of the calibration case: fast learn shows as a learning period, with
                // no status flag.
                Assert.Equal(StatusLearning.FastLearn, status.LearningPeriod);
                Assert.Equal(StatusFlagsCode.None, status.StatusFlags);
            }
        }

        [Fact]
        public void ProgrammedIsolateStartsAndStopsOnDisplay()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device display = Connect(h, 1);
                // The programmed isolate goes to the display at address 1, which is h.Bus.Head.
                // true starts it and false stops it, both ending in the same state.
                h.Core.StartStopProgrammedIsolate(display, true);
                Finished(h, MainState.StartingStopingProgrammedIsolate);
                Assert.True(Shows(h, () => h.Bus.Head.ProgrammedIsolate));
                h.Core.StartStopProgrammedIsolate(display, false);
                Finished(h, MainState.StartingStopingProgrammedIsolate);
                Assert.True(Shows(h, () => !h.Bus.Head.ProgrammedIsolate));
            }
        }

        [Fact]
        public void LatchRelaysLatchesTheSettingsRelays()
        {
            using (var h = new Harness(BusKind.Telrovex))
            {
                Device device = Connect(h, 2);
                // The relays object belongs to the device's settings and is changed in place.
                // LatchRelays sends what the settings hold when it is called.
                var relays = ((Model.TelrovexDetectorSettings)device.Settings).Relays;
                relays.Fire2Alarm = true;
                relays.GeneralFault = true;
                h.Core.LatchRelays(device);
                Finished(h, MainState.LatchingRelays);
                // Fire2Alarm and GeneralFault in the settings must appear on the device as
                // FireAlarm2 and Fault latched relays.
                Assert.True(Shows(h, () => h.Bus.Find(2).LatchedRelays == (BasicStatusFlags.FireAlarm2 | BasicStatusFlags.Fault)));
                // A reset releases them.
                h.Core.StartReset(device);
                Finished(h, MainState.Resetting);
                Assert.True(Shows(h, () => h.Bus.Find(2).LatchedRelays == BasicStatusFlags.None));
            }
        }
        [Fact]
        public void CommandTimesOutWhenDisplayDoesNotAcknowledge()
        {
            using (var h = new Harness(BusKind.Multisense))
            {
                Device device = Connect(h, 3);
                // The busy display acknowledges the isolate but then stalls applying it, so the
                // de-isolate behind it gets no PCI ACK within the 15 s the operation waits.
                Monitor.Enter(h.Bus);
                try
                {
                    // Monitor is re-entrant, so this thread still holds the lock while Core works.
                    // Only the simulated devices' thread is blocked.
                    h.Core.StartIsolate(device);
                    Finished(h, MainState.Isolating);
                    h.Core.StartDeisolate(device);
                    // 20000 ms is longer than the 15 s operation wait, so the operation's own
                    // timeout ends it before the test's wait runs out.
                    var done = h.WaitFinished(MainState.Isolating, 20000);
                    Assert.NotNull(done);
                    Assert.IsType<TimeoutRemoteModelException>(done.Error);
                    Assert.True(h.WaitState(MainState.Idle));
                }
                finally
                {
                    // Exiting in finally frees the simulated devices even when an assertion
                    // throws. Monitor.Exit has to run on the thread that entered, which is this
                    // one.
                    Monitor.Exit(h.Bus);
                }
            }
        }
    }
}
