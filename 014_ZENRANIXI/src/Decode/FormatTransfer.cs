using System;
using System.Text;

namespace ZENRANIX_I.Decode
{
    /// <summary>
    /// Text conversions used by the decoders. Text such as the user ID or the model name travels
    /// as ASCII hex digits, two per character ("A1" is sent as '4','1','3','1').
    /// </summary>
    public static class FormatTransfer
    {
        /// <summary>
        /// One byte as two uppercase hex digits, e.g. 0x53 gives "53".
        /// </summary>
        public static string ByteToString(byte value)
        {
            return value.ToString("X2");
        }

        /// <summary>
        /// Reads the bytes as pairs of ASCII hex digits and returns the characters they spell;
        /// '0','0' gives "\0" and a trailing odd byte is ignored.
        /// </summary>
        public static string ByteToString(byte[] value)
        {
            var sb = new StringBuilder(value.Length / 2);
            for (int i = 0; i + 1 < value.Length; i += 2)
            {
                sb.Append((char)Convert.ToByte(Encoding.ASCII.GetString(value, i, 2), 16));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A hex byte text as eight binary digits, most significant bit first: "53" gives
        /// "01010011".
        /// </summary>
        public static string To8bit(string hex)
        {
            return Convert.ToString(Convert.ToInt32(hex, 16), 2).PadLeft(8, '0');
        }

        /// <summary>
        /// The text as ASCII hex digits, two per character: "A1" gives '4','1','3','1'.
        /// </summary>
        public static byte[] StringToByte(string value)
        {
            var sb = new StringBuilder(value.Length * 2);
            foreach (var c in Encoding.ASCII.GetBytes(value))
            {
                sb.Append(c.ToString("X2"));
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }
    }
}
