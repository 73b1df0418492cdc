// Stand-in for the SenseNET library's enumerations, written from the callers in 001_RemoteModel and 002_RemoteSW.
// Every enum has a member with value 0 (XmlSerializer writes the Model defaults). Byte-coded enums carry the byte
// that travels on the wire; equal values are deliberate synonyms.
using System;

namespace SenseNET
{
    /// <summary>Command byte of a SenseNET frame (an ASCII character). A reply carries the command byte the
    /// operation checks with IsExpectedMsg/DecodeMessageType; names that callers use for the same reply share a value.</summary>
    public enum Command : byte
    {
        None = 0,
        // Telrovex get-function and Multisense programmable-function replies (ReadHistogramOperation checks both as SN_DETECTOR_GET_FUNCTION_RESPONSE).
        GetFunction = (byte)'F',
        SN_DETECTOR_GET_FUNCTION_RESPONSE = GetFunction,
        GetProgrammableFunction = GetFunction,
        MULTISENSE_PROGRAMMABLE_FUNCTION_GET = GetFunction,
        // Status poll reply.
        GetStatus = (byte)'S',
        SN_DETECTOR_STATUS_RESPONSE = GetStatus,
        // Histogram poll reply.
        ReqHistogram = (byte)'H',
        SN_DETECTOR_HISTOGRAM_RESPONSE = ReqHistogram,
        // Telrovex query (V2).
        Query = (byte)'Q',
        QueryV2 = Query,
        // Multisense query (V3).
        QueryV3 = (byte)'V',
        QUERY_V3 = QueryV3,
        AckQueryV3 = QueryV3,
        // Multisense put of one programmable parameter.
        Put = (byte)'W',
        AckPutOperation = Put,
        // Prepare chart record / event log file.
        PrepareChartRecord = (byte)'C',
        PrepareChartAndRecordEventLog = PrepareChartRecord,
        // Read one file segment.
        ReadFileSegment = (byte)'R',
        GetFileSegment = ReadFileSegment,
        GetDateTime = (byte)'D',
        GetNetworkStatusFlags = (byte)'N',
        GetStatusFlags = (byte)'G',
        READ_NETWORK_MAPS = (byte)'M',
        ReqEventLog = (byte)'E',
        ReqTelrovexChartRecord = (byte)'K',
        UPGRADE_FILE = (byte)'U',
        WAIT_FILE_PROCESSED = (byte)'w',
        WRITE_FILE = (byte)'f',
        // Polls whose reply no caller names (the encoders need a command byte for them).
        ConfigurationSession = (byte)'O',
        PutFunction = (byte)'T',
        Reset = (byte)'X',
        CommandModuleReset = (byte)'Z',
        ExecuteOperation = (byte)'x',
        ProgrammedIsolate = (byte)'I',
        Isolate = (byte)'J',
        LatchRelays = (byte)'L',
        SetDateTime = (byte)'d',
        WriteFileCancelTx = (byte)'c',
        EraseEventLog = (byte)'e',
        EraseChartRecord = (byte)'k',
    }

    /// <summary>First byte of a frame.</summary>
    public enum StartChar : byte
    {
        Unknown = 0,
        Poll = (byte)'>',
        Response = (byte)'<',
        BasicResponse = (byte)'=',
        NackResponse = (byte)'?',
        LongMessage = (byte)'{',
        Short = (byte)'@',
    }

    /// <summary>First byte of a status response (instead of a start character).</summary>
    public enum TypeID : byte
    {
        None = 0,
        SN_STATUS_RESPONSE_U2 = 0x21,
        SN_STATUS_RESPONSE_U3 = 0x22,
        SN_STATUS_RESPONSE_U3_CO_VERSION = 0x23,
        SN_STATUS_RESPONSE_U2_VERSION = 0x24,
        SN_STATUS_RESPONSE_U2_CO_VERSION = 0x25,
    }

    /// <summary>Status byte of the short response.</summary>
    [Flags]
    public enum BasicStatusFlags : byte
    {
        None = 0,
        FireAlarm1 = 0x01,
        FireAlarm2 = 0x02,
        PreAlarm = 0x04,
        AuxAlarm = 0x08,
        Fault = 0x10,
        FlowFault = 0x20,
        ProgFault = 0x40,
        Warning = 0x80,
    }

