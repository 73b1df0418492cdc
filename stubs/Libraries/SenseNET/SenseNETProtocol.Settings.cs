// Stand-in for the SenseNET library's settings comparison helpers, written from the callers in 001_RemoteModel
// (ids: SenseNETSettingsMap.cs).
using System.Collections.Generic;
using System.Linq;

namespace SenseNET
{
    public static partial class SenseNETProtocol
    {
        /// <summary>Fills changed with the Telrovex functions whose value differs; true if any.</summary>
        public static bool AreSettingChanges(DeviceSettings newSettings, DeviceSettings oldSettings, List<FuncID> changed)
        {
            changed.AddRange(SettingsMap.Telrovex(newSettings).Where(f => f.Get(newSettings) != f.Get(oldSettings)).Select(f => (FuncID)f.Id));
            return changed.Count > 0;
        }

        /// <summary>Fills changed with the Multisense parameters whose data differs; true if any.</summary>
        public static bool AreSettingChanges(DeviceSettings newSettings, DeviceSettings oldSettings, List<int> changed)
        {
            changed.AddRange(SettingsMap.Multisense(newSettings).Where(p => !SettingsMap.Data(p, newSettings).SequenceEqual(SettingsMap.Data(p, oldSettings))).Select(p => (int)p.Id));
            return changed.Count > 0;
        }

        public static List<int> AllSettingsIds(DeviceSettings settings)
        {
            return SettingsMap.Multisense(settings).Select(p => (int)p.Id).ToList();
        }

        public static List<FuncID> AllSettingsFuncIds(DeviceSettings settings)
        {
            return SettingsMap.Telrovex(settings).Select(f => (FuncID)f.Id).ToList();
        }

        public static bool AreDateTimeChanges(DeviceTime newTime, DeviceTime oldTime)
        {
            return newTime.Year != oldTime.Year || newTime.Month != oldTime.Month || newTime.Day != oldTime.Day
                || newTime.Hours != oldTime.Hours || newTime.Minutes != oldTime.Minutes || newTime.Seconds != oldTime.Seconds;
        }
    }
}
