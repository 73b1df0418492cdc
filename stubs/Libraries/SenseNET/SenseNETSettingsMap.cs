// Stand-in for the SenseNET library's settings layout, written from the converters in 001_RemoteModel
// (ModelToSenseNETProtocolConverter, SenseNETProtocolToModelConverter): which wire id carries which settings property.
//
// Telrovex: one byte per FuncID. Device info sits in PO2MaxErr..Configured: 0x10 parent, 0x11 FuncID.Device (device
// type), 0x12..0x21 device text (16 ASCII). Other ids are numbered in table order from 0x03, skipping 0x10..0x21 and
// Temperature/TempComp; numbers wider than a byte take consecutive ids, big-endian.
// Multisense: one programmable parameter per settings part; its data is the part's public read/write properties in
// name order (bool/byte/enum 1 byte, int 4, ushort 2, string [len][ASCII], IPAddress 4, byte[] [len][bytes], list
// [count][items], nested object [0|1][properties]). DISPLAY_PASSWORDS and DetectorPromptOption have their own layouts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("DeviceStandIn")]

namespace SenseNET
{
    /// <summary>One Telrovex function: its FuncID byte and the settings property it carries.</summary>
    internal sealed class TelrovexFunction
    {
        public byte Id;
        public Func<DeviceSettings, int> Get;
        public Action<DeviceSettings, int> Set;
    }

    /// <summary>One Multisense programmable parameter: the settings part it carries and that part's type.</summary>
    internal sealed class MultisenseParameter
    {
        public byte Id;
        public bool Display;
        public Func<DeviceSettings, object> Get;
        public Action<DeviceSettings, object> Set;
        public Func<DeviceType, Type> PartType;
    }

    internal static class SettingsMap
    {
        public const int FlowPipes = 4;
        public const int TextLength = 16;

        #region Telrovex

        private static readonly List<TelrovexFunction> Common = new List<TelrovexFunction>();
        private static readonly List<TelrovexFunction> Detector = new List<TelrovexFunction>();
        private static readonly List<TelrovexFunction> CommandModule = new List<TelrovexFunction>();

