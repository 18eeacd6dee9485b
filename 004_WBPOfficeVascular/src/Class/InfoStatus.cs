/*
 * Unpacks bits 2 to 6 of a status byte into warning and condition flags; bits 0, 1 and 7 are
 * ignored.
 */
using System.Collections;

namespace WBP_Office_Vascular.Class
{
    public class InfoStatus
    {
        public InfoStatus(int onebyte)
        {
            // e.g. 48 sets bits 4 and 5, which gives AFIB and LowBattery.
            BitArray Other = new BitArray(new byte[] { (byte)onebyte });
            Right_IAD_Warming = Other[2];
            Left_IAD_Warming = Other[3];

            AFIB = Other[4];
            LowBattery = Other[5];
            PWV_Error = Other[6];
        }

        public bool Left_IAD_Warming { get; private set; }
        public bool Right_IAD_Warming { get; private set; }
        public bool AFIB { get; set; }
        public bool LowBattery { get; set; }
        public bool PWV_Error { get; private set; }
    }
}
