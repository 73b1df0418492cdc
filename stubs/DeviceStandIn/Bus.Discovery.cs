// Device stand-in: answers the discovery polls (query V2/V3, network maps, programmable parameters) from each device's
// identity (SimDevice.Discovery.cs). Payload layouts: stubs/Libraries/SenseNET/SenseNETMessageDecoding.Discovery.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using SenseNET;

namespace DeviceStandIn
{
    public partial class Bus
    {
        /// <summary>
        /// Data of each Multisense programmable parameter by id, for the 'F' poll; the settings area adds its ids.
        /// </summary>
        public Dictionary<ProgrammableParameters, Func<SimDevice, byte[]>> ProgrammableParameterData { get; private set; }

        partial void RegisterDiscovery()
        {
            ProgrammableParameterData = new Dictionary<ProgrammableParameters, Func<SimDevice, byte[]>>();
            ProgrammableParameterData[ProgrammableParameters.DISPLAY_PASSWORDS] = d => d == Head
                ? SettingsMap.Ascii(d.AccessCode2.ToString("D4"), 4).Concat(SettingsMap.Ascii(d.AccessCode3.ToString("D4"), 4)).Concat(SettingsMap.Ascii(AccessCode.ToString("D4"), 4)).ToArray()
                : null;
            Handlers[Command.QueryV2] = (d, poll) => d == null ? null : new[] { Reply(d, Command.QueryV2,
                new[] { (byte)d.Type }.Concat(SettingsMap.Ascii(d.FwVersion, 8)).Concat(SettingsMap.Ascii(d.DeviceText, 16)).Concat(new[] { d.Parent })) };
            Handlers[Command.QueryV3] = (d, poll) => d == null || !d.IsMultisense ? null : new[] { Reply(d, Command.QueryV3,
                new[] { (byte)d.Type, d.Parent }.Concat(SettingsMap.Ascii(d.FwVersion, 8)).Concat(SettingsMap.Ascii(d.AuxFwVersion, 8)).Concat(SettingsMap.Ascii(d.HwVersion, 8))
                .Concat(SettingsMap.Ascii(d.SerialNumber, 12)).Concat(SettingsMap.Ascii(d.SNProtocolVersion, 8))
                .Concat(new[] { (byte)(d.NetworkRevision >> 8), (byte)d.NetworkRevision }).Concat(SettingsMap.Ascii(d.DeviceText, 16))) };
            Handlers[Command.READ_NETWORK_MAPS] = (d, poll) => d != Head ? null : new[] { Reply(d, Command.READ_NETWORK_MAPS,
                new[] { (byte)(Devices.Any(x => x.InCluster) ? 0x02 : 0) }.Concat(Map(Devices)).Concat(Map(Devices.Where(x => x.InCluster)))) };
            Handlers[Command.GetProgrammableFunction] = ProgrammableFunction;
        }

        /// <summary>
        /// '>' addr 'F' [id]: the data of one parameter, or for id 0 every parameter the device has as [id][len][data].
        /// A parameter the device lacks gets no reply.
        /// </summary>
        private IEnumerable<byte[]> ProgrammableFunction(SimDevice d, byte[] poll)
        {
            byte[] payload = SenseNETFrame.Payload(poll);
            if (d == null || !d.IsMultisense || payload.Length < 1)
                return null;
            var id = (ProgrammableParameters)payload[0];
            var data = new List<byte> { payload[0] };
            if (id == ProgrammableParameters.ALL_PARAMETERS)
            {
                foreach (var parameter in ProgrammableParameterData.OrderBy(x => x.Key))
                {
                    byte[] value = parameter.Value(d);
                    if (value != null)
                        data.AddRange(new[] { (byte)parameter.Key, (byte)value.Length }.Concat(value));
                }
            }
            else
            {
                Func<SimDevice, byte[]> read;
                byte[] value = ProgrammableParameterData.TryGetValue(id, out read) ? read(d) : null;
                if (value == null)
                    return null;
                data.AddRange(value);
            }
            return new[] { Reply(d, Command.GetProgrammableFunction, data) };
        }

        /// <summary>A '<' reply from the device.</summary>
        public static byte[] Reply(SimDevice device, Command command, IEnumerable<byte> payload)
        {
            return SenseNETFrame.Build((byte)StartChar.Response, device.Address, command, payload.ToArray());
        }

        /// <summary>16-byte address map: address i at byte i/8, bit i%8.</summary>
        private static byte[] Map(IEnumerable<SimDevice> devices)
        {
            byte[] map = new byte[16];
            foreach (SimDevice device in devices)
                map[device.Address / 8] |= (byte)(1 << (device.Address % 8));
            return map;
        }
    }
}
