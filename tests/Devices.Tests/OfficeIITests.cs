/*
 * Exercises the Office II driver against a simulated monitor. The tests cover the connect
 * sequence, a refused decrypt key, a remote measurement that arrives as unsolicited frames, record
 * and wave reads, and a settings round trip. Commands go through SendMessageAsync, whose result
 * exposes IsSuccess and Command, or through blocking SendMessage, whose tuple exposes Result and
 * command. Unsolicited frames reach a test only through the OnReceived event. That event is
 * subscribed before a measurement starts so that no frame is missed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UsbHid;
using UsbHid.Simulation;
using WBP_Office.Class;
using WBP_Office.SendMessage;
using Xunit;
using Condition = WBP_Office.Enum.Condition;
using DataFormat = WBP_Office.Enum.DataFormat;
using OfficeCommand = WBP_Office.Enum.Command;
using OfficeII = WBP_Office.WBP_Office;
using Status = WBP_Office.Enum.Status;

namespace Devices.Tests
{
    public class OfficeIITests
    {
        /// <summary>
        /// The monitor is attached before the driver is built because the driver opens the path
        /// that Attach returns. The test fails if Connected stays false for five seconds.
        /// </summary>
        private static OfficeII Open(SimulatedOfficeIIMonitor monitor)
        {
            string path = SimulatedHidBus.Attach(monitor);
            var driver = new OfficeII("key", new Connection.Class.ConnectedDevice(new UsbHidDevice(path, true)));
            Assert.True(Wait.Until(() => driver.Connected), "the driver never connected");
            return driver;
        }

        [Fact]
        public async System.Threading.Tasks.Task Connect_reads_device_ID_user_info_and_serial()
        {
            // With these feature bits, user info is expected to report both Afib and CBP. The
            // refused-key test uses no bits and expects neither.
            var monitor = new SimulatedOfficeIIMonitor { Features = 0b0000_0110 };
            using (var driver = Open(monitor))
            {
                var id = await driver.SendMessageAsync(ToCommand.deviceIDRead());
                var info = await driver.SendMessageAsync(ToCommand.userInfoRead());
                var clock = await driver.SendMessageAsync(ToCommand.timeWrite(new DateTime(2025, 1, 2, 3, 4, 5)));
                var serial = await driver.SendMessageAsync(ToCommand.deviceSNRead());

                Assert.True(id.IsSuccess && info.IsSuccess && clock.IsSuccess && serial.IsSuccess);
                // The reply frame's Device byte is checked apart from its decoded payload.
                Assert.Equal(0x42, info.Command.Device);
                Assert.Equal("202342000042", ((DeviceID_and_Info)id.Command.Data).ID);
                var userInfo = (UserInfo)info.Command.Data;
                Assert.Equal("C03", userInfo.FMVersion);
                Assert.Equal(new DateTime(2023, 2, 14), userInfo.FMDate.DateTime);
                Assert.True(userInfo.Afib && userInfo.CBP);
                // The monitor's Clock is set by the time write. Because it keeps running, the
                // distance from the written time may be anywhere from 0 to 5 seconds.
                Assert.InRange((monitor.Clock.Value - new DateTime(2025, 1, 2, 3, 4, 5)).TotalSeconds, 0, 5);
                Assert.Equal("SOF2-000042", serial.Command.Data);
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task Device_key_is_refused_with_NACK_and_activates_nothing()
        {
            var monitor = new SimulatedOfficeIIMonitor { Features = 0b0000_0000 };
            using (var driver = Open(monitor))
            {
                // The key is 32 hex characters with extra text after it. The monitor refuses it,
                // and the later user-info read shows that no feature was switched on.
                var decrypt = await driver.SendMessageAsync(ToCommand.devicDecrypt("0123456789ABCDEF0123456789ABCDEF-extra"));

                Assert.False(decrypt.IsSuccess);
                // Item2 is the reply command. 145 is 0x91, the same value the Vascular test
                // expects for a refused key.
                Assert.Equal(145, decrypt.Item2.CMD);
                var info = (UserInfo)(await driver.SendMessageAsync(ToCommand.userInfoRead())).Command.Data;
                Assert.False(info.Afib || info.CBP);
            }
        }

        [Fact]
        public void Remote_measurement_reports_status_result_and_wave()
        {
            var monitor = new SimulatedOfficeIIMonitor();
            // The queued record is what the monitor reports for the next remote measurement. Its
            // Condition of 1 is expected to decode as Condition.BPAndCBP, and both wave arrays are
            // expected back unchanged in the PVP wave frame.
            monitor.NextMeasurements.Enqueue(new SimulatedOfficeIIMonitor.Record { Condition = 1, Systole = 141, Diastole = 88, Hr = 75, Map = 106, MeanCbp = 101, Pvr = 45, Csbp = 131, Cpp = 43, Wave = new[] { 300, 420 }, CalibratedWave = new[] { 88, 131, 97 } });
            using (var driver = Open(monitor))
            {
                var events = new BlockingCollection<Connection.Class.Command>();
                // BlockingCollection lets the loop below wait, with a timeout, for frames raised
                // on the driver's side. Subscribing before the start captures every status, result
                // and wave frame.
                driver.OnReceived += events.Add;

                // The settings are read first because the status frames are expected to echo
                // AutoMeasureNumber and RestTime.
                var setting = (Setting_BPM)driver.SendMessage(ToCommand.settingRead_BPM()).command.Data;
                var start = driver.SendMessage(ToCommand.StartRemoteMeasurement(DataFormat.PVP));

                Assert.True(start.Result);
                var frames = new List<Connection.Class.Command>();
                // The loop collects frames until a dataRead wave frame has arrived or five seconds
                // pass with no frame. The Any check runs before each take, so collection stops
                // right after the wave frame. On a timeout the loop ends early and the asserts
                // below fail.
                while (!frames.Any(x => x.CMD == (byte)OfficeCommand.dataRead) && events.TryTake(out var next, 5000))
                    frames.Add(next);
                var statuses = frames.Where(x => x.CMD == (byte)OfficeCommand.RemoteStatus).Select(x => (Remote_Measurement_Status)x.Data).ToList();
                // Exactly two status frames are expected, in this order: the countdown before the
                // measurement, then its start.
                Assert.Equal(new[] { Status.Wait_countdown_for_next_measurement, Status.Start_BP_measurement }, statuses.Select(x => x.Status));
                Assert.All(statuses, x => Assert.Equal(setting.AutoMeasureNumber, x.Measurement_Total));
                Assert.Equal(setting.RestTime, statuses[0].Countdown);

                var result = Assert.IsType<MData_Measurement>(frames.Single(x => x.CMD == (byte)OfficeCommand.MeasurementResults).Data);
                Assert.Equal((Condition.BPAndCBP, 141, 88, 75, 131, 43), (result.Condition, result.Systole, result.DiaStole, result.Hr, result.CSBP, result.CPP));
                Assert.True(result.WithPVPWave);

                // The wave frame is the last one collected, because the loop stops as soon as it
                // is added.
                var wave = Assert.IsType<Data>(frames.Last().Data);
                Assert.Equal(DataFormat.PVP, wave.Format);
                Assert.Equal(new[] { 300, 420 }, wave.CBPData);
                Assert.Equal(new[] { 88, 131, 97 }, wave.CalCBP);

                // The default monitor holds two records, since the next test adds one and reads
                // three. This count of three therefore shows that the remote measurement was
                // stored.
                Assert.Equal(3, ((List<MData>)driver.SendMessage(ToCommand.dataReadAll()).command.Data).Count);
            }
        }

        [Fact]
        public void DataReadAll_decodes_every_stored_record_and_dataRead_its_wave()
        {
            var monitor = new SimulatedOfficeIIMonitor();
            // The added record carries an error condition. It is expected back as the third record
            // with Systole and Hr reported as 0, three error codes, and its 2063 timestamp intact.
            monitor.Records.Add(new SimulatedOfficeIIMonitor.Record { Condition = 3, Systole = 0x46, Diastole = 0, Hr = 250, Time = new DateTime(2063, 12, 31, 23, 59, 0), LowBattery = true });
            using (var driver = Open(monitor))
            {
                var (ok, reply) = driver.SendMessage(ToCommand.dataReadAll());

                Assert.True(ok);
                var records = Assert.IsType<List<MData>>(reply.Data);
                // Indexes are zero-based, in storage order, so the added record comes last.
                Assert.Equal(new[] { 0, 1, 2 }, records.Select(x => x.Index));

                var first = records[0];
                Assert.Equal((Condition.BPAndCBP, 134, 86, 71, 102, 124, 40), (first.Condition, first.Systole, first.DiaStole, first.Hr, first.MAP, first.CSBP, first.CPP));
                Assert.Equal(new DateTimeOffset(new DateTime(2024, 4, 2, 10, 15, 0)), first.Time);
                Assert.True(first.WithPVPWave);
                // A record without errors gives an empty Code, not null.
                Assert.Empty(first.Code);

                var second = records[1];
                Assert.Equal(0, (int)second.Condition);
                Assert.True(second.Afib);
                Assert.False(second.CBP_Error || second.WithPVPWave);

                var third = records[2];
                Assert.Equal(new DateTime(2063, 12, 31, 23, 59, 0), third.Time.DateTime);
                Assert.Equal((0, 0), (third.Systole, third.Hr));
                Assert.Equal(new[] { "4", "ER F", "HI" }, third.Code);

                // The wave read uses the Index taken from the decoded record, not a fixed number.
                var wave = driver.SendMessage(ToCommand.dataRead(first.Index, DataFormat.Full_CBP_raw_data));
                Assert.True(wave.Result);
                var data = (Data)wave.command.Data;
                Assert.Equal(DataFormat.Full_CBP_raw_data, data.Format);
                Assert.Equal(new[] { 512, 640, 700, 610, 530 }, data.CBPData);
                Assert.Equal(new[] { 86, 110, 124, 105, 90 }, data.CalCBP);
                // The second record has WithPVPWave false, so reading its wave is expected to
                // fail.
                Assert.False(driver.SendMessage(ToCommand.dataRead(second.Index, DataFormat.Full_CBP_raw_data), retry: 1).Result);
            }
        }

        [Fact]
        public void SettingWrite_then_settingRead_keeps_every_field()
        {
            using (var driver = Open(new SimulatedOfficeIIMonitor()))
            {
                // The tuple assert below compares all thirteen fields set here, in the same order.
                var written = new Setting_BPM
                {
                    AutoMeasureNumber = 6,
                    AUS_HI_infPressure = 220,
                    SW_AUS_Hide = true,
                    IntervalTime = 180,
                    RestTime = 300,
                    SW_AFib = true,
                    SW_AMPM = true,
                    HI_infPressure = 160,
                    SW_SEL_silent = false,
                    SW_AUTO_hide = true,
                    SW_CBP = true,
                    SW_Kpa = true,
                    SW_AVG_no_include_first = true,
                };

                Assert.True(driver.SendMessage(ToCommand.settingWrite_BPM(written)).Result);
                var read = (Setting_BPM)driver.SendMessage(ToCommand.settingRead_BPM()).command.Data;

                Assert.Equal(
                    (6, 220, true, 180, 300, true, true, 160, false, true, true, true, true),
                    (read.AutoMeasureNumber, read.AUS_HI_infPressure, read.SW_AUS_Hide, read.IntervalTime, read.RestTime, read.SW_AFib, read.SW_AMPM, read.HI_infPressure, read.SW_SEL_silent, read.SW_AUTO_hide, read.SW_CBP, read.SW_Kpa, read.SW_AVG_no_include_first));
            }
        }
    }
}
