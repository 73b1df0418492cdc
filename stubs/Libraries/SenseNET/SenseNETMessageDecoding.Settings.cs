// Stand-in for the SenseNET library's settings reply decoders, written from the callers in 001_RemoteModel
// (payload layouts: SenseNETMessageEncoding.Settings.cs; ids: SenseNETSettingsMap.cs).
using System.Linq;

namespace SenseNET
{
    public static partial class SenseNETMessageDecoding
    {
        /// <summary>Telrovex settings from [FuncID][value] pairs: command-module or detector settings (Nano parts for a
        /// StratosNano, by FuncID.Device); functions the reply lacks stay zero.</summary>
        public static DeviceSettings DecodeTelrovexGetFunctionResponse(byte[] message, bool isDetector)
        {
            byte[] p = ReplyPayload(message, Command.GetFunction, 0);
            if (p.Length % 2 != 0)
                throw new SenseNETProtocolException("Odd get-function payload.");
            var values = Enumerable.Range(0, p.Length / 2).ToDictionary(i => p[2 * i], i => p[2 * i + 1]);
            byte type;
            values.TryGetValue((byte)FuncID.Device, out type);
            DeviceSettings settings = SettingsMap.NewTelrovex(isDetector, (DeviceType)type);
            foreach (TelrovexFunction function in SettingsMap.Telrovex(settings).Where(f => values.ContainsKey(f.Id)))
                function.Set(settings, values[function.Id]);
            return settings;
        }

        /// <summary>Reads one parameter's data (every id but DISPLAY_PASSWORDS, which the discovery decoder reads).</summary>
        static partial void DecodeProgrammableParameter(ProgrammableParameters id, byte[] data, DeviceSettings settings, DeviceType type)
        {
            MultisenseParameter parameter = SettingsMap.Multisense(settings).FirstOrDefault(p => p.Id == (byte)id);
            if (parameter == null)
                throw new SenseNETProtocolException("Unknown parameter " + (byte)id + ".");
            SettingsMap.Apply(parameter, data, settings, type);
        }

        /// <summary>True when the device took the put; id is the parameter the reply refers to, error its code otherwise.</summary>
        public static bool DecodePutOperationResultResponse(byte[] message, out ProgrammableParameters id, ref PutErrorCode error)
        {
            byte[] p = ReplyPayload(message, Command.Put, 2);
            id = (ProgrammableParameters)p[0];
            if (p[1] == (byte)PutErrorCode.OK)
                return true;
            error = (PutErrorCode)p[1];
            return false;
        }

        public static bool DecodeConfigurationSessionResponse(byte[] message)
        {
            return SenseNETDecodingTools.DecodeMessageType(message) == Command.ConfigurationSession && SenseNETFrame.Payload(message).FirstOrDefault() == 0;
        }

        /// <summary>Date and time with the full year.</summary>
        public static DeviceTime DecodeGetDateTimeResponse(byte[] message)
        {
            byte[] p = ReplyPayload(message, Command.GetDateTime, 7);
            return new DeviceTime { Year = (ushort)((p[0] << 8) | p[1]), Month = p[2], Day = p[3], Hours = p[4], Minutes = p[5], Seconds = p[6] };
        }
    }
}
