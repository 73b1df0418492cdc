/*
 * A TelrovexDetector at the given address whose Chart starts as a new HSSD2ChartRecord.
 */
namespace RemoteModel.Model
{
    public class Hssd2Detector : TelrovexDetector
    {
        public Hssd2Detector(byte address) : base(address)
        {
            Chart = new HSSD2ChartRecord();
        }
    }
}
