// Stand-in for the SenseNET library's discovery reply decoders, written from the callers in 001_RemoteModel.
//
// Payload layouts (the stand-in's own; strings ASCII padded with spaces, numbers big-endian):
// - Query V2 reply '<' addr 'Q': [type 1][firmware 8][text 16][parent 1]
// - Query V3 reply '<' addr 'V': [type 1][parent 1][firmware 8][aux firmware 8][hardware 8][serial 12]
//   [SenseNET protocol version 8][network revision 2][text 16]
// - Network maps reply '<' addr 'M': [flags 1: bit0 SNPlusLoopedBus, bit1 cluster reported online][bus map 16]
//   [cluster map 16]; maps: address i at byte i/8, bit i%8 (LSB first).
// - Programmable parameters reply '<' addr 'F' (the poll carries the id): [parameter id][parameter data...], where each
//   parameter id has its own data layout; for id 0 (all) the payload is [0] then a sequence of [id][len][data].
//   DISPLAY_PASSWORDS data: [AccessCode2 4][AccessCode3 4][AccessCode4 4], each four ASCII digits.
//   Other ids are read by DecodeProgrammableParameter (SenseNETMessageDecoding.Settings.cs).
using System.Collections.Generic;
using System.Text;

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        public static DeviceInfo DecodeQueryResponse(byte[] message)
        {
            byte[] p = ReplyPayload(message, Command.QueryV2, 26);
            return new DeviceInfo { DeviceType = (DeviceType)p[0], FwVersion = QueryText(p, 1, 8), DeviceText = QueryText(p, 9, 16), Parent = p[25] };
        }

        public static DeviceInfoMultisense DecodeQueryV3Response(byte[] message)
        {
            byte[] p = ReplyPayload(message, Command.QueryV3, 64);
            return new DeviceInfoMultisense
            {
                DeviceType = (DeviceType)p[0],
                Parent = p[1],
                FwVersion = QueryText(p, 2, 8),
                AuxFWVersion = QueryText(p, 10, 8),
                HWVersion = QueryText(p, 18, 8),
                SerialNumber = QueryText(p, 26, 12),
                SNProtocolVersion = QueryText(p, 38, 8),
                NetworkRevision = (p[46] << 8) | p[47],
                DeviceText = QueryText(p, 48, 16),
            };
        }

        public static DeviceBusSetupMultisenseDisplay DecodeReadNetworkMapsResponse(byte[] message, ref bool clusterReportedOnline)
        {
            byte[] p = ReplyPayload(message, Command.READ_NETWORK_MAPS, 33);
            byte[] bus = new byte[16], cluster = new byte[16];
            System.Array.Copy(p, 1, bus, 0, 16);
            System.Array.Copy(p, 17, cluster, 0, 16);
            clusterReportedOnline = (p[0] & 0x02) != 0;
            return new DeviceBusSetupMultisenseDisplay { SNPlusLoopedBus = (p[0] & 0x01) != 0, BusDevices = bus, ClusterDevices = cluster };
        }

        /// <summary>Reads the parameters of a programmable-function reply into display settings (display types) or
        /// detector settings (other types); id must be the id the poll asked for.</summary>
        public static DeviceSettings DecodeMultisenseGetProgrammableFunctionsResponse(byte[] message, ProgrammableParameters id, DeviceType type)
        {
            byte[] p = ReplyPayload(message, Command.GetProgrammableFunction, 1);
            if (p[0] != (byte)id)
                throw new SenseNETProtocolException("Parameter " + p[0] + " received, " + (byte)id + " expected.");
            DeviceSettings settings = IsMultisenseDisplayType(type) ? new MultisenseDisplaySettings() : (DeviceSettings)new MultisenseDetectorSettings();
            var sections = new List<KeyValuePair<byte, byte[]>>();
            if (id != ProgrammableParameters.ALL_PARAMETERS)
                sections.Add(new KeyValuePair<byte, byte[]>(p[0], QuerySlice(p, 1, p.Length - 1)));
            else
                for (int i = 1; i < p.Length; i += 2 + p[i + 1])
                {
                    if (i + 1 >= p.Length || i + 2 + p[i + 1] > p.Length)
                        throw new SenseNETProtocolException("Truncated parameter section.");
                    sections.Add(new KeyValuePair<byte, byte[]>(p[i], QuerySlice(p, i + 2, p[i + 1])));
                }
            foreach (var section in sections)
            {
                if (section.Key == (byte)ProgrammableParameters.DISPLAY_PASSWORDS && settings is MultisenseDisplaySettings)
                {
                    if (section.Value.Length < 12)
                        throw new SenseNETProtocolException("Short DISPLAY_PASSWORDS data.");
                    ((MultisenseDisplaySettings)settings).DevPasswords = new DeviceMultisensePasswords
                    {
                        AccessCode2 = QueryText(section.Value, 0, 4),
                        AccessCode3 = QueryText(section.Value, 4, 4),
                        AccessCode4 = QueryText(section.Value, 8, 4),
                    };
                }
                else
                    DecodeProgrammableParameter((ProgrammableParameters)section.Key, section.Value, settings, type);
            }
            return settings;
        }

        /// <summary>Reads one parameter's data into the settings (SenseNETMessageDecoding.Settings.cs).</summary>
        static partial void DecodeProgrammableParameter(ProgrammableParameters id, byte[] data, DeviceSettings settings, DeviceType type);

        /// <summary>Display-like Multisense types, whose parameters make MultisenseDisplaySettings.</summary>
        public static bool IsMultisenseDisplayType(DeviceType type)
        {
            return type == DeviceType.Display || type == DeviceType.CommandModule || type == DeviceType.APIC || type == DeviceType.MultisenseCommandModule
                || type == DeviceType.MultisenseDisplay_v3 || type == DeviceType.MultisenseDisplay_v5 || type == DeviceType.SMARTsense_Monitor;
        }

        private static string QueryText(byte[] data, int index, int length)
        {
            return Encoding.ASCII.GetString(data, index, length).TrimEnd(' ');
        }

        private static byte[] QuerySlice(byte[] data, int index, int length)
        {
            byte[] part = new byte[length];
            System.Array.Copy(data, index, part, 0, length);
            return part;
        }
    }
}
