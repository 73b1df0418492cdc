// Stand-in for the SenseNET library's data classes, written from the callers in 001_RemoteModel.
// Plain data holders: public get/set properties; constructors create the lists the callers add to.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;

namespace SenseNET
{
    /// <summary>Thrown on a malformed SenseNET frame or payload.</summary>
    public class SenseNETProtocolException : Exception
    {
        public SenseNETProtocolException(string message) : base(message) { }
    }

    #region Settings hierarchy

    /// <summary>Root of the settings. DevActions holds a DeviceActionsTelrovex/MultisenseDetector/MultisenseDisplay.</summary>
    public class DeviceSettings
    {
        public object DevActions { get; set; }
        public DeviceInfo DevInfo { get; set; }
        public DeviceTime DevTime { get; set; }
    }

    /// <summary>DevMiscellaneous holds a DeviceMiscellaneousTelrovex/TelrovexNano/Multisense.</summary>
    public class DetectorSettings : DeviceSettings
    {
        public DeviceDayNight DevDayNight { get; set; }
        public DeviceFlow DevFlow { get; set; }
        public DeviceLevels DevLevels { get; set; }
        public object DevMiscellaneous { get; set; }
        public DeviceReference DevReference { get; set; }
    }

    public class MultisenseDetectorSettings : DetectorSettings
    {
        public DeviceInputOutput DevInputOutput { get; set; }
    }

    public class TelrovexDetectorSettings : DetectorSettings
    {
        public DeviceFrontPanel DevFrontPanel { get; set; }
        public DevicePower DevPower { get; set; }
    }

    /// <summary>DevBusSetup holds a DeviceBusSetupTelrovex/MultisenseCMD/MultisenseDisplay; DevPasswords a
    /// DeviceTelrovexPasswords/DeviceMultisensePasswords.</summary>
    public class CommandModuleSettings : DeviceSettings
    {
        public object DevBusSetup { get; set; }
        public DeviceMatrixScan DevMatrixScan { get; set; }
        public object DevPasswords { get; set; }
    }

    public class MultisenseDisplaySettings : CommandModuleSettings
    {
        public DeviceBMS DevBMS { get; set; }
        public DeviceEmail DevEmail { get; set; }
        public DeviceInputOutputDisplay DevInputOutput { get; set; }
        public DeviceLocalization DevLocalization { get; set; }
        public DeviceScreenProps DevScreenProps { get; set; }
        public DeviceTCPIP DevTCPIP { get; set; }
    }

    public class TelrovexCommandModuleSettings : CommandModuleSettings
    {
        public DeviceFrontPanel DevFrontPanel { get; set; }
        public DevicePower DevPower { get; set; }
    }

    #endregion

    #region Settings parts

    public class DeviceActionsMultisenseDetector
    {
        public bool LatchingAlarms { get; set; }
        public bool LatchingFaults { get; set; }
    }

    public class DeviceActionsMultisenseDisplay
    {
        public bool LatchingFaults { get; set; }
        public byte ProgrammedIsolate { get; set; }
    }

    public class DeviceActionsTelrovex
    {
        public bool CascadingAlarms { get; set; }
        public bool IsRemoteDayNight { get; set; }
        public bool IsRemoteIsolate { get; set; }
        public bool IsRemoteReset { get; set; }
        public bool LatchingAlarms { get; set; }
        public bool LatchingFaults { get; set; }
        public bool NetworkingFaults { get; set; }
        public bool ProgrammedIsolate { get; set; }
        public byte RemoteDayNight { get; set; }
        public byte RemoteIsolate { get; set; }
        public byte RemoteReset { get; set; }
    }

    public class DeviceBMS
    {
        public IPAddress BacnetIP { get; set; }
        public int BacnetPort { get; set; }
        public byte BacnetTimeout { get; set; }
        public BMSChannel Channel { get; set; }
        public IPAddress ModbusIP { get; set; }
        public int ModbusPort { get; set; }
        public byte ModbusTimeout { get; set; }
        public BMSProtocol Protocol { get; set; }
    }

    public class DeviceBusSetupMultisenseCMD
    {
        public bool LegacyTimeSync { get; set; }
        public bool LoopedBus { get; set; }
        public int PollTimeout { get; set; }
        public bool SNPlusLoopedBus { get; set; }
        public bool SecondaryCM { get; set; }
    }

    /// <summary>Network maps: bit i%8 of byte i/8 (LSB first) = address i.</summary>
    public class DeviceBusSetupMultisenseDisplay
    {
        public byte[] BusDevices { get; set; }
        public byte[] ClusterDevices { get; set; }
        public bool SNPlusLoopedBus { get; set; }
    }

