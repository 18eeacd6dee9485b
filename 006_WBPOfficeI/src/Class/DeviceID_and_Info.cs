/*
 * Carries the device ID, five error counters per side and a measurement count per side. The
 * setters are internal, so only this assembly fills them.
 */
namespace WBP_Office_I.Class
{
    public class DeviceID_and_Info
    {
        public string ID { get; internal set; }
        public int[] ErrorCountR { get; internal set; } = new int[5];
        public int[] ErrorCountL { get; internal set; } = new int[5];
        public int R_Measure_times { get; internal set; }
        public int L_Measure_times { get; internal set; }
    }
}
