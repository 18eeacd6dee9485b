/*
 * Parses the device's version-and-settings reply into a device name, a version, and a block of
 * settings that starts at offset 48. It also serializes that block back for writing. Wait and rest
 * times arrive either as a small index into a table of seconds or as raw seconds. The form seen on
 * read is kept in With300SecSection, so ToArray writes the same form back. Clone also copies the
 * nested BPMSetting and Pro_Setting, so editing a clone leaves the original unchanged.
 */
using Connection;

using System;
using System.Linq;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class VersionAndSettings : ICloneable
    {
        public VersionAndSettings(byte[] bytes)
        {
            int offset = 2;

            // offset += 2 runs before each read, so the five two-byte characters start at 4, 6, 8,
            // 10 and 12. DeviceName starts as null, which string concatenation treats as empty.
            Enumerable.Range(0, 5).ToList().ForEach(x =>
            {
                this.DeviceName += ((char)GlobalFunction.TwoByte_ToASCII_As_HEX_To_Int(bytes,
                                                                           offset += 2)).ToString();
            });

            Version = (Enum.Version)GlobalFunction.TwoByte_ToASCII_As_HEX_To_Int(bytes, offset);

            offset = 48;  //0x30

            this.Max_SYSDiff = bytes[offset++];
            this.Max_DIADiff = bytes[offset++];

            // A wait byte below 15 marks the index form: 5 becomes 300 seconds, while a byte of 20
            // is kept as 20 seconds. The same flag decides how RestTime at offset 52 is read.
            this.With300SecSection = bytes[offset] < 15;
            this.WaitTime = this.With300SecSection ? IndexToTimeValue(bytes[offset++]) : bytes[offset++];

            // Byte 51 goes to BPMSetting and byte 53 to Pro_Setting, and SYS_Level1 comes from
            // byte 54.
            this.BPMSetting = new BPMSetting(bytes[offset++]);

            this.RestTime = this.With300SecSection ? IndexToTimeValue(bytes[offset++]) : bytes[offset++];
            this.Pro_Setting = new Pro_Setting(bytes[offset++]);

            this.SYS_Level1 = bytes[offset++];
        }

        public byte[] ToArray()
        {
            // Returns nine bytes: the seven settings in the order they were read from offsets 48
            // to 54, followed by 0x0a and 0x0d.
            return new byte[]
            {
                (byte) Max_SYSDiff,
                (byte) Max_DIADiff,
                this.With300SecSection ? TimeValueToIndex(WaitTime) : (byte) WaitTime,
                BPMSetting.ToByte(),
                this.With300SecSection ? TimeValueToIndex(RestTime) : (byte) RestTime,
                Pro_Setting.ToByte(),
                (byte) SYS_Level1,
                0x0a, 0x0d
            };
        }

        /// <summary>
        /// Indexes 0 and 6 to 14 map to 0 seconds.
        /// </summary>
        private int IndexToTimeValue(int index)
            => index switch
            {
                1 => 15,
                2 => 30,
                3 => 45,
                4 => 60,
                5 => 300,
                _ => 0
            };
        /// <summary>
        /// Any value outside the table, such as 20 seconds in index form, encodes as index 0.
        /// </summary>
        private byte TimeValueToIndex(int seconds)
            => seconds switch
            {
                15 => 1,
                30 => 2,
                45 => 3,
                60 => 4,
                300 => 5,
                _ => 0
            };

        public object Clone()
        {
            var ret = this.MemberwiseClone() as VersionAndSettings;

            ret.BPMSetting = (BPMSetting)this.BPMSetting.Clone();
            ret.Pro_Setting = (Pro_Setting)this.Pro_Setting.Clone();

            return ret;
        }

        bool With300SecSection { get; set; }
        /// <summary>
        /// The constructor leaves this false, and Write_VersionAndSettings rejects the object until
        /// code in this assembly sets it.
        /// </summary>
        public bool GetFromDevice { get; internal set; }

        public Enum.Version Version { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// 0x3e:最大壓力差 (收縮壓)
        /// </summary>
        public int Max_SYSDiff { get; set; }
        /// <summary>
        /// 0x3f:最大壓力差 (舒張壓)
        /// </summary>
        public int Max_DIADiff { get; set; }
        /// <summary>
        /// 0x40:穩壓等待時間(秒)
        /// </summary>
        public int WaitTime { get; set; }


        /// <summary>
        /// 0x41:主速度&打印機及壓力模式(1Bit)設定
        /// </summary>
        public BPMSetting BPMSetting { get; set; }

        /// <summary>
        /// 0x42:休息時間(秒)
        /// </summary>
        public int RestTime { get; set; }

        /// <summary>
        /// 0x43:附加上( RS-232.蜂鳴器)
        /// </summary>
        public Pro_Setting Pro_Setting { get; set; }

        /// <summary>
        /// 0x44:一級血壓值
        /// </summary>
        public int SYS_Level1 { get; set; }
    }
}
