using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceStandIn;
using RemoteModel.Core;
using RemoteModel.Exceptions;
using RemoteModel.Model;
using SenseNET;
using Xunit;

namespace RemoteModel.Tests
{
    public class FilesTests
    {
        /// <summary>A temporary folder with the given files; a Release.xml with the given steps when steps is not null.</summary>
        private sealed class Folder : IDisposable
        {
            /// <summary>
            /// Full path of the folder; every file and Release.xml is created directly inside it.
            /// </summary>
            public string Path { get; private set; }

            /// <summary>
            /// Each file is written under its Key with its raw Value bytes. Release.xml wraps the
            /// steps text in a Release root, and a null steps value writes no release file.
            /// </summary>
            public Folder(string steps, params KeyValuePair<string, byte[]>[] files)
            {
                // A new GUID in "N" form gives each instance its own folder, so tests never see
                // each other's files.
                Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "FilesTests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path);
                foreach (var file in files)
                    File.WriteAllBytes(System.IO.Path.Combine(Path, file.Key), file.Value);
                if (steps != null)
                    File.WriteAllText(System.IO.Path.Combine(Path, "Release.xml"),
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Release Description=\"test\">\n" + steps + "</Release>\n");
            }

            public void Dispose()
            {
                // Recursive delete removes the binaries and Release.xml together with the folder.
                Directory.Delete(Path, true);
            }
        }

        /// <summary>
        /// Builds a named binary of the given length whose content is the same on every run.
        /// </summary>
        private static KeyValuePair<string, byte[]> Bin(string name, int length, string version = "")
        {
            byte[] data = new byte[length];
            // Seeding with the length makes equal lengths give equal random bytes.
            new Random(length).NextBytes(data);
            // The version goes at the start in ASCII, and a zero byte follows it when there is
            // room. For example, Bin("dcu.bin", 900, "3.0.7") holds "3.0.7" in bytes 0 to 4 and 0
            // in byte 5. A version longer than the array makes CopyTo throw.
            System.Text.Encoding.ASCII.GetBytes(version).CopyTo(data, 0);
            if (version.Length < length)
                data[version.Length] = 0;
            return new KeyValuePair<string, byte[]>(name, data);
        }

        /// <summary>
        /// Attribute values go into the XML as given, unescaped; the defaults are weight 1,
        /// cancellable "yes" and no retries.
        /// </summary>
        private static string Step(string binary, string action, string file, int weight = 1, string cancellable = "yes", int retries = 0)
        {
            return "  <Step Binary=\"" + binary + "\" Action=\"" + action + "\" Filename=\"" + file + "\" Weight=\"" + weight
                + "\" Cancellable=\"" + cancellable + "\" Retries=\"" + retries + "\" />\n";
        }

        private static MultisenseDisplay Display(Harness h)
        {
            // First throws when the repository holds no MultisenseDisplay, so this works only
            // after a Multisense connect.
            return h.Repository.DeviceCollection.OfType<MultisenseDisplay>().First();
        }

        [Fact]
        public void LanguageTextArrivesWholeAtDisplay()
        {
            var text = Bin("lang.txt", 1000);
            using (var folder = new Folder(null, text))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var segments = new List<uint>();
                // Collects the segment number of every FileProgress change, in order.
                h.Core.PropertyChanged += (s, e) => { if (e.PropertyName == "FileProgress") segments.Add(h.Core.FileProgress.CurrentSegment); };

                h.Core.SetLanguageText(Path.Combine(folder.Path, text.Key));
                // The wait pumps the dispatcher, and that is when the progress handler above runs.
                var done = h.WaitFinished(MainState.SettingLanguageText);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                lock (h.Bus)
                    Assert.Equal(text.Value, h.Bus.Head.Files[FileID.LanguageText]);
                // Exactly segments 0 to 3, each reported once and in order.
                Assert.Equal(new uint[] { 0, 1, 2, 3 }, segments);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void UpgradeFromFolderChangesVersionOfDisplayBinariesOnlyAndReboots()
        {
            var lang = Bin("english.bin", 500);
            var dcu = Bin("dcu.bin", 900, "3.0.7");
            var mcu = Bin("mcu.bin", 300, "9.9.9");
            // Three steps, the second with weight 4. In Display mode the mcu step is expected not
            // to reach the display.
            string steps = Step("lang_english", "copy", lang.Key) + Step("dcu_app", "upgrade", dcu.Key, 4) + Step("mcu_fire", "upgrade", mcu.Key);
            using (var folder = new Folder(steps, lang, dcu, mcu))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                var progress = new List<double>();
                h.Core.PropertyChanged += (s, e) => { if (e.PropertyName == "ReceptionProgress") progress.Add(h.Core.ReceptionProgress); };

                h.Core.StartFirmwareUpgrade(Display(h), folder.Path, true, UpgradeMode.Display);
                var done = h.WaitFinished(MainState.UpgradingFirmware);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                lock (h.Bus)
                {
                    Assert.Equal(lang.Value, h.Bus.Head.Files[FileID.LangEnglish]);
                    Assert.Equal(dcu.Value, h.Bus.Head.Files[FileID.DcuApp]);
                    // The mcu binary belongs to no display step of this mode, so no file is stored
                    // for it.
                    Assert.False(h.Bus.Head.Files.ContainsKey(FileID.McuFire));
                    Assert.Equal(1, h.Bus.Head.Resets);
                }
                // Progress ends at 100 and never goes down, because it equals its own sorted copy.
                Assert.Equal(100, progress.Last());
                Assert.Equal(progress.OrderBy(p => p), progress);

                // Clearing the repository and querying the head again reads fresh device info. The
                // reported version should then be the one embedded in dcu.bin by Bin.
                h.Repository.ClearCollection();
                h.Core.StartQuickQuery(h.Bus.Head.Address);
                Assert.Null(h.WaitFinished(MainState.ReadingQuickQuery).Error);
                Assert.Equal("3.0.7", Display(h).Settings.DevInfo.FwVersion);
            }
        }

