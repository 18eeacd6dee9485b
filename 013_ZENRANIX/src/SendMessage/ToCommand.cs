/*
 * Builds the byte frames sent to the monitor, with one static factory per command, each wrapped in
 * a Message tagged with a command byte. Every frame starts with 0x4d, 0xff, 0x00, a length byte
 * and a command byte, followed by the payload. Commands without arguments return fixed frames.
 * Commands with arguments build a list, pad text or settings to fixed widths, and append the bytes
 * from PrivateFunction.GetChecksum before wrapping.
 */
using Connection.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZENRANIX.Enum;
using Command = ZENRANIX.Enum.Command;

namespace ZENRANIX.SendMessage
{
    public static class ToCommand
    {
        /// <summary>
        /// 斷開連線
        /// </summary>
        /// <returns></returns>
        public static Message bluetoothDisconnect()
        {
            // Fixed seven-byte frame: the shared header, the command byte and two constant
            // trailing bytes.
            return new Message((byte)Command.bluetoothDisconnect, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.bluetoothDisconnect, 0x01, 0x53 }
                });
        }

        public static Message bluetoothnameRead()
        {
            return new Message((byte)Command.bluetoothnameRead, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.bluetoothnameRead, 0x01, 0x62 }
                });
        }

        /// <summary>
        /// 清除資料(和APP完整流程相同)
        /// </summary>
        /// <returns></returns>
        public static Message DataClear()
        {
            return new Message((byte)Command.dataClear, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.dataClear, 0x01, 0x52 }
                });
        }

        public static Message dataRead(int index, DataFormat format)
        {
            // Four bytes follow the header: the command, the index as two bytes with the high byte
            // first, then the format. Index 300 gives 0x01, 0x2C; above 65535 the high byte wraps
            // modulo 256.
            List<byte> ret = new List<byte>(10) { 0x4d, 0xff, 0x00, 0x06, (byte)Command.dataRead };
            ret.AddRange(new byte[2] { (byte)(index / 256), (byte)(index % 256) }); //指定等待的對象資料
            ret.Add((byte)format);
            ret.AddRange(PrivateFunction.GetChecksum(ret.ToArray()));
            return new Message((byte)Command.dataRead, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 取得藍牙連線時得時候連線中BPM的所有資料
        /// </summary>
        /// <returns></returns>
        public static Message dataReadAll()
        {
            return new Message((byte)Command.dataReadALL, new byte[][] {
                   new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.dataReadALL, 0x01, 0x4f }
                });
        }

        public static Message devicDecrypt(string key)
        {
            // The key fills a fixed 32-byte field. At most its first 32 characters are used, each
            // cast to a byte that keeps only the low 8 bits, and shorter keys are padded with
            // zeros. A null key throws at Substring.
            List<byte> ret = new List<byte>(40) { 0x4d, 0xff, 0x00, 0x23, (byte)Command.deviceDecrypt };
            key = key.Substring(0, Math.Min(32, key.Length));
            var temp = new List<char>(key.ToCharArray());
            temp.ForEach(x => ret.Add((byte)x));
            // The padding count uses the trimmed key length, so a 40-character key adds no padding
            // and a 5-character key adds 27 zeros.
            for (int i = 0; i < 32 - key.Length; i++)
            {
                ret.Add((byte)0x00);
            }
            ret.AddRange(PrivateFunction.GetChecksum(ret.ToArray()));
            return new Message((byte)Command.deviceDecrypt, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 取得連線BPM的SerialNumber
        /// </summary>
        /// <returns></returns>
        public static Message deviceIDRead()
        {
            return new Message((byte)Command.deviceIDRead, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.deviceIDRead, 0x01, 0x5a }
            });
        }

        /// <summary>
        /// 讀取序號
        /// </summary>
        /// <returns></returns>
        public static Message deviceSNRead()
        {
            // Fixed eight-byte frame with an extra zero byte after the command, unlike the
            // seven-byte read frames.
            return new Message((byte)Command.deviceSNRead, new byte[][] { 
                new byte[8] { 0x4d, 0xff, 0x00, 0x04, (byte)Command.deviceSNRead, 0x00, 0x01, 0x5f } 
            });
        }

        /// <summary>
        /// 將序號寫入序號(此功能為測試功能)
        /// </summary>
        /// <param name="SN"></param>
        /// <returns></returns>
        public static Message deviceSNWrite(string SN)
        {
            // A fixed nine-byte head, followed by a 20-byte serial field.
            List<byte> ret = new List<byte>(31) { 0x4d, 0xff, 0x00, 0x1b, 0x0f, 0x01, 0x57, 0x53, 0x4e, };
            // Encoding.ASCII writes one byte per character for ASCII text, so padding with 20
            // minus the length fills the field to 20 bytes. For example, an 8-character serial
            // gets 12 zeros. A null SN throws at Substring.
            SN = SN.Substring(0, Math.Min(20, SN.Length));
            ret.AddRange(Encoding.ASCII.GetBytes(SN));
            ret.AddRange(new byte[20 - SN.Count()]);
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.deviceSNWrite, new byte[][] {
                ret.ToArray()
            });
        }

        /// <summary>
        /// 讀取BPM設定資料 1 : ABPM 
        /// </summary>
        /// <returns></returns>
        public static Message settingRead_ABPM()
        {
            return new Message((byte)Command.settingRead_ABPM, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.settingRead_ABPM, 0x01, 0x56 }
            });
        }

        /// <summary>
        /// 讀取BPM設定資料 3 : BPM Function
        /// </summary>
        /// <returns></returns>
        public static Message settingRead_BPM_Function()
        {
            return new Message((byte)Command.settingRead_BPM_Function, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.settingRead_BPM_Function, 0x01, 0x5f }
            });
        }

        /// <summary>
        /// 讀取五時段設定
        /// </summary>
        /// <returns></returns>
        public static Message settingRead_FiveSchedule()
        {
            return new Message((byte)Command.settingRead_FiveSchedule, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.settingRead_FiveSchedule, 0x01, 0x63 }
            });
        }

        /// <summary>
        /// 讀取Map 計算邏輯設定
        /// </summary>
        /// <returns></returns>
        public static Message settingRead_Map_Format()
        {
            return new Message((byte)Command.settingRead_Map_Format, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.settingRead_Map_Format, 0x01, 0x71 }
            });
        }

        /// <summary>
        /// 寫入單一時段的設定
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static Message settingWrite_ABPM(Class.Setting_ABPM setting)
        {
            // Nine payload bytes: the start, end and two intervals, each cut to its low 8 bits;
            // HI_infPressure as the high then the low byte (300 gives 0x01, 0x2C); the packed
            // SoftSWSET1 byte; and the two CBP intervals.
            List<byte> ret = new List<byte>(22) { 0x4d, 0xff, 0x00, 0x12, (byte)Command.settingWrite_ABPM };
            ret.AddRange(new byte[]
            {
                    (byte)setting.ABPMStart_1,
                    (byte)setting.ABPMEnd_1,
                    (byte)setting.ABPMInt_1,
                    (byte)setting.ABPMInt_2,
                    (byte)(setting.HI_infPressure / 256), (byte)(setting.HI_infPressure % 256),
                    setting.SoftSWSET1,
                    (byte)setting.CBPInt_1,
                    (byte)setting.CBPInt_2
            });
            // Zero bytes bring the frame to 20 bytes (5 header plus 9 payload plus 6) before
            // GetChecksum's bytes are appended.
            ret.AddRange(new byte[20 - ret.Count]);
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.settingWrite_ABPM, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 寫入五時段的設定
        /// </summary>
        /// <param name="ABPM_5SchObj"></param>
        /// <returns></returns>
        public static Message settingWrite_FiveSchedule(ABPM_5ScheduleObj ABPM_5SchObj)
        {
            List<byte> ret = new List<byte>(37) { 0x4d, 0xff, 0x00, 0x21, (byte)Command.settingWrite_FiveSchedule };

            // Assigns start 0xFF to each disabled period before its bytes are read, so a disabled
            // period is sent with start 0xFF whatever start value it held.
            if (ABPM_5SchObj.ABPM_period_1.disable)
            {
                ABPM_5SchObj.ABPM_period_1.start = 0xFF;
            }
            if (ABPM_5SchObj.ABPM_period_2.disable)
            {
                ABPM_5SchObj.ABPM_period_2.start = 0xFF;
            }
            if (ABPM_5SchObj.ABPM_period_3.disable)
            {
                ABPM_5SchObj.ABPM_period_3.start = 0xFF;
            }
            if (ABPM_5SchObj.ABPM_period_4.disable)
            {
                ABPM_5SchObj.ABPM_period_4.start = 0xFF;
            }
            if (ABPM_5SchObj.ABPM_period_5.disable)
            {
                ABPM_5SchObj.ABPM_period_5.start = 0xFF;
            }

            // Fifteen bytes hold the start, end and interval of periods 1 to 5 in order, each cut
            // to 8 bits, followed by HI_infPressure with the high byte first.
            ret.AddRange(new byte[]
            {
                (byte)ABPM_5SchObj.ABPM_period_1.start, (byte)ABPM_5SchObj.ABPM_period_1.end, (byte)ABPM_5SchObj.ABPM_period_1.interval,
                (byte)ABPM_5SchObj.ABPM_period_2.start, (byte)ABPM_5SchObj.ABPM_period_2.end, (byte)ABPM_5SchObj.ABPM_period_2.interval,
                (byte)ABPM_5SchObj.ABPM_period_3.start, (byte)ABPM_5SchObj.ABPM_period_3.end, (byte)ABPM_5SchObj.ABPM_period_3.interval,
                (byte)ABPM_5SchObj.ABPM_period_4.start, (byte)ABPM_5SchObj.ABPM_period_4.end, (byte)ABPM_5SchObj.ABPM_period_4.interval,
                (byte)ABPM_5SchObj.ABPM_period_5.start, (byte)ABPM_5SchObj.ABPM_period_5.end, (byte)ABPM_5SchObj.ABPM_period_5.interval,
                (byte)(ABPM_5SchObj.HI_infPressure / 256), (byte)(ABPM_5SchObj.HI_infPressure % 256),
            });
            // Bits 0 to 4 are the silent flags of periods 1 to 5, bit 6 comes from
            // SW_AllReminder.BiOn rather than the passed object, bit 7 is SW_checkhide, and bit 5
            // stays 0. For example, periods 1 and 3 silent with checkhide on give 0x85. Each flag
            // uses its own bit, so adding them gives the same result as OR-ing.
            var SilentOrSW= (ABPM_5SchObj.SW_checkhide?0x80:0x00) + (ABPM_5SchObj.ABPM_period_1.silent ? 0x01 : 0x00) + (ABPM_5SchObj.ABPM_period_2.silent ? 0x02 : 0x00) + (ABPM_5SchObj.ABPM_period_3.silent ? 0x04 : 0x00) + (ABPM_5SchObj.ABPM_period_4.silent ? 0x08 : 0x00) + (ABPM_5SchObj.ABPM_period_5.silent ? 0x10 : 0x00) + (SW_AllReminder.BiOn ? 0x40 : 0x00);
            // BP and CBP off flags use the same layout, with bits 0 to 4 for periods 1 to 5 and
            // bits 5 to 7 left at 0; periods 2 and 5 off give 0x12.
            var BPMeasOff = (ABPM_5SchObj.ABPM_period_1.BP_meas_off ? 0x01 : 0x00) + (ABPM_5SchObj.ABPM_period_2.BP_meas_off ? 0x02 : 0x00) + (ABPM_5SchObj.ABPM_period_3.BP_meas_off ? 0x04 : 0x00) + (ABPM_5SchObj.ABPM_period_4.BP_meas_off ? 0x08 : 0x00) + (ABPM_5SchObj.ABPM_period_5.BP_meas_off ? 0x10 : 0x00);
            var CBPMeasOff = (ABPM_5SchObj.ABPM_period_1.CBP_meas_off ? 0x01 : 0x00) + (ABPM_5SchObj.ABPM_period_2.CBP_meas_off ? 0x02 : 0x00) + (ABPM_5SchObj.ABPM_period_3.CBP_meas_off ? 0x04 : 0x00) + (ABPM_5SchObj.ABPM_period_4.CBP_meas_off ? 0x08 : 0x00) + (ABPM_5SchObj.ABPM_period_5.CBP_meas_off ? 0x10 : 0x00);

            ret.AddRange(new byte[]
            {
                (byte)SilentOrSW,
                (byte)BPMeasOff,
                (byte)CBPMeasOff
            });

            // With 5 header bytes, 17 period and pressure bytes and 3 flag bytes, the ten zeros
            // make 35 bytes before the checksum bytes.
            ret.AddRange(new byte[10]); //補空白到20個BYTE
            ret.AddRange(PrivateFunction.GetChecksum(ret));  //計算CheckSum
            return new Message((byte)Command.settingWrite_FiveSchedule, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 讀取時間
        /// </summary>
        /// <returns></returns>
        public static Message timeRead()
        {
            return new Message((byte)Command.timeRead, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.timeRead, 0x01, 0x5b }
                });
        }

        /// <summary>
        /// 寫入時間
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static Message timeWrite(DateTime dateTime)
        {
            List<byte> ret = new List<byte>(14) { 0x4d, 0xff, 0x00, 0x09, (byte)Command.timeWrite };
            // The year is sent as one byte offset from 2000, so year 2000 plus n is sent as n, and
            // years before 2000 or after 2255 wrap. DateTime.Kind is not checked, so the fields
            // are sent as given.
            ret.Add((byte)(dateTime.Year - 2000));
            ret.Add((byte)dateTime.Month);
            ret.Add((byte)dateTime.Day);
            ret.Add((byte)dateTime.Hour);
            ret.Add((byte)dateTime.Minute);
            ret.Add((byte)dateTime.Second);
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.timeWrite, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 寫入User的ID
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static Message userIDWrite(string ID)
        {
            List<byte> ret = new List<byte>(37) { 0x4d, 0xff, 0x00, 0x21, (byte)Command.userIDWrite };
            // Truncates to 30 characters and zero-pads to a 30-byte field, the same pattern as
            // deviceSNWrite. A null ID throws at Substring.
            ID = ID.Substring(0, Math.Min(30, ID.Length));
            ret.AddRange(Encoding.ASCII.GetBytes(ID));
            ret.AddRange(new byte[30 - ID.Count()]);
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.userIDWrite, new byte[][] {
                ret.ToArray()
            });
        }

        /// <summary>
        /// 取得UserInfo 回傳Type= UserInfo
        /// </summary>
        /// <returns></returns>
        public static Message userInfoRead()
        {
            return new Message((byte)Command.userInfoRead, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.userInfoRead, 0x01, 0x54 }
                });
        }
    }
}
