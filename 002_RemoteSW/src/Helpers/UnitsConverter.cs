using System.Globalization;

namespace RemoteSW.Helpers
{
    /// <summary>
    /// The units the program shows: imperial where the user's region does not use the metric system.
    /// </summary>
    public static class UnitsConverter
    {
        public static bool IsImperialUnits
        {
            get
            {
                return !RegionInfo.CurrentRegion.IsMetric;
            }
        }
    }
}
