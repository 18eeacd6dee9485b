/*
 * Holds one measurement record: left and right pressures, their averages, heart rate, ABI and a
 * per-side error code. It also holds a packed index value that SetIndex splits into mode, side,
 * AFIB, PAD and measurement time. Base_Data carries the fields shared by both record shapes. Data
 * adds MAP values, and DataWithFormulaMap adds OPP and FMAP values instead.
 */
using System;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public abstract class Base_Data
    {
        public void SetIndex(int dec)
        {
            // The text is not reversed, so character 0 is the most significant bit. For example,
            // 155 gives "10011011": Mode "10" is Routine, Side "01" is Right, AFIB is "1", PAD is
            // "0" and MeasurementTime "11" is 3.
            var l_Bits =
                Convert.ToString(dec, 2)
                       .PadLeft(8, '0');

            MeasurementTime = Convert.ToInt32(l_Bits.Substring(6, 2), 2);
            PAD = l_Bits.Substring(5, 1) == "1";
            AFIB = l_Bits.Substring(4, 1) == "1";
            Side = (Side)Convert.ToInt32(l_Bits.Substring(2, 2), 2);
            Mode = (Mode)Convert.ToInt32(l_Bits.Substring(0, 2), 2);
        }

        public Mode Mode { get; set; }
        public Side Side { get; set; }
        public bool AFIB { get; set; }
        /// <summary>
        /// PAD
        /// </summary>
        public bool PAD { get; set; }
        public int MeasurementTime { get; set; }

        public int HR { get; set; }

        public double ABI { get; set; }

        /// <summary>
        /// These error codes are public fields rather than properties, one per side, and they
        /// default to Error.NULL.
        /// </summary>
        public Enum.Error L_Error;
        public Enum.Error R_Error;

        public int L_SYS { get; set; }
        public int L_DIA { get; set; }
        public int L_PP { get; set; }
        public int R_SYS { get; set; }
        public int R_DIA { get; set; }
        public int R_PP { get; set; }

        public int AVG_L_SYS { get; set; }
        public int AVG_L_DIA { get; set; }
        public int AVG_L_PP { get; set; }
        public int AVG_R_SYS { get; set; }
        public int AVG_R_DIA { get; set; }
        public int AVG_R_PP { get; set; }

        public int AVG_HR { get; set; }

        public int AVG_ABI_H { get; set; }

        public int AVG_ABI_L { get; set; }

        public int AVG_INDEX { get; set; }
        public RecommendedArm RecommendedArm { get; set; }
    }

    public class Data : Base_Data
    {
        public int L_MAP { get; set; }
        public int R_MAP { get; set; }
        public int AVG_L_MAP { get; set; }
        public int AVG_R_MAP { get; set; }

    }

    /// <summary>
    /// Shares all of Base_Data but carries OPP and FMAP pairs for each side in place of the MAP
    /// values that Data has.
    /// </summary>
    public class DataWithFormulaMap : Base_Data
    {
        public int L_OPP { get; set; }
        public int L_FMAP { get; set; }
        public int AVG_L_OPP { get; set; }
        public int AVG_L_FMAP { get; set; }
        public int R_OPP { get; set; }
        public int R_FMAP { get; set; }
        public int AVG_R_OPP { get; set; }
        public int AVG_R_FMAP { get; set; }

    }
}
