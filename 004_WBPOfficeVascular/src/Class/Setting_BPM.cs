/*
 * Holds the measurement settings that settingWrite_BPM sends, with eight switches packed into or
 * unpacked from the single SoftSWSET1 byte.
 */
using Connection;
using System.Collections;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class Setting_BPM
    {
        public int Height { get; set; }
        public Enum_HI_infPressure HI_infPressure { get; set; }

        internal byte SoftSWSET1
        {
            get
            {
                byte[] result = new byte[1];
                // Array position becomes bit number, least significant first: e.g. only SW_CBP and
                // kPa set give 8 + 64 = 72.
                BitArray bit = new BitArray(new bool[]
                { SW_hide, SW_SEL_silent, SW_AVG_no_include_first, SW_CBP, SW_AFib, SW_AMPM == Enum_AMPM.o12, SW_Kpa == Enum_PressureUnit.Kpa, SW_SkipRest, });
                bit.CopyTo(result, 0);
                return result[0];
            }
            set
            {
                // Uses the same bit order as the getter; bits 5 and 6 become enum value 1 when set
                // and 0 when clear.
                var bit = new BitArray(new byte[] { value });
                SW_hide = bit[0];
                SW_SEL_silent = bit[1];
                SW_AVG_no_include_first = bit[2];
                SW_CBP = bit[3];
                SW_AFib = bit[4];
                SW_AMPM = (Enum_AMPM)(bit[5] ? 1 : 0);
                SW_Kpa = (Enum_PressureUnit)(bit[6] ? 1 : 0);
                SW_SkipRest = bit[7];
            }
        }

        /// <summary>
        /// RestTime and IntervalTime are sent as two bytes each, and settingWrite_BPM limits them
        /// to 1–300 and 1–600.
        /// </summary>
        public int RestTime { get; set; }
        public int IntervalTime { get; set; }
        public int AutoMeasureNumber { get; set; }
        public bool SW_hide { get; set; }
        public bool SW_SEL_silent { get; set; }
        public bool SW_AVG_no_include_first { get; set; }
        public bool SW_CBP { get; set; }
        public bool SW_AFib { get; set; }
        public Enum_AMPM SW_AMPM { get; set; }
        public Enum_PressureUnit SW_Kpa { get; set; }
        public bool SW_SkipRest { get; set; }

        public override bool Equals(object obj)
        {
            // Null or any other type returns false.
            if (!(obj is Setting_BPM item))
            {
                return false;
            }
            // Compares the packed switch byte instead of each flag, together with the five other
            // fields, because SoftSWSET1 covers all eight switches.
            return item.AutoMeasureNumber.Equals(AutoMeasureNumber) && item.Height.Equals(Height) && item.HI_infPressure.Equals(HI_infPressure) && item.SoftSWSET1.Equals(SoftSWSET1) && item.RestTime.Equals(RestTime) && item.IntervalTime.Equals(IntervalTime);
        }
    }
}
