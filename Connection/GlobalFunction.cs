using System;
using System.Collections;
using System.Collections.Generic;
using UsbHid.Simulation;

namespace Connection
{
    public static class GlobalFunction
    {
        /// <summary>Bit <paramref name="bitNumebr"/> of the byte, 0 being the least significant.</summary>
        public static bool GetBit(byte value, int bitNumebr)
        {
            return (value & (1 << bitNumebr)) != 0;
        }

        public static void SetBit(ref byte value, int bitNumebr, bool set)
        {
            if (set)
                value = (byte)(value | (1 << bitNumebr));
            else
                value = (byte)(value & ~(1 << bitNumebr));
        }

        /// <summary>Two ASCII characters at <paramref name="offset"/> read as a hex number: '4', '1' give 0x41.</summary>
        public static int TwoByte_ToASCII_As_HEX_To_Int(byte[] bytes, int offset)
        {
            return Convert.ToInt32(new string(new[] { (char)bytes[offset], (char)bytes[offset + 1] }), 16);
        }

        /// <summary>The bits as a number, index 0 being the most significant bit.</summary>
        public static int BitArrayToNumeral(BitArray bits)
        {
            int value = 0;
            for (int i = 0; i < bits.Length; i++)
                value = (value << 1) | (bits[i] ? 1 : 0);
            return value;
        }

        /// <summary>Index of the first occurrence of <paramref name="littlearray"/> in <paramref name="bigarray"/>, or -1.</summary>
        public static int SearchArrayByArray(byte[] bigarray, byte[] littlearray)
        {
            for (int i = 0; i + littlearray.Length <= bigarray.Length; i++)
            {
                int j = 0;
                while (j < littlearray.Length && bigarray[i + j] == littlearray[j])
                    j++;
                if (j == littlearray.Length)
                    return i;
            }
            return -1;
        }

        /// <summary>Whether Bluetooth LE (the WinRT radio API) can be used here.</summary>
        public static bool WinRT_API_Support => SimulatedBleRadio.IsAvailable;

        /// <summary>Appends <paramref name="value"/> to the list under <paramref name="key"/>, starting the list when the key is new.</summary>
        public static void Add(this Dictionary<string, List<string>> dictionary, string key, string value)
        {
            if (dictionary.TryGetValue(key, out var list)) list.Add(value); else dictionary.Add(key, new List<string> { value });
        }
    }
}
