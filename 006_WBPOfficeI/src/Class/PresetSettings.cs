/*
 * Decodes a preset-settings reply made of consecutive bytes: the preset pressure, a skipped byte,
 * a flag byte, and then four single-byte values.
 */
using System;
using System.Linq;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class PresetSettings
    {
        public PresetSettings(byte[] bytes)
        {
            var offset = 0;
            this.PreSetPressure = bytes[offset++];
            // Byte 1 is skipped, so the flag byte is read from index 2.
            offset++;
            // The text is reversed so index 0 is the least significant bit. Padding to four digits
            // keeps indices 0 to 2 valid for small values, and the higher bits are never read.
            var bits =
                Convert.ToString(bytes[offset++], 2)
                       .PadLeft(4, '0')
                       .Reverse()
                       .ToArray();

            this.HideDataOnScreen = bits[0] == '1';
            this.PressureUnit = bits[1] == '1' ? PressureUnit.Kpa : PressureUnit.mmHg;
            this.Enable_AVG_ESH = bits[2] == '1';

            // Bytes 3 to 6 follow in order, so the array needs at least seven bytes.
            this.OldPreDeflateValue = bytes[offset++];
            this.L_OldPreDeflateValue = bytes[offset++];
            this.RoutineMeasureTimes = bytes[offset++];
            this.ABIMeasureTimes = bytes[offset++];
        }

        public int PreSetPressure { get; set; }
        public bool HideDataOnScreen { get; set; }
        public PressureUnit PressureUnit { get; set; }
        public bool Enable_AVG_ESH { get; set; }
        public int OldPreDeflateValue { get; set; }
        public int L_OldPreDeflateValue { get; set; }
        public int RoutineMeasureTimes { get; set; }
        public int ABIMeasureTimes { get; set; }
    }
}
