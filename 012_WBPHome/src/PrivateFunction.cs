/*
 * Computes and checks checksums over byte sums. One form is an 8-bit sum written as two uppercase
 * ASCII hex characters; the other is a 16-bit sum stored as two raw trailing bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WBP_Home
{
    internal class PrivateFunction
    {
        internal static byte[] GetChecksum(List<byte> list)
        {
            return GetChecksum(list.ToArray());
        }

        internal static byte[] GetChecksum(byte[] byteList)
        {
            // Sum mod 256 as two hex characters, returned low digit first: a sum of 0x1A3 gives
            // "A3" and returns '3','A'.
            var cs = Convert.ToString(byteList.Sum(x => x) % (16 * 16), 16).ToUpper().PadLeft(2, '0');
            return new byte[] { (byte)cs[1], (byte)cs[0] };
        }

        internal static bool ChecksumOK(byte[] byteList, int start, int length)
        {
            // Expects the high hex digit at start+length and the low digit after it, which is the
            // reverse of GetChecksum's order. Both bytes must exist past the range.
            var CheckSum = Convert.ToString(byteList.Skip(start).Take(length).Sum(x => x) % (16 * 16), 16).ToUpper().PadLeft(2, '0').ToCharArray();
            return CheckSum[0] == byteList[start + length] && CheckSum[1] == byteList[start + length + 1];
        }
        internal static bool ChecksumOK(List<byte> byteList, int start, int length)
        {
            return ChecksumOK(byteList.ToArray(), start, length);
        }

        /// <summary>
        /// //Chk Sum for TalleTixHome
        /// </summary>
        /// <param name="byteList"></param>
        /// <returns></returns>
        internal static bool ChecksumOK(List<byte> byteList)
        {
            var TotalLenth = byteList.Count();
            if (TotalLenth < 2)
                return false;
            var Payload = new byte[TotalLenth - 2];
            byteList.CopyTo(0, Payload, 0, TotalLenth - 2);
            var Sum = Payload.Sum(x => x);
            // The last two bytes are the big-endian sum mod 65536 of all earlier bytes. For
            // example, payload 0x01,0xFF sums to 0x100 and needs the trailer 0x01,0x00.
            var CheckSumByte = byteList[TotalLenth - 2] * 256 + byteList[TotalLenth - 1];
            return Sum % (256 * 256) == CheckSumByte;
        }
    }
}
