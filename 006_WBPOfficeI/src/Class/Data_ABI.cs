/*
 * Parses an ABI oscillation reply, starting at a given offset, into two parallel sample lists: one
 * for the hand and one for the leg.
 */
using System.Collections.Generic;
using System.Linq;

using WBP_Office_I.Enum;

namespace WBP_Office_I.Class
{
    public class Data_ABI
    {
        public Data_ABI(byte[] byteList, int start)
        {
            byteList = byteList.Skip(start).ToArray();

            SampleRate = byteList[2]; //取樣率
            TotalSampleTime = byteList[3]; //總時間

            // Each sample takes four bytes: a big-endian 16-bit value for the hand, then one for
            // the leg. For example, rate 100 and time 10 give 4000 bytes, read from index 4, and
            // 1000 samples per list. A shorter array throws IndexOutOfRangeException.
            var LineLength = SampleRate * TotalSampleTime * 4;

            for (int i = 0; i < LineLength; i += 4)
            {
                Hand.Add(byteList[4 + i] * 256 + byteList[4 + i + 1]);
                Leg.Add(byteList[4 + i + 2] * 256 + byteList[4 + i + 3]);
            }
        }

        public Data_ABI(List<byte> vs, int start) : this(vs.ToArray(), start)
        {
        }

        public int SampleRate { get; set; }
        public int TotalSampleTime { get; set; }
        public List<int> Hand { get; set; } = new List<int>();
        public List<int> Leg { get; set; } = new List<int>();
    }
}
