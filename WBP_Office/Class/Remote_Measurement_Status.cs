/*
 * Filled from a RemoteStatus frame: status from byte 5, total from byte 7, big-endian countdown
 * from bytes 8 and 9.
 */
using WBP_Office.Enum;

namespace WBP_Office.Class
{
    public class Remote_Measurement_Status
    {
        public Status Status { get; set; }
        public int Measurement_Total { get; set; }
        public int Countdown { get; set; }
    }
}