    /// <summary>Alarm bits; the values match the BasicStatusFlags alarm bits.</summary>
    [Flags]
    public enum AlarmFlags
    {
        NONE = 0,
        Fire1 = 0x01,
        Fire2 = 0x02,
        PreAlarm = 0x04,
        Aux = 0x08,
    }

    /// <summary>Fault byte of the short response.</summary>
    [Flags]
    public enum FaultFlags
    {
        NONE = 0,
        CommunicationBetweenBoards = 0x01,
        ConfigurationBinderror = 0x02,
        FilterExpired = 0x04,
    }

    [Flags]
    public enum WarningFlags
    {
        NONE = 0,
    }

    [Flags]
    public enum SetupFlags
    {
        NONE = 0,
    }

    [Flags]
    public enum StatusFlagsCode
    {
        None = 0,
        PipeCalibration = 0x01,
        FlowSetup = 0x02,
    }

    /// <summary>Chart record read mode (one byte of the prepare poll). Core names the whole read Both and the graphical
    /// reads GraphicalRange (with or without dates), the read operation AllRecords and GraphicalChartRecord: synonyms.</summary>
    public enum ChartMode : byte
    {
        AllRecords = 0,
        DateTimePeriod = 1,
        NumberRecords = 2,
        GraphicalChartRecord = 3,
        GraphicalRange = GraphicalChartRecord,
        Both = AllRecords,
    }

    public enum ConfigurationSessionOperation : byte
    {
        Open = 0,
        Close = 1,
        Apply = 2,
        ApplyFactoryDefault = 3,
    }

    /// <summary>Device type code (one byte on the wire). The model-to-protocol converter and the protocol-to-model
    /// converter name the same types differently (their casts pair them: VESDAHSSD2/HSSDetector -> HSSD2 flow,
    /// StratosNano/BloodlessDetector -> Nano levels, MultisenseExtendedDetector/MultisenseDetector ->
    /// DeviceLevelsMultisenseStandard, MultisenseCommandModule/Display -> CMD bus setup), so those names share a value.
    /// The live chart names the flow types as well (Nano/BloodlessDetector -> Nano flow, L_StampME/StratosDetector ->
    /// Stamp/Stratos flow).</summary>
    public enum DeviceType : byte
    {
        Unknown = 0,
        // Telrovex detectors and command modules
        Stratos = 0x01,
        StratosNano = 0x02,
        StratosLaminar = 0x03,
        StratosFarPlus = 0x04,
        StratosDetector = Stratos,
        StratosHSSD2 = VESDAHSSD2,
        StratosMicra10 = 0x07,
        Nano = StratosNano,
        CompactNanoDetector = StratosFarPlus,
        HSSDetector = VESDAHSSD2,
        VESDAHSSD2 = 0x0B,
        VESDAVLSD3 = 0x0C,
        VESDAVLSD3Laminar = 0x0D,
        L_StampME = Stratos,
        AIR = 0x0F,
        OAS = 0x10,
        ABL_Detector = StratosLaminar,
        AutoFieldAdjustDetector = OAS,
        BloodlessDetector = StratosNano,
        HydroIonDetector = VESDAVLSD3Laminar,
        NeutronDetector = VESDAVLSD3,
        MSUTTOMETER = 0x16,
        ModuLaserCMD = 0x17,
        ModuLaserMIN = 0x18,
        ModuLaserSTD = 0x19,
        TelrovexCommandModule = 0x20,
        CommandModuleClassic = 0x21,
        APIC = 0x22,
        // Multisense devices
        Detector = 0x40,
        MultisenseDetector = 0x41,
        MultisenseStandardDetector = Detector,
        MultisenseExtendedDetector = MultisenseDetector,
        SN_DEVICE_TYPE_U3 = 0x44,
        Detect = 0x45,
        Detect_3GUI = 0x46,
        Detect_3GUI_HE = 0x47,
        Detect_3GUI_HE_LTD = 0x48,
        Detect_3GUI_REMOTE = 0x49,
        AS_1000 = 0x4A,
        AS_1000_A = 0x4B,
        AS_1000_A_4_105_00 = 0x4C,
        AS_1000_A_PAHide = 0x4D,
        AS_1000_A_RHide = 0x4E,
        AS_1000_A_RHide_4_105_00 = 0x4F,
        SMARTsense_BMS_MultiSensor = 0x50,
        Display = 0x60,
        CommandModule = 0x61,
        MultisenseCommandModule = Display,
        MultisenseDisplay_v3 = CommandModule,
        MultisenseDisplay_v5 = APIC,
        SMARTsense_Monitor = 0x65,
    }

