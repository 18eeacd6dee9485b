/*
 * Computes and checks the 16-bit additive checksum that closes every frame: the plain sum of the
 * preceding bytes, stored high byte first in the last two bytes.
 */
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENRANIX
{
    class PrivateFunction
    {
        /// <summary>
        /// 取累加和校验
        /// </summary>
        /// <param name="_byte">資料</param>
        /// <returns></returns>
       internal static Byte[] GetChecksum(Byte[] _byte)
        {
            //取得累加和校驗
            int sum = _byte.Sum(x => x);

            // Example: bytes 0x4D, 0x41, 0x00, 0x03 sum to 145, giving 0x00, 0x91.
            return new Byte[] { (Byte)(sum / 256), (Byte)(sum % 256) };
        }

        internal static Byte[] GetChecksum(List<Byte> _byte)
        {
            //取得累加和校驗
            int sum = _byte.Sum(x => x);

            return new Byte[] { (Byte)(sum / 256), (Byte)(sum % 256) };
        }

        /// <summary>
        /// 檢查checksum
        /// </summary>
        /// <param name="byteList">資料</param>
        /// <returns></returns>
        internal static bool ChecksumOK(List<Byte> byteList)
        {
            var length = byteList.Count();
            if (length < 2)
            {
                return false;
            }
            // A list shorter than two bytes fails; otherwise the sum of everything before the
            // trailer, taken mod 65536, must equal the big-endian trailer, e.g. a body sum of 300
            // needs 0x01, 0x2C.
            var tempArray = new byte[length - 2];

            byteList.CopyTo(0, tempArray, 0, length - 2);
            //取得累加和校驗
            return (tempArray.Sum(x => x) % 65536 == (((byteList[length - 2]) * 256) + byteList[length - 1]));
        }
    }
}
