/*
 * Builds a detector with an empty Telrovex chart record, Telrovex detector settings and no
 * password.
 */
using RemoteModel.Model;

namespace RemoteModel.Model
{
    public class TelrovexDetector : Detector
    {
        public int? Password { get; set; }
        public TelrovexDetector(byte address) : base(address)
        {
            // The Detector base constructor leaves Chart null, so it is set here.
            this.Chart = new TelrovexChartRecord();
            this.Settings = new TelrovexDetectorSettings();
            this.Password = null;
        }
    }
}
