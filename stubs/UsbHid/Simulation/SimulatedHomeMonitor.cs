// Stand-in for the outside library UsbHid (not served by any registry): a simulated home monitor
// (12-16-18 family, VID 04B4, input reports carry 0xF0 | count at [1]) answering from its own
// state: model, setting 2 (flags, year offset, battery), the AFIB switch, user ID, clock, serial
// number and the stored casual readings. Writes (ID and clear 0x23, clock 0x27) change later reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UsbHid.Simulation
{
    public class SimulatedHomeMonitor : SimulatedHidDevice
    {
        private readonly ShortFrame.Reader reader = new ShortFrame.Reader();
        private TimeSpan clockOffset = TimeSpan.Zero;

        public override uint Vid => 0x04B4;
        public override uint Pid => 0x5500;
        public override uint BaudRate => 9600;

        /// <summary>Five characters; BT011 and WN001 store years from 2000 (OffsetYear 0).</summary>
        public string Model { get; set; } = "BT014";
        /// <summary>Added to the five-bit year of each record.</summary>
        public int OffsetYear { get; set; } = 20;
        public bool Bluetooth { get; set; } = true;
        public bool HomeAUI { get; set; } = true;
        /// <summary>Battery voltage times 10.</summary>
        public byte Battery { get; set; } = 31;
        public bool Afib { get; set; } = true;
        public string UserId { get; set; } = "H001";
        public string SerialNumber { get; set; } = "SH27-000519";

        public DateTime Clock
        {
            get => DateTime.Now + clockOffset;
            set => clockOffset = value - DateTime.Now;
        }

        /// <summary>Casual readings, oldest first.</summary>
        public List<Reading> Readings { get; } = new List<Reading>
        {
            new Reading { Systole = 131, Diastole = 84, Pulse = 70, Time = new DateTime(2024, 11, 3, 7, 45, 0) },
            new Reading { Systole = 142, Diastole = 91, Pulse = 88, Time = new DateTime(2024, 11, 3, 21, 10, 0), Afib = true },
        };

        /// <summary>Requests received, in order (command bytes).</summary>
        public List<byte> Received { get; } = new List<byte>();

        protected override byte[] MakeInputReport(byte[] chunk)
        {
            var report = base.MakeInputReport(chunk);
            report[1] = (byte)(0xF0 | chunk.Length);
            return report;
        }

        protected override void OnSerialBytes(byte[] bytes) => reader.Feed(bytes, Answer, Write);

        private void Answer(byte command)
        {
            lock (Received) Received.Add(command);
            switch (command)
            {
                case 0x3E:
                    Send(ShortFrame.WithAsciiSum(ShortFrame.HexText(Model, 10)));
                    break;
                case 0xF2:
                    Send(ShortFrame.WithSum((byte)((Bluetooth ? 1 : 0) | (HomeAUI ? 4 : 0)), (byte)OffsetYear, Battery));
                    break;
                case 0xF0:
                    // O3-I setting layout: only the AFIB switch (bit 0 of [2]) and the year offset ([14]) are kept.
                    var setting = new byte[14];
                    setting[1] = (byte)(Afib ? 1 : 0);
                    setting[13] = (byte)OffsetYear;
                    Send(ShortFrame.WithSum(setting));
                    break;
                case 0x24:
                    Send(ShortFrame.WithAsciiSum(ShortFrame.HexText(UserId, 22).Concat(Encoding.ASCII.GetBytes(",05.00\r\n")).ToArray()));
                    break;
                case 0x26:
                    var t = Clock;
                    Send(ShortFrame.WithAsciiSum(Encoding.ASCII.GetBytes(t.ToString("MMddyy", CultureInfo.InvariantCulture) + "20" + t.ToString("HHmmss", CultureInfo.InvariantCulture))));
                    break;
                case 0x28:
                    Send(Readings.Count == 0 ? new[] { ShortFrame.Ack } : CasualData());
                    break;
                case 0xF8:
                    Send(new[] { ShortFrame.Ack }.Concat(Ascii(SerialNumber, 20)).ToArray());
                    break;
                case 0x23:
                    reader.ExpectData(command, 34);
                    Send(new[] { ShortFrame.Ack });
                    break;
                case 0x27:
                    reader.ExpectData(command, 16);
                    Send(new[] { ShortFrame.Ack });
                    break;
                default:
                    Send(new[] { ShortFrame.Nak });
                    break;
            }
        }

        /// <summary>Second part of a write: 0x23 is eight clear flags ("00" casual, "11"
        /// diagnostic, "22" nocturnal, FF keep), the ID as 22 hex digits, four zero bytes; 0x27 is
        /// ASCII MMddyy20HHmmss and its sum as two hex digits, low digit first.</summary>
        private void Write(byte command, byte[] data)
        {
            bool ok = false;
            if (command == 0x23)
            {
                if (data[0] == 0x30 && data[1] == 0x30)
                    Readings.Clear();
                UserId = ShortFrame.ReadHexText(data, 8, 22);
                ok = true;
            }
            else if (command == 0x27)
            {
                var sum = ShortFrame.AsciiSum(data.Take(14));
                var s = Encoding.ASCII.GetString(data, 0, 14);
                if (data[14] == sum[1] && data[15] == sum[0]
                    && DateTime.TryParseExact(s.Substring(6, 2) + s.Substring(4, 2) + s.Substring(0, 4) + s.Substring(8, 6), "yyyyMMddHHmmss",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                {
                    Clock = time;
                    ok = true;
                }
            }
            Send(new[] { ok ? ShortFrame.Ack : ShortFrame.Nak });
        }

        /// <summary>ACK, count (readings + 1), five header bytes, full flag 0, the readings, the
        /// latest reading again without date, block checksum.</summary>
        private byte[] CasualData()
        {
            var data = new List<byte> { (byte)(Readings.Count + 1), 0, 0, 0, 0, 0, 0 };
            foreach (var reading in Readings)
                data.AddRange(reading.ToBytes(OffsetYear));
            data.AddRange(Readings.Last().ToBytes(OffsetYear).Take(3).Concat(new byte[4]));
            return ShortFrame.WithSum(data.ToArray());
        }

        private void Send(byte[] bytes) => SendSerialBytes(bytes);

        private static byte[] Ascii(string text, int length)
        {
            var bytes = new byte[length];
            var ascii = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, length));
            return bytes;
        }

        public class Reading
        {
            public byte Systole { get; set; }
            public byte Diastole { get; set; }
            public byte Pulse { get; set; }
            public DateTime Time { get; set; }
            public bool Afib { get; set; }

            /// <summary>Systole, diastole, pulse, then the date: year - 2000 - offset in five bits
            /// (top bit in bit 7 of the fourth date byte, low four in the high nibble of the
            /// first), month, day (5 bits), hour (5), minute (6); bit 0 of the fourth date byte is AFIB.</summary>
            internal byte[] ToBytes(int offsetYear)
            {
                int year = Time.Year - 2000 - offsetYear;
                return new[]
                {
                    Systole, Diastole, Pulse,
                    (byte)(((year & 0x0F) << 4) | Time.Month),
                    (byte)((Time.Day << 3) | (Time.Hour >> 2)),
                    (byte)(((Time.Hour & 0x03) << 6) | Time.Minute),
                    (byte)(((year >> 4) & 1) << 7 | (Afib ? 1 : 0)),
                };
            }
        }
    }
}
