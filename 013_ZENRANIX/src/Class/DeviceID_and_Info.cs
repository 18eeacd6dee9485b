using ZENRANIX.Enum;
namespace ZENRANIX.Class
{
    /// <summary>
    /// ErrorCount always starts with six zeroed entries.
    /// </summary>
    public class DeviceID_and_Info
    {
        /// <summary>
        /// BPM的DeviceID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// BPM的通訊方式
        /// </summary>
        public ConnectType ConnectType { get; set; }

        /// <summary>
        /// BPM總量測次數
        /// </summary>
        public int Mea_times { get; set; }

        /// <summary>
        /// 錯誤統計
        /// </summary>
        public int[] ErrorCount { get; set; } = new int[6];
    }
}
