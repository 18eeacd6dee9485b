using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// Values 0x11 to 0x13 are separate codes, and AFIB_AND_CBP equals AFIB | CBP. NACK shares the
    /// value 0x91 with Command.NACK.
    /// </summary>
    public enum Decrypt: int
    {
        /// <summary>
        /// 允許量心律不整
        /// </summary>
        AFIB=0x11,
        /// <summary>
        /// 允許量血壓波形
        /// </summary>
        CBP=0x12,
        /// <summary>
        /// 允許量心律不整及血壓波形
        /// </summary>
        AFIB_AND_CBP=0x13,
        /// <summary>
        /// 解密失敗
        /// </summary>
        NACK=0x91
    }
}