    public class DeviceBusSetupTelrovex
    {
        public byte APICAddress { get; set; }
        public byte[] BusDevices { get; set; }
        public CMMode CMMode { get; set; }
        public byte Detectors { get; set; }
        public bool LoopedBus { get; set; }
        public int PollTimeout { get; set; }
        public int ScanProgress { get; set; }
    }

    public class DeviceDayNight
    {
        public byte DayStart { get; set; }
        public byte NightStart { get; set; }
    }

    public class DeviceDayNightMultisense : DeviceDayNight
    {
        public byte DayStartWorking { get; set; }
        public byte NightStartWorking { get; set; }
    }

    public class DeviceEmail
    {
        public Collection<DeviceEmailAccount> Account { get; set; }
        public DeviceEmailServer Server { get; set; }
    }

    public class DeviceEmailAccount
    {
        public bool Alarm { get; set; }
        public string DestinationAddress { get; set; }
        public bool Fault { get; set; }
        public bool Information { get; set; }
        public bool Warning { get; set; }
    }

    public class DeviceEmailServer
    {
        public IPAddress IpServer { get; set; }
        public string Password { get; set; }
        public int SMTPPort { get; set; }
        public string SourceAddress { get; set; }
        public string User { get; set; }
    }

    public class DeviceFlow
    {
        public List<PipeFlowRate> FlowRate { get; set; } = new List<PipeFlowRate>();
    }

    public class DeviceFlowMultisense : DeviceFlow
    {
        public byte AspiratorSpeed { get; set; }
        public byte FilterExpiryMonth { get; set; }
        public byte FilterExpiryYear { get; set; }
        public byte FlowFaultDelay { get; set; }
        public bool PowerSave { get; set; }
    }

    public class DeviceFlowTelrovex : DeviceFlow
    {
        public byte AspiratorSpeed { get; set; }
        public int DetLevel { get; set; }
        public int EnableSensorMask { get; set; }
        public int FaultDelay { get; set; }
        public bool FlowSetup { get; set; }
    }

    public class DeviceFrontPanel
    {
        public bool Isolate { get; set; }
        public bool Reset { get; set; }
        public bool Test { get; set; }
    }

    public class DeviceInfo
    {
        public string DeviceText { get; set; }
        public DeviceType DeviceType { get; set; }
        public string FwVersion { get; set; }
        public byte Parent { get; set; }
    }

