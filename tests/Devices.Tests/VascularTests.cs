/*
 * Tests the Vascular driver, which is built from a key alone and reaches the attached simulated
 * monitor without a path. The tests cover user-info and history decoding, a settings round trip,
 * and range checks that ToCommand makes before anything is sent. They also cover large measure
 * counts, the central-wave index, recovery from stray serial bytes between frames, and a refused
 * decrypt key. Several tests change monitor state after connecting, just before the command that
 * reads it.
 */
using System;
using System.Linq;
using UsbHid.Simulation;
using WBP_Office_Vascular.Class;
using WBP_Office_Vascular.Enum;
using WBP_Office_Vascular.SendMessage;
using WBP_Office_Vascular.VascularException;
using Xunit;
using Vascular = WBP_Office_Vascular.WBP_Office_Vascular;

namespace Devices.Tests
{
    public class VascularTests
    {
        /// <summary>
        /// A caller may pass its own monitor, such as NoisyMonitor. The monitor must be attached
        /// before the driver is built, since the driver is given no path.
        /// </summary>
        private static (Vascular driver, SimulatedVascularMonitor monitor) Connect(SimulatedVascularMonitor monitor = null)
        {
            monitor ??= new SimulatedVascularMonitor();
            SimulatedHidBus.Attach(monitor);
            var driver = new Vascular("key");
            Assert.True(Wait.Until(() => driver.Connected), "the driver never connected");
            return (driver, monitor);
        }

        [Fact]
        public void Connect_then_userInfoRead_is_decoded()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                // These values are set after connecting and still appear in the reply, so the
                // monitor answers from its current state.
                monitor.UserId = "PATIENT-0042";
                monitor.Protocol = new byte[] { 12, 5 };

                var (ok, reply) = driver.SendMessage(ToCommand.userInfoRead());

