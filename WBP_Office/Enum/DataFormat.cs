namespace WBP_Office.Enum
{
    /// <summary>
    /// 血壓波形的種類; the values are those of the program's wave resolutions, which the download
    /// service casts to directly.
    /// </summary>
    public enum DataFormat : byte
    {
        /// <summary>
        /// 沒有血壓波形資料
        /// </summary>
        No_CBP_Raw_Data = 0,
        /// <summary>
        /// 資料不齊的血管波形
        /// </summary>
        Low_resolution_CBP_data = 1,
        /// <summary>
        /// 只有血壓波形資料
        /// </summary>
        Full_CBP_raw_data = 2,
        /// <summary>
        /// 遠端量測時的脈波波形
        /// </summary>
        PVP = 5,
    }
}
