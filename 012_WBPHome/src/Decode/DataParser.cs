using System;
using System.Collections.Generic;
using System.Linq;
using WBP_Home.Class;
using Command = WBP_Home.Enum.Command;

namespace WBP_Home.Decode
{
    /// <summary>
    /// Decodes the record reads. Replies start with the ACK byte 0x06; the parsers are called on
    /// the bytes received so far and return false until the reply is complete and its checksum
    /// holds. A 7-byte record is systole, diastole, pulse and four packed date bytes (as in the
    /// O3-I records): year = bit 7 of byte 4 then the high nibble of byte 1, plus the year offset;
    /// month = low nibble of byte 1; day = top five bits of byte 2; hour = low three bits of byte
    /// 2 then top two of byte 3; minute = low six bits of byte 3; bit 0 of byte 4 marks AFIB.
    /// The 8-byte record adds MAP.
    /// </summary>
    public static class DataParser
    {
        /// <summary>
        /// 0x28: ACK, count byte [1] (dated records plus one), five header bytes, full flag [7]
        /// (1 means 250 dated records), the dated 7-byte records from [8], the undated latest
        /// reading, block checksum. 120 records give 8 + 119 * 7 + 7 + 1 bytes.
        /// </summary>
        public static bool ParseUsuData(List<byte> data, out List<Class.Data> datas, int offsetYear)
        {
            datas = null;
            if (data.Count < 9 || data[0] != (byte)Command.ACK)
                return false;
            int dataNum = data[7] == 1 ? 250 : data[1] - 1;
            if (dataNum < 0 || data.Count != 8 + 7 * dataNum + 7 + 1 || !DeviceInfoParser.BlockChecksumOK(data))
                return false;
            datas = new List<Class.Data>(dataNum + 1);
            for (int i = 0; i < dataNum; i++)
                datas.Add(Record(data, 8 + 7 * i, offsetYear, false));
            var last = Record(data, 8 + 7 * dataNum, offsetYear, false);
            last.MeasureDateTime = null;
            datas.Add(last);
            return true;
        }

        /// <summary>
        /// 0x29, 422 bytes: ACK, 56 dated 7-byte slots, the average, morning and evening summaries
        /// and one reserved block, block checksum. Slots with systole 0 are unmeasured and skipped.
        /// </summary>
        public static bool ParseDiagData(List<byte> data, out List<Class.Data> datas, int offsetYear)
        {
            datas = null;
            if (data.Count != 422 || data[0] != (byte)Command.ACK || !DeviceInfoParser.BlockChecksumOK(data))
                return false;
            datas = Enumerable.Range(0, 56).Where(i => data[1 + 7 * i] != 0)
                .Select(i => Record(data, 1 + 7 * i, offsetYear, false)).ToList();
            return true;
        }

        /// <summary>
        /// 0x32: ACK, two header bytes, record count [3], 24 header bytes, then 17-byte records
        /// (four packed date bytes, number of measurements, three measurements of systole,
        /// diastole, pulse and MAP), then a 16-bit big-endian sum of the bytes after the ACK.
        /// 4 records give 4 * 17 + 30 bytes. The record's values are the mean of its measurements.
        /// </summary>
        public static bool ParseUsuDataWithEachMeasurements(List<byte> data, out UsualDataWithEachMeasurements result, int offsetYear)
        {
            result = null;
            if (data.Count < 4 || data[0] != (byte)Command.ACK || data.Count != data[3] * 17 + 30 || !PrivateFunction.ChecksumOK(data.Skip(1).ToList()))
                return false;
            result = new UsualDataWithEachMeasurements() { MData = new List<AvgData>() };
            for (int i = 0; i < data[3]; i++)
            {
                int at = 28 + 17 * i;
                var item = new AvgData() { MeasureDateTime = PackedDate(data, at, offsetYear), Arr = Arr(data[at + 3]) };
                for (int m = 0; m < Math.Min((int)data[at + 4], 3); m++)
                {
                    int v = at + 5 + 4 * m;
                    item.Measurements.Add(new Class.Data() { Systole = data[v], Diastole = data[v + 1], Pulse = data[v + 2], MAP = data[v + 3], MeasureDateTime = item.MeasureDateTime });
                }
                if (item.Measurements.Count > 0)
                {
                    item.Systole = (int)Math.Round(item.Measurements.Average(x => x.Systole));
                    item.Diastole = (int)Math.Round(item.Measurements.Average(x => x.Diastole));
                    item.Pulse = (int)Math.Round(item.Measurements.Average(x => x.Pulse));
                    item.MAP = (int)Math.Round(item.Measurements.Average(x => x.MAP));
                }
                result.MData.Add(item);
            }
            return true;
        }

        /// <summary>
        /// 0x49, 11 bytes: ACK, one 8-byte record, 16-bit big-endian sum of the record.
        /// </summary>
        public static bool ParseSingleMemoryData(List<byte> data, out Class.Data result, int offsetYear)
        {
            result = null;
            if (data.Count != 11 || data[0] != (byte)Command.ACK || !PrivateFunction.ChecksumOK(data.Skip(1).ToList()))
                return false;
            result = Record(data, 1, offsetYear, true);
            return true;
        }

        /// <summary>
        /// 0x48, 4 bytes: ACK, number of stored records (big-endian), block checksum.
        /// </summary>
        public static bool ParseMemoryIndex(List<byte> data, out int index)
        {
            return TwoByteCount(data, out index);
        }

        /// <summary>
        /// 0xFC, 4 bytes: ACK, measurements made (big-endian), block checksum.
        /// </summary>
        public static bool ParseMeasuretimes(List<byte> data, out int times)
        {
            return TwoByteCount(data, out times);
        }

        private static bool TwoByteCount(List<byte> data, out int value)
        {
            value = 0;
            if (data.Count != 4 || data[0] != (byte)Command.ACK || !DeviceInfoParser.BlockChecksumOK(data))
                return false;
            value = data[1] * 256 + data[2];
            return true;
        }

        private static Class.Data Record(List<byte> data, int at, int offsetYear, bool withMAP)
        {
            return new Class.Data()
            {
                Systole = data[at],
                Diastole = data[at + 1],
                Pulse = data[at + 2],
                MeasureDateTime = PackedDate(data, at + 3, offsetYear),
                Arr = Arr(data[at + 6]),
                MAP = withMAP ? data[at + 7] : 0,
            };
        }

        private static ArrhythmiaEnum Arr(byte flags) => (flags & 0x01) != 0 ? ArrhythmiaEnum.AFIB : ArrhythmiaEnum.noArr;

        /// <summary>
        /// The four packed date bytes from at; null when they hold no valid date (month and day 0 = none).
        /// </summary>
        private static DateTime? PackedDate(List<byte> data, int at, int offsetYear)
        {
            byte b1 = data[at], b2 = data[at + 1], b3 = data[at + 2], b4 = data[at + 3];
            int year = ((b4 >> 7) << 4) | (b1 >> 4);
            int month = b1 & 0x0F;
            int day = b2 >> 3;
            int hour = ((b2 & 0x07) << 2) | (b3 >> 6);
            int minute = b3 & 0x3F;
            if (month == 0 || month > 12 || day == 0 || hour > 23
                || day > DateTime.DaysInMonth(2000 + year + offsetYear, month))
                return null;
            return new DateTime(2000 + year + offsetYear, month, day, hour, minute, 0);
        }
    }
}