        [Fact]
        public void CancelledUpgradeStopsAndSaysSo()
        {
            // Twenty times 384 bytes is large enough that segment 2 comes well before the end.
            var big = Bin("dcu.bin", 384 * 20, "4.0.0");
            using (var folder = new Folder(Step("dcu_app", "upgrade", big.Key), big))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                // The version read before the upgrade, which must still be there afterwards.
                string version = h.Bus.Head.FwVersion;
                var requests = new List<AsyncUserRequest>();
                h.Core.PropertyChanged += (s, e) =>
                {
                    // The cancel is issued from inside the progress handler when segment 2 is
                    // reported.
                    if (e.PropertyName == "FileProgress" && h.Core.FileProgress.CurrentSegment == 2)
                        h.Core.CancelFirmwareUpgrade();
                    else if (e.PropertyName == "UserRequest")
                        requests.Add(h.Core.UserRequest);
                };

                h.Core.StartFirmwareUpgrade(Display(h), folder.Path, false, UpgradeMode.All);
                var done = h.WaitFinished(MainState.UpgradingFirmware);
                Assert.NotNull(done);
                // A cancelled upgrade still finishes without an error.
                Assert.Null(done.Error);
                // Only these two user requests are raised, Aborting before Aborted.
                Assert.Equal(new[] { AsyncUserRequest.Aborting, AsyncUserRequest.Aborted }, requests.ToArray());
                lock (h.Bus)
                {
                    // No half-received file is left, nothing is stored, and the version is
                    // unchanged.
                    Assert.Null(h.Bus.Head.Incoming);
                    Assert.Empty(h.Bus.Head.Files);
                    Assert.Equal(version, h.Bus.Head.FwVersion);
                }
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }

        [Fact]
        public void CancelWaitsForStepThatCannotBeCancelled()
        {
            var first = Bin("dcu.bin", 384 * 5);
            var second = Bin("english.bin", 100);
            // The first step cannot be cancelled, and the second step follows it.
            string steps = Step("dcu_app", "copy", first.Key, cancellable: "no") + Step("lang_english", "copy", second.Key);
            using (var folder = new Folder(steps, first, second))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                h.Core.PropertyChanged += (s, e) =>
                {
                    // The cancel comes during the first step, so that step runs to its end and the
                    // second never starts.
                    if (e.PropertyName == "FileProgress" && h.Core.FileProgress.CurrentSegment == 1)
                        h.Core.CancelFirmwareUpgrade();
                };

                h.Core.StartFirmwareUpgrade(Display(h), folder.Path, false, UpgradeMode.All);
                var done = h.WaitFinished(MainState.UpgradingFirmware);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                lock (h.Bus)
                    Assert.Equal(new[] { FileID.DcuApp }, h.Bus.Head.Files.Keys.ToArray());
            }
        }

        [Fact]
        public void FailedStepIsRetriedThenUpgradeGoesOn()
        {
            var file = Bin("english.bin", 384 * 3);
            // One retry is allowed for the only step.
            using (var folder = new Folder(Step("lang_english", "copy", file.Key, retries: 1), file))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                bool dropped = false;
                h.Core.PropertyChanged += (s, e) =>
                {
                    // The display loses the incoming file once, so the next segment is refused.
                    if (e.PropertyName == "FileProgress" && h.Core.FileProgress.CurrentSegment == 2 && !dropped)
                        lock (h.Bus)
                        {
                            // The flag makes the drop happen only once, so the retried attempt can
                            // run to its end.
                            dropped = true;
                            h.Bus.Head.Incoming = null;
                        }
                };

                h.Core.StartFirmwareUpgrade(Display(h), folder.Path, false, UpgradeMode.All);
                var done = h.WaitFinished(MainState.UpgradingFirmware);
                Assert.NotNull(done);
                Assert.Null(done.Error);
                Assert.True(dropped);
                lock (h.Bus)
                    Assert.Equal(file.Value, h.Bus.Head.Files[FileID.LangEnglish]);
            }
        }

        [Fact]
        public void UpgradeWithoutReleaseFileFails()
        {
            // With null steps and no files, the folder is empty and has no Release.xml.
            using (var folder = new Folder(null))
            using (var h = new Harness(BusKind.Multisense))
            {
                h.ConnectAndWaitIdle();
                h.Core.StartFirmwareUpgrade(Display(h), folder.Path, false, UpgradeMode.All);
                var done = h.WaitFinished(MainState.UpgradingFirmware);
                Assert.NotNull(done);
                // IsType demands exactly RemoteModelException, not a subclass, and Core must
                // return to Idle.
                Assert.IsType<RemoteModelException>(done.Error);
                Assert.Equal(MainState.Idle, h.Core.CurrentState);
            }
        }
    }
}
