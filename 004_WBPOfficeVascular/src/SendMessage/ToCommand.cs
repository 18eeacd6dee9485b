/*
 * Builds command frames for the blood-pressure device, each wrapped in a Connection.Class.Message
 * with its Command code and a single byte array. Requests without arguments use fixed literal
 * frames. The others start from a fixed header, append their payload, then append the bytes from
 * PrivateFunction.GetChecksum, computed over everything before them. Setting writes validate their
 * input first and throw WrongSettingException instead of producing a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;
using WBP_Office_Vascular.VascularException;

namespace WBP_Office_Vascular.SendMessage
{
    public static class ToCommand
    {
        #region System Command
        /************************System Command***********************************/
        /// <summary>
        /// 藍芽斷開
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message bluetoothDisconnect()
            => new Connection.Class.Message((byte)Command.BluetoothDisconnect, new byte[][]
            { new byte[] { 77, 255, 0, 3, 4, 1, 83 } }
            );

        /// <summary>
        /// 讀取藍芽設備名稱
        /// 16Byte ASCII
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message bluetoothnameRead()
        => new Connection.Class.Message((byte)Command.BluetoothNameRead, new byte[][]
        { new byte[] { 77, 255, 0, 3, 19, 1, 98 } }
        );
        /// <summary>
        /// 數據清除
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message dataClear()
            => new Connection.Class.Message((byte)Command.DataClear, new byte[][]
            { new byte[] { 77, 255, 0, 3, 3, 1, 82 } }
            );
        /// <summary>
        /// 資料讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message dataRead(int index, Enum_DataFormat format)
        {
            var result = new List<byte>(10);
            // The fixed header comes first, and the checksum added later covers it too.
            result.AddRange(new byte[] { 77, 255, 0, 6, 1 });
            // The index is sent big-endian in two bytes: e.g. 300 gives 1 and 44, so indices 0 to
            // 65535 fit.
            result.AddRange(new byte[] {
                (byte)(index / 256),
                (byte)(index % 256),
            });
            // The format enum's value is sent as one byte.
            result.Add((byte)format);
            // The checksum covers the header and the payload, so it must be appended last.
            result.AddRange(PrivateFunction.GetChecksum(result.ToArray()));
            // Each Message carries its frame as the only element of a jagged array.
            return new Connection.Class.Message((byte)Command.DataRead, new byte[][]
            { result.ToArray() });
        }

        /// <summary>
        /// 數據詢問(用來了解資料量)
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message dataReadAll()
            => new Connection.Class.Message((byte)Command.DataReadAll, new byte[][]
            { new byte[] {  77, 255, 0, 3, 0, 1, 79 } }
            );
        /// <summary>
        /// Device Decrypt A
        /// 40Byte
        /// </summary>
        /// <param name="key">32 Ascii</param>
        /// <returns></returns>
        public static Connection.Class.Message devicDecrypt(string key)
        {
            var result = new List<byte>(40);
            result.AddRange(new byte[]
            { 77, 255, 0, 35, 33 });
            // Keys longer than 32 characters are cut to their first 32.
            key = key.Substring(0, Math.Min(32, key.Length));
            // Each char is cast straight to a byte, keeping only its low 8 bits rather than going
            // through an ASCII encoder.
            new List<char>(key.ToCharArray()).ForEach(x => result.Add((byte)x));
            // Pads with zero bytes up to exactly 32 key bytes: e.g. a 10-character key gets 22
            // zeros.
            for (int i = 0; i < 32 - key.Length; i++)
            {
                result.Add((byte)0);
            }
            // The checksum is computed after padding, so it covers all 32 key bytes.
            result.AddRange(PrivateFunction.GetChecksum(result.ToArray()));
            return new Connection.Class.Message((byte)Command.DeviceDecrypt, new byte[][]
            { result.ToArray() }
            );
        }

        /// <summary>
        /// 裝置ID讀取
        /// 32Byte ASCII
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message deviceIDRead()
            => new Connection.Class.Message((byte)Command.DeviceID_Read, new byte[][]
            { new byte[] { 77, 255, 0, 3, 11, 1, 90 } }
            );
        /// <summary>
        /// 設備SN讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message deviceSNRead()
            => new Connection.Class.Message((byte)Command.DeviceSNRead, new byte[][]
            {  new byte[] { 77, 255, 0, 4, 15, 0, 1, 95 } }
            );

        /// <summary>
        /// 設備SN寫入
        /// 20Byte ASCII
        /// </summary>
        /// <param name="SN"></param>
        /// <returns></returns>
        public static Connection.Class.Message deviceSNWrite(string SN)
        {
            var result = new List<byte>(31);
            result.AddRange(new byte[] { 77, 255, 0, 27, 15, 1, 87, 83, 78 });
            // Serial numbers longer than 20 characters are truncated.
            SN = SN.Substring(0, Math.Min(20, SN.Length));
            // Encoding.ASCII writes one byte per character and replaces non-ASCII characters with
            // '?', so the byte count equals SN's length.
            result.AddRange(Encoding.ASCII.GetBytes(SN));
            // Zero-fills to a fixed 20 bytes: e.g. a 12-character SN adds 8 zeros.
            result.AddRange(new byte[20 - SN.Count()]);
            result.AddRange(PrivateFunction.GetChecksum(result));
            return new Connection.Class.Message((byte)Command.DeviceSNWrite, new byte[][]
            { result.ToArray() }
            );
        }

        /// <summary>
        /// 功能設定讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message settingRead_BPM()
            => new Connection.Class.Message((byte)Command.SettingRead_BPM, new byte[][]
            { new byte[] { 77, 255, 0, 3, 7, 1, 86 } }
            );
        /// <summary>
        /// 功能選擇讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message settingRead_BPM_Function()
            => new Connection.Class.Message((byte)Command.SettingRead_BPM_Function, new byte[][]
            { new byte[] { 77, 255, 0, 3, 16, 1, 95 } }
            );

        /// <summary>
        /// 功能設定寫入
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message settingWrite_BPM(Setting_BPM setting)
        {
            // Validation happens before any bytes are built and stops at the first rule that
            // fails, so an invalid setting never produces a frame and each call reports only one
            // problem.
            if (setting.Height < 120 || setting.Height > 210)
            {
                // Each rule throws with a message that names the accepted range.
                throw new WrongSettingException("Wrong Height(range: 120~210)");
            }
            // AutoMeasureNumber is range-checked here, before the later rules that depend on it.
            if (setting.AutoMeasureNumber < 1 || setting.AutoMeasureNumber > 6)
            {
                throw new WrongSettingException("Wrong AutoMeasureNumber(range: 1~6)");
            }
            // RestTime and IntervalTime must be positive, so 0 is rejected.
            if (setting.RestTime > 300 || setting.RestTime <= 0)
            {
                throw new WrongSettingException("Wrong RestTime(range: 1~300)");
            }
            if (setting.IntervalTime > 600 || setting.IntervalTime <= 0)
            {
                throw new WrongSettingException("Wrong IntervalTime(range: 1~600)");
            }
            // Excluding the first reading from the average needs at least three measurements.
            if (setting.SW_AVG_no_include_first == true && setting.AutoMeasureNumber <= 2)
            {
                throw new WrongSettingException("If SW_AVG_no_include_first == 1, AutoMeasureNumber should be > 2");
            }
            // AFib detection needs at least two measurements.
            if (setting.AutoMeasureNumber == 1 && setting.SW_AFib == true)
            {
                throw new WrongSettingException("If AutoMeasureNumber == 1, AFIB should be off.");
            }
            var result = new List<byte>(22);
            result.AddRange(new byte[] { 77, 255, 0, 18, 8 });
            // Payload layout: height byte, three zero bytes, HI_infPressure's underlying value as
            // high then low byte, the switch byte, two zeros, rest and interval time as two bytes
            // each, the measurement count and a trailing zero. Height fits one byte because it is
            // limited to 120 through 210; e.g. RestTime 300 gives 1 and 44, and IntervalTime 600
            // gives 2 and 88.
            result.AddRange(new byte[]
            {
                (byte)setting.Height,
                0,
                0,
                0,
                (byte)((int)setting.HI_infPressure /256),
                (byte)((int)setting.HI_infPressure %256),
                setting.SoftSWSET1,
                0,
                0,
                (byte)(setting.RestTime/256),
                (byte)(setting.RestTime%256),
                (byte)(setting.IntervalTime/256),
                (byte)(setting.IntervalTime%256),
                (byte)(setting.AutoMeasureNumber),
                0
            });
            // The checksum is appended over the 5 header bytes and the 15 payload bytes.
            result.AddRange(PrivateFunction.GetChecksum(result));
            return new Connection.Class.Message((byte)Command.SettingWrite_BPM, new byte[][]
            { result.ToArray() }
            );
        }
        /// <summary>
        /// 量測開始
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message StartRemoteMeasurement(Enum_HistoryMode mode, Enum_DataFormat dataFormat)
        {
            // The full raw PWV format is refused before building, with a plain Exception rather
            // than WrongSettingException.
            if (dataFormat == Enum_DataFormat.Full_PWV_raw_data) throw new System.Exception("Not support 1024Hz format");
            var result = new List<byte>(8);
            // Mode and data format are each sent as a one-byte enum value.
            result.AddRange(new byte[] { 77, 255, 0, 5, 37, (byte)mode, (byte)dataFormat });
            result.AddRange(PrivateFunction.GetChecksum(result.ToArray()));
            return new Connection.Class.Message((byte)Command.StartRemoteMeasurement, new byte[][]
            { result.ToArray() }
            );
        }
        /// <summary>
        /// 量測終止
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message StopRemoteMeasurement()
            => new Connection.Class.Message((byte)Command.StopRemoteMeasurement, new byte[][]
            { new byte[] { 77, 255, 0, 3, 38, 1, 117 } }
            );
        /// <summary>
        /// 時鐘讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message timeRead()
            => new Connection.Class.Message((byte)Command.TimeRead, new byte[][]
            { new byte[] { 77, 255, 0, 3, 12, 1, 91 } }
            );
        /// <summary>
        /// 時鐘寫入
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message timeWrite(DateTime dateTime)
        {
            var result = new List<byte>(14);
            result.AddRange(new byte[] { 77, 255, 0, 9, 13 });
            // The year is sent as an offset from 2000 in one byte, so only years 2000 to 2255 fit.
            result.Add((byte)(dateTime.Year - 2000));
            // Month, day, hour, minute and second are sent as given, with no time-zone conversion
            // of dateTime.
            result.Add((byte)(dateTime.Month));
            result.Add((byte)(dateTime.Day));
            result.Add((byte)(dateTime.Hour));
            result.Add((byte)(dateTime.Minute));
            result.Add((byte)(dateTime.Second));
            result.AddRange(PrivateFunction.GetChecksum(result));
            return new Connection.Class.Message((byte)Command.TimeWrite, new byte[][]
            { result.ToArray() }
            );
        }
        /// <summary>
        /// ID寫入
        /// 30Byte ASCII
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static Connection.Class.Message userIDWrite(string ID)
        {
            var result = new List<byte>(37);
            result.AddRange(new byte[] { 77, 255, 0, 33, 6 });
            // IDs longer than 30 characters are truncated, and the rest is zero-filled to 30 bytes
            // after ASCII encoding.
            ID = ID.Substring(0, Math.Min(30, ID.Length));
            result.AddRange(Encoding.ASCII.GetBytes(ID));
            // e.g. an 8-character ID adds 22 zero bytes.
            result.AddRange(new byte[30 - ID.Count()]);
            result.AddRange(PrivateFunction.GetChecksum(result));
            return new Connection.Class.Message((byte)Command.UserID_Write, new byte[][]
            { result.ToArray() }
            );
        }
        /// <summary>
        /// 使用者資訊讀取
        /// </summary>
        /// <returns></returns>
        public static Connection.Class.Message userInfoRead()
            => new Connection.Class.Message((byte)Command.UserInfoRead, new byte[][]
            { new byte[] { 77, 255, 0, 3, 5, 1, 84 } }
            );
        #endregion
    }
}
