using System.Collections.Generic;

namespace RemoteSW.Models
{
    /// <summary>
    /// Firmware versions the program can work with.
    /// </summary>
    public static class SupportedVersions
    {
        /// <summary>
        /// True when the current version is one of the supported ones.
        /// </summary>
        public static bool IsCurrentVersionSupported(List<Version> supported, Version current)
        {
            return supported.Contains(current);
        }
    }
}
