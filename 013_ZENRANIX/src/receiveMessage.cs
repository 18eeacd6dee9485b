/*
 * Decodes one complete, checksum-verified frame into a Command: Device comes from byte 1, CMD from
 * byte 4, and Data from a per-command parse of the payload that begins at byte 5. Before the
 * switch, a serial-number reply is split into read or write by byte 5, and any 8-byte frame whose
 * byte 5 is the NACK code becomes NACK. Codes without a case come back with no Data assigned. Each
 * case reads fixed offsets and assumes the frame is long enough for them. Decoding a five-schedule
 * reply also writes the shared SW_AllReminder.BiOn flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Connection;
using Connection.Class;

namespace ZENRANIX
{
    public class ReceiveMessage
    {
        public static Command Resolve(Byte[] message)
        {

            Connection.Class.Command return_Command = new Connection.Class.Command()
            {
                Device = message[1],
                CMD = message[4]
            };
            // The two serial-number checks test only byte 5, so a deviceSNRead frame with any
            // other value there keeps its code; the NACK test runs last and overrides either.
            if ((message[4] == (byte)Enum.Command.deviceSNRead) && (message[5] == 0x00))
            {
                return_Command.CMD = (byte)Enum.Command.deviceSNRead;
            }
            if ((message[4] == (byte)Enum.Command.deviceSNRead) && (message[5] == 0x01))
            {
                return_Command.CMD = (byte)Enum.Command.deviceSNWrite;
            }
            if ((message[5] == (byte)Enum.Command.NACK) && (message.Length == 8))
            {
                return_Command.CMD = (byte)Enum.Command.NACK;
            }

            switch ((Enum.Command)return_Command.CMD)
            {
                case Enum.Command.dataReadALL: //讀全部量測資料
                    {
                        // The record count is bytes 6 and 7 read big-endian through a hex string,
                        // e.g. 0x01, 0x02 gives "0102" and 258; a count of 0 yields an empty list.
                        int Number = Convert.ToInt32(message[6].ToString("X2") + message[7].ToString("X2"), 16);
                        List<Class.MData> temp = new List<Class.MData>(Number);
                        BitArray yearBits = new BitArray(6);
                        BitArray monthBits = new BitArray(4);
                        BitArray dayBits = new BitArray(5);
                        BitArray hourBits = new BitArray(5);
                        BitArray minuteBits = new BitArray(6);
                        // Records are 15 bytes from offset 12: condition, Systole, DiaStole, Hr,
                        // four packed date-and-flag bytes, MAP, two-byte Mean_CBP_data, two-byte
                        // PVR_length, CSBP and CPP; Index numbers them from 1.
                        for (int i = 12; i < (Number * 15) + 12; i += 15)
                        {
                            // BitArray numbers bits least significant first, so byte i+4 holds
                            // indices 0-7, i+5 holds 8-15, i+6 holds 16-23 and i+7 holds 24-31.
                            BitArray dateBits = new BitArray(new Byte[] { message[i + 4], message[i + 5], message[i + 6], message[i + 7] });

                            // The year takes bits 7 and 6 of byte i+7 followed by bits 7 to 4 of
                            // byte i+4; the month is the low nibble of byte i+4, taken from bit 3
                            // down.
                            yearBits[0] = dateBits[31];
                            yearBits[1] = dateBits[30];
                            yearBits[2] = dateBits[7];
                            yearBits[3] = dateBits[6];
                            yearBits[4] = dateBits[5];
                            yearBits[5] = dateBits[4];
                            for (int temp_index = 0; temp_index < 4; temp_index++)
                            {
                                monthBits[temp_index] = dateBits[3 - temp_index];
                            }
                            // Day is bits 7 to 3 of byte i+5; hour is bits 2 to 0 of byte i+5
                            // followed by bits 7 and 6 of byte i+6; minute is bits 5 to 0 of byte
                            // i+6.
                            for (int temp_index = 0; temp_index < 5; temp_index++)
                            {
                                dayBits[temp_index] = dateBits[15 - temp_index];
                            }

                            for (int temp_index = 0; temp_index < 3; temp_index++)
                            {
                                hourBits[temp_index] = dateBits[10 - temp_index];
                            }
                            hourBits[3] = dateBits[23];
                            hourBits[4] = dateBits[22];

                            for (int temp_index = 0; temp_index < 6; temp_index++)
                            {
                                minuteBits[temp_index] = dateBits[21 - temp_index];
                            }

                            int iyear = 2000 + GlobalFunction.BitArrayToNumeral(yearBits);
                            int imonth = GlobalFunction.BitArrayToNumeral(monthBits);
                            int iday = GlobalFunction.BitArrayToNumeral(dayBits);
                            int ihour = GlobalFunction.BitArrayToNumeral(hourBits);
                            int imin = GlobalFunction.BitArrayToNumeral(minuteBits);


                            // A condition byte of 0x05 clears the manual-measurement flag; this
                            // must happen before the record is built, because the initializer
                            // reads bit 25.
                            if (message[i] == 0x05)
                            {
                                dateBits[25] = false;
                            }
                            // The year is an offset from 2000, and an impossible value such as
                            // month 0 or day 0 makes DateTime throw ArgumentOutOfRangeException,
                            // which aborts the whole decode.
                            DateTime _Time = new DateTime(iyear, imonth, iday, ihour, imin, 0);

                            // Bits 0 to 4 of byte i+7 become Afib, manual start, Anti_Artifact,
                            // LowBattery and the ABPM kind, in that order; the two-byte fields are
                            // big-endian.
                            temp.Add(new Class.MData()
                            {
                                Index = (i - 12) / 15 + 1,
                                Condition = message[i + 0],
                                Systole = message[i + 1],
                                DiaStole = message[i + 2],
                                Hr = message[i + 3],
                                Time = _Time,
                                ABPM = dateBits[28] ? Enum.ABPM.ABPM : Enum.ABPM.NonABPM,
                                LowBattery = dateBits[27],
                                Anti_Artifact = dateBits[26],
                                Start_of_a_manual_measurement = dateBits[25],
                                Afib = dateBits[24],
                                MAP = message[i + 8],
                                Mean_CBP_data = (message[i + 9] * 256) + message[i + 10],
                                PVR_length = (message[i + 11] * 256) + message[i + 12],
                                CSBP = message[i + 13],
                                CPP = message[i + 14]
                            });
                        }

                        return_Command.Data = temp;
                        break;
                    }
                case Enum.Command.dataRead: //讀取量測資料
                    {

                        Class.Data temp = new Class.Data()
                        {
                            Format = (Enum.DataFormat)(message[5])
                        };
                        // Payload bytes from 6 up to the 0x15 0xFE 0x0A 0x0D marker are big-endian
                        // 16-bit CBPData values, and bytes after the marker up to the two checksum
                        // bytes are CalCBP values; e.g. a marker at 10 gives CBPData from pairs
                        // 6-7 and 8-9. Without the marker, both lists stay as constructed.
                        var iIndex = Connection.GlobalFunction.SearchArrayByArray(message, new byte[] { 0x15, 0xFE, 0x0A, 0x0D });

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
                case Enum.Command.userInfoRead: //取使用者資訊
                    {
                        Class.UserInfo temp = new Class.UserInfo();
                        StringBuilder text = new StringBuilder(30);
                        // UserID is the 30 characters at bytes 5 to 34 and FMVersion the 3 at
                        // bytes 35 to 37, each byte taken as one char, with NULs turned into
                        // spaces and trailing spaces trimmed.
                        for (int i = 5; i < 35; i++)
                            text.Append((char)message[i]);
                        temp.UserID = text.ToString().Replace('\0', ' ').TrimEnd();
                        text.Clear();
                        for (int i = 35; i < 38; i++)
                            text.Append((char)message[i]);
                        temp.FMVersion = text.ToString().Replace('\0', ' ').TrimEnd();
                        // Bytes 38 to 40 are the year offset from 2000, the month and the day;
                        // bytes 41 and 42 are a big-endian MaxMemory.
                        temp.FMDate = new DateTime(2000 + message[38], message[39], message[40]);
                        temp.MaxMemory = message[41] * 256 + message[42];

                        // Byte 43 is a feature mask: bit 0 IHB, bit 1 Afib, bit 2 CBP.
                        BitArray featureBits = new BitArray(new byte[] { message[43] });
                        temp.CBP = featureBits[2];
                        temp.Afib = featureBits[1];
                        temp.IHB = featureBits[0];
                        // The voltage is stored in tenths, e.g. 37 becomes 3.7.
                        temp.BatteryVoltage = (float)(message[44] / 10.0);
                        // Byte 45 is printed in decimal, and its first two digits become the first
                        // two version parts, e.g. 10 with byte 46 = 7 gives V1.0.7, which
                        // ZENRANIX.Device_OnConnected turns into 1007; a value below 10 has only
                        // one digit, so digits[1] throws.
                        string digits = message[45].ToString();
                        temp.ProtocolID = string.Format("V{0}.{1}.{2}", digits[0], digits[1], (int)message[46]);
                        temp.arrhythmiaDisplay = (Enum.arrhythmiaDisplay)message[47];
                        return_Command.Data = temp;

                        break;
                    }
                case Enum.Command.settingRead_ABPM: //讀ABPM設定
                    {
                        // Bytes 5 to 13 map one to one in order, except HI_infPressure, which is
                        // big-endian bytes 9 and 10.
                        Class.Setting_ABPM temp_Setting_ABPM = new Class.Setting_ABPM()
                        {
                            ABPMStart_1 = message[5],
                            ABPMEnd_1 = message[6],
                            ABPMInt_1 = message[7],
                            ABPMInt_2 = message[8],
                            HI_infPressure = ((message[9] * 256) + message[10]),
                            SoftSWSET1 = message[11],
                            CBPInt_1 = message[12],
                            CBPInt_2 = message[13]
                        };
                        return_Command.Data = temp_Setting_ABPM;
                        break;
                    }
                case Enum.Command.deviceIDRead://取 ID
                    {
                        Class.DeviceID_and_Info temp = new Class.DeviceID_and_Info();
                        StringBuilder text = new StringBuilder(12);
                        // Bytes 6 to 11 become a 12-character uppercase hex ID, each byte padded
                        // to two digits, e.g. 0x0A gives 0A.
                        for (int i = 6; i < 12; i++)
                            text.Append(Convert.ToString(message[i], 16).PadLeft(2, '0'));
                        temp.ID = text.ToString().ToUpper();
                        temp.ConnectType = (Enum.ConnectType)message[12];
                        // Mea_times is a 24-bit big-endian count in bytes 14 to 16; byte 13 is not
                        // read.
                        temp.Mea_times = (((message[14] * 0x10000) + (message[15] * 0x100) + message[16]));
                        // Error counters are 2-byte big-endian values in 3-byte slots from byte
                        // 18, so counter i reads bytes 18+3i and 19+3i, e.g. counter 2 is bytes 24
                        // and 25; a 34-byte frame carries five counters, ending at byte 31 just
                        // before the checksum, and any other length is read as six.
                        int counterCount = 6;
                        if(message.Length==34) {
                            counterCount = 5;
                        }
                        for (int i = 0; i < counterCount; i++)
                        {
                            temp.ErrorCount[i] = (message[18 + (i * 3)] * 0x100 + message[19 + (i * 3)]);
                        }
                        return_Command.Data = temp;
                        break;
                    }
                case Enum.Command.settingRead_Map_Format://取 Mapping 格式
                    {
                        Enum.MapFormat temp_MapFormat = (Enum.MapFormat)(message[5]);
                        return_Command.Data = temp_MapFormat;
                        break;
                    }
                case Enum.Command.timeRead://取時鐘
                    {
                        // Bytes 6 to 11 are the year offset from 2000, month, day, hour, minute
                        // and second; byte 5 is skipped, and an impossible value makes DateTime
                        // throw.
                        DateTime temp_DateTime = new DateTime(2000 + message[6], message[7], message[8], message[9], message[10], message[11]);
                        return_Command.Data = temp_DateTime;
                        break;
                    }
                case Enum.Command.settingRead_BPM_Function://取BPM功能設定
                    {
                        Class.Setting_BPM_Function temp_Setting_BPM_Function = new Class.Setting_BPM_Function()
                        {
                            Func_Set1 = message[5]
                        };
                        return_Command.Data = temp_Setting_BPM_Function;
                        break;
                    }

                case Enum.Command.bluetoothnameRead://讀藍芽名稱
                    {
                        // The name is the 17 bytes at 5 to 21, decoded as in userInfoRead.
                        StringBuilder text = new StringBuilder(17);
                        for (int i = 5; i < 22; i++)
                            text.Append((char)message[i]);
                        return_Command.Data = text.ToString().Replace('\0', ' ').TrimEnd();
                        break;
                    }
                case Enum.Command.deviceDecrypt://device decrypt
                    {
                        // An 8-byte frame carries the result in byte 5, and a longer one carries
                        // it in byte 12.
                        if (message.Length == 8)
                        {
                            return_Command.Data = (Enum.Decrypt)message[5];
                        }
                        else
                        {
                            return_Command.Data = (Enum.Decrypt)message[12];
                        }

                        break;
                    }
                case Enum.Command.deviceSNWrite:
                    {
                        // This clears byte 0 of the array passed in, which the caller sees, and
                        // assigns no Data.
                        message[0] = 0x00;
                        break;
                    }

                case Enum.Command.deviceSNRead:
                    {
                        string DeviceSN = string.Empty;
                        int i;
                        int Digit = 0;
                        // The serial number is the ASCII run from byte 6 up to the first 0x00,
                        // capped at 21 bytes (6 to 26), e.g. 'A', 'B', '1', 0x00 gives AB1.
                        for (i = 6; i <= 26; i++)
                        {
                            if (message[i] == 0x00)
                            {
                                break;
                            }
                            Digit = Digit + 1;
                        }
                        DeviceSN = Encoding.ASCII.GetString(message, 6, Digit);
                        return_Command.Data = DeviceSN;
                        break;
                    }

                case Enum.Command.settingRead_FiveSchedule:
                    {
                        ABPM_5ScheduleObj ABPM_5ScheduleObj = new ABPM_5ScheduleObj();
                        // Bytes 5 to 19 are five start, end and interval triples, one per period,
                        // and bytes 20 and 21 are a big-endian HI_infPressure.
                        ABPM_5ScheduleObj.ABPM_period_1.start = message[5];
                        ABPM_5ScheduleObj.ABPM_period_1.end = message[6];
                        ABPM_5ScheduleObj.ABPM_period_1.interval = message[7];

                        ABPM_5ScheduleObj.ABPM_period_2.start = message[8];
                        ABPM_5ScheduleObj.ABPM_period_2.end = message[9];
                        ABPM_5ScheduleObj.ABPM_period_2.interval = message[10];

                        ABPM_5ScheduleObj.ABPM_period_3.start = message[11];
                        ABPM_5ScheduleObj.ABPM_period_3.end = message[12];
                        ABPM_5ScheduleObj.ABPM_period_3.interval = message[13];

                        ABPM_5ScheduleObj.ABPM_period_4.start = message[14];
                        ABPM_5ScheduleObj.ABPM_period_4.end = message[15];
                        ABPM_5ScheduleObj.ABPM_period_4.interval = message[16];

                        ABPM_5ScheduleObj.ABPM_period_5.start = message[17];
                        ABPM_5ScheduleObj.ABPM_period_5.end = message[18];
                        ABPM_5ScheduleObj.ABPM_period_5.interval = message[19];

                        ABPM_5ScheduleObj.HI_infPressure = ((message[20] * 256) + message[21]);

                        // Byte 22 packs per-period silent flags in bits 0 to 4, the global BiOn
                        // flag in bit 6 and SW_checkhide in bit 7; bit 5 is not read. E.g. 0x45
                        // marks periods 1 and 3 silent, sets BiOn and clears SW_checkhide.
                        if ((message[22] & 0x80) > 0) // bit 7 為 1
                        {
                            ABPM_5ScheduleObj.SW_checkhide = true;
                        }
                        else
                        {
                            ABPM_5ScheduleObj.SW_checkhide = false;
                        }
                        ABPM_5ScheduleObj.ABPM_period_1.silent = bitToBoolean(message[22] & 0x01);
                        ABPM_5ScheduleObj.ABPM_period_2.silent = bitToBoolean(message[22] & 0x02);
                        ABPM_5ScheduleObj.ABPM_period_3.silent = bitToBoolean(message[22] & 0x04);
                        ABPM_5ScheduleObj.ABPM_period_4.silent = bitToBoolean(message[22] & 0x08);
                        ABPM_5ScheduleObj.ABPM_period_5.silent = bitToBoolean(message[22] & 0x10);

                        if ((message[22] & 0x40) > 0) // bit 6 為 1
                        {
                            // BiOn is static and overwritten by every five-schedule reply, so it
                            // holds the most recently decoded value across all instances.
                            SW_AllReminder.BiOn = true;
                        }
                        else
                        {
                            SW_AllReminder.BiOn = false;
                        }

                        // Bytes 23 and 24 use the same bit-per-period layout, bit 0 for period 1
                        // through bit 4 for period 5, for the BP and CBP measurement-off flags.
                        ABPM_5ScheduleObj.ABPM_period_1.BP_meas_off = bitToBoolean(message[23] & 0x01);
                        ABPM_5ScheduleObj.ABPM_period_2.BP_meas_off = bitToBoolean(message[23] & 0x02);
                        ABPM_5ScheduleObj.ABPM_period_3.BP_meas_off = bitToBoolean(message[23] & 0x04);
                        ABPM_5ScheduleObj.ABPM_period_4.BP_meas_off = bitToBoolean(message[23] & 0x08);
                        ABPM_5ScheduleObj.ABPM_period_5.BP_meas_off = bitToBoolean(message[23] & 0x10);

                        ABPM_5ScheduleObj.ABPM_period_1.CBP_meas_off = bitToBoolean(message[24] & 0x01);
                        ABPM_5ScheduleObj.ABPM_period_2.CBP_meas_off = bitToBoolean(message[24] & 0x02);
                        ABPM_5ScheduleObj.ABPM_period_3.CBP_meas_off = bitToBoolean(message[24] & 0x04);
                        ABPM_5ScheduleObj.ABPM_period_4.CBP_meas_off = bitToBoolean(message[24] & 0x08);
                        ABPM_5ScheduleObj.ABPM_period_5.CBP_meas_off = bitToBoolean(message[24] & 0x10);

                        // A start of 0xFF marks a period disabled; any other start leaves disable
                        // as the object was constructed.
                        if (ABPM_5ScheduleObj.ABPM_period_1.start == 0xFF)
                        {
                            ABPM_5ScheduleObj.ABPM_period_1.disable = true;
                        }
                        if (ABPM_5ScheduleObj.ABPM_period_2.start == 0xFF)
                        {
                            ABPM_5ScheduleObj.ABPM_period_2.disable = true;
                        }
                        if (ABPM_5ScheduleObj.ABPM_period_3.start == 0xFF)
                        {
                            ABPM_5ScheduleObj.ABPM_period_3.disable = true;
                        }
                        if (ABPM_5ScheduleObj.ABPM_period_4.start == 0xFF)
                        {
                            ABPM_5ScheduleObj.ABPM_period_4.disable = true;
                        }
                        if (ABPM_5ScheduleObj.ABPM_period_5.start == 0xFF)
                        {
                            ABPM_5ScheduleObj.ABPM_period_5.disable = true;
                        }

                        return_Command.Data = ABPM_5ScheduleObj;
                        break;
                    }

                default:
                    break;
            }
            return return_Command;
        }

        /// <summary>
        /// Callers pass single-bit masks, so any set bit gives true, e.g. 0x04 &amp; 0x04 = 4
        /// yields true and 0 yields false.
        /// </summary>
        public static bool bitToBoolean(int input)
        {
            if (input > 0)
            {
                return true;
            }
            return false;
        }
    }
}