    public class DeviceInfoMultisense : DeviceInfo
    {
        public string AuxFWVersion { get; set; }
        public string HWVersion { get; set; }
        public int NetworkRevision { get; set; }
        public string SNProtocolVersion { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DeviceInfoTelrovex : DeviceInfo
    {
        public int RuntimeHours { get; set; }
        public int WatchdogCount { get; set; }
    }

    public class DeviceInputOutput
    {
        public List<Input> InputsList { get; set; } = new List<Input>();
        public List<Output> OutputsList { get; set; } = new List<Output>();
    }

    public class DeviceInputOutputDisplay
    {
        public List<ApicFunction> ApicsList { get; set; } = new List<ApicFunction>();
        public List<Input> InputsList { get; set; } = new List<Input>();
        public List<Output> OutputsList { get; set; } = new List<Output>();
    }

    public class DeviceLevels
    {
        public byte AlarmFactor { get; set; }
        public bool AutoFastLearnEnable { get; set; }
        public byte AuxDelay { get; set; }
        public byte AuxLevel { get; set; }
        public byte ClassifireOverride { get; set; }
        public byte DetectorLevel { get; set; }
        public byte Fire1Delay { get; set; }
        public byte Fire1Level { get; set; }
        public byte Fire2Delay { get; set; }
        public byte Fire2Level { get; set; }
        public byte Fire2Level2 { get; set; }
        public byte PreAlarmDelay { get; set; }
        public byte PreAlarmLevel { get; set; }
    }

    public class DeviceLevelsMultisense : DeviceLevels
    {
        public int AlarmFactorWorking { get; set; }
        public bool CascadingAlarms { get; set; }
        public bool DelayOverride { get; set; }
        public bool DemoMode { get; set; }
        public bool LddEnable { get; set; }
    }

    public class DeviceLevelsNano : DeviceLevels
    {
        public bool FastLearnEnable { get; set; }
        public bool FixedAlarms { get; set; }
    }

    public class DeviceLevelsTelrovex : DeviceLevels
    {
        public bool Classifire3D { get; set; }
        public bool DemoMode { get; set; }
        public bool FastLearnEnable { get; set; }
        public bool LddEnable { get; set; }
    }

    public class DeviceLocalization
    {
        public DateFormat DateFormat { get; set; }
        public SavingDayLight DayLightSaving { get; set; }
        public Languages Language { get; set; }
        public TimeFormat TimeFormat { get; set; }
        public Units Units { get; set; }
    }

    /// <summary>LinkMatrix: lower-triangular 14x14 link matrix, 105 bits LSB first.</summary>
    public class DeviceMatrixScan
    {
        public byte BaseAddress { get; set; }
        public byte[] LinkMatrix { get; set; }
        public bool MatrixEnable { get; set; }
    }

    public class DeviceMiscellaneousMultisense
    {
        public MultisenseChartRate ChartRecordingRate { get; set; }
    }

    public class DeviceMiscellaneousTelrovex
    {
        public int AccessCode { get; set; }
        public TelrovexChartRate ChartRecordingRate { get; set; }
        public bool FactoryDefault { get; set; }
        public byte SeparatorCondition { get; set; }
        public byte SeparatorExpiryMonth { get; set; }
        public byte SeparatorExpiryYear { get; set; }
    }

    public class DeviceMiscellaneousTelrovexNano
    {
        public NanoChartRate NanoChartRecordingRate { get; set; }
        public byte SeparatorCondition { get; set; }
    }

    public class DeviceMultisensePasswords
    {
        public string AccessCode2 { get; set; }
        public string AccessCode3 { get; set; }
        public string AccessCode4 { get; set; }
    }

    public class DeviceTelrovexPasswords
    {
        public int AccessCode { get; set; }
    }

    public class DevicePower
    {
        public bool AutoPowerSave { get; set; }
        public byte BatteryCheck { get; set; }
        public bool IsBatteryCheck { get; set; }
        public bool IsMainsCheck { get; set; }
        public byte MainsCheck { get; set; }
    }

    public class DeviceReference
    {
        public byte ReferenceBackoff { get; set; }
        public byte ReferenceDetector { get; set; }
        public bool ReferenceEnabled { get; set; }
        public byte ReferenceLevel { get; set; }
    }

    public class DeviceRelays
    {
        public bool AuxAlarm { get; set; }
        public bool Fire1Alarm { get; set; }
        public bool Fire2Alarm { get; set; }
        public bool GeneralFault { get; set; }
        public bool PreAlarm { get; set; }
    }

    public class DeviceScreenProps
    {
        public BacklightMode Backlight { get; set; }
        public byte Brightness { get; set; }
        public bool PowerSave { get; set; }
        public SoftKey SoftKey { get; set; }
        public byte Timeout { get; set; }
    }

    public class DeviceTCPIP
    {
        public IPAddress Gateway { get; set; }
        public IPAddress IpAddress { get; set; }
        public string MACAddress { get; set; }
        public IPAddress NetMask { get; set; }
        public int TCPPort { get; set; }
    }

    /// <summary>Year: full year on Multisense, year - 2000 on Telrovex.</summary>
    public class DeviceTime
    {
        public byte Day { get; set; }
        public byte Hours { get; set; }
        public byte Minutes { get; set; }
        public byte Month { get; set; }
        public byte Seconds { get; set; }
        public ushort Year { get; set; }
    }

    public class Input
    {
        public int ExternalAddress { get; set; }
        public InputFunction IOFunction { get; set; }
        public InputInfluence IOInfluence { get; set; }
    }

    public class Output
    {
        public int ExternalAddress { get; set; }
        public OutputFunction IOFunction { get; set; }
        public Influence IOInfluence { get; set; }
    }

    public class PipeFlowRate
    {
        public bool EnableSensor { get; set; }
        public byte FlowHighLimit { get; set; }
        public byte FlowLowLimit { get; set; }
        public byte FlowRate { get; set; }
    }

    #endregion

    #region Status and histogram

    public class DeviceStatus
    {
        public double AuxLevel { get; set; }
        public byte Bargraph { get; set; }
        public byte BlowerSpeed { get; set; }
        public double CorrectedLevel { get; set; }
        public bool DayNight { get; set; }
        public double DetectorLevel { get; set; }
        public int Drift { get; set; }
        public byte FastLearnTime { get; set; }
        public byte FilterStatus { get; set; }
        public double Fire1Level { get; set; }
        public double Fire2Level { get; set; }
        public double Flow { get; set; }
        public double FlowHighLimit { get; set; }
        public double FlowLowLimit { get; set; }
        public StatusLearning LearningPeriod { get; set; }
        public double PreAlarmLevel { get; set; }
        public StatusFlagsCode StatusFlags { get; set; }
        public bool StatusReceived { get; set; }
        public double Temperature { get; set; }
    }

    public class DeviceStatusFlags
    {
        public AlarmFlags AlarmsFlags { get; set; }
        public FaultFlags FaultsFlags { get; set; }
        public SetupFlags SetupFlags { get; set; }
        public WarningFlags WarningsFlags { get; set; }
    }

    public class DeviceHistogram
    {
        public byte AlarmFactor { get; set; }
        public double AuxAlarm { get; set; }
        public double DetectorLevel { get; set; }
        public int[] FastHistogramClass { get; set; }
        public byte FastLearn { get; set; }
        public double Fire1 { get; set; }
        public double Fire2 { get; set; }
        public double Mean { get; set; }
        public int NumClasses { get; set; }
        public double Obscuration { get; set; }
        public bool Period { get; set; }
        public double PreAlarm { get; set; }
        public int[] SlowHistogramClass { get; set; }
        public double Variance { get; set; }
        public double WidthClasses { get; set; }
    }

    #endregion

    #region Event logs

    public class EventLog
    {
        public List<EventMsg> Collection { get; set; } = new List<EventMsg>();
        public DateTime StartDateTime { get; set; }
    }

    public class EventMsg
    {
        public byte Address { get; set; }
        public byte Aux1 { get; set; }
        public byte Aux2 { get; set; }
        public byte Aux3 { get; set; }
        public DateTime EventDateTime { get; set; }
    }

    public class MultisenseEventMsg : EventMsg
    {
        public MultisenseEventType MsgType { get; set; }
    }

    public class TelrovexEventMsg : EventMsg
    {
        public TelrovexEventType MsgType { get; set; }
    }

    #endregion

    #region Charts

    public class MultisenseChartRecord
    {
        public List<double> Aux { get; set; } = new List<double>();
        public double ChartRate { get; set; }
        public List<double> DetectorLevel { get; set; } = new List<double>();
        public List<double> Fire1 { get; set; } = new List<double>();
        public List<double> Fire2 { get; set; } = new List<double>();
        public List<double> Flow { get; set; } = new List<double>();
        public int NumberOfSamples { get; set; }
        public List<double> PreAlarm { get; set; } = new List<double>();
        public List<double> Temperature { get; set; } = new List<double>();
        public List<DateTime> Time { get; set; } = new List<DateTime>();
    }

    public class MultisenseChartSample
    {
        public double AuxLevel { get; set; }
        public double DetectorLevel { get; set; }
        public double Fire1Level { get; set; }
        public double Fire2Level { get; set; }
        public double Flow { get; set; }
        public double PreAlarmLevel { get; set; }
        public double Temperature { get; set; }
        public DateTime Time { get; set; }
    }

    public class TelrovexChartRecord
    {
        /// <summary>Kind of traces the record carries. The legacy chart file reader names them by sample speed: fast samples
        /// carry Fire1, full-second ones one flow, half-second ones (HSSD2) four flows, so those names are synonyms.</summary>
        public enum SampleType : byte { Fire = 0, FlowSingle = 1, FlowQuad = 2, Fast = Fire, FullSecond = FlowSingle, HalfSecond = FlowQuad }

        /// <summary>numberOfSamples samples, chartRate seconds apart, the newest at newestSample; Time runs oldest first.</summary>
        public TelrovexChartRecord(int numberOfSamples, DateTime newestSample, int chartRate)
        {
            NumberOfSamples = numberOfSamples;
            ChartRate = chartRate;
            Time = Enumerable.Range(0, Math.Max(numberOfSamples, 0)).Select(i => newestSample.AddSeconds(-(double)chartRate * (numberOfSamples - 1 - i))).ToList();
        }

        public double ChartRate { get; set; }
        public List<double> DetectorLevel { get; set; } = new List<double>();
        public List<double> Fire1 { get; set; } = new List<double>();
        public List<double> Flow { get; set; } = new List<double>();
        public int NumberOfSamples { get; set; }
        public List<DateTime> Time { get; set; }
        public SampleType TracesType { get; set; }
    }

    public class HSSD2ChartRecord : TelrovexChartRecord
    {
        public HSSD2ChartRecord(int numberOfSamples, DateTime newestSample, int chartRate) : base(numberOfSamples, newestSample, chartRate) { }

        public List<double> Flow2 { get; set; } = new List<double>();
        public List<double> Flow3 { get; set; } = new List<double>();
        public List<double> Flow4 { get; set; } = new List<double>();
    }

    #endregion
}
