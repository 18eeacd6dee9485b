/*
 * Builds device replies by hand and feeds them to the ZENRANIX_I parsers, checking the decoded
 * records, text fields and settings. Reply and HexText add the framing, so each test states only
 * its payload. The settings test writes settings with the Command writers into their static
 * buffers, then feeds slices of those buffers back through the matching DeviceInfoParser readers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;
using ZENRANIX_I;
using ZENRANIX_I.Decode;

namespace Devices.Tests
{
    public class ZenranixITests
    {
        /// <summary>ACK, the data, then the sum of the data mod 256 (or as two hex digits).</summary>
        private static byte[] Reply(IEnumerable<byte> data, bool asciiSum = false)
        {
            var bytes = data.ToArray();
            // The sum is an int cast to byte, so it wraps. Payload bytes 200 and 100 add to 300
            // and give 44 (0x2C); with asciiSum the same value goes out as the characters "2C".
            var sum = (byte)bytes.Sum(x => x);
            var tail = asciiSum ? Encoding.ASCII.GetBytes(sum.ToString("X2")) : new[] { sum };
            return new byte[] { 0x06 }.Concat(bytes).Concat(tail).ToArray();
        }

        /// <summary>
        /// Each character becomes two uppercase hex digits, padded with '0' on the right to the
        /// field width. "A-17" becomes "412D3137", 8 characters, padded to 22.
        /// </summary>
        private static byte[] HexText(string text, int length) =>
            Encoding.ASCII.GetBytes(string.Concat(text.Select(c => ((int)c).ToString("X2"))).PadRight(length, '0'));

        [Fact]
        public void Constructor_refuses_the_key()
        {
            var ex = Assert.Throws<NotValidKeyException>(() => new ZENRANIX_I.ZENRANIX_I("any-key"));
            Assert.Equal("The key is not valid.", ex.Message);
        }

        [Fact]
        public void Casual_records_decode_dates_with_the_year_offset_AFIB_and_the_undated_last_reading()
        {
            new DataParser().offsetYear = 20;
            var data = new List<byte> { 3, 0, 0, 0, 0, 0, 0 };           // 2 dated + 1, not full
            data.AddRange(new byte[] { 120, 80, 70, 0x53, 0x28, 0x31, 0x00 });   // 2025-3-5 00:49
            data.AddRange(new byte[] { 141, 92, 88, 0x5C, 0x7C, 0x8F, 0x81 });   // 2041-12-15 18:15, AFIB
            // A record whose four time bytes are all zero is the undated last reading, reported
            // with "---" as its time.
            data.AddRange(new byte[] { 141, 92, 88, 0, 0, 0, 0 });
            var frame = Reply(data);

            Assert.True(DataParser.ParseUsuData(frame, out var records));

            Assert.Equal(3, records.Count);
            Assert.Equal(("120", "80", "70", "2025-3-5 00:49", ArrhythmiaEnum.noArr),
                (records[0].Systole, records[0].Diastole, records[0].Pulse, records[0].MeasureDateTime, records[0].Arr));
            Assert.Equal(("2041-12-15 18:15", ArrhythmiaEnum.AFIB), (records[1].MeasureDateTime, records[1].Arr));
            Assert.Equal(("141", "---"), (records[2].Systole, records[2].MeasureDateTime));

            // Bumping the final byte, the checksum Reply appended, makes the sum mismatch, and the
            // parse must then fail.
            frame[frame.Length - 1]++;
            Assert.False(DataParser.ParseUsuData(frame, out _));
        }

        [Fact]
        public void Ambulatory_records_with_MAP_decode_errors_and_day_night_marks()
        {
            new DataParser().offsetYear = 20;
            var data = new List<byte>();
            data.AddRange(new byte[] { 128, 84, 66, 0x53, 0x28, 0x31, 0x40, 99 });   // night
            data.AddRange(new byte[] { (byte)'E', (byte)'r', 3, 0x53, 0x29, 0x31, 0x08, 0 });  // day, Er 3
            data.AddRange(new byte[] { 126, 82, 67, 0, 0, 0, 0, 97 });               // average
            data.AddRange(new byte[] { 127, 83, 66, 0, 0, 0, 0, 98 });               // day
            data.AddRange(new byte[] { 125, 81, 68, 0, 0, 0, 0, 96 });               // night

            // Ambulatory records are eight bytes each, the eighth being MAP, and the payload has
            // no leading header block like the casual frame.
            Assert.True(DataParser.ParseABPDataE315(Reply(data), out var records));

            Assert.Equal(5, records.Count);
            // The date is zero-padded here, 2025-03-05, from the same four time bytes the casual
            // parser renders as 2025-3-5.
            Assert.Equal(("128", "99", Data.DayNightEnum.night, "2025-03-05 00:49"),
                (records[0].Systole, records[0].MAP, records[0].DayNight, records[0].MeasureDateTime));
            // The 'E','r' pair marks an error record. Code 3 fills both the systole and MAP fields
            // with "Er 3" and selects the no-pressure message.
            Assert.Equal(("Er 3", "Er 3", Data.ErrMsgEnum.NoPressureInTheCuff, Data.DayNightEnum.day),
                (records[1].Systole, records[1].MAP, records[1].ErrMsg, records[1].DayNight));
            Assert.Equal(1, DataParser.ErrCount);
            Assert.Equal(new[] { "Average", "Day", "Night" }, records.Skip(2).Select(x => x.MeasureDateTime));
            Assert.Equal("96", records[4].MAP);
        }

        [Fact]
        public void Text_replies_decode_model_ID_and_clock()
        {
            Assert.True(DeviceInfoParser.ParseDeviceName(Reply(HexText("WH023", 10), true), out var model));
            Assert.Equal("WH023", model);

            var id = Reply(HexText("A-17", 22).Concat(Encoding.ASCII.GetBytes(",05.00\r\n")), true);
            Assert.True(DeviceInfoParser.ParseDeviceID(id, out var userId));
            Assert.Equal("A-17", userId);
            // Replacing the '2' of "2D" with 'F' leaves the two-character sum stale, so the frame
            // must be refused.
            id[3] = (byte)'F';
            Assert.False(DeviceInfoParser.ParseDeviceID(id, out _));

            Assert.True(DeviceInfoParser.ParseDeviceDateTime(Reply(Encoding.ASCII.GetBytes("07042620135907"), true), out var time));
            Assert.Equal("2026-7-4 13:59:07", time);
        }

        [Fact]
        public void Setting_replies_read_back_the_layouts_the_writers_build()
        {
            var written = new ABPSetting { DayPeriod = "7", NightPeriod = "22", DayInterval = "30", NightInterval = "60", Hi_infPressure = "300", Silent = true };
            Command.SetABPSettingByteAry(written);
            var abp = Command.ABPSettingByteAry.Take(7).Concat(new byte[] { 48, 5, 0, 0 });  // battery 4.8 V, memo size 5

            Assert.True(DeviceInfoParser.ParseABPSetting(Reply(abp), out var setting));
            Assert.Equal(("7", "22", "30", "60", "300"), (setting.DayPeriod, setting.NightPeriod, setting.DayInterval, setting.NightInterval, setting.Hi_infPressure));
            // Byte 48 reads as 4.8 V. HideABPMData was never set on the written object and reads
            // back false.
            Assert.Equal((true, false, 4.8f), (setting.Silent, setting.HideABPMData, setting.Batteryf));

            var schedule = new ABPM_5ScheduleObj { Safe_guard_pressure = 280, show_ABPM_data = true };
            schedule.ABPM_period_1 = new ABPMObj(6, 9, 15, true);
            schedule.ABPM_period_4 = new ABPMObj(0, 0, 0, false) { disable = true };
            Command.SetABPSetBuffer(schedule);
            // This frame is ACK, the first 19 buffer bytes and a battery byte of 52, with no
            // checksum from Reply.
            var frame = new byte[] { 0x06 }.Concat(Command.ABPSetBuffer.Take(19)).Concat(new byte[] { 52 }).ToArray();

            Assert.True(DeviceInfoParser.ParseABPM5ScheduleSetting(frame, out var read));
            Assert.Equal((6, 9, 15, true), (read.ABPM_period_1.start, read.ABPM_period_1.end, read.ABPM_period_1.interval, read.ABPM_period_1.reminder));
            Assert.True(read.ABPM_period_4.disable);
            Assert.False(read.ABPM_period_3.disable);
            Assert.Equal((280, true, 5.2), (read.Safe_guard_pressure, read.show_ABPM_data, read.Batteryf));
        }
    }
}
