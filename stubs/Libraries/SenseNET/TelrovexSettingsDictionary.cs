// Stand-in for the SenseNET library's legacy settings-file import, written from its caller (DeviceSettingsSerializer).
using System;
using System.Collections.Generic;

namespace SenseNET
{
    public static class TelrovexSettingsDictionary
    {
        /// <summary>Telrovex settings from a map FuncID -> value byte (must hold FuncID.Device = device type byte).</summary>
        public static DeviceSettings GetSettingsFromDictionary(Dictionary<FuncID, byte> settings)
        {
            throw new NotImplementedException();
        }
    }
}
