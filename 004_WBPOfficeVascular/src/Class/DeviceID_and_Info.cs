/*
 * Holds a device's ID, connection type, right and left measurement counts, and five-slot error
 * counters for each side.
 */
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class DeviceID_and_Info
    {
        public string ID { get; set; }
        public Enum_ConnectType ConnectType { get; set; }
        public int R_Mea_times { get; set; }
        public int L_Mea_times { get; set; }
        public int[] ErrorCountR { get; set; } = new int[5];
        public int[] ErrorCountL { get; set; } = new int[5];
    }
}
