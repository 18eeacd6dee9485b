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
        ABPM2=2
    }
}
