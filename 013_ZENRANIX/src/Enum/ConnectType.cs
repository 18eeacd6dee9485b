using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// BPM的通訊類型
    /// </summary>
    public enum ConnectType: byte
    {
        /// <summary>
        /// 只能透過USB連線
        /// </summary>
        USBOnly=0x55,
        /// <summary>
        /// USB跟藍牙都支援
        /// </summary>
        BothOfUSBAndBT=0x42
    }
}