    public enum DiagnosticsType
    {
        ALL = 0,
    }

    public enum EventLogMode
    {
        ReadAll = 0,
        ByDate = 1,
        ByEvents = 2,
    }

    public enum ExecuteOperationID : byte
    {
        NONE = 0,
        START_PIPE_CALIBRATION = 1,
        START_FAST_LEARN = 2,
    }

    public enum FileErrorCode : byte
    {
        OK = 0,
        NotOK = 1,
    }

    public enum FileID : byte
    {
        None = 0,
        ChartRecord = 1,
        EventLog = 2,
        GraphicalChartRecord = 3,
        // Files written to a display: the language text, and the release binaries named as RemoteModel's BinaryType.
        LanguageText = 4,
        DcuApp = 0x10, SpuApp, McuFire, McuRecovery, DcuBoot, McuBoot1, McuBoot2, McuManufacturing,
        LangEnglish, LangEnglish2, LangNorwegian, LangSwedish, LangFrench, LangGerman, LangSpanish, LangPortuguese,
        LangItalian, LangDutch, LangDanish, LangMandarin,
    }

    /// <summary>Telrovex function id (one byte). FIRST_VALID_FUNCTION..LAST_VALID_FUNCTION encloses
    /// DetectorFlowParameters..LastDetectorCialibrationTime, which encloses SN_TELROVEX_FUNC_ID_GET_SENSOR_CALIB..
    /// SN_TELROVEX_FUNC_ID_GET_CONFIG, which encloses every function; the device-info ids lie in PO2MaxErr..Configured.
    /// The ESD_* values are Multisense parameter ids, outside the Telrovex range.</summary>
    public enum FuncID : byte
    {
        None = 0x00,
        FIRST_VALID_FUNCTION = 0x01,
        DetectorFlowParameters = 0x02,
        SN_TELROVEX_FUNC_ID_GET_SENSOR_CALIB = 0x03,
        PO2MaxErr = 0x10,
        Device = 0x11,
        Configured = 0x21,
        Temperature = 0x30,
        TempComp = 0x31,
        SN_TELROVEX_FUNC_ID_GET_CONFIG = 0x7C,
        LastDetectorCialibrationTime = 0x7D,
        LAST_VALID_FUNCTION = 0x7E,
        ESD_LightVerification_1 = 0xE0,
        ESD_SmokeVerification_2 = 0xE1,
        ESD_Coincidence_1 = 0xE2,
        ESD_DiffStabilization_1 = 0xE3,
        ESD_DiffEnvCorrection_3 = 0xE4,
        ESD_AlarmLevel_1 = 0xE5,
        ESD_AlarmHoldDelay_2 = 0xE6,
        ESD_PrealarmLevel_3 = 0xE7,
        ESD_PrealarmHoldDelay_4 = 0xE8,
        ESD_DiffEnvSave_5 = 0xE9,
    }

    public enum MultisenseEventType : byte
    {
        PowerUp1, Reset, SoftBoot, BrownOut, Crash, WatchChip, Fire1, Fire2, Prefire, FireCO, OpticalFire, OpticalOnlyFire,
        Fire1Generation3, Fire2Generation3, PrefireGeneration3, PrefireOpticalGeneration3, FireCOGeneration3, OpticalFireGeneration3,
        FaultChamber1, FaultChamber2, FaultChamber3, FaultChamber4, FaultChamber1Generation3, FaultChamber2Generation3,
        FaultChamber3Generation3, FaultChamber4Generation3, PhotoChamberFault, ADCWarn, EEPROMWarn, PSUWarn, TemperatureSensorWarn,
        TemperatureSensorWarnGeneration3, SNETCommError, SystemError, Oveload, AccessCodeChange, AirChanged, AirChanges, BuzzerDisable,
        DayMode, NightMode, DemoStarted, DemoStartedGeneration3, DeviceID, DrII, DuressAlarm, FastLearnAbort, FastLearnStart,
        FastLearnStop, Latch, LogIn, LogOut1, LogOut2, PrealarmsDisabled, SensitivityChange,
    }

