// Stand-in for the SenseNET library's legacy settings-file import, written from its caller (DeviceSettingsSerializer).
using System.Collections.Generic;
using System.Linq;

namespace SenseNET
{
    public static class TelrovexSettingsDictionary
    {
        /// <summary>Telrovex settings from a map FuncID -> value byte (must hold FuncID.Device = device type byte):
        /// command-module settings for a Telrovex command module, detector settings otherwise.</summary>
        public static DeviceSettings GetSettingsFromDictionary(Dictionary<FuncID, byte> settings)
        {
            var type = (DeviceType)settings[FuncID.Device];
            DeviceSettings result = SettingsMap.NewTelrovex(type != DeviceType.TelrovexCommandModule && type != DeviceType.CommandModuleClassic, type);
            foreach (TelrovexFunction function in SettingsMap.Telrovex(result).Where(f => settings.ContainsKey((FuncID)f.Id)))
                function.Set(result, settings[(FuncID)function.Id]);
            return result;
        }
    }
}
