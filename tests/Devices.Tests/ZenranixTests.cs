/*
 * Drives the ZENRANIX driver against a simulated monitor on a simulated HID bus. It checks the
 * connect handshake, a device ID read and a full record read. Open attaches the monitor and opens
 * the driver on the returned bus path. Each test waits for Connected before asserting on what the
 * monitor received or what the driver decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UsbHid;
using UsbHid.Simulation;
using ZENRANIX.Class;
using ZENRANIX.SendMessage;
using Xunit;
using O3 = ZENRANIX.ZENRANIX;

namespace Devices.Tests
{
    public class ZenranixTests
    {
        private static O3 Open(SimulatedO3Monitor monitor)
        {
            string path = SimulatedHidBus.Attach(monitor);
            return new O3("key", new Connection.Class.ConnectedDevice(new UsbHidDevice(path, true)));
        }

        [Theory]
        [InlineData(10, 6, false, true)]   // V1.0.6: user info alone connects
        [InlineData(10, 7, true, true)]    // V1.0.7: 0x14 answered, connects
        [InlineData(10, 7, false, false)]  // V1.0.7: 0x14 refused, never connects
        [InlineData(11, 0, false, false)]  // V1.1.0 is above V1.0.7 too
        public void Connect_handshake_needs_0x14_from_protocol_107(byte protocol, byte patch, bool answers0x14, bool connects)
        {
            var monitor = new SimulatedO3Monitor { Protocol = new[] { protocol, patch } };
            if (!answers0x14)
                monitor.Refuse(0x14);

            using (var driver = Open(monitor))
            {
                // The shorter timeout bounds the cases that must not connect, where the wait
                // always runs to its end.
                bool connected = Wait.Until(() => driver.Connected, connects ? 5000 : 1500);

                Assert.Equal(connects, connected);
                Assert.Equal(0x05, monitor.Received.First());
                // The version is protocol*100+patch. 10,6 gives 1006, below 1007, so 0x14 is never
                // sent; 11,0 gives 1100, so it is.
                Assert.Equal(protocol * 100 + patch >= 1007, monitor.Received.Contains(0x14));
            }
        }

        [Fact]
        public void DeviceIDRead_gives_a_count_above_65535()
        {
            // 70000 does not fit in 16 bits; a 16-bit read would give 4464.
            var monitor = new SimulatedO3Monitor { MeasureTimes = 70000 };
            using (var driver = Open(monitor))
            {
                Assert.True(Wait.Until(() => driver.Connected));

                var id = Assert.IsType<DeviceID_and_Info>(driver.SendMessage(ToCommand.deviceIDRead()).command.Data);

                Assert.Equal(70000, id.Mea_times);
            }
        }

        [Fact]
        public void DataReadAll_decodes_the_stored_records()
        {
            var monitor = new SimulatedO3Monitor();
            monitor.Records.Clear();
            monitor.Records.Add(new SimulatedO3Monitor.Record { Condition = 0, Systole = 135, Diastole = 86, Hr = 71, Time = new DateTime(2043, 12, 31, 22, 47, 0), Abpm = true, LowBattery = true, Map = 102, MeanCbp = 99, Pvr = 47, Csbp = 125, Cpp = 40 });
            // 0xFFFF in the central pressure fields is expected to come back as a CBP error.
            monitor.Records.Add(new SimulatedO3Monitor.Record { Condition = 1, Systole = 120, Diastole = 80, Hr = 20, Time = new DateTime(2024, 2, 29, 4, 5, 0), Manual = true, Afib = true, MeanCbp = 0xFFFF, Pvr = 0xFFFF, Csbp = 12 });

            using (var driver = Open(monitor))
            {
                Assert.True(Wait.Until(() => driver.Connected));

                var (ok, reply) = driver.SendMessage(ToCommand.dataReadAll());

                Assert.True(ok);
                var records = Assert.IsType<List<MData>>(reply.Data);
                Assert.Equal(2, records.Count);

                var first = records[0];
                // Indexes start at 1 for the first stored record.
                Assert.Equal((1, 135, 86, 71, 102), (first.Index, first.Systole, first.DiaStole, first.Hr, first.MAP));
                Assert.Equal(new DateTime(2043, 12, 31, 22, 47, 0), first.Time.DateTime);
                Assert.Equal(ZENRANIX.Enum.ABPM.ABPM, first.ABPM);
                Assert.True(first.LowBattery);
                Assert.False(first.Afib || first.Start_of_a_manual_measurement);
                // CDIA is not set on the record; 85 is CSBP 125 minus Cpp 40.
                Assert.Equal((99, 47, 125, 85), (first.Mean_CBP_data, first.PVR_length, first.CSBP, first.CDIA));

                var second = records[1];
                Assert.Equal(new DateTime(2024, 2, 29, 4, 5, 0), second.Time.DateTime);
                Assert.Equal(ZENRANIX.Enum.ABPM.NonABPM, second.ABPM);
                Assert.True(second.Afib && second.Start_of_a_manual_measurement);
                Assert.True(second.CBP_Error);
                Assert.Equal(0, second.Hr);
                Assert.Equal(new[] { "8", "ER 12", "LO" }, second.Code);
            }
        }
    }
}
