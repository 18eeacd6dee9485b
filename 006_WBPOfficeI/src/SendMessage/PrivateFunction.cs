using System.Collections.Generic;
using System.Linq;

namespace WBP_Office_I.SendMessage
{
    internal static class PrivateFunction
    {
        /// <summary>
        /// Sum of all bytes mod 65536, high byte first: 4D FF 00 03 05 01 gives 00 54.
        /// </summary>
        internal static byte[] GetChecksum_V2(IEnumerable<byte> bytes)
        {
            int sum = bytes.Sum(x => x);
            return new byte[] { (byte)((sum >> 8) & 0xFF), (byte)(sum & 0xFF) };
        }
    }
}
