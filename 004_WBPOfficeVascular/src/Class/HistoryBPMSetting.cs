/*
 * Unpacks a feature-switch byte into flags, with bit 0 the least significant: e.g. 6 sets
 * Enable_CBP and Enable_ABI.
 */
using System.Collections;

namespace WBP_Office_Vascular.Class
{
    public class HistoryBPMSetting
    {
        public HistoryBPMSetting(int onebyte)
        {
            // The int is cut to its low 8 bits, and bits 5 to 7 are ignored.
            BitArray SoftSWSET4 = new BitArray(new byte[] { (byte)onebyte });
            Enable_AFIB = SoftSWSET4[0];
            Enable_CBP = SoftSWSET4[1];
            Enable_ABI = SoftSWSET4[2];
            Enable_PWV = SoftSWSET4[3];
            Enable_ExcludeFirst = SoftSWSET4[4];
        }

        public bool Enable_AFIB { get; set; }
        public bool Enable_CBP { get; set; }
        public bool Enable_ABI { get; set; }
        public bool Enable_PWV { get; set; }
        public bool Enable_ExcludeFirst { get; set; }
    }
}
