// Device stand-in: each device's settings. Telrovex: a byte per FuncID (device info comes from SimDevice.Discovery.cs);
// Multisense: the data of each programmable parameter (passwords and text come from SimDevice.Discovery.cs).
// Ids and data layouts: stubs/Libraries/SenseNET/SenseNETSettingsMap.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using SenseNET;

namespace DeviceStandIn
{
    public partial class SimDevice
    {
        /// <summary>Telrovex function values by FuncID.</summary>
        public Dictionary<byte, byte> Functions { get; private set; }
        /// <summary>Multisense parameter data by parameter id.</summary>
        public Dictionary<byte, byte[]> Parameters { get; private set; }

        public bool IsTelrovexCommandModule { get { return Type == DeviceType.TelrovexCommandModule || Type == DeviceType.CommandModuleClassic; } }

        partial void InitSettings()
        {
            ResetSettings();
        }

        /// <summary>Factory settings: levels 30/50/80 (pre-alarm, fire 1, fire 2), 1 January 2024 12:00 on Telrovex clocks.</summary>
        public void ResetSettings()
        {
            Functions = new Dictionary<byte, byte>();
            Parameters = new Dictionary<byte, byte[]>();
            if (IsMultisense)
            {
                DeviceSettings settings = SenseNETMessageDecoding.IsMultisenseDisplayType(Type) ? new MultisenseDisplaySettings() : (DeviceSettings)new MultisenseDetectorSettings();
                settings.DevInfo = new DeviceInfoMultisense { DeviceType = Type };
                foreach (MultisenseParameter parameter in SettingsMap.Multisense(settings).Where(p => p.Id > (byte)ProgrammableParameters.DetectorPromptOption))
                {
                    object part = Activator.CreateInstance(parameter.PartType(Type));
                    if (part is DeviceLevels)
                        SetLevels((DeviceLevels)part);
                    else if (part is DeviceFlow)
                        ((DeviceFlow)part).FlowRate.Add(new PipeFlowRate { EnableSensor = true, FlowLowLimit = 20, FlowHighLimit = 200 });
                    else if (part is DeviceInputOutput)
                    {
                        ((DeviceInputOutput)part).InputsList.AddRange(Enumerable.Range(0, 2).Select(i => new Input()));
                        ((DeviceInputOutput)part).OutputsList.AddRange(Enumerable.Range(0, 3).Select(i => new Output()));
                    }
                    else if (part is DeviceInputOutputDisplay)
                    {
                        ((DeviceInputOutputDisplay)part).InputsList.AddRange(Enumerable.Range(0, 2).Select(i => new Input()));
                        ((DeviceInputOutputDisplay)part).OutputsList.AddRange(Enumerable.Range(0, 3).Select(i => new Output()));
                        ((DeviceInputOutputDisplay)part).ApicsList.Add(ApicFunction.None);
                    }
                    else if (part is DeviceEmail)
                    {
                        ((DeviceEmail)part).Account = new Collection<DeviceEmailAccount>(Enumerable.Range(0, 4).Select(i => new DeviceEmailAccount { DestinationAddress = "" }).ToList());
                        ((DeviceEmail)part).Server = new DeviceEmailServer { IpServer = IPAddress.Any, SMTPPort = 25, SourceAddress = "", User = "", Password = "" };
                    }
                    else if (part is DeviceTCPIP)
                        part = new DeviceTCPIP { IpAddress = IPAddress.Loopback, NetMask = IPAddress.Parse("255.0.0.0"), Gateway = IPAddress.Any, TCPPort = 2505, MACAddress = "00:00:00:00:00:" + Address.ToString("X2") };
                    else if (part is DeviceMatrixScan)
                        ((DeviceMatrixScan)part).LinkMatrix = new byte[14];
                    parameter.Set(settings, part);
                    Parameters[parameter.Id] = SettingsMap.Data(parameter, settings);
                }
            }
            else
            {
                DeviceSettings settings = SettingsMap.NewTelrovex(!IsTelrovexCommandModule, Type);
                settings.DevTime = new DeviceTime { Year = 24, Month = 1, Day = 1, Hours = 12 };
                if (settings is DetectorSettings)
                    SetLevels(((DetectorSettings)settings).DevLevels);
                foreach (TelrovexFunction function in SettingsMap.Telrovex(settings))
                    Functions[function.Id] = (byte)function.Get(settings);
            }
        }

        /// <summary>The alarm thresholds the device holds now (detectors; null for others).</summary>
        public DeviceLevels Levels
        {
            get
            {
                if (IsMultisense)
                {
                    var settings = new MultisenseDetectorSettings();
                    byte[] data;
                    if (Parameters.TryGetValue((byte)ProgrammableParameters.SN_ALARM_THRESHOLDS, out data))
                        SettingsMap.Apply(SettingsMap.Parameters.First(p => p.Id == (byte)ProgrammableParameters.SN_ALARM_THRESHOLDS), data, settings, Type);
                    return settings.DevLevels;
                }
                DeviceSettings telrovex = SettingsMap.NewTelrovex(!IsTelrovexCommandModule, Type);
                foreach (TelrovexFunction function in SettingsMap.Telrovex(telrovex))
                    function.Set(telrovex, Functions[function.Id]);
                return telrovex is DetectorSettings ? ((DetectorSettings)telrovex).DevLevels : null;
            }
        }

        private static void SetLevels(DeviceLevels levels)
        {
            levels.PreAlarmLevel = 30;
            levels.Fire1Level = 50;
            levels.Fire2Level = 80;
        }
    }
}
