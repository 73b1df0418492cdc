// Device stand-in: the settings polls (Telrovex get/put functions; Multisense programmable parameters, puts,
// configuration sessions, date and time), answered from SimDevice.Settings.cs. Layouts:
// stubs/Libraries/SenseNET/SenseNETMessageEncoding.Settings.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        /// <summary>The Multisense network clock: local time plus this offset.</summary>
        public TimeSpan ClockOffset { get; set; }

        partial void RegisterSettings()
        {
            foreach (MultisenseParameter parameter in SettingsMap.Parameters.Where(p => p.Id > (byte)ProgrammableParameters.DISPLAY_PASSWORDS))
            {
                byte id = parameter.Id;
                ProgrammableParameterData[(ProgrammableParameters)id] = d => id == (byte)ProgrammableParameters.DetectorPromptOption ? SettingsMap.Ascii(d.DeviceText, SettingsMap.TextLength)
                    : d.Parameters.ContainsKey(id) ? d.Parameters[id] : null;
            }
            Func<SimDevice, byte[], IEnumerable<byte[]>> programmable = Handlers[Command.GetProgrammableFunction];
            Handlers[Command.GetFunction] = (d, poll) => Kind == BusKind.Multisense ? programmable(d, poll) : GetFunctions(d, poll);
            Handlers[Command.PutFunction] = PutFunctions;
            Handlers[Command.Put] = Put;
            Handlers[Command.ConfigurationSession] = ConfigurationSession;
            Handlers[Command.GetDateTime] = (d, poll) =>
            {
                DateTime now = DateTime.Now + ClockOffset;
                return d == null ? null : new[] { Reply(d, Command.GetDateTime, new[] { (byte)(now.Year >> 8), (byte)now.Year, (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second }) };
            };
            Handlers[Command.SetDateTime] = (d, poll) =>
            {
                byte[] p = SenseNETFrame.Payload(poll);
                ClockOffset = new DateTime((p[0] << 8) | p[1], p[2], p[3], p[4], p[5], p[6]) - DateTime.Now;
                return null;
            };
        }

        /// <summary>'>' addr 'F' [first][last] on a Telrovex bus: the device's functions in that range, device info from its identity.</summary>
        private IEnumerable<byte[]> GetFunctions(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length < 2)
                return null;
            d.Functions[(byte)FuncID.PO2MaxErr] = d.Parent;
            d.Functions[(byte)FuncID.Device] = (byte)d.Type;
            byte[] text = SettingsMap.Ascii(d.DeviceText, SettingsMap.TextLength);
            for (int i = 0; i < text.Length; i++)
                d.Functions[(byte)((byte)FuncID.Device + 1 + i)] = text[i];
            return new[] { Reply(d, Command.GetFunction, d.Functions.Where(f => f.Key >= p[0] && f.Key <= p[1]).OrderBy(f => f.Key).SelectMany(f => new[] { f.Key, f.Value })) };
        }

        /// <summary>'>' addr 'T' [FuncID][value]...: sets the functions the device has (all devices for address 0); the type
        /// cannot change. No reply.</summary>
        private IEnumerable<byte[]> PutFunctions(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            foreach (SimDevice device in d == null ? Devices : new List<SimDevice> { d })
            {
                for (int i = 0; i + 1 < p.Length; i += 2)
                    if (device.Functions.ContainsKey(p[i]) && p[i] != (byte)FuncID.Device)
                        device.Functions[p[i]] = p[i + 1];
                byte[] text = Enumerable.Range((byte)FuncID.Device + 1, SettingsMap.TextLength).Select(id => device.Functions[(byte)id]).ToArray();
                device.DeviceText = Encoding.ASCII.GetString(text).TrimEnd(' ');
            }
            return null;
        }

        /// <summary>'>' addr 'W' [id][data]: stores a parameter the device has. Rejected (ErrorPUT): an unknown id, data that
        /// does not read, and alarm thresholds out of order (pre-alarm &lt;= fire 1 &lt;= fire 2).</summary>
        private IEnumerable<byte[]> Put(SimDevice d, byte[] poll)
        {
            byte[] p = SenseNETFrame.Payload(poll);
            if (d == null || p.Length < 1)
                return null;
            byte id = p[0];
            byte[] data = p.Skip(1).ToArray();
            PutErrorCode result = PutErrorCode.OK;
            try
            {
                if (id == (byte)ProgrammableParameters.DISPLAY_PASSWORDS && d == Head)
                {
                    d.AccessCode2 = int.Parse(Encoding.ASCII.GetString(data, 0, 4));
                    d.AccessCode3 = int.Parse(Encoding.ASCII.GetString(data, 4, 4));
                    AccessCode = int.Parse(Encoding.ASCII.GetString(data, 8, 4));
                }
                else if (id == (byte)ProgrammableParameters.DetectorPromptOption)
                    d.DeviceText = Encoding.ASCII.GetString(data).TrimEnd(' ');
                else if (!d.Parameters.ContainsKey(id))
                    result = PutErrorCode.ErrorPUT;
                else
                {
                    var settings = SenseNETMessageDecoding.IsMultisenseDisplayType(d.Type) ? new MultisenseDisplaySettings() : (DeviceSettings)new MultisenseDetectorSettings();
                    SettingsMap.Apply(SettingsMap.Parameters.First(x => x.Id == id && x.Display == settings is MultisenseDisplaySettings), data, settings, d.Type);
                    var levels = settings is DetectorSettings ? ((DetectorSettings)settings).DevLevels : null;
                    if (levels != null && (levels.PreAlarmLevel > levels.Fire1Level || levels.Fire1Level > levels.Fire2Level))
                        result = PutErrorCode.ErrorPUT;
                    else
                        d.Parameters[id] = data;
                }
            }
            catch (Exception e) when (e is SenseNETProtocolException || e is FormatException || e is ArgumentException)
            {
                result = PutErrorCode.ErrorPUT;
            }
            return new[] { Reply(d, Command.Put, new[] { id, (byte)result }) };
        }

        /// <summary>'>' addr 'O' [operation]: Open is answered [0]; ApplyFactoryDefault resets the device (every device for
        /// address 0); Close and Apply take effect silently (puts are stored as they come).</summary>
        private IEnumerable<byte[]> ConfigurationSession(SimDevice d, byte[] poll)
        {
            var operation = (ConfigurationSessionOperation)SenseNETFrame.Payload(poll).FirstOrDefault();
            if (operation == ConfigurationSessionOperation.ApplyFactoryDefault)
                foreach (SimDevice device in d == null ? Devices : new List<SimDevice> { d })
                    device.ResetSettings();
            return operation == ConfigurationSessionOperation.Open && d != null ? new[] { Reply(d, Command.ConfigurationSession, new byte[] { 0 }) } : null;
        }
    }
}
