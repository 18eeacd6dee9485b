using System;
using System.Linq;
using System.Text;
using WBP_Office_I.Class;
using WBP_Office_I.Enum;

namespace WBP_Office_I
{
    /// <summary>
    /// Decodes whole replies. Long frames (4D DEV LH LL CMD payload CSH CSL) use the Office
    /// Vascular layouts; the measurement record of the short-command family is described at
    /// <see cref="Record"/>.
    /// </summary>
    internal static class ReceiveMessage
    {
        /// <summary>
        /// A checked long frame. 0x0F is the SN read when [5] is 0 and the SN write reply (given
        /// as 0x1F) when [5] is 1; an 8-byte frame with 0x91 at [5] is a NACK (0x91).
        /// </summary>
        internal static Connection.Class.Command Resolve(byte[] message)
        {
            var result = new Connection.Class.Command() { Device = message[1], CMD = message[4] };
            if (message.Length == 8 && message[5] == (byte)Command.NACK)
            {
                result.CMD = (byte)Command.NACK;
                return result;
            }

            switch ((Command)message[4])
            {
                case Command.Read_DeviceIDAndInfo:
                    // [6..11] ID, [14..16] right count, [18..32] five right error counters (first
                    // two bytes of each triple), [33..35] left count, [37..51] left counters.
                    var info = new DeviceID_and_Info()
                    {
                        ID = string.Concat(message.Skip(6).Take(6).Select(x => x.ToString("X2"))),
                        R_Measure_times = message[14] * 65536 + message[15] * 256 + message[16],
                        L_Measure_times = message[33] * 65536 + message[34] * 256 + message[35],
                    };
                    for (int i = 0; i < 5; i++)
                    {
                        info.ErrorCountR[i] = message[18 + i * 3] * 256 + message[19 + i * 3];
                        info.ErrorCountL[i] = message[37 + i * 3] * 256 + message[38 + i * 3];
                    }
                    result.Data = info;
                    break;

                case Command.Read_UserIDAndVersion:
                    // [5..34] user ID, [35..37] firmware version, [38..40] firmware date (year - 2000,
                    // month, day), [41..42] memory size, [43] option bits, [44] battery in tenths of
                    // a volt, [45..46] protocol (digits of [45], then [46]: 10, 2 is "V1.0.2").
                    result.Data = new UserInfo()
                    {
                        UserID = Encoding.ASCII.GetString(message, 5, 30).TrimEnd('\0', ' '),
                        FMVersion = Encoding.ASCII.GetString(message, 35, 3).TrimEnd('\0', ' '),
                        FMDate = message[39] == 0 ? default : new DateTime(2000 + message[38], message[39], message[40]),
                        MaxMemory = message[41] * 256 + message[42],
                        Option = new UserInfo.Class_Option(message[43]),
                        BatteryVoltage = message[44] / 10d,
                        Protocol_ID = $"V{message[45] / 10}.{message[45] % 10}.{message[46]}",
                    };
                    break;

                case Command.Read_Device_SN:
                    if (message[5] == 1)
                    {
                        result.CMD = (byte)Command.Write_Device_SN;
                        break;
                    }
                    // ASCII from [6] up to the first zero, at most 20 bytes.
                    result.Data = Encoding.ASCII.GetString(message.Skip(6).Take(20).TakeWhile(x => x != 0).ToArray());
                    break;
            }
            return result;
        }

        /// <summary>Length of a measurement record with its checksum.</summary>
        internal const int RecordLength = 24;

        /// <summary>
        /// A measurement record of 24 bytes from <paramref name="at"/>: index byte (see
        /// Base_Data.SetIndex), left and right error codes, left systole, diastole, MAP, right
        /// systole, diastole, MAP, pulse, ABI times 100 (2 bytes), the averages of left systole,
        /// diastole, MAP, right systole, diastole, MAP, pulse, ABI times 100 (high, low byte),
        /// average index, recommended arm, and the sum of the 23 bytes mod 256. Pulse pressures
        /// are systole less diastole. Null when the checksum fails.
        /// </summary>
        internal static Data Record(byte[] bytes, int at)
        {
            var r = bytes.Skip(at).Take(RecordLength).ToArray();
            if (r.Length < RecordLength || r.Take(RecordLength - 1).Sum(x => x) % 256 != r[RecordLength - 1])
                return null;
            var data = new Data()
            {
                L_Error = (Enum.Error)r[1],
                R_Error = (Enum.Error)r[2],
                L_SYS = r[3],
                L_DIA = r[4],
                L_MAP = r[5],
                R_SYS = r[6],
                R_DIA = r[7],
                R_MAP = r[8],
                HR = r[9],
                ABI = (r[10] * 256 + r[11]) / 100d,
                AVG_L_SYS = r[12],
                AVG_L_DIA = r[13],
                AVG_L_MAP = r[14],
                AVG_R_SYS = r[15],
                AVG_R_DIA = r[16],
                AVG_R_MAP = r[17],
                AVG_HR = r[18],
                AVG_ABI_H = r[19],
                AVG_ABI_L = r[20],
                AVG_INDEX = r[21],
                RecommendedArm = (RecommendedArm)r[22],
            };
            data.SetIndex(r[0]);
            data.L_PP = data.L_SYS - data.L_DIA;
            data.R_PP = data.R_SYS - data.R_DIA;
            data.AVG_L_PP = data.AVG_L_SYS - data.AVG_L_DIA;
            data.AVG_R_PP = data.AVG_R_SYS - data.AVG_R_DIA;
            return data;
        }
    }
}
