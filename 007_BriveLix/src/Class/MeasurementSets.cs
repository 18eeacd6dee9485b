/*
 * Holds a device and an update time, each as text and as an integer.
 */
namespace BriveLix.Class
{
    public class MeasurementSets
    {
        public string Device { get; set; }
        public string UpdateTime { get; set; }
        public int DeviceInt { get; set; }
        public int UpdateTimeInt { get; set; }
    }
}
