/*
 * Holds what the device reports about its user and firmware: protocol ID, firmware date and
 * version, memory size, user ID, battery voltage and an option byte. Class_Option turns that byte
 * into six flags and back. Its constructor and ToByte use the same bit numbers, 0 to 5, for each
 * flag, so decoding and re-encoding keep those six bits in place.
 */
using Connection;

using System;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class UserInfo
    {
        public string Protocol_ID { get; set; }
        /// <summary>
        /// The firmware date, version and memory size have internal setters, so only this assembly
        /// can fill them.
        /// </summary>
        public DateTime FMDate { get; internal set; }
        public string FMVersion { get; internal set; }
        public int MaxMemory { get; internal set; }
        public string UserID { get; set; }
        public double BatteryVoltage { get; set; }
        public Class_Option Option { get; set; }

        public class Class_Option
        {
            public Class_Option(byte Byte)
            {
                this.DeviceID = GlobalFunction.GetBit(Byte, bitNumebr: 0);
                this.Afib = GlobalFunction.GetBit(Byte, bitNumebr: 1);
                this.AFS = GlobalFunction.GetBit(Byte, bitNumebr: 2);
                this.ABI = GlobalFunction.GetBit(Byte, bitNumebr: 3);
                this.ABI_Wave = GlobalFunction.GetBit(Byte, bitNumebr: 4);
                this.AVGD1 = GlobalFunction.GetBit(Byte, bitNumebr: 5);
            }
            public byte ToByte()
            {
                // Starts from zero, and SetBit is only asked for bit numbers 0 to 5.
                byte ret = 0;

                GlobalFunction.SetBit(ref ret, bitNumebr: 0, DeviceID);
                GlobalFunction.SetBit(ref ret, bitNumebr: 1, Afib);
                GlobalFunction.SetBit(ref ret, bitNumebr: 2, AFS);
                GlobalFunction.SetBit(ref ret, bitNumebr: 3, ABI);
                GlobalFunction.SetBit(ref ret, bitNumebr: 4, ABI_Wave);
                GlobalFunction.SetBit(ref ret, bitNumebr: 5, AVGD1);

                return ret;
            }
            public bool AVGD1 { get; set; }
            public bool ABI { get; set; }
            public bool ABI_Wave { get; set; }
            public bool AFS { get; set; }
            public bool Afib { get; set; }
            public bool DeviceID { get; set; }
        }
    }
}
