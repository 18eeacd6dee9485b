/*
 * Decodes a side status byte: bit 1 is the CBP error flag, bit 2 the general error flag, and bits
 * 4 and 5 select the side.
 */
using System.Collections;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class Status
    {
        public Status(int onebyte)
        {
            BitArray Status = new BitArray(new byte[] { (byte)onebyte });

            CBP_Error = Status[1];
            Error = Status[2];
            // Bits 5 and 4 read 00 RightArm, 01 LeftArm, 10 RightLeg, 11 LeftLeg; e.g. 52 gives
            // Error and LeftLeg.
            if (Status[5] == false && Status[4] == false)
            {
                Side = Side.RightArm;
            }
            else if (Status[5] == false && Status[4] == true)
            {
                Side = Side.LeftArm;
            }
            else if (Status[5] == true && Status[4] == false)
            {
                Side = Side.RightLeg;
            }
            else if (Status[5] == true && Status[4] == true)
            {
                Side = Side.LeftLeg;
            }
        }

        public bool CBP_Error { get; set; }
        public bool Error { get; set; }
        public Side Side { get; set; }
    }
}
