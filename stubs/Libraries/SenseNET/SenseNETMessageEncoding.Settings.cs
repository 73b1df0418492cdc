// Stand-in for the SenseNET library's settings poll encoders, written from the callers in 001_RemoteModel
// (wire layout: see SenseNETProtocol.cs; which id carries which property: SenseNETSettingsMap.cs).
// - Telrovex get functions '>' addr 'F' [first FuncID][last FuncID]; reply '<' addr 'F' [FuncID][value]...
// - Telrovex put functions '>' addr 'T' [FuncID][value]...; no reply.
// - Multisense put '>' addr 'W' [parameter id][data]; reply '<' addr 'W' [parameter id][PutErrorCode].
// - Configuration session '>' addr 'O' [ConfigurationSessionOperation]; only Open is answered: '<' addr 'O' [0 = open].
// - Get date and time '>' addr 'D'; reply '<' addr 'D' [year 2][month][day][hours][minutes][seconds].
// - Set date and time '>' 0 'd' [year 2][month][day][hours][minutes][seconds] (to every device); no reply.
using System.Collections.Generic;
using System.Linq;

namespace SenseNET
{
    public static partial class SenseNETMessageEncoding
    {
        public static byte[] CreateTelrovexGetFunctionPoll(byte address, FuncID first, FuncID last)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetFunction, new[] { (byte)first, (byte)last });
        }

        /// <summary>The listed functions the settings carry, as [FuncID][value] pairs; ids the settings lack are left out.</summary>
        public static byte[] CreateTelrovexPutFunctionPoll(byte address, DeviceSettings settings, List<FuncID> funcIds)
        {
            var functions = SettingsMap.Telrovex(settings).Where(f => funcIds.Contains((FuncID)f.Id));
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.PutFunction, functions.SelectMany(f => new[] { f.Id, (byte)f.Get(settings) }).ToArray());
        }

        public static byte[] CreateMultisensePutFunctionPoll(byte address, byte id, DeviceSettings settings, DeviceType type)
        {
            MultisenseParameter parameter = SettingsMap.Multisense(settings).FirstOrDefault(p => p.Id == id);
            if (parameter == null)
                throw new SenseNETProtocolException("Parameter " + id + " is not in these settings.");
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.Put, new[] { id }.Concat(SettingsMap.Data(parameter, settings)).ToArray());
        }

        public static byte[] CreateConfigurationSessionPoll(byte address, ConfigurationSessionOperation operation)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.ConfigurationSession, new[] { (byte)operation });
        }

        public static byte[] CreateGetMultisenseDateTimePoll(byte address)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, address, Command.GetDateTime, null);
        }

        public static byte[] CreateSetDateTimePoll(DeviceTime time)
        {
            return SenseNETFrame.Build((byte)StartChar.Poll, 0, Command.SetDateTime,
                new[] { (byte)(time.Year >> 8), (byte)time.Year, time.Month, time.Day, time.Hours, time.Minutes, time.Seconds });
        }
    }
}
