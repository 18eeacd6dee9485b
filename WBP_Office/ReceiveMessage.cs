using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Connection;
using WBP_Office.Class;
using Command = WBP_Office.Enum.Command;
using Condition = WBP_Office.Enum.Condition;
using DataFormat = WBP_Office.Enum.DataFormat;
using Status = WBP_Office.Enum.Status;

namespace WBP_Office
{
    public class ReceiveMessage
    {
        /// <summary>
        /// Takes one whole frame: header, device at [1], length at [2..3], command at [4], payload
        /// from [5], then two checksum bytes.
        /// </summary>
        public static Connection.Class.Command Resolve(Byte[] message)
        {
            Connection.Class.Command return_Command = new Connection.Class.Command()
            {
                Device = message[1],
                CMD = message[4]
            };
            // Command 0x0F carries two replies told apart by the byte at [5]: 0x00 stays 0x0F and
            // 0x01 is recoded as 0x1F.
            if ((message[4] == (byte)Command.deviceSNRead) && (message[5] == 0x01))
            {
                return_Command.CMD = 0x1F;
            }
            // Any 8-byte frame with 0x91 at [5] is a NACK whatever [4] held.
            if ((message[5] == (byte)Command.NACK) && (message.Length == 8))
            {
                return_Command.CMD = (byte)Command.NACK;
            }

            switch ((Command)return_Command.CMD)
            {
                case Command.dataReadALL: //讀全部量測資料
                    {
                        // Record count, big-endian; records of 15 bytes from offset 12. A short
                        // frame yields fewer records.
                        int Number = (message[6] * 256) + message[7];
                        List<MData> temp = new List<MData>(Number);
                        for (int i = 12; i < (Number * 15) + 12 && i + 15 <= message.Length - 2; i += 15)
                        {
                            MData item = new MData() { Index = (i - 12) / 15 };
                            ReadRecord(message, i, item);
                            temp.Add(item);
                        }
                        return_Command.Data = temp;
                        break;
                    }
                case Command.MeasurementResults: //遠端量測結果
                    {
                        // One record at offset 12, read like a stored one.
                        MData_Measurement temp = new MData_Measurement();
                        ReadRecord(message, 12, temp);
                        return_Command.Data = temp;
                        break;
                    }
                case Command.dataRead: //讀取量測波形
                    {
                        Data temp = new Data()
                        {
                            Format = (DataFormat)(message[5])
                        };
                        // The marker 15 FE 0A 0D splits the payload. Big-endian 16-bit values
                        // before it go to CBPData, values after it to CalCBP, stopping before the
                        // checksum. Without the marker both lists stay empty.
                        var iIndex = GlobalFunction.SearchArrayByArray(message, new byte[] { 0x15, 0xFE, 0x0A, 0x0D });
                        if (iIndex != -1)
                        {
                            for (int i = 6; i < iIndex; i += 2)
                            {
                                temp.CBPData.Add(message[i] * 256 + message[i + 1]);
                            }
                            for (int i = iIndex + 4; i < message.Length - 2; i += 2)
                            {
                                temp.CalCBP.Add(message[i] * 256 + message[i + 1]);
                            }
                        }
                        return_Command.Data = temp;
                        break;
                    }
                case Command.userInfoRead: //取使用者資訊
                    {
                        UserInfo temp = new UserInfo();
                        StringBuilder text = new StringBuilder(3);
                        // [5..34] hold the user ID, which this model leaves blank.
                        for (int i = 35; i < 38; i++)
                            text.Append((char)message[i]);
                        temp.FMVersion = text.ToString().Replace('\0', ' ').TrimEnd();
                        // The year is an offset from 2000.
                        temp.FMDate = new DateTime(2000 + message[38], message[39], message[40]);
                        // Feature flags: bit 2 CBP, bit 1 Afib (BitArray index 0 is the lowest bit).
                        BitArray featureBits = new BitArray(new byte[] { message[43] });
                        temp.CBP = featureBits[2];
                        temp.Afib = featureBits[1];
                        return_Command.Data = temp;
                        break;
                    }
                case Command.settingRead_BPM: //讀BPM設定
                    {
                        return_Command.Data = new Setting_BPM()
                        {
                            AUS_HI_infPressure = (message[5] * 256) + message[6],
                            HI_infPressure = (message[9] * 256) + message[10],
                            SoftSWSET1 = message[11],
                            SW_AUS_Hide = (message[12] & 0x01) != 0,
                            RestTime = (message[14] * 256) + message[15],
                            IntervalTime = (message[16] * 256) + message[17],
                            AutoMeasureNumber = message[18],
                        };
                        break;
                    }
                case Command.deviceIDRead://取 ID
                    {
                        StringBuilder text = new StringBuilder(12);
                        // Six bytes at [6..11] become 12 uppercase hex characters.
                        for (int i = 6; i < 12; i++)
                            text.Append(message[i].ToString("X2"));
                        return_Command.Data = new DeviceID_and_Info() { ID = text.ToString() };
                        break;
                    }
                case Command.deviceSNRead:
                    {
                        // The serial number is ASCII from byte 6 and ends at the first zero byte
                        // or the checksum.
                        int end = 6;
                        while (end < message.Length - 2 && message[end] != 0)
                        {
                            end++;
                        }
                        return_Command.Data = Encoding.ASCII.GetString(message, 6, end - 6);
                        break;
                    }
                case Command.RemoteStatus:
                    {
                        return_Command.Data = new Remote_Measurement_Status()
                        {
                            Status = (Status)message[5],
                            Measurement_Total = message[7],
                            Countdown = (message[8] * 256) + message[9],
                        };
                        break;
                    }

                // Other commands return just Device and CMD, with no Data.
                default:
                    break;
            }
            return return_Command;
        }

