using System;
using System.Linq;
using System.Text;

namespace ZENRANIX_I.Decode
{
    /// <summary>
    /// Decodes the replies to the setting and information requests. Every reply starts with the
    /// ACK byte 0x06, which no checksum covers. Text travels as ASCII hex digits (see
    /// FormatTransfer); a "block checksum" is the last byte, the sum of the bytes after the ACK
    /// mod 256; an "ASCII checksum" is that sum as two uppercase hex digits, high digit first.
    /// </summary>
    public static class DeviceInfoParser
    {
        /// <summary>
        /// Model name (0x3E), 13 bytes: ACK, the five-character model as hex digits [1..10], ASCII
        /// checksum [11..12]. "WH023" is sent as "5748303233".
        /// </summary>
        public static bool ParseDeviceName(byte[] data, out string version)
        {
            version = null;
            if (data.Length != 13 || data[0] != 0x06 || !AsciiChecksumOK(data))
                return false;
            version = FormatTransfer.ByteToString(data.Skip(1).Take(10).ToArray());
            return true;
        }

        /// <summary>
        /// User ID (0x24), 33 bytes: ACK, the ID as 22 hex digits [1..22] padded with "00" pairs,
        /// the marker ",05.00\r\n" [23..30], ASCII checksum [31..32].
        /// </summary>
        public static bool ParseDeviceID(byte[] data, out string id)
        {
            id = null;
            if (data.Length != 33 || data[0] != 0x06 || !AsciiChecksumOK(data))
                return false;
            var sb = new StringBuilder();
            for (int k = 1; k < 23; k += 2)
            {
                var c = FormatTransfer.ByteToString(new byte[] { data[k], data[k + 1] });
                if (c != "\0" && !string.IsNullOrWhiteSpace(c))
                    sb.Append(c);
            }
            id = sb.ToString();
            return true;
        }

        /// <summary>
        /// Device clock (0x26), 17 bytes: ACK, ASCII "MMddyy20HHmmss" [1..14] (the same order the
        /// clock is written in), ASCII checksum [15..16]. Returned as "yyyy-M-d HH:mm:ss".
        /// </summary>
        public static bool ParseDeviceDateTime(byte[] data, out string time)
        {
            time = null;
            if (data.Length != 17 || data[0] != 0x06 || !AsciiChecksumOK(data))
                return false;
            var s = Encoding.ASCII.GetString(data, 1, 14);
            int Num(int start) => int.Parse(s.Substring(start, 2));
            time = string.Format("{0}{1:00}-{2}-{3} {4:00}:{5:00}:{6:00}",
                s.Substring(6, 2), Num(4), Num(0), Num(2), Num(8), Num(10), Num(12));
            return true;
        }

        /// <summary>
        /// Serial number (0xF8), 21 bytes: ACK and 20 ASCII bytes, NUL-padded (the padding is kept).
        /// </summary>
        public static bool ParseDeviceSerialNumber(byte[] data, out string serialNumber)
        {
            serialNumber = null;
            if (data.Length != 21 || data[0] != 0x06)
                return false;
            serialNumber = Encoding.ASCII.GetString(data, 1, 20);
            return true;
        }

        /// <summary>
        /// Device ID (0xFA), 8 bytes: ACK, six ID bytes, block checksum. Returned as 12 uppercase
        /// hex digits.
        /// </summary>
        public static bool ParseDeviceUUID(byte[] data, out string uuid)
        {
            uuid = null;
            if (data.Length != 8 || data[0] != 0x06 || !BlockChecksumOK(data))
                return false;
            uuid = string.Concat(data.Skip(1).Take(6).Select(x => x.ToString("X2")));
            return true;
        }

        /// <summary>
        /// Bluetooth module name (0xF6): ACK, ASCII name NUL-padded, block checksum.
        /// </summary>
        public static bool ParseDeviceBTModuleName(byte[] data, out string name)
        {
            name = null;
            if (data.Length < 3 || data[0] != 0x06 || !BlockChecksumOK(data))
                return false;
            name = Encoding.ASCII.GetString(data, 1, data.Length - 2).TrimEnd('\0');
            return true;
        }

        /// <summary>
        /// Ambulatory setting (0xF2), 13 bytes: ACK, then bytes 0-6 as Command.SetABPSettingByteAry
        /// writes them (day and night hour, day and night interval, 0x32, pressure low byte, flags:
        /// bit 2 pressure over 255, bit 1 silent, bit 0 hide data), battery in tenths of a volt [8],
        /// memo memory size [9], two reserved bytes, block checksum [12].
        /// </summary>
        public static bool ParseABPSetting(byte[] data, out ABPSetting setting)
        {
            setting = null;
            if (data.Length != 13 || data[0] != 0x06 || !BlockChecksumOK(data))
                return false;
            var flags = data[7];
            setting = new ABPSetting()
            {
                DayPeriod = data[1].ToString(),
                NightPeriod = data[2].ToString(),
                DayInterval = data[3].ToString(),
                NightInterval = data[4].ToString(),
                Hi_infPressure = (data[6] + ((flags & 0x04) != 0 ? 256 : 0)).ToString(),
                Silent = (flags & 0x02) != 0,
                HideABPMData = (flags & 0x01) != 0,
                Batteryf = data[8] / 10f,
                MemorySetOfMemo = data[9].ToString(),
            };
            return true;
        }

