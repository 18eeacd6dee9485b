/*
 * Runs the home blood-pressure driver against a simulated monitor on the simulated HID bus. The
 * tests check that connecting runs a firmware check before Connected turns true, and that read and
 * write replies decode into typed data. Each test configures the monitor, attaches it, builds the
 * driver over the returned path and waits for Connected before sending commands. The using block
 * disposes the driver at the end of each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connection.Class;
using UsbHid;
using UsbHid.Simulation;
using WBP_Home.Enum;
using WBP_Home.SendMessage;
using Xunit;
using Home = WBP_Home.WBP_Home;

namespace Devices.Tests
{
    public class HomeTests
    {
        /// <summary>
        /// The monitor is attached first because the driver opens the path that Attach returns. The
        /// test fails if Connected stays false for Wait.Until's default five seconds.
        /// </summary>
        private static Home Connect(SimulatedHomeMonitor monitor)
        {
            var path = SimulatedHidBus.Attach(monitor);
            var driver = new Home("key", new ConnectedDevice(new UsbHidDevice(path, true)));
            Assert.True(Wait.Until(() => driver.Connected), "the firmware check never finished");
            return driver;
        }

        /// <summary>
        /// The two rows show the expected difference between models. A BT014 monitor gets the 0xF2
        /// read during connect and the driver keeps its year offset of 20. A BT011 monitor gets no
        /// such read, so its offset is never compared.
        /// </summary>
        [Theory]
        [InlineData("BT014", WBP_Home_Ver.BT014, 20, true)]
        [InlineData("BT011", WBP_Home_Ver.BT011, 0, false)]
        public void Connect_checks_the_firmware_then_casual_read_is_decoded_with_the_year_offset(string model, WBP_Home_Ver version, int offset, bool readsSetting2)
        {
            var monitor = new SimulatedHomeMonitor { Model = model, OffsetYear = offset };
            using (var driver = Connect(monitor))
            {
                Assert.Equal(version, driver.WBP_Home_ver);
                // Received records the command bytes the monitor got, so this checks whether the
                // connect sequence sent 0xF2.
                Assert.Equal(readsSetting2, monitor.Received.Contains(0xF2));
                if (readsSetting2)
                    Assert.Equal(offset, driver.Offset_Year);

                // SendMessage returns a success flag and the decoded reply, whose Data holds the
                // payload.
                var (ok, reply) = driver.SendMessage(ToCommand.CasualData_Read());

                Assert.True(ok);
                var datas = Assert.IsType<List<WBP_Home.Class.Data>>(reply.Data);
                Assert.Equal(3, datas.Count);
                Assert.Equal((131, 84, 70), (datas[0].Systole, datas[0].Diastole, datas[0].Pulse));
                // The same calendar dates are expected for an offset of 20 and for an offset of 0.
                Assert.Equal(new DateTime(2024, 11, 3, 7, 45, 0), datas[0].MeasureDateTime);
                Assert.Equal(new DateTime(2024, 11, 3, 21, 10, 0), datas[1].MeasureDateTime);
                Assert.Equal(WBP_Home.Decode.ArrhythmiaEnum.AFIB, datas[1].Arr);
                // The third stored record decodes with no timestamp, so MeasureDateTime is null,
                // but its readings are still filled in.
                Assert.Null(datas[2].MeasureDateTime);
                Assert.Equal(142, datas[2].Systole);
            }
        }

        [Fact]
        public void Reads_after_a_refused_command_still_succeed()
        {
            using (var driver = Connect(new SimulatedHomeMonitor { Model = "BT014" }))
            {
                // This monitor refuses Device_ID_Read. The two reads after it check that the
                // refusal does not stop later exchanges.
                Assert.False(driver.SendMessage(ToCommand.Device_ID_Read()).Result);

                Assert.True(driver.SendMessage(ToCommand.ID_Read()).Result);
                Assert.True(driver.SendMessage(ToCommand.CasualData_Read()).Result);
            }
        }

        [Fact]
        public void ID_write_with_clear_and_date_write_are_seen_by_later_reads()
        {
            var monitor = new SimulatedHomeMonitor();
            using (var driver = Connect(monitor))
            {
                // With its first flag set, this write is expected to store the ID and also empty
                // the casual records, as the next two reads confirm.
                Assert.True(driver.SendMessage(ToCommand.ID_WriteAndClearData("P-42", true, false, false)).Result);

                var id = driver.SendMessage(ToCommand.ID_Read());
                Assert.True(id.Result);
                Assert.Equal("P-42", id.command.Data);
                var casual = driver.SendMessage(ToCommand.CasualData_Read());
                Assert.True(casual.Result);
                Assert.Empty(Assert.IsType<List<WBP_Home.Class.Data>>(casual.command.Data));

                var written = new DateTime(2023, 2, 14, 9, 30, 5);
                Assert.True(driver.SendMessage(ToCommand.DateTime_Write(written)).Result);
                var time = driver.SendMessage(ToCommand.DateTime_Read());
                Assert.True(time.Result);
                // The simulated clock keeps running after the write, so the read-back time may be
                // up to three seconds later than the written time but never earlier.
                Assert.InRange((DateTime)time.command.Data - written, TimeSpan.Zero, TimeSpan.FromSeconds(3));
            }
        }
    }
}