        static SettingsMap()
        {
            var t = Common;
            Func<DeviceSettings, DeviceActionsTelrovex> ac = s => (DeviceActionsTelrovex)s.DevActions;
            Add(t, 0x10, 1, s => s.DevInfo.Parent, (s, v) => s.DevInfo.Parent = (byte)v);
            Add(t, 0x11, 1, s => (int)s.DevInfo.DeviceType, (s, v) => s.DevInfo.DeviceType = (DeviceType)v);
            for (int i = 0; i < TextLength; i++)
            {
                int k = i;
                Add(t, 0x12 + i, 1, s => Char(s.DevInfo.DeviceText, k), (s, v) => s.DevInfo.DeviceText = SetChar(s.DevInfo.DeviceText, k, v));
            }
            byte next = 0x03;
            Func<int, byte> id = n => { byte first = next; next = Next(next, n); return first; };
            Bool(t, id(1), s => ac(s).LatchingAlarms, (s, v) => ac(s).LatchingAlarms = v);
            Bool(t, id(1), s => ac(s).LatchingFaults, (s, v) => ac(s).LatchingFaults = v);
            Bool(t, id(1), s => ac(s).CascadingAlarms, (s, v) => ac(s).CascadingAlarms = v);
            Bool(t, id(1), s => ac(s).NetworkingFaults, (s, v) => ac(s).NetworkingFaults = v);
            Bool(t, id(1), s => ac(s).ProgrammedIsolate, (s, v) => ac(s).ProgrammedIsolate = v);
            Add(t, id(1), 1, s => ac(s).RemoteReset, (s, v) => ac(s).RemoteReset = (byte)v);
            Add(t, id(1), 1, s => ac(s).RemoteIsolate, (s, v) => ac(s).RemoteIsolate = (byte)v);
            Add(t, id(1), 1, s => ac(s).RemoteDayNight, (s, v) => ac(s).RemoteDayNight = (byte)v);
            Add(t, id(1), 1, s => s.DevTime.Year, (s, v) => s.DevTime.Year = (ushort)v);
            Add(t, id(1), 1, s => s.DevTime.Month, (s, v) => s.DevTime.Month = (byte)v);
            Add(t, id(1), 1, s => s.DevTime.Day, (s, v) => s.DevTime.Day = (byte)v);
            Add(t, id(1), 1, s => s.DevTime.Hours, (s, v) => s.DevTime.Hours = (byte)v);
            Add(t, id(1), 1, s => s.DevTime.Minutes, (s, v) => s.DevTime.Minutes = (byte)v);
            Add(t, id(1), 1, s => s.DevTime.Seconds, (s, v) => s.DevTime.Seconds = (byte)v);
            for (int i = 0; i < 8; i++)
            {
                int k = i;
                Add(t, id(1), 1, s => Char(s.DevInfo.FwVersion, k), (s, v) => s.DevInfo.FwVersion = SetChar(s.DevInfo.FwVersion, k, v));
            }
            Func<DeviceSettings, DeviceInfoTelrovex> info = s => (DeviceInfoTelrovex)s.DevInfo;
            Add(t, id(2), 2, s => info(s).RuntimeHours, (s, v) => info(s).RuntimeHours = v);
            Add(t, id(2), 2, s => info(s).WatchdogCount, (s, v) => info(s).WatchdogCount = v);
            Func<DeviceSettings, DeviceFrontPanel> fp = s => s is TelrovexDetectorSettings ? ((TelrovexDetectorSettings)s).DevFrontPanel : ((TelrovexCommandModuleSettings)s).DevFrontPanel;
            Func<DeviceSettings, DevicePower> pw = s => s is TelrovexDetectorSettings ? ((TelrovexDetectorSettings)s).DevPower : ((TelrovexCommandModuleSettings)s).DevPower;
            Bool(t, id(1), s => fp(s).Reset, (s, v) => fp(s).Reset = v);
            Bool(t, id(1), s => fp(s).Isolate, (s, v) => fp(s).Isolate = v);
            Bool(t, id(1), s => fp(s).Test, (s, v) => fp(s).Test = v);
            Bool(t, id(1), s => pw(s).AutoPowerSave, (s, v) => pw(s).AutoPowerSave = v);
            Add(t, id(1), 1, s => pw(s).BatteryCheck, (s, v) => pw(s).BatteryCheck = (byte)v);
            Add(t, id(1), 1, s => pw(s).MainsCheck, (s, v) => pw(s).MainsCheck = (byte)v);
            byte kindStart = next;

            t = Detector;
            Func<DeviceSettings, DetectorSettings> d = s => (DetectorSettings)s;
            Func<DeviceSettings, DeviceLevels> lv = s => d(s).DevLevels;
            Func<DeviceSettings, DeviceLevelsTelrovex> lt = s => d(s).DevLevels as DeviceLevelsTelrovex ?? new DeviceLevelsTelrovex();
            Func<DeviceSettings, DeviceLevelsNano> ln = s => d(s).DevLevels as DeviceLevelsNano ?? new DeviceLevelsNano();
            Func<DeviceSettings, DeviceMiscellaneousTelrovex> mt = s => d(s).DevMiscellaneous as DeviceMiscellaneousTelrovex ?? new DeviceMiscellaneousTelrovex();
            Func<DeviceSettings, DeviceFlowTelrovex> fl = s => (DeviceFlowTelrovex)d(s).DevFlow;
            Add(t, id(1), 1, s => d(s).DevDayNight.DayStart, (s, v) => d(s).DevDayNight.DayStart = (byte)v);
            Add(t, id(1), 1, s => d(s).DevDayNight.NightStart, (s, v) => d(s).DevDayNight.NightStart = (byte)v);
            Add(t, id(1), 1, s => lv(s).DetectorLevel, (s, v) => lv(s).DetectorLevel = (byte)v);
            Add(t, id(1), 1, s => lv(s).Fire1Level, (s, v) => lv(s).Fire1Level = (byte)v);
            Add(t, id(1), 1, s => lv(s).Fire1Delay, (s, v) => lv(s).Fire1Delay = (byte)v);
            Add(t, id(1), 1, s => lv(s).Fire2Level, (s, v) => lv(s).Fire2Level = (byte)v);
            Add(t, id(1), 1, s => lv(s).Fire2Level2, (s, v) => lv(s).Fire2Level2 = (byte)v);
            Add(t, id(1), 1, s => lv(s).Fire2Delay, (s, v) => lv(s).Fire2Delay = (byte)v);
            Add(t, id(1), 1, s => lv(s).PreAlarmLevel, (s, v) => lv(s).PreAlarmLevel = (byte)v);
            Add(t, id(1), 1, s => lv(s).PreAlarmDelay, (s, v) => lv(s).PreAlarmDelay = (byte)v);
            Add(t, id(1), 1, s => lv(s).AuxLevel, (s, v) => lv(s).AuxLevel = (byte)v);
            Add(t, id(1), 1, s => lv(s).AuxDelay, (s, v) => lv(s).AuxDelay = (byte)v);
            Add(t, id(1), 1, s => lv(s).AlarmFactor, (s, v) => lv(s).AlarmFactor = (byte)v);
            Add(t, id(1), 1, s => lv(s).ClassifireOverride, (s, v) => lv(s).ClassifireOverride = (byte)v);
            Bool(t, id(1), s => lv(s).AutoFastLearnEnable, (s, v) => lv(s).AutoFastLearnEnable = v);
            Bool(t, id(1), s => lt(s).FastLearnEnable || ln(s).FastLearnEnable, (s, v) => { lt(s).FastLearnEnable = v; ln(s).FastLearnEnable = v; });
            Bool(t, id(1), s => lt(s).LddEnable, (s, v) => lt(s).LddEnable = v);
            Bool(t, id(1), s => lt(s).DemoMode, (s, v) => lt(s).DemoMode = v);
            Bool(t, id(1), s => lt(s).Classifire3D, (s, v) => lt(s).Classifire3D = v);
            Bool(t, id(1), s => ln(s).FixedAlarms, (s, v) => ln(s).FixedAlarms = v);
            Add(t, id(1), 1, s => d(s).DevReference.ReferenceBackoff, (s, v) => d(s).DevReference.ReferenceBackoff = (byte)v);
            Add(t, id(1), 1, s => d(s).DevReference.ReferenceDetector, (s, v) => d(s).DevReference.ReferenceDetector = (byte)v);
            Bool(t, id(1), s => d(s).DevReference.ReferenceEnabled, (s, v) => d(s).DevReference.ReferenceEnabled = v);
            Add(t, id(1), 1, s => d(s).DevReference.ReferenceLevel, (s, v) => d(s).DevReference.ReferenceLevel = (byte)v);
            Add(t, id(1), 1, s => d(s).DevMiscellaneous is DeviceMiscellaneousTelrovexNano ? (int)((DeviceMiscellaneousTelrovexNano)d(s).DevMiscellaneous).NanoChartRecordingRate : (int)mt(s).ChartRecordingRate,
                (s, v) => { if (d(s).DevMiscellaneous is DeviceMiscellaneousTelrovexNano) ((DeviceMiscellaneousTelrovexNano)d(s).DevMiscellaneous).NanoChartRecordingRate = (NanoChartRate)v; else mt(s).ChartRecordingRate = (TelrovexChartRate)v; });
            Add(t, id(1), 1, s => d(s).DevMiscellaneous is DeviceMiscellaneousTelrovexNano ? ((DeviceMiscellaneousTelrovexNano)d(s).DevMiscellaneous).SeparatorCondition : mt(s).SeparatorCondition,
                (s, v) => { if (d(s).DevMiscellaneous is DeviceMiscellaneousTelrovexNano) ((DeviceMiscellaneousTelrovexNano)d(s).DevMiscellaneous).SeparatorCondition = (byte)v; else mt(s).SeparatorCondition = (byte)v; });
            Add(t, id(2), 2, s => mt(s).AccessCode, (s, v) => mt(s).AccessCode = v);
            Bool(t, id(1), s => mt(s).FactoryDefault, (s, v) => mt(s).FactoryDefault = v);
            Add(t, id(1), 1, s => mt(s).SeparatorExpiryMonth, (s, v) => mt(s).SeparatorExpiryMonth = (byte)v);
            Add(t, id(1), 1, s => mt(s).SeparatorExpiryYear, (s, v) => mt(s).SeparatorExpiryYear = (byte)v);
            Add(t, id(1), 1, s => fl(s).AspiratorSpeed, (s, v) => fl(s).AspiratorSpeed = (byte)v);
            Add(t, id(2), 2, s => fl(s).DetLevel, (s, v) => fl(s).DetLevel = v);
            Add(t, id(1), 1, s => fl(s).EnableSensorMask, (s, v) => fl(s).EnableSensorMask = v);
            Add(t, id(1), 1, s => fl(s).FaultDelay, (s, v) => fl(s).FaultDelay = v);
            Bool(t, id(1), s => fl(s).FlowSetup, (s, v) => fl(s).FlowSetup = v);
            for (int i = 0; i < FlowPipes; i++)
            {
                int k = i;
                Func<DeviceSettings, PipeFlowRate> p = s => fl(s).FlowRate.Count > k ? fl(s).FlowRate[k] : new PipeFlowRate();
                Bool(t, id(1), s => p(s).EnableSensor, (s, v) => p(s).EnableSensor = v);
                Add(t, id(1), 1, s => p(s).FlowRate, (s, v) => p(s).FlowRate = (byte)v);
                Add(t, id(1), 1, s => p(s).FlowHighLimit, (s, v) => p(s).FlowHighLimit = (byte)v);
                Add(t, id(1), 1, s => p(s).FlowLowLimit, (s, v) => p(s).FlowLowLimit = (byte)v);
            }

            t = CommandModule;
            next = kindStart;
            Func<DeviceSettings, CommandModuleSettings> c = s => (CommandModuleSettings)s;
            Func<DeviceSettings, DeviceBusSetupTelrovex> bus = s => (DeviceBusSetupTelrovex)c(s).DevBusSetup;
            Bool(t, id(1), s => c(s).DevMatrixScan.MatrixEnable, (s, v) => c(s).DevMatrixScan.MatrixEnable = v);
            Add(t, id(1), 1, s => c(s).DevMatrixScan.BaseAddress, (s, v) => c(s).DevMatrixScan.BaseAddress = (byte)v);
            for (int i = 0; i < 14; i++)
            {
                int k = i;
                Add(t, id(1), 1, s => c(s).DevMatrixScan.LinkMatrix[k], (s, v) => c(s).DevMatrixScan.LinkMatrix[k] = (byte)v);
            }
            Add(t, id(1), 1, s => bus(s).APICAddress, (s, v) => bus(s).APICAddress = (byte)v);
            Add(t, id(1), 1, s => (int)bus(s).CMMode, (s, v) => bus(s).CMMode = (CMMode)v);
            Add(t, id(1), 1, s => bus(s).Detectors, (s, v) => bus(s).Detectors = (byte)v);
            Bool(t, id(1), s => bus(s).LoopedBus, (s, v) => bus(s).LoopedBus = v);
            Add(t, id(2), 2, s => bus(s).PollTimeout, (s, v) => bus(s).PollTimeout = v);
            Add(t, id(1), 1, s => bus(s).ScanProgress, (s, v) => bus(s).ScanProgress = v);
            for (int i = 0; i < 16; i++)
            {
                int k = i;
                Add(t, id(1), 1, s => bus(s).BusDevices[k], (s, v) => bus(s).BusDevices[k] = (byte)v);
            }
            Add(t, id(2), 2, s => ((DeviceTelrovexPasswords)c(s).DevPasswords).AccessCode, (s, v) => ((DeviceTelrovexPasswords)c(s).DevPasswords).AccessCode = v);
        }

