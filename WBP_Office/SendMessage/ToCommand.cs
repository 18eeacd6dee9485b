/*
 * Builds the outgoing command frames for the Office device, one static method per command. Every
 * frame starts with 4D FF and a two-byte count, then the command byte, any payload and two
 * checksum bytes; the count covers the command, payload and checksum bytes. Commands without
 * parameters use fixed byte arrays. Parameterised ones grow a list and append
 * PrivateFunction.GetChecksum last. Each result is a Message that pairs the command byte with a
 * single frame.
 */
using Connection.Class;
using System;
using System.Collections.Generic;
using WBP_Office.Class;
using Command = WBP_Office.Enum.Command;
using DataFormat = WBP_Office.Enum.DataFormat;

namespace WBP_Office.SendMessage
{
    /// <summary>
    /// Holds no state, so any method can be called in any order and from any thread.
    /// </summary>
    public static class ToCommand
    {
        /// <summary>
        /// 清除資料
        /// </summary>
        public static Message dataClear()
        {
            // The trailing checksum bytes here are literals; they are not recomputed if the
            // command's enum value changes.
            return new Message((byte)Command.dataClear, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.dataClear, 0x01, 0x52 }
                });
        }

        /// <summary>
        /// 讀取單一波形: the index goes big-endian in two bytes, then the wave format.
        /// </summary>
        public static Message dataRead(int index, DataFormat format)
        {
            // Count 0x06 is the command byte, two index bytes, the format byte and the two
            // checksum bytes.
            List<byte> ret = new List<byte>(10) { 0x4d, 0xff, 0x00, 0x06, (byte)Command.dataRead };
            // For example, index 300 gives 300/256 = 1 and 300%256 = 44, so the bytes are 01 2C.
            // Only indexes 0 to 65535 fit these two bytes.
            ret.AddRange(new byte[2] { (byte)(index / 256), (byte)(index % 256) });
            ret.Add((byte)format);
            // The checksum is taken over everything added so far, header and count included, so it
            // must be the last thing appended.
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.dataRead, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 讀取全部量測資料
        /// </summary>
        public static Message dataReadAll()
        {
            // Same fixed three-byte count as dataClear, with its own literal checksum.
            return new Message((byte)Command.dataReadALL, new byte[][] {
                   new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.dataReadALL, 0x01, 0x4f }
                });
        }

        /// <summary>
        /// The key is cut to 32 characters and padded with zero bytes to exactly 32, giving count
        /// 0x23 (1 command + 32 key + 2 checksum). Each char is cast to a byte.
        /// </summary>
        public static Message devicDecrypt(string key)
        {
            List<byte> ret = new List<byte>(40) { 0x4d, 0xff, 0x00, 0x23, (byte)Command.deviceDecrypt };
            // Keys longer than 32 characters are cut, and shorter ones stay whole. A null key
            // throws here.
            key = key.Substring(0, Math.Min(32, key.Length));
            // The byte cast keeps only the low byte of each UTF-16 character.
            new List<char>(key.ToCharArray()).ForEach(x => ret.Add((byte)x));
            // Pads up to 32 key bytes, so the count stays 0x23. A 20-character key gets 12 zeros,
            // and an empty key gets 32.
            for (int i = 0; i < 32 - key.Length; i++)
            {
                ret.Add((byte)0x00);
            }
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.deviceDecrypt, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 裝置ID讀取
        /// </summary>
        public static Message deviceIDRead()
        {
            return new Message((byte)Command.deviceIDRead, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.deviceIDRead, 0x01, 0x5a }
            });
        }

        /// <summary>
        /// 讀取序號
        /// </summary>
        public static Message deviceSNRead()
        {
            // Count 0x04 covers the command, one zero payload byte and the two checksum bytes.
            return new Message((byte)Command.deviceSNRead, new byte[][] {
                new byte[8] { 0x4d, 0xff, 0x00, 0x04, (byte)Command.deviceSNRead, 0x00, 0x01, 0x5f }
            });
        }

        /// <summary>
        /// 功能設定讀取
        /// </summary>
        public static Message settingRead_BPM()
        {
            return new Message((byte)Command.settingRead_BPM, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.settingRead_BPM, 0x01, 0x56 }
            });
        }

        /// <summary>
        /// 功能設定寫入: count 0x12 = command, 15 payload bytes and the checksum.
        /// </summary>
        public static Message settingWrite_BPM(Setting_BPM setting)
        {
            // Each 16-bit value below is split high byte first. AutoMeasureNumber is cast to one
            // byte.
            List<byte> ret = new List<byte>(22) { 0x4d, 0xff, 0x00, 0x12, (byte)Command.settingWrite_BPM };
            // Payload layout is fixed by position; the zero bytes hold their slots.
            ret.AddRange(new byte[]
            {
                (byte)(setting.AUS_HI_infPressure / 256),
                (byte)(setting.AUS_HI_infPressure % 256),
                0,
                0,
                (byte)(setting.HI_infPressure / 256),
                (byte)(setting.HI_infPressure % 256),
                setting.SoftSWSET1,
                (byte)(setting.SW_AUS_Hide ? 0x01 : 0x00),
                0,
                (byte)(setting.RestTime / 256),
                (byte)(setting.RestTime % 256),
                (byte)(setting.IntervalTime / 256),
                (byte)(setting.IntervalTime % 256),
                (byte)setting.AutoMeasureNumber,
                0
            });
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.settingWrite_BPM, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 量測開始: the wave format the device sends after each result.
        /// </summary>
        public static Message StartRemoteMeasurement(DataFormat dataFormat)
        {
            // Count 0x04 is the command, the format byte and the two checksum bytes.
            List<byte> ret = new List<byte>(8) { 0x4d, 0xff, 0x00, 0x04, (byte)Command.StartRemoteMeasurement, (byte)dataFormat };
            ret.AddRange(PrivateFunction.GetChecksum(ret));
            return new Message((byte)Command.StartRemoteMeasurement, new byte[][] { ret.ToArray() });
        }

        /// <summary>
        /// 量測終止
        /// </summary>
        public static Message StopRemoteMeasurement()
        {
            return new Message((byte)Command.StopRemoteMeasurement, new byte[][] {
                new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.StopRemoteMeasurement, 0x01, 0x75 }
            });
        }

        /// <summary>
        /// 寫入時間: the year is sent as an offset from 2000.
        /// </summary>
        public static Message timeWrite(DateTime dateTime)
        {
            // Count 0x09 is the command, six time fields and the checksum.
            List<byte> ret = new List<byte>(14) { 0x4d, 0xff, 0x00, 0x09, (byte)Command.timeWrite };
            // The year byte can only hold the years 2000 to 2255. Month through second each fit
            // one byte as they are.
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
        /// 取得UserInfo 回傳Type= UserInfo
        /// </summary>
        public static Message userInfoRead()
        {
            // Another fixed frame, identical in layout to the other parameterless commands.
            return new Message((byte)Command.userInfoRead, new byte[][] {
                    new byte[7] { 0x4d, 0xff, 0x00, 0x03, (byte)Command.userInfoRead, 0x01, 0x54 }
                });
        }
    }
}
