/*
 * Packs and unpacks the upper four bits of one settings byte as four booleans. The lower four bits
 * are ignored on read and written as zero.
 */
using System;
using System.Linq;

namespace WBP_Office_I.Class
{
    public class Pro_Setting : ICloneable
    {
        public Pro_Setting(byte Byte)
        {
            var l_Bits =
                Convert.ToString(Byte, 2)
                       .PadLeft(8, '0')
                       .Reverse()
                       .ToArray();

            //因為弄反了，所以直接顛倒方便統一
            Enable_Beep = l_Bits[4] == '1';
            Enable_RS232 = l_Bits[5] == '1';
            FuzzyMode = l_Bits[6] == '1';
            // Bit 7 is inverted: a clear bit means true. For example, 0x30 decodes as beep on,
            // RS-232 on, fuzzy mode off and second beep on.
            Enable_Beep_2nd = l_Bits[7] == '0';
        }

        /// <summary>
        /// Mirrors the constructor bit for bit, writing 1 at bit 7 only when Enable_Beep_2nd is
        /// false.
        /// </summary>
        public byte ToByte()
        {
            return (byte)(
                0 |
                ((Enable_Beep ? 1 : 0) << 4) |
                ((Enable_RS232 ? 1 : 0) << 5) |
                ((FuzzyMode ? 1 : 0) << 6) |
                ((Enable_Beep_2nd ? 0 : 1) << 7));
        }

        public object Clone()
            => MemberwiseClone();

        //因為flags 與其他兩個相反，不想去修改 flags，這樣方便使用
        public bool Enable_Beep { get; set; }
        public bool Enable_RS232 { get; set; }
        public bool FuzzyMode { get; set; }
        public bool Enable_Beep_2nd { get; set; }
    }
}