        /// <summary>The functions a Telrovex settings object carries (detector or command module).</summary>
        public static IEnumerable<TelrovexFunction> Telrovex(DeviceSettings settings)
        {
            return Common.Concat(settings is CommandModuleSettings ? CommandModule : Detector);
        }

        /// <summary>Telrovex settings with every part present (4 pipes, 14-byte link matrix, 16-byte bus map), all zero but
        /// the date (1 January 2000).</summary>
        public static DeviceSettings NewTelrovex(bool isDetector, DeviceType type)
        {
            DeviceSettings settings;
            if (isDetector)
            {
                bool nano = type == DeviceType.StratosNano;
                var flow = new DeviceFlowTelrovex();
                for (int i = 0; i < FlowPipes; i++)
                    flow.FlowRate.Add(new PipeFlowRate());
                settings = new TelrovexDetectorSettings
                {
                    DevDayNight = new DeviceDayNight(), DevReference = new DeviceReference(), DevFlow = flow, DevFrontPanel = new DeviceFrontPanel(), DevPower = new DevicePower(),
                    DevLevels = nano ? new DeviceLevelsNano() : (DeviceLevels)new DeviceLevelsTelrovex(),
                    DevMiscellaneous = nano ? new DeviceMiscellaneousTelrovexNano() : (object)new DeviceMiscellaneousTelrovex(),
                };
            }
            else
                settings = new TelrovexCommandModuleSettings
                {
                    DevMatrixScan = new DeviceMatrixScan { LinkMatrix = new byte[14] }, DevBusSetup = new DeviceBusSetupTelrovex { BusDevices = new byte[16] },
                    DevPasswords = new DeviceTelrovexPasswords(), DevFrontPanel = new DeviceFrontPanel(), DevPower = new DevicePower(),
                };
            settings.DevInfo = new DeviceInfoTelrovex { DeviceType = type, DeviceText = string.Empty, FwVersion = string.Empty };
            settings.DevActions = new DeviceActionsTelrovex();
            settings.DevTime = new DeviceTime { Month = 1, Day = 1 };
            return settings;
        }