        /// <summary>
        /// Five-period ambulatory schedule (0xF4), 21 bytes: ACK, then bytes 0-18 as
        /// Command.SetABPSetBuffer writes them and the battery in tenths of a volt [20]. A period
        /// whose start, end and interval are all 255 is disabled.
        /// </summary>
        public static bool ParseABPM5ScheduleSetting(byte[] data, out ABPM_5ScheduleObj schedule)
        {
            schedule = null;
            if (data.Length != 21 || data[0] != 0x06)
                return false;
            var b = data.Skip(1).ToArray();
            ABPMObj Period(int start, int end, int interval, int bit)
            {
                var p = new ABPMObj(b[start], b[end], b[interval], (b[18] & (1 << bit)) != 0);
                if (p.start == 255 && p.end == 255 && p.interval == 255)
                    p.disable = true;
                return p;
            }
            schedule = new ABPM_5ScheduleObj()
            {
                ABPM_period_1 = Period(0, 1, 2, 0),
                ABPM_period_2 = Period(7, 8, 3, 1),
                ABPM_period_3 = Period(9, 10, 15, 2),
                ABPM_period_4 = Period(11, 12, 16, 3),
                ABPM_period_5 = Period(13, 14, 17, 4),
                Safe_guard_pressure = b[5] + ((b[6] & 0x04) != 0 ? 256 : 0),
                show_ABPM_data = (b[6] & 0x01) == 0,
                Batteryf = b[19] / 10d,
            };
            return true;
        }

        /// <summary>
        /// Monitor setting (0xF0), 16 bytes: ACK, Setting1 flags [1], Setting2 flags 0-7 [2] and
        /// 8-11 [3], Setting3 flags [4] (each group bit 0 first, in property order), morning from/to
        /// [5..6], evening from/to [7..8], diagnostic times [9], wait time [10], rest time [11],
        /// working days [12], memory size [13], year offset [14], block checksum [15].
        /// </summary>
        public static bool ParseBPMSetting(byte[] data, out BPMSetting setting)
        {
            setting = null;
            if (data.Length != 16 || data[0] != 0x06 || !BlockChecksumOK(data))
                return false;
            bool Bit(int index, int bit) => (data[index] & (1 << bit)) != 0;
            setting = new BPMSetting()
            {
                MorAFrom = data[5],
                MorATo = data[6],
                EveAFrom = data[7],
                EveATo = data[8],
                DiagTimes = data[9],
                WaitTime = data[10],
                RESTTime = data[11],
                WorkingDay = data[12],
                MemorySet = data[13],
                OffsetYear = data[14],
            };
            var s1 = setting.Setting1;
            s1.Linear_Or_Passive_Value = Bit(1, 0);
            s1.SP40_Or_Standard_Sensor = Bit(1, 1);
            s1.O12h_Or_24h = Bit(1, 2);
            s1.WithRTC_Or_WithoutRTC = Bit(1, 3);
            s1.BeepOn_Or_BeepOff = Bit(1, 4);
            s1.With_Or_Without_liminate1stdayreading = Bit(1, 5);
            s1.ESH_Or_JSH_Version = Bit(1, 6);
            s1.With_Or_Without_LabVIEW_RS232 = Bit(1, 7);
            var s2 = setting.Setting2;
            s2.ALL_AFIBOn_Or_AFIBOff = Bit(2, 0);
            s2.WithDiagnostic_Or_WithoutDiagnosticMode = Bit(2, 1);
            s2.UsualMode_AFIBOn_Or_AFIBOff = Bit(2, 2);
            s2.ALL_BeepOn_Or_BeepOff = Bit(2, 3);
            s2.WithMPAvalue_Or_WithoutMPAvalue = Bit(2, 4);
            s2.WithErrorF_Or_WithoutErrorF = Bit(2, 5);
            s2.ABPMMode_AFIBOn_Or_AFIBOff = Bit(2, 6);
            s2.OnlymmHg_Or_mmHgAndKpa = Bit(2, 7);
            s2.UsualMode_PADOn_Or_PADOff = Bit(3, 0);
            s2.ALL_PADOn_Or_PADOff = Bit(3, 1);
            s2.ABPMMode_PADOn_Or_PADOff = Bit(3, 2);
            s2.DebugMode_Or_NormalMode = Bit(3, 3);
            var s3 = setting.Setting3;
            s3.Bluetooth_function = Bit(4, 0);
            s3.BT_FW_1100 = Bit(4, 1);
            s3.continuous_measure_for_factory_test = Bit(4, 2);
            return true;
        }

        private static bool BlockChecksumOK(byte[] data)
        {
            int sum = 0;
            for (int i = 1; i < data.Length - 1; i++)
                sum += data[i];
            return (sum & 0xFF) == data[data.Length - 1];
        }

        private static bool AsciiChecksumOK(byte[] data)
        {
            int sum = 0;
            for (int i = 1; i < data.Length - 2; i++)
                sum += data[i];
            var hex = (sum & 0xFF).ToString("X2");
            return data[data.Length - 2] == hex[0] && data[data.Length - 1] == hex[1];
        }
    }
}
