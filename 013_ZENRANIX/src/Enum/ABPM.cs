using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// ABPM量測週期
    /// </summary>
    public enum ABPM
    {
        /// <summary>
        /// 週期1
        /// </summary>
        ABPM1=1,
        /// <summary>
        /// 週期2
        /// </summary>
        ABPM2=2,
        // The values below are chosen (the code fixes none): a record's ABPM flag gives ABPM or
        // NonABPM, and readings of the O3-I and home monitors are marked morning or evening.
        NonABPM = 0,
        ABPM = 3,
        ABPM_Morning = 4,
        ABPM_Evening = 5,
        Morning = ABPM_Morning,
        Evening = ABPM_Evening,
    }
}