        private static byte Next(byte id, int count)
        {
            for (int i = 0; i < count; i++)
                do id++; while ((id >= 0x10 && id <= 0x21) || id == (byte)FuncID.Temperature || id == (byte)FuncID.TempComp);
            return id;
        }

        /// <summary>A value of width bytes from id on, big-endian, one function per byte.</summary>
        private static void Add(List<TelrovexFunction> table, int id, int width, Func<DeviceSettings, int> get, Action<DeviceSettings, int> set)
        {
            for (int i = 0; i < width; i++)
            {
                int shift = 8 * (width - 1 - i);
                table.Add(new TelrovexFunction
                {
                    Id = width == 1 ? (byte)id : Next((byte)(id - 1), i + 1),
                    Get = s => (get(s) >> shift) & 0xFF,
                    Set = (s, v) => set(s, width == 1 ? v : (get(s) & ~(0xFF << shift)) | (v << shift)),
                });
            }
        }

        private static void Bool(List<TelrovexFunction> table, int id, Func<DeviceSettings, bool> get, Action<DeviceSettings, bool> set)
        {
            Add(table, id, 1, s => get(s) ? 1 : 0, (s, v) => set(s, v != 0));
        }

        private static int Char(string text, int index)
        {
            return index < (text ?? string.Empty).Length ? (byte)text[index] : ' ';
        }

