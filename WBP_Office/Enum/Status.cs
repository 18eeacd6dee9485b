namespace WBP_Office.Enum
{
    /// <summary>
    /// 遠端量測狀態 (state in a RemoteStatus frame; the same values as the Office Vascular driver)
    /// </summary>
    public enum Status : byte
    {
        /// <summary>
        /// 開始量測
        /// </summary>
        Start_BP_measurement = 1,
        /// <summary>
        /// 倒數等待下一次量測
        /// </summary>
        Wait_countdown_for_next_measurement = 2,
        /// <summary>
        /// 按下IO鍵停止量測
        /// </summary>
        Manual_press_IO_to_stop_measurement = 3,
    }
}
