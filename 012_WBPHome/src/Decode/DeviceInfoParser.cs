using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WBP_Home.Class;
using Command = WBP_Home.Enum.Command;

namespace WBP_Home.Decode
{
    /// <summary>
    /// Decodes the information replies. Each reply starts with the ACK byte 0x06; the parsers are
    /// called on the bytes received so far and return false until the reply is complete and its
    /// checksum holds. Layouts are those of the O3-I monitor (ZENRANIX_I.Decode.DeviceInfoParser);
    /// text travels as ASCII hex digits, two per character.
    /// </summary>
    public static class DeviceInfoParser
    {
        /// <summary>
        /// 0x3E, 13 bytes: ACK, the five-character model as hex digits [1..10], ASCII checksum.
        /// </summary>
        public static bool ParseDeviceName(List<byte> data, out string version)
        {
            version = null;
            if (data.Count != 13 || data[0] != (byte)Command.ACK || !PrivateFunction.ChecksumOK(data, 1, 10))
                return false;
            version = HexText(data, 1, 10);
            return true;
        }

        /// <summary>
        /// 0x24, 33 bytes: ACK, the ID as 22 hex digits padded with "00", ",05.00\r\n", ASCII
        /// checksum.
        /// </summary>
        public static bool ParseID(List<byte> data, out string id)
        {
            id = null;
            if (data.Count != 33 || data[0] != (byte)Command.ACK || !PrivateFunction.ChecksumOK(data, 1, 30))
                return false;
            id = HexText(data, 1, 22);
            return true;
        }

        /// <summary>
        /// 0x26, 17 bytes: ACK, ASCII "MMddyy20HHmmss", ASCII checksum.
        /// </summary>
        public static bool ParseDeviceDateTime(List<byte> data, out DateTime dateTime)
        {
            dateTime = default;
            if (data.Count != 17 || data[0] != (byte)Command.ACK || !PrivateFunction.ChecksumOK(data, 1, 14))
                return false;
            var s = Encoding.ASCII.GetString(data.ToArray(), 1, 14);
            return DateTime.TryParseExact(s.Substring(6, 2) + s.Substring(4, 2) + s.Substring(0, 4) + s.Substring(8, 6),
                "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// 0xF8, 21 bytes: ACK and 20 ASCII bytes, NUL padding dropped.
        /// </summary>
        public static bool ParseDeviceSN(List<byte> data, out string sn)
        {
            sn = null;
            if (data.Count != 21 || data[0] != (byte)Command.ACK)
                return false;
            sn = Encoding.ASCII.GetString(data.ToArray(), 1, 20).TrimEnd('\0');
            return true;
        }

        /// <summary>
        /// 0xFA, 8 bytes: ACK, six ID bytes, block checksum; returned as 12 hex digits.
        /// </summary>
        public static bool ParseDeviceID(List<byte> data, out string id)
        {
            id = null;
            if (data.Count != 8 || data[0] != (byte)Command.ACK || !BlockChecksumOK(data))
                return false;
            id = string.Concat(data.Skip(1).Take(6).Select(x => x.ToString("X2")));
            return true;
        }

        /// <summary>
        /// 0xF0, 16 bytes as the O3-I monitor setting; AFIB for all modes is bit 0 of byte 2.
        /// </summary>
        public static bool ParseBPMSetting(List<byte> data, out BPMSetting setting)
        {
            setting = null;
            if (data.Count != 16 || data[0] != (byte)Command.ACK || !BlockChecksumOK(data))
                return false;
            setting = new BPMSetting();
            setting.Setting2.ALL_AFIBOn_Or_AFIBOff = (data[2] & 0x01) != 0;
            return true;
        }

        /// <summary>
        /// 0xF2, 5 bytes: ACK, flags (bit 0 Bluetooth, bit 2 HomeAUI), year offset, battery in
        /// tenths of a volt, block checksum.
        /// </summary>
        public static bool ParseBPMSetting2(List<byte> data, out BPMSetting2 setting)
        {
            setting = null;
            if (data.Count != 5 || data[0] != (byte)Command.ACK || !BlockChecksumOK(data))
                return false;
            setting = new BPMSetting2() { OffsetYear = data[2], Batteryf = data[3] / 10d };
            setting.Setting3.Bluetooth = (data[1] & 0x01) != 0;
            setting.Setting3.HomeAUI = (data[1] & 0x04) != 0;
            return true;
        }

        /// <summary>
        /// 0x51, 4 bytes: ACK, then what MeasurementSetting.ToArray writes.
        /// </summary>
        public static bool ParseMeasurementSetting(List<byte> data, out MeasurementSetting setting)
        {
            setting = null;
            if (data.Count != 4 || data[0] != (byte)Command.ACK || !BlockChecksumOK(data))
                return false;
            setting = new MeasurementSetting() { MeasureTimes = data[1], IntervalSeconds = data[2] };
            return true;
        }

        /// <summary>
        /// Hex-digit pairs to text; "00" pairs are dropped.
        /// </summary>
        private static string HexText(List<byte> data, int start, int length)
        {
            var sb = new StringBuilder();
            for (int i = start; i + 1 < start + length; i += 2)
            {
                var c = Convert.ToByte(Encoding.ASCII.GetString(new[] { data[i], data[i + 1] }), 16);
                if (c != 0)
                    sb.Append((char)c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The last byte is the sum of the bytes after the ACK mod 256.
        /// </summary>
        internal static bool BlockChecksumOK(List<byte> data)
        {
            int sum = 0;
            for (int i = 1; i < data.Count - 1; i++)
                sum += data[i];
            return (sum & 0xFF) == data[data.Count - 1];
        }
    }
}
