using Connection.Class;
using System;
using ZENRANIX.Enum;

namespace ZENRANIX.Class
{
    /// <summary>
    /// 代表使用者的資訊
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 使用者的ID
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// 韌體版號
        /// </summary>
        public string FMVersion { get; set; }

        /// <summary>
        /// 韌體修改時間
        /// </summary>
        public DateTimeOffset FMDate { get; set; }

        /// <summary>
        /// 可儲存的最大血壓數量
        /// </summary>
        public int MaxMemory { get; set; }

        /// <summary>
        /// BPM是否有CBP功能
        /// </summary>
        public bool CBP { get; set; }

        /// <summary>
        /// BPM是否有AF功能
        /// </summary>
        public bool Afib { get; set; }

        /// <summary>
        /// BPM是否有IHB功能
        /// </summary>
        public bool IHB { get; set; }

        /// <summary>
        /// BPM裡的電壓量
        /// </summary>
        public float BatteryVoltage { get; set; }

        /// <summary>
        /// Z3-M 或是不是Z3-M的協議差別
        /// </summary>
        public string ProtocolID { get; set; }

        /// <summary>
        /// Only NONE, IHB and PAD are named values of this byte enum.
        /// </summary>
        public arrhythmiaDisplay arrhythmiaDisplay { get; set; }
    }
}
