using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// 血壓波形的種類
    /// </summary>
    public enum DataFormat: byte
    {
        /// <summary>
        /// 沒有血壓波形資料
        /// </summary>
        No_CBP_Raw_Data = 0,
        /// <summary>
        /// 資料不齊的血管波形
        /// </summary>
        Low_resolution_CBP_data =1,
        /// <summary>
        /// 只有血壓波形資料
        /// </summary>
        Full_CBP_raw_data =3
    }
}
