using System;
using System.Collections.Concurrent;
using System.Linq;
using Connection.Class;
using UsbHid;
using UsbHid.Simulation;
using WBP_Office_I.Class;
using WBP_Office_I.SendMessage;
using Xunit;
using OfficeI = WBP_Office_I.WBP_Office_I;
using Part = WBP_Office_I.Enum.Part;

namespace Devices.Tests
{
    public class OfficeITests
    {
        /// <summary>
        /// The monitor is attached before the driver is built because the driver opens the path
        /// from Attach. The test fails if Connected stays false for five seconds.
        /// </summary>
        private static (OfficeI driver, SimulatedOfficeIMonitor monitor) Connect()
        {
            var monitor = new SimulatedOfficeIMonitor();
            var path = SimulatedHidBus.Attach(monitor);
            var driver = new OfficeI("key", new ConnectedDevice(new UsbHidDevice(path, true)));
            Assert.True(Wait.Until(() => driver.Connected), "the driver never connected");
            return (driver, monitor);
        }

        [Fact]
        public void Device_info_and_user_info_reads_are_decoded()
        {
            var (driver, _) = Connect();
            using (driver)
            {
                var (ok, reply) = driver.SendMessage(ToCommand.Read_DeivceIDAndInfo());
                Assert.True(ok);
                var info = Assert.IsType<DeviceID_and_Info>(reply.Data);
                Assert.Equal("0A1122334455", info.ID);
                Assert.Equal((254, 198), (info.R_Measure_times, info.L_Measure_times));
                // The error counts come back as arrays of five per side, in the monitor's order.
                Assert.Equal(new[] { 3, 1, 0, 2, 0 }, info.ErrorCountR);
                Assert.Equal(new[] { 0, 4, 1, 0, 0 }, info.ErrorCountL);

                (ok, reply) = driver.SendMessage(ToCommand.Read_UserIDAndVersion());
                Assert.True(ok);
                var user = Assert.IsType<UserInfo>(reply.Data);
                Assert.Equal("OFFICE-I-01", user.UserID);
                Assert.Equal(("C03", new DateTime(2020, 8, 17), 99, "V1.0.1"), (user.FMVersion, user.FMDate, user.MaxMemory, user.Protocol_ID));
                Assert.True(user.Option.Afib && user.Option.ABI && user.Option.ABI_Wave && !user.Option.AFS);
            }
        }

        [Fact]
        public void Version_and_settings_read_then_two_part_write_is_seen_by_the_next_read()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                var (ok, reply) = driver.SendMessage(ToCommand.Read_VersionAndSettings());
                Assert.True(ok);
                var settings = Assert.IsType<VersionAndSettings>(reply.Data);
                // GetFromDevice is expected true on settings decoded from a device reply.
                Assert.True(settings.GetFromDevice);
                Assert.Equal("ABI10", settings.DeviceName);
                Assert.Equal(WBP_Office_I.Enum.Version.ABI, settings.Version);
                Assert.Equal((20, 10, 30, 60, 140), (settings.Max_SYSDiff, settings.Max_DIADiff, settings.WaitTime, settings.RestTime, settings.SYS_Level1));
                Assert.True(settings.BPMSetting.Enable_AFIB);

                settings.WaitTime = 45;
                Assert.True(driver.SendMessage(ToCommand.Write_VersionAndSettings(settings)).Result);
                // The monitor's stored setting bytes are checked directly, apart from the driver's
                // own decoding, to show that the write reached the device.
                Assert.Equal(3, monitor.Settings[2]);

                (ok, reply) = driver.SendMessage(ToCommand.Read_VersionAndSettings());
                Assert.True(ok);
                // Only WaitTime was changed, and its new value of 45 comes back on the next read.
                Assert.Equal(45, Assert.IsType<VersionAndSettings>(reply.Data).WaitTime);
            }
        }

        [Fact]
        public void Remote_measurement_raises_its_events_and_the_record_is_read_back()
        {
            var (driver, monitor) = Connect();
            using (driver)
            {
                var received = new ConcurrentQueue<Command>();
                // The handler is subscribed before any command is sent. ConcurrentQueue is used
                // because the frames are raised outside the test's own calls.
                driver.OnReceived += received.Enqueue;

                Assert.True(driver.SendMessage(ToCommand.SelectPart(Part.BothArm)).Result);
                Assert.True(driver.SendMessage(ToCommand.StartRemoteMeasurement()).Result);
                // 0xD3 is the last frame of a successful measurement, so the wait ends once the
                // whole sequence has arrived.
                Assert.True(Wait.Until(() => received.Any(x => x.CMD == 0xD3)));
                // SkipWhile drops anything queued before the first 0x25 frame. After that, exactly
                // 0x25, 0xD1, 0xD2 and 0xD3 are expected, in this order.
                Assert.Equal(new byte[] { 0x25, 0xD1, 0xD2, 0xD3 }, received.Select(x => x.CMD).SkipWhile(x => x != 0x25).ToArray());

                var (ok, reply) = driver.SendMessage(ToCommand.Read_SingleMemoryRecords());
                Assert.True(ok);
                var data = Assert.IsType<Data>(reply.Data);
                Assert.Equal((131, 83, 48, 99, 68), (data.R_SYS, data.R_DIA, data.R_PP, data.R_MAP, data.HR));
                // ABI is decoded as a fractional value, here 1.08.
                Assert.Equal((WBP_Office_I.Enum.Mode.Routine, WBP_Office_I.Enum.Side.Both, 1.08), (data.Mode, data.Side, data.ABI));

                // A measurement ending in an error sends its record after 0xD5 and stores nothing.
                monitor.NextResult = new SimulatedOfficeIMonitor.Measurement { RightError = (byte)'B' };
                // NextResult is set before the start command so this measurement uses it.
                // RightError 'B' is expected to decode as Error.LowBattery.
                Assert.True(driver.SendMessage(ToCommand.StartRemoteMeasurement()).Result);
                Assert.True(Wait.Until(() => received.Any(x => x.CMD == 0xD5)));
                var error = Assert.IsType<Data>(received.First(x => x.CMD == 0xD5).Data);
                Assert.Equal(WBP_Office_I.Enum.Error.LowBattery, error.R_Error);
                // Still exactly one record is stored: the one from the first, successful
                // measurement.
                Assert.Single(monitor.Records);
            }
        }
    }
}
