using System;

namespace ZENRANIX.Enum
{
    /// <summary>
    /// 指令集合
    /// </summary>
    public enum Command: byte
    {
        /// <summary>
        /// 讀取整批血壓資料
        /// </summary>
        dataReadALL = 0x00,
        /// <summary>
        /// 讀取單一血壓資料
        /// </summary>
        dataRead = 0x01,
        /// <summary>
        /// 清除BPM資料
        /// </summary>
        dataClear = 0x03,
        /// <summary>
        /// 關閉藍牙
        /// </summary>
        bluetoothDisconnect = 0x04,
        /// <summary>
        /// 讀取BPM ID 跟韌體資訊
        /// </summary>
        userInfoRead = 0x05,
        /// <summary>
        /// 寫入BPM ID
        /// </summary>
        userIDWrite = 0x06,
        /// <summary>
        /// 讀取ABPM週期的設定
        /// </summary>
        settingRead_ABPM = 0x07,
        /// <summary>
        /// 寫入ABPM週期的設定
        /// </summary>
        settingWrite_ABPM = 0x08,
        /// <summary>
        /// 寫入BPM的DeviceID
        /// </summary>
        deviceIDWrite = 0x0A,
        /// <summary>
        /// 讀取BPM的DeviceID
        /// </summary>
        deviceIDRead = 0x0B,
        /// <summary>
        /// 讀取BPM的目前時間設定
        /// </summary>
        timeRead = 0x0C,
        /// <summary>
        /// 寫入BPM的目前時間設定
        /// </summary>
        timeWrite = 0x0D,
        /// <summary>
        /// 讀取BPM的功能開關設定
        /// </summary>
        settingRead_BPM_Function = 0x10,
        /// <summary>
        /// 設定BPM的功能開關設定
        /// </summary>
        settingWrite_BPM_Function = 0x11,
        /// <summary>
        /// 寫入BPM的名稱
        /// </summary>
        bluetoothnameWrite = 0x12,
        /// <summary>
        /// 讀取BPM的名稱
        /// </summary>
        bluetoothnameRead = 0x13,
        /// <summary>
        /// BPM解密
        /// </summary>
        deviceDecrypt = 0x21,
        /// <summary>
        /// BPM指令出錯
        /// </summary>
        NACK = 0x91,

        /// <summary>
        /// 讀取BPM的序號
        /// </summary>
        deviceSNRead = 0x0f,

        /// <summary>
        /// 寫入BPM的設定(此設定只有量產測試時才會使用，一般使用者不會使用此功能)
        /// </summary>
        deviceSNWrite = 0x1f,

        /// <summary>
        /// 讀取五時段的設定
        /// </summary>
        settingRead_FiveSchedule = 0x14,

        /// <summary>
        /// 寫入五時段的設定
        /// </summary>
        settingWrite_FiveSchedule = 0x15,

        /// <summary>
        /// 寫入Map的運算格式
        /// </summary>
        settingWrite_Map_Format = 0x23,

        /// <summary>
        /// 讀取Map的運算格式
        /// </summary>
        settingRead_Map_Format = 0x22
    }
}
