/*
 * Holds a remote measurement's state, current and total measurement numbers, countdown and total
 * measurement time.
 */
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class Remote_Measurement_Status
    {
        public Enum_Status Status { get; set; }
        public int Measurement_Number { get; set; }
        public int Measurement_Total { get; set; }
        public int Countdown { get; set; }
        public int TotalMeasurementTime { get; set; }
    }
}
