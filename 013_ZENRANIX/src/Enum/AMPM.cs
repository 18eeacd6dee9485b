using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// 用於控制血壓計與AM/PM界面的顯示及時間參數的計算方式
    /// </summary>
    public enum AMPM: byte
    {
        /// <summary>
        /// 手動24小時
        /// </summary>
        o24 = 0,
        /// <summary>
        /// 手動12小時AM/PM
        /// </summary>
        o12=1
    }
}
