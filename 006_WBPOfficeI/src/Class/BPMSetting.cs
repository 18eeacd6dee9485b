/*
 * Packs and unpacks one device settings byte in which every bit is a flag. Bit 0 selects the
 * pressure unit and bit 6 the device version; the other six bits are booleans. The constructor
 * decodes the byte and ToByte rebuilds it using the same bit positions, so a read-modify-write
 * keeps unchanged flags intact. Clone gives an independent copy, since every member is a value
 * type.
 */
using System;
using System.Linq;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class BPMSetting : ICloneable
    {
        public BPMSetting(byte Byte)
        {
            // The binary text is padded to eight digits and then reversed, so index 0 is the least
            // significant bit. For example, 0x05 becomes "10100000", which sets Kpa and
            // WithMAPcorrection.
            var l_Bits =
                Convert.ToString(Byte, 2)
                       .PadLeft(8, '0')
                       .Reverse()
                       .ToArray();

            PressureUnit = l_Bits[0] == '1' ? PressureUnit.Kpa : PressureUnit.mmHg;
            WithPrinter = l_Bits[1] == '1';
            WithMAPcorrection = l_Bits[2] == '1';
            SendOSC = l_Bits[3] == '1';
            Enable_AFIB = l_Bits[4] == '1';
            Enable_IAD = l_Bits[5] == '1';
            DeviceVersion = l_Bits[6] == '1' ? Enum_DeviceVersion.ABI : Enum_DeviceVersion.AFS;
            AutoTest = l_Bits[7] == '1';
        }

        public byte ToByte()
        {
            // Each flag is shifted back to the index the constructor read it from.
            // PressureUnit.Kpa and Enum_DeviceVersion.ABI both equal 1, so the enum casts fill
            // bits 0 and 6 directly.
            return (byte)(
                0 |
                (byte)PressureUnit |
                ((WithPrinter ? 1 : 0) << 1) |
                ((WithMAPcorrection ? 1 : 0) << 2) |
                ((SendOSC ? 1 : 0) << 3) |
                ((Enable_AFIB ? 1 : 0) << 4) |
                ((Enable_IAD ? 1 : 0) << 5) |
                ((int)DeviceVersion << 6) |
                ((AutoTest ? 1 : 0) << 7));
        }

        public object Clone()
            => MemberwiseClone();

        public PressureUnit PressureUnit { get; set; }
        public bool WithPrinter { get; set; }
        public bool WithMAPcorrection { get; set; }
        public bool SendOSC { get; set; }
        /// <summary>
        /// The member values equal bit 6 of the byte, so the constructor and ToByte convert
        /// directly.
        /// </summary>
        public enum Enum_DeviceVersion { AFS = 0, ABI = 1 }
        public Enum_DeviceVersion DeviceVersion { get; set; }
        public bool Enable_AFIB { get; set; }
        public bool Enable_IAD { get; set; }
        public bool AutoTest { get; set; }
    }
}
