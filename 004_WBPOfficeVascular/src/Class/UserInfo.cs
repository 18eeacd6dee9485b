/*
 * Holds a user ID with device details: firmware version and date, memory size, feature flags,
 * battery voltage, protocol ID and arrhythmia display mode.
 */
using System;
using WBP_Office_Vascular.Enum;

namespace WBP_Office_Vascular.Class
{
    public class UserInfo
    {
        public string UserID { get; set; }
        public string FMVersion { get; set; }
        public DateTimeOffset FMDate { get; set; }
        public int MaxMemory { get; set; }
        public bool PWV { get; set; }
        public bool ABI { get; set; }
        public bool CBP { get; set; }
        public bool Afib { get; set; }
        public float BatteryVoltage { get; set; }
        public string ProtocolID { get; set; }
        public Enum_arrhythmiaDisplay arrhythmiaDisplay { get; set; }
    }
}
