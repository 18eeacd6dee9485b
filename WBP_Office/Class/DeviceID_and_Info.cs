/*
 * Carries the device ID a deviceIDRead reply yields: 12 uppercase hex characters.
 */
namespace WBP_Office.Class
{
    public class DeviceID_and_Info
    {
        /// <summary>
        /// BPM的DeviceID
        /// </summary>
        public string ID { get; set; }
    }
}