        /// <summary>
        /// One 15-byte record: condition, systolic, diastolic, pulse, four date/flag bytes, MAP,
        /// two 16-bit CBP values, CSBP, CPP. Date bits as BitArray over the four bytes: year 31,30,
        /// 7..4; month 3..0; day 15..11; hour 10..8,23,22; minute 21..16; flags 24 Afib, 25 manual
        /// start, 27 low battery.
        /// </summary>
        private static void ReadRecord(Byte[] message, int i, MData item)
        {
            BitArray dateBits = new BitArray(new Byte[] { message[i + 4], message[i + 5], message[i + 6], message[i + 7] });
            int iyear = 2000 + GlobalFunction.BitArrayToNumeral(Bits(dateBits, 31, 30, 7, 6, 5, 4));
            int imonth = GlobalFunction.BitArrayToNumeral(Bits(dateBits, 3, 2, 1, 0));
            int iday = GlobalFunction.BitArrayToNumeral(Bits(dateBits, 15, 14, 13, 12, 11));
            int ihour = GlobalFunction.BitArrayToNumeral(Bits(dateBits, 10, 9, 8, 23, 22));
            int imin = GlobalFunction.BitArrayToNumeral(Bits(dateBits, 21, 20, 19, 18, 17, 16));

            item.Condition = (Condition)message[i + 0];
            item.Systole = message[i + 1];
            item.DiaStole = message[i + 2];
            item.Hr = message[i + 3];
            // An impossible field, such as month 0, makes DateTime throw.
            item.Time = new DateTime(iyear, imonth, iday, ihour, imin, 0);
            item.LowBattery = dateBits[27];
            // Condition 0x05 (AM data) clears the manual-measurement flag.
            item.Start_of_a_manual_measurement = message[i] != 0x05 && dateBits[25];
            item.Afib = dateBits[24];
            item.MAP = message[i + 8];
            item.Mean_CBP_data = (message[i + 9] * 256) + message[i + 10];
            item.PVR_length = (message[i + 11] * 256) + message[i + 12];
            item.CSBP = message[i + 13];
            item.CPP = message[i + 14];
        }

        /// <summary>
        /// The listed bits in order, most significant first, for BitArrayToNumeral.
        /// </summary>
        private static BitArray Bits(BitArray source, params int[] index)
        {
            BitArray ret = new BitArray(index.Length);
            for (int k = 0; k < index.Length; k++)
            {
                ret[k] = source[index[k]];
            }
            return ret;
        }
    }
}
