/*
 * Checks and decodes byte arrays from a measuring device into lists of Data rows or memo timestamp
 * strings. Each parser first checks a one-byte additive checksum at the end of the array. It then
 * reads fixed-width records after byte 0 and unpacks a bit-packed date from four bytes per record.
 * Most parsers then add summary rows read from the blocks after the last record. Two static fields
 * are shared by all calls: _offsetYear, which must be set before parsing, and ErrCount, which the
 * ABP parsers reset and fill.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZENRANIX_I.Decode
{
    public class DataParser
    {
        /// <summary>
        /// Static and added to every decoded year, so one value applies to all parses. It starts at
        /// 0.
        /// </summary>
        private static int _offsetYear;

        /// <summary>
        /// Reset to zero at the start of each ABP parse and increased once for each record that
        /// starts with 'E','r'. It therefore reports only the most recent ABP parse, and reads zero
        /// if that parse failed its checksum.
        /// </summary>
        public static int ErrCount;

        /// <summary>
        /// This is an instance property backed by the static field. Setting it on any instance
        /// changes the years for every later parse by every caller.
        /// </summary>
        public int offsetYear
        {
            get
            {
                return _offsetYear;
            }
            set
            {
                _offsetYear = value;

            }
        }


        /// <summary>
        /// Adds bytes 1 through size-3, letting the sum wrap within a byte. It formats the sum as
        /// two uppercase hex digits and requires their ASCII codes in the last two bytes. For
        /// example, a sum of 0x3A gives '3','A', so the last two bytes must be 0x33 and 0x41. Byte
        /// 0 is left out of the sum.
        /// </summary>
        private static bool CheckSum(byte[] DataAry, int size)
        {
            byte checkSum = 00;

            // If size is larger than the array, the loop throws. The catch swallows that, and the
            // partial sum is still compared below.
            try
            {
                for (int i = 1; i <= size - 3; i++)
                {
                    checkSum = (byte)(checkSum + DataAry[i]);
                }
            }
            catch (Exception)
            {

            }

            Encoding encoding = Encoding.ASCII;
            // A byte formatted with X2 always gives exactly two characters, so the last two
            // characters are the whole value.
            char[] hashmark = string.Format("{0:X2}", checkSum).ToCharArray();
            char[] testChar = new char[] { hashmark[hashmark.Length - 2], hashmark[hashmark.Length - 1] };
            byte[] tmp = encoding.GetBytes(testChar);

            // This indexing is outside the try, so size must be at least 2 and no larger than the
            // array.
            if (DataAry[size - 2] == tmp[0] && DataAry[size - 1] == tmp[1])
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds bytes 1 through size-2, wrapping within a byte, and requires the last byte to equal
        /// that sum. Comparing the two hex strings is the same as comparing the byte values. For
        /// example, bytes summing to 0x1F4 wrap to 0xF4, so the last byte must be 0xF4. Byte 0 is
        /// not summed. Any exception, such as an empty array, returns false.
        /// </summary>
        private static bool CheckSumData(byte[] DataAry, int size)
        {
            byte checkSum = 00;

            try
            {
                for (int i = 1; i <= size - 2; i++)
                {
                    checkSum = (byte)(checkSum + DataAry[i]);
                }

                char[] c = string.Format("{0:X2}", checkSum).ToCharArray();
                string tmp = string.Format("{0}{1}", c[0], c[1]);

                if (string.Format("{0:X2}", DataAry[size - 1]) == tmp)
                {
                    return true;
                }

                else
                {
                    return false;
                }
            }
            catch (Exception)
            {

            }

            return false;
        }

        /// <summary>
        /// Runs 11 passes, with j going 1, 3, … 21. Each pass reads a pair of bytes, because k
        /// moves once through ++k and once at the end: (9,10), (11,12), … (29,30). The array must
        /// therefore hold at least 31 bytes. Pieces that are "\0" or blank are dropped, and the
        /// rest are joined in order.
        /// </summary>
        private static string GetIDInData(byte[] dataAry)
        {
            string id = "";
            int j = 1;
            int k = 9;
            while (j <= 22)
            {
                string temperID = FormatTransfer.ByteToString(new byte[] { dataAry[k], dataAry[++k] });
                if (temperID != "\0" && !String.IsNullOrWhiteSpace(temperID))
                    id += temperID;
                j += 2;
                k++;
            }
            return id;
        }

        /// <summary>
        /// Expects a 7-byte header in bytes 1 to 7, in which byte 1 gives the count and byte 7 is a
        /// flag. Records of 7 bytes follow from byte 8. The result has dataNum dated rows plus one
        /// undated trailing row. If the checksum fails, it returns false with an empty list.
        /// </summary>
        internal static bool ParseUsuData(byte[] dataAry, out List<Data> usuData)
        {
            usuData = new List<Data>();
            if (!CheckSumData(dataAry, dataAry.Length))
                return false;
            // For example, dataAry[1] = 11 gives 10 dated rows. A value of 0 gives -1, so the loop
            // is skipped and the trailing row reads bytes 1 to 3 of the header.
            int dataNum = dataAry[1] - 1;   //use data length to check last data
            // A flag of 1 forces 250 records. The array then needs at least 1761 bytes, or the
            // indexing below throws, and nothing here catches that.
            if (dataAry[7] == 1)
            {
                dataNum = 250;
            }
            for (int i = 0; i < dataNum; i++)
            {
                // Record i takes bytes 8+7i to 14+7i. The first three bytes are raw systole,
                // diastole and pulse values. The last four bytes pack the date, the time and
                // flags.
                Data data = new Data() {
                    Systole = dataAry[(1 + (7 * (i + 1)))].ToString(),
                    Diastole = dataAry[(2 + (7 * (i + 1)))].ToString(),
                    Pulse = dataAry[(3 + (7 * (i + 1)))].ToString()
                };

                // t01 to t04 are treated as 8-character bit strings indexed by position. Each
                // field is built from slices of them and parsed in base 2, so the first character
                // taken becomes the highest bit of the field.
                string t01 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + (7 * (i + 1)))]));
                string t02 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + (7 * (i + 1)))]));
                string t03 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + (7 * (i + 1)))]));
                string t04 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + (7 * (i + 1)))]));
                string y = string.Empty;
                // The year has 5 bits: t04[0] followed by t01[0..3], giving 0 to 31 before the
                // offset. For example, '1' followed by "1000" gives "11000" = 24, which becomes
                // "2024" when the offset is 0.
                y += t04[0];
                for (int j = 0; j < 4; ++j)
                    y += t01[j];
                int year = Convert.ToByte(y, 2);
                year += _offsetYear;
                string Y = string.Format("20{0:00}", year);
                // The month is t01[4..7], the day is t02[0..4], the hour is t02[5..7] followed by
                // t03[0..1], and the minute is t03[2..7]. For example, t01 "10000011", t02
                // "00101011" and t03 "10011110" give month 3, day 5, hour "01110" = 14 and minute
                // "011110" = 30.
                string mon = string.Empty;
                for (int j = 4; j < 8; ++j)
                    mon += t01[j];
                string Mon = Convert.ToByte(mon,2).ToString();

                string date = string.Empty;
                for (int j = 0; j < 5; ++j)
                    date += t02[j];
                string Date = Convert.ToByte(date, 2).ToString();

                string h = string.Empty;
                for (int j = 5; j < 8; ++j)
                    h += t02[j];
                for (int j = 0; j < 2; ++j)
                    h += t03[j];
                int hh = Convert.ToByte(h, 2);
                string mi = string.Empty;
                for (int j = 2; j < 8; ++j)
                    mi += t03[j];
                int m = Convert.ToByte(mi, 2);


                // A month and day that are both zero mean no date was set, and the time bits are
                // then ignored. Month and day are not zero-padded here, so the example above gives
                // "2024-3-5 14:30".
                if (Mon == "0" && Date == "0")
                {
                    data.MeasureDateTime = "---";
                }
                else
                {
                    data.MeasureDateTime = string.Format("{0}-{1}-{2} {3:00}:{4:00}", Y, Mon, Date, hh, m);
                }

                // Any value other than '0' in the last character of t04 marks AFIB. This parser
                // reads no other t04 flags.
                if (t04[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    data.Arr = ArrhythmiaEnum.noArr;
                }
                data.DataType = Data.DataTypeEnum.usual;
                usuData.Add(data);
            }

            // The trailing row comes from the slot just after the last record and uses only that
            // slot's first three bytes. Arr is left at its default because it is never set.
            var data2 = new Data()
            {
                Systole = dataAry[(8 + (7 * dataNum))].ToString(),
                Diastole = dataAry[(9 + (7 * dataNum))].ToString(),
                Pulse = dataAry[(10 + (7 * dataNum))].ToString(),
                MeasureDateTime = "---",
                DataType = Data.DataTypeEnum.usual
            };
            usuData.Add(data2);

            return true;
        }

        /// <summary>
        /// Reads exactly 56 records of 7 bytes from byte 1, with no header block. These are
        /// followed by three summary blocks. The array needs at least 410 bytes, and the result
        /// always has 59 rows.
        /// </summary>
        internal static bool ParseDiagData(byte[] dataAry, out List<Data> diagData)
        {
            diagData = new List<Data>();
            Data data;
            int dataNum = 56;
            if (!CheckSumData(dataAry, dataAry.Length))
                return false;
            for (int i = 0; i < dataNum; ++i)
            {
                data = new Data()
                {
                    Systole = dataAry[(1 + (7 * i))].ToString(),
                    Diastole = dataAry[(2 + (7 * i))].ToString(),
                    Pulse = dataAry[(3 + (7 * i))].ToString()
                };

                // A zero reading is shown as "---" here. The summary rows below keep "0".
                if (data.Systole == "0") data.Systole = "---";
                if (data.Diastole == "0") data.Diastole = "---";
                if (data.Pulse == "0") data.Pulse = "---";

                string t01 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + (7 * i))]));
                string t02 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + (7 * i))]));
                string t03 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + (7 * i))]));
                string t04 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + (7 * i))]));
                string y = string.Empty;
                y += t04[0];
                for (int j = 0; j < 4; ++j)
                    y += t01[j];
                int year = Convert.ToByte(y, 2);
                year += _offsetYear;
                string Y = string.Format("20{0:00}", year);
                string mon = string.Empty;
                for (int j = 4; j < 8; ++j)
                    mon += t01[j];
                string Mon = Convert.ToByte(mon,2).ToString();

                string date = string.Empty;
                for (int j = 0; j < 5; ++j)
                    date += t02[j];
                string Date = Convert.ToByte(date, 2).ToString();

                string h = string.Empty;
                for (int j = 5; j < 8; ++j)
                    h += t02[j];
                for (int j = 0; j < 2; ++j)
                    h += t03[j];
                int hh = Convert.ToByte(h, 2);
                string mi = string.Empty;
                for (int j = 2; j < 8; ++j)
                    mi += t03[j];
                int m = Convert.ToByte(mi, 2);

                if (Mon == "0" && Date == "0")
                {
                    data.MeasureDateTime = "---";
                }
                else
                {
                    data.MeasureDateTime = string.Format("{0}-{1}-{2} {3:00}:{4:00}", Y, Mon, Date, hh, m);
                }

                if (t04[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    data.Arr = ArrhythmiaEnum.noArr;
                }

                // An am flag in t04[5] takes precedence over a pm flag in t04[6]. With neither
                // flag set, Ampm stays none.
                if (t04[5] != '0')
                {
                    data.Ampm = Data.AMPM.am;
                }
                else if (t04[6] != '0')
                {
                    data.Ampm = Data.AMPM.pm;
                }

                data.DataType = Data.DataTypeEnum.diagnostic;
                diagData.Add(data);

            }

            // The summary blocks are numbers 56, 57 and 58. Average reads bytes 393 to 395,
            // Morning 400 to 402 and Evening 407 to 409, and only their first three bytes are
            // read.
            data = new Data()
            {
                Systole = dataAry[1 + (7 * dataNum)].ToString(),
                Diastole = dataAry[2 + (7 * dataNum)].ToString(),
                Pulse = dataAry[3 + (7 * dataNum)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(data);

            data = new Data()
            {
                Systole = dataAry[1 + (7 * (dataNum + 1))].ToString(),
                Diastole = dataAry[2 + (7 * (dataNum + 1))].ToString(),
                Pulse = dataAry[3 + (7 * (dataNum + 1))].ToString(),
                MeasureDateTime = "Morning",
                DataType = Data.DataTypeEnum.diagnostic
            };
            diagData.Add(data);

            data = new Data()
            {
                Systole = dataAry[1 + (7 * (dataNum + 2))].ToString(),
                Diastole = dataAry[2 + (7 * (dataNum + 2))].ToString(),
                Pulse = dataAry[3 + (7 * (dataNum + 2))].ToString(),
                MeasureDateTime = "Evening",
                DataType = Data.DataTypeEnum.diagnostic
            };
            // Only the Evening row gets a placeholder label, "--" with two dashes, and only when
            // all three of its values are zero.
            if (data.Systole == "0" && data.Diastole == "0" && data.Pulse == "0")
            {
                data.MeasureDateTime = "--";
            }
            diagData.Add(data);

            return true;
        }

        /// <summary>
        /// Each 7-byte block from byte 1 holds the year, month, day, hour, minute and second as
        /// plain bytes, not packed bits. The seventh byte of each block is not read. The result is
        /// formatted strings, not Data rows.
        /// </summary>
        internal static bool ParseMemoData(byte[] dataAry, out List<string> memoData)
        {
            memoData = new List<string>();
            if (!CheckSumData(dataAry, dataAry.Length))
                return false;
            // For example, a length of 15 gives (14)/7 = 2 blocks, at bytes 1 to 6 and 8 to 13.
            // Leftover bytes that do not fill a whole block are ignored.
            int dataNum = ((dataAry.Length - 1) / 7);

            for (int i = 0; i < dataNum; i++)
            {
                int year = dataAry[1 + (7 * i)];
                year += _offsetYear;
                int month = dataAry[2 + (7 * i)];
                int day = dataAry[3 + (7 * i)];
                int hour = dataAry[4 + (7 * i)];
                int min = dataAry[5 + (7 * i)];
                int sec = dataAry[6 + (7 * i)];
                // The offset is added to the raw year byte, and every field is zero-padded to two
                // digits.
                string memo = String.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", year, month, day, hour, min, sec);
                memoData.Add(memo);
            }
            return true;
        }

        /// <summary>
        /// Uses 7-byte records from byte 1, then Average, Day and Night blocks, then the checksum.
        /// The result has n reading rows plus 3 summary rows.
        /// </summary>
        internal static bool ParseABPData(byte[] dataAry, out List<Data> abpData)
        {
            // This reset comes before the checksum test, so a rejected array leaves ErrCount at
            // zero.
            ErrCount = 0;
            abpData = new List<Data>();
            if (!CheckSumData(dataAry, dataAry.Length))
                return false;
            Data data;
            // The total length is 1 + 7(n+3) + 1 = 7n+23, so (length−22)/7 recovers n exactly. For
            // example, a length of 37 gives 15/7 = 2.
            int dataNum = ((dataAry.Length - 22) / 7);
            for (int i = 0; i < dataNum; i++)
            {
                data = new Data();

                // 'E' followed by 'r' in the first two bytes marks an error record, and its third
                // byte holds the code.
                if ((char)(dataAry[1 + (7 * i)]) == 'E' && dataAry[2 + (7 * i)] == (byte)'r')
                {
                    ErrCount++;
                    // Codes 1, 2, 3, 5, 'B' and 'F' set both the text and the enum. Code 4 and any
                    // unlisted byte leave Err null and ErrMsg none, but the record is still
                    // counted.
                    switch (dataAry[3 + (7 * i)])
                    {
                        case (byte)'\x1':
                            data.Err = "Er 1";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.SignalsIsTooWeak;
                            break;
                        case (byte)'\x2':
                            data.Err = "Er 2";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.ErrorSignal;
                            break;
                        case (byte)'\x3':
                            data.Err = "Er 3";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.NoPressureInTheCuff;
                            break;
                        case (byte)'\x5':
                            data.Err = "Er 5";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.AbnormalResult;
                            break;
                        case (byte)'B':
                            data.Err = "Low Battery";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.LowBattery;
                            break;
                        case (byte)'\x4':
                            break;
                        case (byte)'F':
                            data.Err = "Er F";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.FailedToInitializeSystem;
                            break;
                    }
                    // An error record shows its error text in all three reading fields, or null
                    // when the code is unlisted.
                    data.Systole = data.Err;
                    data.Diastole = data.Err;
                    data.Pulse = data.Err;
                }

                else
                {
                    data.Systole = dataAry[1 + (7 * i)].ToString();
                    data.Diastole = dataAry[2 + (7 * i)].ToString();
                    data.Pulse = dataAry[3 + (7 * i)].ToString();
                }
                // Only the literal "0" is replaced here, so error text and null values pass
                // through unchanged.
                if (data.Systole == "0") data.Systole = "---";
                if (data.Diastole == "0") data.Diastole = "---";
                if (data.Pulse == "0") data.Pulse = "---";
                // The date bits are decoded for error records as well.
                string t01 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + (7 * i))]));
                string t02 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + (7 * i))]));
                string t03 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + (7 * i))]));
                string t04 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + (7 * i))]));
                string y = string.Empty;
                y += t04[0];
                for (int j = 0; j < 4; ++j)
                    y += t01[j];
                int year = Convert.ToByte(y, 2);
                year += _offsetYear;
                string mon = string.Empty;
                for (int j = 4; j < 8; ++j)
                    mon += t01[j];
                int Mon = Convert.ToByte(mon, 2);

                string date = string.Empty;
                for (int j = 0; j < 5; ++j)
                    date += t02[j];
                int Date = Convert.ToByte(date, 2);

                string h = string.Empty;
                for (int j = 5; j < 8; ++j)
                    h += t02[j];
                for (int j = 0; j < 2; ++j)
                    h += t03[j];
                int hh = Convert.ToByte(h, 2);
                string mi = string.Empty;
                for (int j = 2; j < 8; ++j)
                    mi += t03[j];
                int m = Convert.ToByte(mi, 2);
                if (Mon == 0 && Date == 0)
                {
                    data.MeasureDateTime = "---";
                }
                else
                {
                    // Unlike the usual and diagnostic parsers, this format zero-pads everything,
                    // for example "2024-03-05 14:30".
                    data.MeasureDateTime = string.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}", year, Mon, Date, hh, m);
                }

                // AFIB in t04[7] takes precedence over PAD in t04[1].
                if (t04[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else if (t04[1] != '0')
                {
                    data.Arr = ArrhythmiaEnum.PAD;
                }
                else
                {
                    data.Arr = ArrhythmiaEnum.noArr;
                }
                if (t04[5] != '0')
                {
                    data.Ampm = Data.AMPM.am;
                }
                else if (t04[6] != '0')
                {
                    data.Ampm = Data.AMPM.pm;
                }

                // t04[1] is also the PAD flag above. A record with it set and without AFIB is
                // therefore both PAD and night. Failing that, t04[4] marks day, and with neither
                // flag DayNight stays none.
                if (t04[1] != '0')
                {
                    data.DayNight = Decode.Data.DayNightEnum.night;
                }
                else if (t04[4] != '0')
                {
                    data.DayNight = Decode.Data.DayNightEnum.day;
                }
                data.DataType = Data.DataTypeEnum.ABP;
                abpData.Add(data);
            }
            // The summary blocks n, n+1 and n+2 keep their raw values, with no "---" replacement
            // and no date decoding.
            var avgData = new Decode.Data()
            {
                Systole = dataAry[1 + (7 * dataNum)].ToString(),
                Diastole = dataAry[2 + (7 * dataNum)].ToString(),
                Pulse = dataAry[3 + (7 * dataNum)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.ABP
            };
            abpData.Add(avgData);

            var dayData = new Decode.Data()
            {
                Systole = dataAry[1 + (7 * (dataNum + 1))].ToString(),
                Diastole = dataAry[2 + (7 * (dataNum + 1))].ToString(),
                Pulse = dataAry[3 + (7 * (dataNum + 1))].ToString(),
                MeasureDateTime = "Day",
                DataType = Data.DataTypeEnum.ABP
            };
            abpData.Add(dayData);


            var nightData = new Decode.Data()
            {
                Systole = dataAry[1 + (7 * (dataNum + 2))].ToString(),
                Diastole = dataAry[2 + (7 * (dataNum + 2))].ToString(),
                Pulse = dataAry[3 + (7 * (dataNum + 2))].ToString(),
                MeasureDateTime = "Night",
                DataType = Data.DataTypeEnum.ABP
            };
            abpData.Add(nightData);

            return true;
        }

        /// <summary>
        /// Follows the same flow as ParseABPData, but with 8-byte records whose eighth byte is MAP.
        /// There is no PAD classification.
        /// </summary>
        internal static bool ParseABPDataE315(byte[] dataAry, out List<Data> abpDataE315)
        {
            ErrCount = 0;
            abpDataE315 = new List<Data>();
            if (!CheckSumData(dataAry, dataAry.Length))
                return false;
            Decode.Data data;
            // The total length is 1 + 8(n+3) + 1 = 8n+26, so (length−25)/8 gives n. For example, a
            // length of 42 gives 17/8 = 2.
            int dataNum = ((dataAry.Length - 25) / 8);
            for (int i = 0; i < dataNum; i++)
            {
                data = new Decode.Data();

                if ((char)(dataAry[1 + (8 * i)]) == 'E' && dataAry[2 + (8 * i)] == (byte)'r')
                {
                    ErrCount++;
                    switch (dataAry[3 + (8 * i)])
                    {
                        case (byte)'\x1':
                            data.Err = "Er 1";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.SignalsIsTooWeak;
                            break;
                        case (byte)'\x2':
                            data.Err = "Er 2";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.ErrorSignal;
                            break;
                        case (byte)'\x3':
                            data.Err = "Er 3";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.NoPressureInTheCuff;
                            break;
                        case (byte)'\x5':
                            data.Err = "Er 5";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.AbnormalResult;
                            break;
                        case (byte)'B':
                            data.Err = "Low Battery";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.LowBattery;
                            break;
                        case (byte)'\x4':
                            break;
                        case (byte)'F':
                            data.Err = "Er F";
                            data.ErrMsg = Decode.Data.ErrMsgEnum.FailedToInitializeSystem;
                            break;
                    }
                    data.Systole = data.Err;
                    data.Diastole = data.Err;
                    data.Pulse = data.Err;
                    // MAP also takes the error text, which sits where the MAP byte would be.
                    data.MAP = data.Err;
                }

                else
                {
                    data.Systole = dataAry[1 + (8 * i)].ToString();
                    data.Diastole = dataAry[2 + (8 * i)].ToString();
                    data.Pulse = dataAry[3 + (8 * i)].ToString();
                    // MAP is the eighth byte of the record. Unlike the other readings, a zero MAP
                    // is not replaced with "---".
                    data.MAP = dataAry[8 + (8 * i)].ToString();
                }
                if (data.Systole == "0") data.Systole = "---";
                if (data.Diastole == "0") data.Diastole = "---";
                if (data.Pulse == "0") data.Pulse = "---";
                string t01 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(4 + (8 * i))]));
                string t02 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(5 + (8 * i))]));
                string t03 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(6 + (8 * i))]));
                string t04 = FormatTransfer.To8bit(FormatTransfer.ByteToString(dataAry[(7 + (8 * i))]));
                string y = string.Empty;
                y += t04[0];
                for (int j = 0; j < 4; ++j)
                    y += t01[j];
                int year = Convert.ToByte(y, 2);
                year += _offsetYear;
                string mon = string.Empty;
                for (int j = 4; j < 8; ++j)
                    mon += t01[j];
                int Mon = Convert.ToByte(mon, 2);

                string date = string.Empty;
                for (int j = 0; j < 5; ++j)
                    date += t02[j];
                int Date = Convert.ToByte(date, 2);

                string h = string.Empty;
                for (int j = 5; j < 8; ++j)
                    h += t02[j];
                for (int j = 0; j < 2; ++j)
                    h += t03[j];
                int hh = Convert.ToByte(h, 2);
                string mi = string.Empty;
                for (int j = 2; j < 8; ++j)
                    mi += t03[j];
                int m = Convert.ToByte(mi, 2);
                if (Mon == 0 && Date == 0)
                {
                    data.MeasureDateTime = "---";
                }
                else
                {
                    data.MeasureDateTime = string.Format("20{0:00}-{1:00}-{2:00} {3:00}:{4:00}", year, Mon, Date, hh, m);
                }

                // Only AFIB is checked here. t04[1] affects DayNight alone.
                if (t04[7] != '0')
                {
                    data.Arr = ArrhythmiaEnum.AFIB;
                }
                else
                {
                    data.Arr = ArrhythmiaEnum.noArr;
                }
                if (t04[5] != '0')
                {
                    data.Ampm = Data.AMPM.am;
                }
                else if (t04[6] != '0')
                {
                    data.Ampm = Data.AMPM.pm;
                }

                if (t04[1] != '0')
                {
                    data.DayNight = Decode.Data.DayNightEnum.night;
                }
                else if (t04[4] != '0')
                {
                    data.DayNight = Decode.Data.DayNightEnum.day;
                }
                data.DataType = Data.DataTypeEnum.ABP;
                abpDataE315.Add(data);
            }
            // Each summary row also reads MAP from the eighth byte of its block.
            var avgData = new Data()
            {
                Systole = dataAry[1 + (8 * dataNum)].ToString(),
                Diastole = dataAry[2 + (8 * dataNum)].ToString(),
                Pulse = dataAry[3 + (8 * dataNum)].ToString(),
                MAP = dataAry[8 + (8 * dataNum)].ToString(),
                MeasureDateTime = "Average",
                DataType = Data.DataTypeEnum.ABP
            };
            abpDataE315.Add(avgData);

            var dayData = new Data()
            {
                Systole = dataAry[1 + (8 * (dataNum + 1))].ToString(),
                Diastole = dataAry[2 + (8 * (dataNum + 1))].ToString(),
                Pulse = dataAry[3 + (8 * (dataNum + 1))].ToString(),
                MAP = dataAry[8 + (8 * (dataNum + 1))].ToString(),
                MeasureDateTime = "Day",
                DataType = Data.DataTypeEnum.ABP
            };
            abpDataE315.Add(dayData);


            var nightData = new Data()
            {
                Systole = dataAry[1 + (8 * (dataNum + 2))].ToString(),
                Diastole = dataAry[2 + (8 * (dataNum + 2))].ToString(),
                Pulse = dataAry[3 + (8 * (dataNum + 2))].ToString(),
                MAP = dataAry[8 + (8 * (dataNum + 2))].ToString(),
                MeasureDateTime = "Night",
                DataType = Data.DataTypeEnum.ABP
            };
            abpDataE315.Add(nightData);

            return true;
        }
    }
}
