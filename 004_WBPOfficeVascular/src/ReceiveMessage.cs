/*
 * Decodes one complete received frame into a Command whose CMD is the byte at offset 4 and whose
 * Data holds the parsed payload. Before the switch, byte 5 splits a deviceSNRead code into a read
 * or a write. An 8-byte frame whose byte 5 is the NACK code becomes a NACK; that check runs last,
 * so it wins. Each case then reads fixed offsets and combines byte pairs big-endian as high * 256
 * + low. Commands without a case come back with Data unset.
 */
namespace WBP_Office_Vascular
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using global::WBP_Office_Vascular.Class;
    using global::WBP_Office_Vascular.Enum;

    public static class ReceiveMessage
    {

        public static Connection.Class.Command Resolve(byte[] message)
        {
            Connection.Class.Command Result = new Connection.Class.Command() { CMD = message[4], };

            if (message[4] == (byte)Enum_Command.deviceSNRead && message[5] == 0x00)
            { Result.CMD = (byte)Enum_Command.deviceSNRead; }

            if (message[4] == (byte)Enum_Command.deviceSNRead && message[5] == 0x01)
            { Result.CMD = (byte)Enum_Command.deviceSNWrite; }

            if (message[5] == (byte)Enum_Command.NACK && message.Length == 8)
            { Result.CMD = (byte)Enum_Command.NACK; }

            int index = 0;

            Enum_Command command = (Enum_Command)Result.CMD;
            switch (command)
            {
                case Enum_Command.dataReadALL:
                    // The hex-string round trip equals message[6] * 256 + message[7], so 0x01 0x02
                    // means 258 records.
                    int totalNumber = Convert.ToInt32(message[6].ToString("X2") + message[7].ToString("X2"), 16);

                    DRecord mDataField = new DRecord()
                    {

                        HistoryMode = (Enum_HistoryMode)message[5],
                        MDatas = new List<MData>(totalNumber),
                        HistoryBPMSetting = new HistoryBPMSetting(message[8]),
                    };

                    // Records start at offset 12 and are 45 bytes long. The loop stops after
                    // totalNumber records, or when a record's last used byte (offset 43) would lie
                    // past the end. A short frame therefore yields fewer records than it
                    // announces.
                    index = 12;
                    for (; index < (45 * totalNumber) + 12 && index + 43 < message.Length; index += 45)
                    {
                        // Index is 1-based: the record at offset 12 is 1 and the one at offset 57
                        // is 2.
                        MData Item = new MData() { Index = (index - 12) / 45 + 1, };

                        // Bytes 0–14 of a record describe the right arm. A first byte of 0xFE or a
                        // zero systole means no reading, and R becomes null. Bytes 4–6 are not
                        // read.
                        if (message[index] == 0xFE || message[(index + 1)] == 0)
                        {
                            Item.R = null;
                        }
                        else
                        {
                            Item.R.Condition = message[index];
                            Item.R.Systole = message[index + 1];
                            Item.R.DiaStole = message[index + 2];
                            Item.R.Formula_MAP = message[index + 3];
                            Item.R.Status = new Status(message[index + 7]);
                            Item.R.MAP = message[index + 8];
                            Item.R.mean_CBP_data = message[index + 9] * 256 + message[index + 10];
                            Item.R.PVR_length = message[index + 11] * 256 + message[index + 12];
                            Item.R.CSBP = message[index + 13];
                            Item.R.CPP = message[index + 14];
                        }

                        // The left arm uses the same 15-byte layout, starting at offset 15 of the
                        // record.
                        if (message[(index + 15)] == 0xFE || message[(index + 15 + 1)] == 0)
                        {
                            Item.L = null;
                        }
                        else
                        {
                            Item.L.Condition = message[(index + 15)];
                            Item.L.Systole = message[(index + 15 + 1)];
                            Item.L.DiaStole = message[(index + 15 + 2)];
                            Item.L.Formula_MAP = message[(index + 15 + 3)];
                            Item.L.Status = new Status(message[(index + 15 + 7)]);
                            Item.L.MAP = message[(index + 15 + 8)];
                            Item.L.mean_CBP_data = message[(index + 15 + 9)] * 256 + message[(index + 15 + 10)];
                            Item.L.PVR_length = message[(index + 15 + 11)] * 256 + message[(index + 15 + 12)];
                            Item.L.CSBP = message[(index + 15 + 13)];
                            Item.L.CPP = message[(index + 15 + 14)];
                        }

                        Item.CurrentMeasureNumber = message[(index + 30)];
                        Item.Hr = message[(index + 31)];
                        // ABI is sent multiplied by 100: 0x00 0x6E is 110, which is stored as
                        // 1.10.
                        Item.ABI = ((message[(index + 32)]) * 256 + message[(index + 33)]) / (double)100;
                        Item.PTT = message[(index + 34)] * 256 + message[(index + 35)];
                        Item.PWV = message[(index + 36)] * 256 + message[(index + 37)];
                        Item.Height = message[(index + 38)];
                        Item.InfoStatus = new InfoStatus(message[(index + 39)]);

                        // A zero in byte 40, which holds the year's low bits and the month, means
                        // there is no time; it is stored as tick 0 in UTC.
                        if (message[(index + 40)] == 0)
                        {
                            Item.Time = new DateTime(0, DateTimeKind.Utc);
                        }
                        else
                        {
                            // The time is bit-packed. Year = 2000 + (high nibble of byte 40 | low
                            // two bits of byte 39 shifted up four). Month = low nibble of byte 40.
                            // Day = top five bits of byte 41. Hour = low three bits of byte 41 * 4
                            // + top two bits of byte 42. Minute = low six bits of byte 42. Seconds
                            // are zero. Byte 40 = 0x57 with byte 39 low bits 00 gives year 2000 +
                            // 5 and month 7. Byte 39 therefore feeds both InfoStatus and the year.
                            DateTime time = new DateTime(
                               ((message[(index + 40)] & 0xF0) >> 4 |
                               (message[(index + 39)] & 0x03) << 4) + 2000,
                               message[(index + 40)] & 0x0F,
                               (message[(index + 41)] & 0xF8) >> 3,
                               (message[(index + 41)] & 0x07) * 4 +
                               (message[(index + 42)] & 0xC4) / 64,
                               (message[(index + 42)] & 0x3F), default);
                            Item.Time = time;
                        }

                        // Offset 43 is the last byte read, which matches the loop's bound.
                        Item.ABI_Error = (ABI_Error)message[(index + 43)];

                        mDataField.MDatas.Add(Item);
                    }

                    Result.Data = mDataField;

                    break;

                case Enum_Command.dataRead:

                    // Byte 5 selects the wave type and byte 6 the format; samples begin at byte 7.
                    WaveData waveData = new WaveData() { WaveType = (Enum_WaveType)message[5], Format = (Enum_DataFormat)message[6], };

                    // The four-byte marker ends the sample block, and SearchArrayByArray returns
                    // its byte offset. If it returns -1, no samples or CalCBP values are read, and
                    // the empty WaveData is still returned.
                    int StartIndex = PrivateFunction.SearchArrayByArray(message, new byte[] { 0x15, 0xFE, 0x0A, 0x0D });
                    if (StartIndex != -1)
                    {
                        switch (waveData.WaveType)
                        {
                            // Each sample is a big-endian 16-bit value, added to Data[0] until the
                            // marker is reached.
                            case Enum_WaveType.SingleCBP:

                                index = 7;
                                while (index < StartIndex)
                                {
                                    waveData.Data[0].Add((message[index]) * 256 + message[(index + 1)]);
                                    index += 2;
                                }

                                break;

                            // ABI samples come in interleaved pairs: the first goes to Data[0] and
                            // the second to Data[1], each divided by 10. For example, 0x01 0x2C is
                            // 300, stored as 30.0.
                            case Enum_WaveType.ABI:

                                index = 7;
                                while (index < StartIndex)
                                {
                                    waveData.Data[0].Add((message[index] * 256 + message[(index + 1)]) / (double)10);
                                    index += 2;
                                    waveData.Data[1].Add((message[index] * 256 + message[(index + 1)]) / (double)10);
                                    index += 2;
                                }

                                break;

                        }

                        // Skip the four marker bytes. CalCBP is read for every wave type,
                        // including wave types that have no sample case above.
                        index = StartIndex + 4;

                        // Stops before the last two bytes, which hold the checksum.
                        while (index < (message.Length - 2))
                        {
                            waveData.CalCBP.Add(message[index] * 256 + message[(index + 1)]);
                            index += 2;
                        }
                    }

                    Result.Data = waveData;

                    break;

                case Enum_Command.userInfoRead:
                    UserInfo userInfo = new UserInfo();
                    StringBuilder sb = new StringBuilder(30);

                    // The user ID is 30 bytes starting at offset 5; NULs become spaces and
                    // trailing spaces are trimmed.
                    index = 5;
                    while (index < (30 + 5))
                    {
                        sb.Append((char)message[index]);
                        index += 1;
                    }
                    userInfo.UserID = sb.ToString().Replace('\0', ' ').TrimEnd();
                    sb.Clear();

                    // The firmware version is the three bytes at offsets 35–37, cleaned the same
                    // way.
                    index = (30 + 5);
                    while (index < (30 + 5 + 3))
                    {
                        sb.Append((char)message[index]);
                        index += 1;
                    }
                    userInfo.FMVersion = sb.ToString().Replace('\0', ' ').TrimEnd();

                    // A zero month means no firmware date; the value then holds the local UTC
                    // offset as ticks (zero when the offset is negative) rather than a calendar date.
                    if (message[(30 + 5 + 3 + 1)] == 0)
                    {
                        userInfo.FMDate = new DateTime(Math.Max(0L, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Ticks));
                    }
                    else
                    {
                        // Bytes 38–40 hold the year after 2000, the month and the day.
                        userInfo.FMDate = new DateTime(
                        2000 + message[(30 + 5 + 3)],      //year
                        message[(30 + 5 + 3 + 1)],      //month
                        message[(30 + 5 + 3 + 1 + 1)]);     //day
                    }

                    // MaxMemory is the big-endian pair at bytes 41–42.
                    userInfo.MaxMemory = (message[(30 + 5 + 3 + 3)] * 256 +
                        message[(30 + 5 + 3 + 3 + 1)]);

                    // BitArray bit 0 is the least significant bit. So bit 4 is mask 0x10 (PWV),
                    // bit 3 is 0x08 (ABI), bit 2 is 0x04 (CBP) and bit 1 is 0x02 (Afib). Bits 0,
                    // 5, 6 and 7 are not read.
                    BitArray bitArray = new BitArray(new byte[] { message[(30 + 5 + 3 + 5)] });

                    userInfo.PWV = bitArray[4];
                    userInfo.ABI = bitArray[3];
                    userInfo.CBP = bitArray[2];
                    userInfo.Afib = bitArray[1];
                    // The battery voltage is sent in tenths: 42 gives 4.2.
                    userInfo.BatteryVoltage = (float)(message[(30 + 5 + 3 + 6)] / (double)10);

                    // The first two decimal digits of byte 45 and the value of byte 46 form the
                    // ID, so 12 and 3 give "V1.2.3". Byte 45 needs at least two decimal digits,
                    // otherwise indexing [1] throws.
                    userInfo.ProtocolID = $"V{message[(30 + 5 + 3 + 7)].ToString()[0]}" +
                        $".{message[(30 + 5 + 3 + 7)].ToString()[1]}" +
                        $".{ message[(30 + 5 + 3 + 8)]}";

                    userInfo.arrhythmiaDisplay = (Enum_arrhythmiaDisplay)message[(30 + 5 + 3 + 9)];

                    Result.Data = userInfo;
                    break;

                case Enum_Command.settingRead_BPM:
                    // Every setting comes from a fixed offset; 9–10, 14–15 and 16–17 are
                    // big-endian pairs. Bytes 6–8, 12 and 13 are not read.
                    Setting_BPM setting_BPM = new Setting_BPM()
                    {
                        Height = message[5],
                        HI_infPressure = (Enum_HI_infPressure)(message[9] * 256 + message[10]),
                        SoftSWSET1 = message[11],
                        RestTime = message[14] * 256 + message[15],
                        IntervalTime = message[16] * 256 + message[17],
                        AutoMeasureNumber = message[18],
                    };

                    Result.Data = setting_BPM;
                    break;

                case Enum_Command.deviceIDRead:
                    DeviceID_and_Info deviceID_and_Info = new DeviceID_and_Info();
                    StringBuilder sb1 = new StringBuilder(12);

                    // Bytes 6–11 become a 12-character ID. Each byte becomes two hex digits,
                    // padded and then upper-cased, so 0x0A gives "0A".
                    index = 6;
                    while (index < 12)
                    {
                        sb1.Append(Convert.ToString(message[index], 16).PadLeft(2, '0'));
                        index += 1;
                    }
                    deviceID_and_Info.ID = sb1.ToString().ToUpper();
                    deviceID_and_Info.ConnectType = (Enum_ConnectType)message[12];
                    // The right-arm measurement count is a 24-bit big-endian value in bytes 14–16.
                    deviceID_and_Info.R_Mea_times = message[(12 + 2)] * 65536 + message[(12 + 3)] * 256
                        + message[(12 + 4)];

                    index = 0;
                    // The five right-arm error counters sit three bytes apart, at 18, 21, 24, 27
                    // and 30. Only the first two bytes of each slot are read.
                    while (index < 5)
                    {
                        deviceID_and_Info.ErrorCountR[index] = message[18 + index * 3] * 256 + message[19 + index * 3];
                        index += 1;
                    }

                    // The left-arm count is in bytes 33–35, and its five counters start at 37, 40,
                    // 43, 46 and 49.
                    deviceID_and_Info.L_Mea_times = message[33] * 65536 + message[34] * 256 + message[35];

                    index = 0;
                    while (index < 5)
                    {
                        deviceID_and_Info.ErrorCountL[index] = message[37 + index * 3] * 256 + message[38 + index * 3];
                        index += 1;
                    }

                    Result.Data = deviceID_and_Info;
                    break;

                case Enum_Command.timeRead:
                    DateTime date = DateTime.MinValue;
                    // 0x91 in byte 5 marks an unset clock and yields tick 0 in UTC. Otherwise
                    // bytes 6–11 hold the year after 2000, month, day, hour, minute and second.
                    if (message[5] == 0x91)
                    { date = new DateTime(0, DateTimeKind.Utc); }
                    else
                    {
                        date = new DateTime(
                            2000 + message[6],
                            message[7],
                            message[8],
                            message[9],
                            message[10],
                            message[11]);
                    }

                    Result.Data = date;
                    break;

                case Enum_Command.settingRead_BPM_Function:

                    Result.Data = new Setting_BPM_Function(message[5], message[6]);
                    break;

                case Enum_Command.bluetoothnameRead:
                    // The name is the 17 bytes at offsets 5–21; NULs become spaces and trailing
                    // spaces are trimmed.
                    StringBuilder stringBuilder = new StringBuilder(17);

                    index = 5;
                    while (index < 22)
                    {
                        stringBuilder.Append((char)message[index]);
                        index += 1;
                    }

                    Result.Data = stringBuilder.ToString().Replace('\0', ' ').TrimEnd();
                    break;

                case Enum_Command.deviceDecrypt:
                    // An 8-byte frame carries the result at byte 5; any other length carries it at
                    // byte 12.
                    if (message.Length == 8)
                    {
                        Result.Data = (Enum_Decrypt)message[5];
                    }
                    else
                    {
                        Result.Data = (Enum_Decrypt)message[12];
                    }

                    break;

                case Enum_Command.deviceSNWrite:
                    // A write reply has no payload, so Data stays unset; the first byte of the
                    // passed array is overwritten with zero.
                    message[0] = 0;

                    break;

                case Enum_Command.deviceSNRead:
                    string deviceSN = string.Empty;
                    int thisIndex = 0;

                    // The serial is the ASCII text from byte 6 up to the first zero, at most 21
                    // bytes (offsets 6–26). For example, "AB12" followed by a 0 gives a count of
                    // 4.
                    for (int i = 6; i <= 26; i++)
                    {
                        if (message[i] == 0)
                        { break; }
                        thisIndex += 1;
                    }

                    deviceSN = Encoding.ASCII.GetString(message, 6, thisIndex);
                    Result.Data = deviceSN;
                    break;

                case Enum_Command.StartRemoteMeasurement:

                    // The result is a tuple of the mode in byte 5 and the format in byte 6.
                    Result.Data = ((Enum_HistoryMode)message[5], (Enum_DataFormat)message[6]);
                    break;

                case Enum_Command.RemoteStatus:

                    // Countdown and total time are the big-endian pairs at bytes 8–9 and 10–11.
                    Remote_Measurement_Status remote_Measurement_Status = new Remote_Measurement_Status()
                    {
                        Status = (Enum_Status)message[5],
                        Measurement_Number = message[6],
                        Measurement_Total = message[7],
                        Countdown = message[8] * 256 + message[9],
                        TotalMeasurementTime = message[10] * 256 + message[11],
                    };

                    Result.Data = remote_Measurement_Status;
                    break;

                case Enum_Command.MeasurementResults:

                    // Byte 5 is the mode, bytes 6–7 and 8–9 are the history and current counts,
                    // and byte 10 holds the setting bits.
                    MData_Measurement mData_Measurement = new MData_Measurement()
                    {

                        Mode = (Enum_HistoryMode)message[5],
                        History_Measurement_Times = Convert.ToInt32(message[6].ToString("X2") + message[7].ToString("X2"), 16),
                        Current_Measurement_Times = (message[8] * 256 + message[9]),

                        BPMSetting = new HistoryBPMSetting(message[10]),
                    };

                    // This reads a single record at offset 12, with the same 45-byte layout as
                    // dataReadALL. Here Index comes out as 0, not 1.
                    index = 12;
                    {
                        MData Item = new MData() { Index = (index - 12) / 45, };

                        if (message[index] == 0xFE || message[(index + 1)] == 0)
                        {
                            Item.R = null;
                        }
                        else
                        {
                            Item.R.Condition = message[index];
                            Item.R.Systole = message[index + 1];
                            Item.R.DiaStole = message[index + 2];
                            Item.R.Formula_MAP = message[index + 3];
                            Item.R.Status = new Status(message[index + 7]);
                            Item.R.MAP = message[index + 8];
                            Item.R.mean_CBP_data = message[index + 9] * 256 + message[index + 10];
                            Item.R.PVR_length = message[index + 11] * 256 + message[index + 12];
                            Item.R.CSBP = message[index + 13];
                            Item.R.CPP = message[index + 14];
                        }

                        if (message[(index + 15)] == 0xFE || message[(index + 15 + 1)] == 0)
                        {
                            Item.L = null;
                        }
                        else
                        {
                            Item.L.Condition = message[(index + 15)];
                            Item.L.Systole = message[(index + 15 + 1)];
                            Item.L.DiaStole = message[(index + 15 + 2)];
                            Item.L.Formula_MAP = message[(index + 15 + 3)];
                            Item.L.Status = new Status(message[(index + 15 + 7)]);
                            Item.L.MAP = message[(index + 15 + 8)];
                            Item.L.mean_CBP_data = message[(index + 15 + 9)] * 256 + message[(index + 15 + 10)];
                            Item.L.PVR_length = message[(index + 15 + 11)] * 256 + message[(index + 15 + 12)];
                            Item.L.CSBP = message[(index + 15 + 13)];
                            Item.L.CPP = message[(index + 15 + 14)];
                        }

                        Item.CurrentMeasureNumber = message[(index + 30)];
                        Item.Hr = message[(index + 31)];
                        Item.ABI = ((message[(index + 32)]) * 256 + message[(index + 33)]) / (double)100;
                        Item.PTT = message[(index + 34)] * 256 + message[(index + 35)];
                        Item.PWV = message[(index + 36)] * 256 + message[(index + 37)];
                        Item.Height = message[(index + 38)];
                        Item.InfoStatus = new InfoStatus(message[(index + 39)]);

                        if (message[(index + 40)] == 0)
                        {
                            Item.Time = new DateTime(0, DateTimeKind.Utc);
                        }
                        else
                        {
                            DateTime time = new DateTime(
                               ((message[(index + 40)] & 0xF0) >> 4 |
                               (message[(index + 39)] & 0x03) << 4) + 2000,
                               message[(index + 40)] & 0x0F,
                               (message[(index + 41)] & 0xF8) >> 3,
                               (message[(index + 41)] & 0x07) * 4 +
                               (message[(index + 42)] & 0xC4) / 64,
                               (message[(index + 42)] & 0x3F), default);
                            Item.Time = time;
                        }

                        mData_Measurement.MData = Item;

                        Item.ABI_Error = (ABI_Error)message[(index + 43)];
                        Item.MData_Enable_M_PWV = mData_Measurement.BPMSetting.Enable_PWV;
                    }

                    Result.Data = mData_Measurement;
                    break;
            }

            return Result;
        }

    }
}
