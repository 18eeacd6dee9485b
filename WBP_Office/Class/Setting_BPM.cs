using System.Collections;

namespace WBP_Office.Class
{
    /// <summary>
    /// 功能設定: read and written as one 15-byte block (the Office Vascular layout, with the
    /// auscultation pressure where that device keeps the height).
    /// </summary>
    public class Setting_BPM
    {
        /// <summary>
        /// 聽診模式加壓值 (0 = auto)
        /// </summary>
        public int AUS_HI_infPressure { get; set; }

        /// <summary>
        /// 加壓值 (0 = auto)
        /// </summary>
        public int HI_infPressure { get; set; }

        /// <summary>
        /// Packs the switches into one byte, least significant bit first, in the order shown;
        /// the setter unpacks them in the same order.
        /// </summary>
        internal byte SoftSWSET1
        {
            get
            {
                byte[] result = new byte[1];
                BitArray bit = new BitArray(new bool[]
                { SW_AUTO_hide, SW_SEL_silent, SW_AVG_no_include_first, SW_CBP, SW_AFib, SW_AMPM, SW_Kpa, false, });
                bit.CopyTo(result, 0);
                return result[0];
            }
            set
            {
                var bit = new BitArray(new byte[] { value });
                SW_AUTO_hide = bit[0];
                SW_SEL_silent = bit[1];
                SW_AVG_no_include_first = bit[2];
                SW_CBP = bit[3];
                SW_AFib = bit[4];
                SW_AMPM = bit[5];
                SW_Kpa = bit[6];
            }
        }

        public int RestTime { get; set; }
        public int IntervalTime { get; set; }
        public int AutoMeasureNumber { get; set; }
        public bool SW_AUTO_hide { get; set; }
        public bool SW_AUS_Hide { get; set; }
        public bool SW_SEL_silent { get; set; }
        public bool SW_AVG_no_include_first { get; set; }
        public bool SW_CBP { get; set; }
        public bool SW_AFib { get; set; }
        /// <summary>
        /// true: 12小時AM/PM
        /// </summary>
        public bool SW_AMPM { get; set; }
        /// <summary>
        /// true: kPa
        /// </summary>
        public bool SW_Kpa { get; set; }
    }
}