    public enum TelrovexEventType : byte
    {
        PowerUp, Reset, ResetGeneration2, Fire1, Fire2, FireDruFT, FastFire101, FastFire2, FastFire3, FastFire4, Isolate,
        SafetyIsolate1, SafetyIsolate2, SafetyIsolateGeneration2, Test, UVtest, DayChange, DayChangeGeneration2, NightChange,
        NightChangeGeneration2, DemoStart, FastLearnStart, FastLearnStop, FunctionChange, FunctionsDownloadStart,
        FunctionsDownloadFinish, AccessCodeChange, AF2OptionSetup, KFactorSetup, SetupOpenAF, SetupOpenVF,
    }

    public enum OperationResultErrorCode : byte
    {
        OK = 0,
        FatalError = 1,
        SlvToken_MaxCmd_Exceeded = 2,
    }

    /// <summary>Multisense programmable parameter id (0 = all parameters).</summary>
    public enum ProgrammableParameters : byte
    {
        ALL_PARAMETERS = 0,
        ReadAllProgrammableParameters = ALL_PARAMETERS,
        DISPLAY_PASSWORDS = 0x01,
        DetectorPromptOption = 0x02,
        DeviceTCPParameters = 0x03,
        SN_ALARM_THRESHOLDS = 0x04,
    }

    public enum PutErrorCode : byte
    {
        OK = 0,
        ErrorPUT = 1,
        NoAccessLevel = 2,
    }

    /// <summary>SenseNET protocol version of the connected network (see SenseNETProtocol.SetSenseNETProtocolVersion).</summary>
    public enum SenseNETVersion
    {
        Unknown = 0,
        PCIProtocol_v2_00,
        PCIProtocol_v2_10,
        PCIProtocol_v2_20,
        Version350,
        Version351,
        Version6,
        Version7,
        Version8,
        Detector,
    }

    public enum UpgradeErrorCode : byte
    {
        None = 0,
        Failed = 1,
    }

    public enum UpgradeStatusCode : byte
    {
        Idle = 0,
        InProgress = 1,
        Done = 2,
    }

    // Enums only used as property types: a 0 member, plus a few plain members where RemoteSW offers the names (combo boxes,
    // settings tabs typed by name).
    public enum ApicFunction : byte { None = 0 }
    public enum BMSChannel : byte { None = 0, Ethernet = 1, RS485 = 2 }
    public enum BMSProtocol : byte { None = 0, Modbus = 1, Bacnet = 2 }
    public enum BacklightMode : byte { Off = 0, On = 1, Auto = 2 }
    public enum CMMode : byte { Standalone = 0, Master = 1, Slave = 2 }
    public enum DateFormat : byte { DDMMYYYY = 0, MMDDYYYY = 1, YYYYMMDD = 2 }
    public enum Influence : byte { None = 0 }
    public enum InputFunction : byte { None = 0 }
    public enum InputInfluence : byte { None = 0 }
    public enum Languages : byte { English = 0, French = 1, German = 2, Spanish = 3, Italian = 4 }
    public enum MultisenseChartRate : byte { Seconds1 = 0, Seconds10 = 1, Minutes1 = 2 }
    public enum NanoChartRate : byte { Seconds1 = 0, Seconds10 = 1, Minutes1 = 2 }
    public enum OutputFunction : byte { None = 0 }
    public enum SavingDayLight : byte { None = 0, Europe = 1, USA = 2 }
    public enum SoftKey : byte { None = 0, Reset = 1, Isolate = 2, Silence = 3 }
    public enum StatusLearning : byte { None = 0, FastLearn = 1 }
    public enum TelrovexChartRate : byte { Seconds1 = 0, Seconds10 = 1, Minutes1 = 2 }
    public enum TimeFormat : byte { H24 = 0, H12 = 1 }
    public enum Units : byte { Metric = 0, Imperial = 1 }
}
