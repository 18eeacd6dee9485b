/*
 * Builds and checks the two-byte frame checksum, and finds one byte sequence inside another by
 * searching their hex text. Both GetChecksum overloads add up every byte and return the total as a
 * high byte followed by a low byte. ChecksumOK adds up all bytes except the last two, takes that
 * sum modulo 65536, and compares it with the last two bytes read big-endian. SearchArrayByArray
 * turns both arrays into comma-separated hex so that a string search can find the sequence.
 */
namespace WBP_Office_Vascular
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal class PrivateFunction
    {

        internal static byte[] GetChecksum(byte[] _byte)
        {
            int checkSum = _byte.Sum(x => x);
            // Bytes that sum to 291 give { 0x01, 0x23 }.
            return new byte[] { (byte)(checkSum / 256), (byte)(checkSum % 256) };
        }

        internal static byte[] GetChecksum(List<byte> _byte)
        {
            int checkSum = _byte.Sum(x => x);
            return new byte[] { (byte)(checkSum / 256), (byte)(checkSum % 256) };
        }

        internal static bool ChecksumOK(List<byte> byteList)
        {
            int Count = byteList.Count();
            // A list shorter than two bytes has no checksum to compare, so it fails.
            if (Count < 2)
            { return false; }

            byte[] thisByte = new byte[Count - 2];
            byteList.CopyTo(0, thisByte, 0, Count - 2);
            return thisByte.Sum(x => x) % 65536 == byteList[Count - 2] * 256 + byteList[Count - 1];
        }

        internal static string ByteToHexString(byte[] p, string Delimiter)
        {
            StringBuilder returnString = new StringBuilder(p == null ? 0 : p.Length * 3);
            if (p != null)
            {
                for (int i = 0; i < p.Length; i++)
                {
                    returnString.Append(p[i].ToString("X2").PadLeft(2, '0'));
                    if (i != (p.Length - 1))
                    { returnString.Append(Delimiter); }
                }
            }
            return returnString.ToString();
        }

        internal static int SearchArrayByArray(byte[] bigarray, byte[] littlearray, int startIndex = 0)
        {
            string bigstring = ByteToHexString(bigarray, ",");
            string littlestring = ByteToHexString(littlearray, ",");
            int result = bigstring.IndexOf(littlestring, startIndex);
            // Each byte takes three characters ("XX,"), so dividing the character index by three
            // gives the byte index: a match at character 9 is byte 3. A result of -1 (not found)
            // or 0 passes through unchanged. startIndex counts characters, not bytes.
            return result > 0 ? result / 3 : result;
        }

    }
}
