using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// 用於控制Map的運算格式
    /// </summary>
    public enum MapFormat : byte
    {
        /// <summary>
        /// 舒張壓加上脈壓的三分之一是格式
        /// </summary>
        oscillometric_MAP = 0x00,
        /// <summary>
        /// CSBP*2/3+CDIA*1/3
        /// </summary>
        Formula_MAP = 0x01,
    }
}
