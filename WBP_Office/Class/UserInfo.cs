using System;

namespace WBP_Office.Class
{
    /// <summary>
    /// 代表使用者的資訊 (firmware and the activated options)
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 韌體版號
        /// </summary>
        public string FMVersion { get; set; }

        /// <summary>
        /// 韌體修改時間
        /// </summary>
        public DateTimeOffset FMDate { get; set; }

        /// <summary>
        /// BPM是否有CBP功能
        /// </summary>
        public bool CBP { get; set; }

        /// <summary>
        /// BPM是否有AF功能
        /// </summary>
        public bool Afib { get; set; }
    }
}
