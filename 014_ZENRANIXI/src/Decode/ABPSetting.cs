/*
 * Holds settings for the day and night periods as strings, plus a few flags and a battery value.
 * Only DayPeriod and NightPeriod check what they are given.
 */
using System;

namespace ZENRANIX_I.Decode
{
    public class ABPSetting
    {
        public string DayInterval { get; set; }
        public string NightInterval { get; set; }
        private string dayPeriod;
        private string nightPeriod;
        public string MemorySetOfMemo { get; set; }
        /// <summary>
        /// The setter parses the string with Convert.ToInt16 and stores "0" when the value is
        /// outside 0 to 23. For example, "24" and "-1" both become "0", and "7" is kept. A null
        /// string parses as 0, so null is stored as is. Text that is not a number throws.
        /// </summary>
        public string DayPeriod {
            get => dayPeriod;
            set {
                if (Convert.ToInt16(value) > 23 || Convert.ToInt16(value) < 0)
                {
                    dayPeriod = "0";
                }
                else
                {
                    dayPeriod = value;
                }
            }
        }

        /// <summary>
        /// Checked the same way as DayPeriod.
        /// </summary>
        public string NightPeriod {
            get => nightPeriod;
            set {
                if (Convert.ToInt16(value) > 23 || Convert.ToInt16(value) < 0)
                {
                    nightPeriod = "0";
                }
                else
                {
                    nightPeriod = value;
                }
            }
        }
        public string Hi_infPressure { get; set; }
        public bool HideABPMData { get; set; }
        public bool Silent { get; set; }
        public float Batteryf { get; set; }
    }
}