        private static string SetChar(string text, int index, int value)
        {
            char[] chars = (text ?? string.Empty).PadRight(index + 1).ToCharArray();
            chars[index] = (char)value;
            return new string(chars);
        }

        #endregion

        #region Multisense

        /// <summary>Programmable parameters by id; Display marks the display parameters (others belong to detectors).</summary>
        public static readonly List<MultisenseParameter> Parameters = new List<MultisenseParameter>
        {
            P(0x01, true, s => ((MultisenseDisplaySettings)s).DevPasswords, (s, v) => ((MultisenseDisplaySettings)s).DevPasswords = v, t => typeof(DeviceMultisensePasswords)),
            P(0x02, false, s => s.DevInfo, (s, v) => s.DevInfo = (DeviceInfo)v, t => typeof(DeviceInfoMultisense)),
            P(0x03, true, s => ((MultisenseDisplaySettings)s).DevTCPIP, (s, v) => ((MultisenseDisplaySettings)s).DevTCPIP = (DeviceTCPIP)v, t => typeof(DeviceTCPIP)),
            P(0x04, false, s => ((DetectorSettings)s).DevLevels, (s, v) => ((DetectorSettings)s).DevLevels = (DeviceLevels)v, t => typeof(DeviceLevelsMultisense)),
            P(0x05, false, s => ((DetectorSettings)s).DevFlow, (s, v) => ((DetectorSettings)s).DevFlow = (DeviceFlow)v, t => typeof(DeviceFlowMultisense)),
            P(0x06, false, s => s.DevActions, (s, v) => s.DevActions = v, t => typeof(DeviceActionsMultisenseDetector)),
            P(0x07, false, s => ((DetectorSettings)s).DevDayNight, (s, v) => ((DetectorSettings)s).DevDayNight = (DeviceDayNight)v, t => typeof(DeviceDayNightMultisense)),
            P(0x08, false, s => ((DetectorSettings)s).DevReference, (s, v) => ((DetectorSettings)s).DevReference = (DeviceReference)v, t => typeof(DeviceReference)),
            P(0x09, false, s => ((DetectorSettings)s).DevMiscellaneous, (s, v) => ((DetectorSettings)s).DevMiscellaneous = v, t => typeof(DeviceMiscellaneousMultisense)),
            P(0x0A, false, s => ((MultisenseDetectorSettings)s).DevInputOutput, (s, v) => ((MultisenseDetectorSettings)s).DevInputOutput = (DeviceInputOutput)v, t => typeof(DeviceInputOutput)),
            P(0x0B, true, s => ((MultisenseDisplaySettings)s).DevBMS, (s, v) => ((MultisenseDisplaySettings)s).DevBMS = (DeviceBMS)v, t => typeof(DeviceBMS)),
            P(0x0C, true, s => ((MultisenseDisplaySettings)s).DevEmail, (s, v) => ((MultisenseDisplaySettings)s).DevEmail = (DeviceEmail)v, t => typeof(DeviceEmail)),
            P(0x0D, true, s => ((MultisenseDisplaySettings)s).DevLocalization, (s, v) => ((MultisenseDisplaySettings)s).DevLocalization = (DeviceLocalization)v, t => typeof(DeviceLocalization)),
            P(0x0E, true, s => ((MultisenseDisplaySettings)s).DevScreenProps, (s, v) => ((MultisenseDisplaySettings)s).DevScreenProps = (DeviceScreenProps)v, t => typeof(DeviceScreenProps)),
            P(0x0F, true, s => ((MultisenseDisplaySettings)s).DevBusSetup, (s, v) => ((MultisenseDisplaySettings)s).DevBusSetup = v,
                t => t == DeviceType.MultisenseCommandModule ? typeof(DeviceBusSetupMultisenseCMD) : typeof(DeviceBusSetupMultisenseDisplay)),
            P(0x10, true, s => ((CommandModuleSettings)s).DevMatrixScan, (s, v) => ((CommandModuleSettings)s).DevMatrixScan = (DeviceMatrixScan)v, t => typeof(DeviceMatrixScan)),
            P(0x11, true, s => ((MultisenseDisplaySettings)s).DevInputOutput, (s, v) => ((MultisenseDisplaySettings)s).DevInputOutput = (DeviceInputOutputDisplay)v, t => typeof(DeviceInputOutputDisplay)),
            P(0x12, true, s => s.DevActions, (s, v) => s.DevActions = v, t => typeof(DeviceActionsMultisenseDisplay)),
        };

