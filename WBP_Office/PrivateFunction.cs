using System;
using System.Collections.Generic;
using System.Linq;

namespace WBP_Office
{
    internal class PrivateFunction
    {
        /// <summary>
        /// 取累加和校验: the byte sum as two bytes, high first; e.g. sum 0x1234 gives {0x12, 0x34}.
        /// </summary>
        internal static Byte[] GetChecksum(IEnumerable<Byte> _byte)
        {
            int sum = _byte.Sum(x => x);
            return new Byte[] { (Byte)(sum / 256 % 256), (Byte)(sum % 256) };
        }

        /// <summary>
        /// 檢查checksum: the last two bytes, high first, equal the sum of all earlier bytes modulo
        /// 65536. Lists shorter than two bytes fail.
        /// </summary>
        internal static bool ChecksumOK(List<Byte> byteList)
        {
            var length = byteList.Count;
            if (length < 2)
            {
                return false;
            }
            var tempArray = new byte[length - 2];
            byteList.CopyTo(0, tempArray, 0, length - 2);
            return tempArray.Sum(x => x) % 65536 == (byteList[length - 2] * 256) + byteList[length - 1];
        }
    }
}
