using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// 量心律不整顯示式
    /// </summary>
    public enum arrhythmiaDisplay: byte
    {
        /// <summary>
        /// 控制行為
        /// </summary>
        NONE = 0,
        /// <summary>
        /// 控制顯示
        /// </summary>
        IHB = 1,
        /// <summary>
        /// 量測行為
        /// </summary>
        PAD = 2
    }
}