        /// <summary>The parameters a settings object of this kind carries (display or detector).</summary>
        public static IEnumerable<MultisenseParameter> Multisense(DeviceSettings settings)
        {
            return Parameters.Where(p => p.Display == (settings is MultisenseDisplaySettings) || p.Id == (byte)ProgrammableParameters.DetectorPromptOption);
        }

        /// <summary>The data of one parameter.</summary>
        public static byte[] Data(MultisenseParameter parameter, DeviceSettings settings)
        {
            object part = parameter.Get(settings);
            if (parameter.Id == (byte)ProgrammableParameters.DISPLAY_PASSWORDS)
            {
                var codes = (DeviceMultisensePasswords)part ?? new DeviceMultisensePasswords();
                return Ascii(codes.AccessCode2, 4).Concat(Ascii(codes.AccessCode3, 4)).Concat(Ascii(codes.AccessCode4, 4)).ToArray();
            }
            if (parameter.Id == (byte)ProgrammableParameters.DetectorPromptOption)
                return Ascii(part == null ? null : ((DeviceInfo)part).DeviceText, TextLength);
            var bytes = new List<byte>();
            Pack(bytes, part == null ? parameter.PartType(settings.DevInfo == null ? DeviceType.Unknown : settings.DevInfo.DeviceType) : part.GetType(), part);
            return bytes.ToArray();
        }

