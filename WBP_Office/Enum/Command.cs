namespace WBP_Office.Enum
{
    /// <summary>
    /// 指令集合 (4D frames; requests as in the Office Vascular and O3 drivers, the two remote
    /// measurement events are sent by the device on its own)
    /// </summary>
    public enum Command : byte
    {
        /// <summary>
        /// 讀取整批血壓資料
        /// </summary>
        dataReadALL = 0x00,
        /// <summary>
        /// 讀取單一血壓波形 (also sent by the device after a remote measurement with a wave)
        /// </summary>
        dataRead = 0x01,
        /// <summary>
        /// 清除BPM資料
        /// </summary>
        dataClear = 0x03,
        /// <summary>
        /// 讀取BPM ID 跟韌體資訊
        /// </summary>
        userInfoRead = 0x05,
        /// <summary>
        /// 功能設定讀取
        /// </summary>
        settingRead_BPM = 0x07,
        /// <summary>
        /// 功能設定寫入
        /// </summary>
        settingWrite_BPM = 0x08,
        /// <summary>
        /// 讀取BPM的DeviceID
        /// </summary>
        deviceIDRead = 0x0B,
        /// <summary>
        /// 寫入BPM的目前時間設定
        /// </summary>
        timeWrite = 0x0D,
        /// <summary>
        /// 讀取BPM的序號
        /// </summary>
        deviceSNRead = 0x0F,
        /// <summary>
        /// BPM解密
        /// </summary>
        deviceDecrypt = 0x21,
        /// <summary>
        /// 量測開始
        /// </summary>
        StartRemoteMeasurement = 0x25,
        /// <summary>
        /// 量測終止
        /// </summary>
        StopRemoteMeasurement = 0x26,
        /// <summary>
        /// 量測狀態 (device event)
        /// </summary>
        RemoteStatus = 0x27,
        /// <summary>
        /// 量測結果 (device event)
        /// </summary>
        MeasurementResults = 0x28,
        /// <summary>
        /// BPM指令出錯
        /// </summary>
        NACK = 0x91,
    }
}