                Assert.True(ok);
                var info = Assert.IsType<UserInfo>(reply.Data);
                Assert.Equal("PATIENT-0042", info.UserID);
                Assert.Equal("A12", info.FMVersion);
                Assert.Equal(new DateTime(2021, 5, 10), info.FMDate.DateTime);
                Assert.Equal(300, info.MaxMemory);
                Assert.True(info.PWV && info.ABI && info.CBP && info.Afib);
                Assert.Equal(5.8f, info.BatteryVoltage);
                // The protocol bytes 12 and 5 are expected to show as "V1.2.5".
                Assert.Equal("V1.2.5", info.ProtocolID);
            }
        }

        [Fact]
        public void SettingWrite_then_settingRead_gives_back_what_was_written()
        {
            var (driver, _) = Connect();
            using (driver)
            {
                var written = new Setting_BPM
                {
                    Height = 182,
                    HI_infPressure = Enum_HI_infPressure._200,
                    RestTime = 120,
                    IntervalTime = 300,
                    AutoMeasureNumber = 4,
                    SW_CBP = true,
                    SW_AVG_no_include_first = true,
                    SW_AMPM = Enum_AMPM.o12,
                    SW_Kpa = Enum_PressureUnit.Kpa,
                };

                Assert.True(driver.SendMessage(ToCommand.settingWrite_BPM(written)).Result);
                var (ok, reply) = driver.SendMessage(ToCommand.settingRead_BPM());

                Assert.True(ok);
                var read = Assert.IsType<Setting_BPM>(reply.Data);
                Assert.Equal(written, read);
                // SW_AFib was never set and reads back false.
                Assert.True(read.SW_CBP && read.SW_AVG_no_include_first && !read.SW_AFib);
                Assert.Equal(Enum_PressureUnit.Kpa, read.SW_Kpa);
            }
        }

        /// <summary>
        /// Every row uses Height 170, RestTime 60, IntervalTime 60 and AutoMeasureNumber 3, except
        /// where shown. One row changes Height, RestTime, IntervalTime or AutoMeasureNumber alone.
        /// The last two rows pair a low AutoMeasureNumber with SW_AVG_no_include_first or with
        /// SW_AFib.
        /// </summary>
        public static TheoryData<Setting_BPM> OutOfRange => new TheoryData<Setting_BPM>
        {
            new Setting_BPM { Height = 119, RestTime = 60, IntervalTime = 60, AutoMeasureNumber = 3 },
            new Setting_BPM { Height = 170, RestTime = 0, IntervalTime = 60, AutoMeasureNumber = 3 },
            new Setting_BPM { Height = 170, RestTime = 60, IntervalTime = 601, AutoMeasureNumber = 3 },
            new Setting_BPM { Height = 170, RestTime = 60, IntervalTime = 60, AutoMeasureNumber = 7 },
            new Setting_BPM { Height = 170, RestTime = 60, IntervalTime = 60, AutoMeasureNumber = 2, SW_AVG_no_include_first = true },
            new Setting_BPM { Height = 170, RestTime = 60, IntervalTime = 60, AutoMeasureNumber = 1, SW_AFib = true },
        };

        [Theory]
        [MemberData(nameof(OutOfRange))]
        public void Out_of_range_setting_throws_WrongSettingException(Setting_BPM setting)
        {
            // Building the command throws by itself, so this test needs no driver or monitor.
            Assert.Throws<WrongSettingException>(() => ToCommand.settingWrite_BPM(setting));
        }

        [Fact]
        public void DataReadAll_decodes_the_stored_records()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                // Set before the read, the history mode and settings byte are expected to decode
                // as LeftSide with ABI enabled. Clearing the records replaces the monitor's
                // defaults with the two below.
                monitor.HistoryMode = (byte)Enum_HistoryMode.LeftSide;
                monitor.HistorySettings = 0b0000_0100;
                monitor.Records.Clear();
                // The right side's central values of 0xFFFF are expected to set R.CBP_Error and
                // give CSBP 0. Abi 107 decodes as 1.07. The status and Info bits shown are
                // expected to give the sides and the AFIB flag asserted below.
                monitor.Records.Add(new SimulatedVascularMonitor.Record
                {
                    Time = new DateTime(2041, 11, 30, 23, 59, 0),
                    Left = new SimulatedVascularMonitor.SideResult { Systole = 141, Diastole = 88, Map = 106, Status = 0b0001_0000, MeanCbp = 101, Pvr = 45, Csbp = 130, Cpp = 42 },
                    Right = new SimulatedVascularMonitor.SideResult { Systole = 150, Diastole = 91, Map = 111, Status = 0b0011_0000, MeanCbp = 0xFFFF, Pvr = 0xFFFF },
                    Hr = 77, Abi = 107, Pwv = 1350, Ptt = 95, Height = 168, Info = 0b0001_0000, MeasureNumber = 1,
                });
                // This record has no Right side, so R decodes as null. Its left Systole comes back
                // as 0 with the code "ER 2", and AbiError E21 gives the code "E21" under "All".
                monitor.Records.Add(new SimulatedVascularMonitor.Record
                {
                    Time = new DateTime(2024, 1, 2, 3, 4, 0),
                    Left = new SimulatedVascularMonitor.SideResult { Systole = 2, Status = 0b0001_0100 },
                    AbiError = (byte)ABI_Error.E21, MeasureNumber = 2,
                });

                var (ok, reply) = driver.SendMessage(ToCommand.dataReadAll());

                Assert.True(ok);
                var history = Assert.IsType<DRecord>(reply.Data);
                Assert.Equal(Enum_HistoryMode.LeftSide, history.HistoryMode);
                Assert.True(history.HistoryBPMSetting.Enable_ABI);
                Assert.Equal(2, history.MDatas.Count);

                var first = history.MDatas[0];
                // The decoded Index equals the record's MeasureNumber, 1.
                Assert.Equal(1, first.Index);
                Assert.Equal(new DateTime(2041, 11, 30, 23, 59, 0), first.Time.DateTime);
                Assert.Equal((141, 88, 106, 130, 42), (first.L.Systole, first.L.DiaStole, first.L.MAP, first.L.CSBP, first.L.CPP));
                Assert.Equal(Side.LeftArm, first.L.Status.Side);
                Assert.Equal(Side.LeftLeg, first.R.Status.Side);
                Assert.True(first.R.CBP_Error);
                Assert.Equal(0, first.R.CSBP);
                Assert.Equal((77, 1.07, 1350, 168), (first.Hr, first.ABI, first.PWV, first.Height));
                Assert.True(first.InfoStatus.AFIB);

                var second = history.MDatas[1];
                Assert.Null(second.R);
                Assert.Equal(0, second.L.Systole);
                Assert.Equal(new[] { "ER 2" }, second.Code["LeftArm"]);
                Assert.Equal(new[] { "E21" }, second.Code["All"]);
                // Only the first record is listed for an ABI wave. The second record, which has an
                // ABI error, is left out.
                Assert.Equal(new[] { 1 }, history.GetABIWaveIndex());
            }
        }

        [Fact]
        public void Counts_above_65535_the_formula_MAP_and_a_HI_pulse_are_decoded()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                // Both counts exceed 65535, the largest 16-bit value, yet are expected back
                // intact, so each count is decoded from more than two bytes.
                monitor.MeasureTimesRight = 70000;
                monitor.MeasureTimesLeft = 65536;
                monitor.Records.Clear();
                monitor.Records.Add(new SimulatedVascularMonitor.Record
                {
                    Time = new DateTime(2024, 3, 5, 8, 30, 0), Hr = 250, MeasureNumber = 1,
                    Right = new SimulatedVascularMonitor.SideResult { Systole = 128, Diastole = 82, FormulaMap = 93, Map = 97 },
                });

                var id = Assert.IsType<DeviceID_and_Info>(driver.SendMessage(ToCommand.deviceIDRead()).command.Data);
                Assert.Equal((70000, 65536), (id.R_Mea_times, id.L_Mea_times));

                var record = Assert.IsType<DRecord>(driver.SendMessage(ToCommand.dataReadAll()).command.Data).MDatas.Single();
                // FormulaMap and Map land in separate fields, Formula_MAP and MAP.
                Assert.Equal((93, 97), (record.R.Formula_MAP, record.R.MAP));
                // For Hr 250, Code["All"] is expected to hold an empty entry followed by "HI".
                Assert.Equal(new[] { "", "HI" }, record.Code["All"]);
            }
        }

        [Fact]
        public void The_central_wave_index_skips_a_record_marked_as_holding_no_central_data()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                // This changes only the second default record, giving it the same 0xFFFF
                // right-side values that make CBP_Error true in the history test. The test needs
                // at least three default records, each with a Right side.
                monitor.Records[1].Right.MeanCbp = monitor.Records[1].Right.Pvr = 0xFFFF;

                var history = Assert.IsType<DRecord>(driver.SendMessage(ToCommand.dataReadAll()).command.Data);

                // The central-wave index is expected to list only the first and third records.
                Assert.Equal(new[] { history.MDatas[0].Index, history.MDatas[2].Index }, history.GetCBPWaveIndex());
            }
        }

        private sealed class NoisyMonitor : SimulatedVascularMonitor
        {
            /// <summary>
            /// SendSerialBytes is made public here so that a test can inject bytes outside any
            /// frame.
            /// </summary>
            public void Noise(params byte[] bytes) => SendSerialBytes(bytes);
        }

        [Fact]
        public void Noise_between_frames_is_dropped_and_the_next_reply_is_read()
        {
            var monitor = new NoisyMonitor();
            var (driver, _) = Connect(monitor);
            using (driver)
            {
                // Noise with no header byte, then noise that ends in a lone header byte.
                foreach (var noise in new[] { new byte[] { 0x01, 0x02, 0x03 }, new byte[] { 0x01, 0x02, 0x4D } })
                {
                    // The noise is sent before the command. If the driver did not drop it, the
                    // reply would be misread and the IsType check would fail.
                    monitor.Noise(noise);

                    Assert.IsType<UserInfo>(driver.SendMessage(ToCommand.userInfoRead()).command.Data);
                }
            }
        }

        [Fact]
        public void A_decrypt_key_is_refused()
        {
            var (driver, _) = Connect();
            using (driver)
            {
                // The key is 32 hex characters. The expected refusal carries command 0x91, the
                // same value (145) that the Office II test expects.
                var (ok, reply) = driver.SendMessage(ToCommand.devicDecrypt("0123456789ABCDEF0123456789ABCDEF"));

                Assert.False(ok);
                Assert.Equal(0x91, reply.CMD);
            }
        }
    }
}