        /// <summary>Reads one parameter's data into the settings (DISPLAY_PASSWORDS excepted: see the discovery decoder).</summary>
        public static void Apply(MultisenseParameter parameter, byte[] data, DeviceSettings settings, DeviceType type)
        {
            if (parameter.Id == (byte)ProgrammableParameters.DetectorPromptOption)
            {
                parameter.Set(settings, new DeviceInfoMultisense { DeviceType = type, DeviceText = Encoding.ASCII.GetString(data) });
                return;
            }
            int index = 0;
            parameter.Set(settings, Unpack(data, ref index, parameter.PartType(type)));
            if (index != data.Length)
                throw new SenseNETProtocolException("Parameter " + parameter.Id + ": " + data.Length + " bytes, " + index + " expected.");
        }

        private static MultisenseParameter P(byte id, bool display, Func<DeviceSettings, object> get, Action<DeviceSettings, object> set, Func<DeviceType, Type> partType)
        {
            return new MultisenseParameter { Id = id, Display = display, Get = get, Set = set, PartType = partType };
        }

        /// <summary>ASCII text padded with spaces (or cut) to the length.</summary>
        internal static byte[] Ascii(string text, int length)
        {
            return Encoding.ASCII.GetBytes((text ?? string.Empty).PadRight(length).Substring(0, length));
        }

        private static IEnumerable<System.Reflection.PropertyInfo> Properties(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).OrderBy(p => p.Name, StringComparer.Ordinal);
        }

        private static void Pack(List<byte> output, Type type, object value)
        {
            if (type == typeof(bool))
                output.Add((byte)((bool)value ? 1 : 0));
            else if (type == typeof(byte) || type.IsEnum)
                output.Add(Convert.ToByte(value));
            else if (type == typeof(int) || type == typeof(ushort))
                output.AddRange(BitConverter.GetBytes(Convert.ToInt32(value)).Reverse().Skip(type == typeof(int) ? 0 : 2));
            else if (type == typeof(string) || type == typeof(byte[]))
            {
                byte[] bytes = value as byte[] ?? Encoding.ASCII.GetBytes((string)value ?? string.Empty);
                output.Add((byte)bytes.Length);
                output.AddRange(bytes);
            }
            else if (type == typeof(IPAddress))
                output.AddRange(value == null ? new byte[4] : ((IPAddress)value).GetAddressBytes());
            else if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)value ?? new object[0];
                output.Add((byte)list.Count);
                foreach (object item in list)
                    Pack(output, type.GetGenericArguments()[0], item);
            }
            else
            {
                output.Add((byte)(value == null ? 0 : 1));
                if (value != null)
                    foreach (var property in Properties(type))
                        Pack(output, property.PropertyType, property.GetValue(value));
            }
        }

        private static object Unpack(byte[] data, ref int index, Type type)
        {
            if (index >= data.Length)
                throw new SenseNETProtocolException("Parameter data too short.");
            if (type == typeof(bool))
                return data[index++] != 0;
            if (type == typeof(byte))
                return data[index++];
            if (type.IsEnum)
                return Enum.ToObject(type, data[index++]);
            if (type == typeof(int) || type == typeof(ushort))
            {
                int width = type == typeof(int) ? 4 : 2, number = 0;
                for (int i = 0; i < width; i++)
                    number = (number << 8) | data[index++];
                return type == typeof(int) ? number : (object)(ushort)number;
            }
            if (type == typeof(string) || type == typeof(byte[]))
            {
                int length = data[index++];
                byte[] bytes = data.Skip(index).Take(length).ToArray();
                index += length;
                return type == typeof(string) ? Encoding.ASCII.GetString(bytes) : (object)bytes;
            }
            if (type == typeof(IPAddress))
            {
                index += 4;
                return new IPAddress(data.Skip(index - 4).Take(4).ToArray());
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                for (int count = data[index++]; count > 0; count--)
                    list.Add(Unpack(data, ref index, type.GetGenericArguments()[0]));
                return list;
            }
            if (data[index++] == 0)
                return null;
            object value = Activator.CreateInstance(type);
            foreach (var property in Properties(type))
                property.SetValue(value, Unpack(data, ref index, property.PropertyType));
            return value;
        }

        #endregion
    }
}
