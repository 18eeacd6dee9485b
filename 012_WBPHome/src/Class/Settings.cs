namespace WBP_Home.Class
{
    /// <summary>
    /// Monitor setting (0xF0). Only the AFIB switch is decoded.
    /// </summary>
    public class BPMSetting
    {
        public class Flags2
        {
            public bool ALL_AFIBOn_Or_AFIBOff { get; set; }
        }

        public Flags2 Setting2 { get; set; } = new Flags2();
    }

    /// <summary>
    /// Setting 2 (0xF2): feature flags, the year offset the records are stored with, and the
    /// battery voltage.
    /// </summary>
    public class BPMSetting2
    {
        public class Flags3
        {
            /// <summary>Bit 0.</summary>
            public bool Bluetooth { get; set; }
            /// <summary>Bit 2.</summary>
            public bool HomeAUI { get; set; }
        }

        public Flags3 Setting3 { get; set; } = new Flags3();
        public int OffsetYear { get; set; }
        public double Batteryf { get; set; }
    }

    /// <summary>
    /// Measurements per session and the seconds between them (read 0x51, written with 0x50).
    /// </summary>
    public class MeasurementSetting
    {
        public int MeasureTimes { get; set; }
        public int IntervalSeconds { get; set; }

        /// <summary>
        /// The two values and their block checksum (their sum mod 256).
        /// </summary>
        public byte[] ToArray()
        {
            var times = (byte)MeasureTimes;
            var interval = (byte)IntervalSeconds;
            return new byte[] { times, interval, (byte)(times + interval) };
        }
    }
}
