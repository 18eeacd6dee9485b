// Stand-in for the outside library UsbHid (not served by any registry): a simulated Office I
// monitor (V2 firmware: VID 04D9, 115200 baud). It answers long frames (4D family, reply byte
// 0x43 as on the Office Vascular bridge: user info, device ID and counters, user ID, serial
// number) and short commands (12-16-18 family: model and settings, settings write, part select,
// remote measurement with its events, last record), all from its own state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UsbHid.Simulation
{
    public class SimulatedOfficeIMonitor : Simulated4DMonitor
    {
        private readonly ShortFrame.Reader reader = new ShortFrame.Reader();

        public SimulatedOfficeIMonitor() : base(0x43)
        {
            FirmwareVersion = "C03";
            FirmwareDate = new DateTime(2020, 8, 17);
            MaxMemory = 99;
            Features = 0b0001_1011;             // bit 0 device ID, 1 AFib, 2 AFS, 3 ABI, 4 ABI wave, 5 AVGD1; no battery voltage on V2 firmware
            Protocol = new byte[] { 10, 1 };
            UserId = "OFFICE-I-01";
            SerialNumber = "SOI-000077";
            On(0x0B, _ => DeviceId());
        }

        public override uint Vid => 0x04D9;
        public override uint Pid => 0xB554;

        public byte[] DeviceIdBytes { get; set; } = { 0x0A, 0x11, 0x22, 0x33, 0x44, 0x55 };
        public int MeasureTimesRight { get; set; } = 254;
        public int MeasureTimesLeft { get; set; } = 198;
        /// <summary>Five error counters per side (Er 1, 2, 3, 5, low battery).</summary>
        public int[] ErrorCountsRight { get; set; } = { 3, 1, 0, 2, 0 };
        public int[] ErrorCountsLeft { get; set; } = { 0, 4, 1, 0, 0 };

        /// <summary>Five characters; the fifth is the version ('0' ABI, '1' reserved, '2' AFS).</summary>
        public string ModelName { get; set; } = "ABI10";
        /// <summary>Max SYS and DIA difference, wait time code, BPM setting bits, rest time code,
        /// extra setting bits, level-1 systole (codes 1-5: 15, 30, 45, 60, 300 s).</summary>
        public byte[] Settings { get; set; } = { 20, 10, 2, 0b0101_0000, 4, 0b0001_0000, 140 };

        /// <summary>Last part selected (0x30 left, 0x31 right, 0x32 both, 0x35 arm and leg).</summary>
        public byte Part { get; set; } = 0x32;
        /// <summary>What the next remote measurement gives.</summary>
        public Measurement NextResult { get; set; } = new Measurement();
        public List<Measurement> Records { get; } = new List<Measurement>();

        protected override void OnSerialBytes(byte[] bytes)
        {
            if (reader.Expecting || (bytes.Length >= 3 && bytes[0] == 0x12 && bytes[1] == 0x16 && bytes[2] == 0x18))
                reader.Feed(bytes, Answer, Write);
            else
                base.OnSerialBytes(bytes);
        }

        private void Answer(byte command)
        {
            lock (Received) Received.Add(command);
            switch (command)
            {
                case 0x3E:
                    // 54 bytes: the model name as hex digits at [3..12], the settings at [47..53].
                    var data = new byte[54];
                    ShortFrame.HexText(ModelName, 10).CopyTo(data, 3);
                    Settings.CopyTo(data, 47);
                    SendSerialBytes(ShortFrame.WithSum(data));
                    break;
                case 0xF1:
                    reader.ExpectData(command, 9);
                    SendSerialBytes(new[] { ShortFrame.Ack });
                    break;
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x35:
                    Part = command;
                    SendSerialBytes(new[] { ShortFrame.Ack });
                    break;
                case 0x21:
                case 0x33:
                case 0x34:
                    SendSerialBytes(new[] { ShortFrame.Ack });
                    break;
                case 0x29:
                case 0x49:
                    SendSerialBytes(Records.Count == 0 ? new[] { ShortFrame.Nak } : new[] { ShortFrame.Ack }.Concat(Records.Last().ToBytes()).ToArray());
                    break;
                case 0x25:
                case 0x45:
                    SendSerialBytes(new[] { ShortFrame.Ack });
                    Measure();
                    break;
                default:
                    SendSerialBytes(new[] { ShortFrame.Nak });
                    break;
            }
        }

        /// <summary>Settings write: the seven setting bytes then 0A 0D.</summary>
        private void Write(byte command, byte[] data)
        {
            bool ok = data[7] == 0x0A && data[8] == 0x0D;
            if (ok)
                Settings = data.Take(7).ToArray();
            SendSerialBytes(new[] { ok ? ShortFrame.Ack : ShortFrame.Nak });
        }

        /// <summary>Count down, pump, then the record after 0xD5 when it has an error, then over.
        /// A record without error is stored.</summary>
        private void Measure()
        {
            var result = NextResult;
            SendSerialBytes(new byte[] { 0xD1 });
            SendSerialBytes(new byte[] { 0xD2 });
            if (result.LeftError != 0x30 || result.RightError != 0x30)
                SendSerialBytes(new byte[] { 0xD5 }.Concat(result.ToBytes()).ToArray());
            else
                Records.Add(result);
            SendSerialBytes(new byte[] { 0xD3 });
        }

        /// <summary>[5] 0, [6..11] ID, [12] 0x55, [14..16] right count, [18..32] right error
        /// counters (two bytes and a 0 each), [33..35] left count, [37..51] left error counters.</summary>
        private byte[] DeviceId()
        {
            var payload = new List<byte> { 0 };
            payload.AddRange(DeviceIdBytes);
            payload.AddRange(new byte[] { 0x55, 0 });
            payload.AddRange(Count(MeasureTimesRight));
            payload.Add(0);
            payload.AddRange(ErrorCountsRight.SelectMany(x => Word(x).Concat(new byte[] { 0 })));
            payload.AddRange(Count(MeasureTimesLeft));
            payload.Add(0);
            payload.AddRange(ErrorCountsLeft.SelectMany(x => Word(x).Concat(new byte[] { 0 })));
            return payload.ToArray();
        }

        private static byte[] Count(int value) => new[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        /// <summary>One measurement; a side not measured has error 0.</summary>
        public class Measurement
        {
            /// <summary>Bits 7-6 mode, 5-4 side, 3 AFIB, 2 PAD, 1-0 measurement time.</summary>
            public byte Index { get; set; } = 0b1010_0001;
            /// <summary>ASCII '0' (0x30) none, '1'..'5' errors, 'B' low battery.</summary>
            public byte LeftError { get; set; } = 0x30;
            public byte RightError { get; set; } = 0x30;
            public byte LeftSystole { get; set; } = 126;
            public byte LeftDiastole { get; set; } = 79;
            public byte LeftMap { get; set; } = 95;
            public byte RightSystole { get; set; } = 131;
            public byte RightDiastole { get; set; } = 83;
            public byte RightMap { get; set; } = 99;
            public byte Pulse { get; set; } = 68;
            /// <summary>ABI times 100.</summary>
            public int Abi { get; set; } = 108;

            /// <summary>24 bytes: index, errors, the left and right values, pulse, ABI (2), the
            /// averages (a single measurement's own values), average index, recommended arm 0, and
            /// the sum of the 23 bytes mod 256.</summary>
            internal byte[] ToBytes()
            {
                var bytes = new List<byte> { Index, LeftError, RightError, LeftSystole, LeftDiastole, LeftMap, RightSystole, RightDiastole, RightMap, Pulse };
                bytes.AddRange(Word(Abi));
                bytes.AddRange(new[] { LeftSystole, LeftDiastole, LeftMap, RightSystole, RightDiastole, RightMap, Pulse });
                bytes.AddRange(Word(Abi));
                bytes.AddRange(new byte[] { Index, 0 });
                bytes.Add(ShortFrame.Sum(bytes));
                return bytes.ToArray();
            }
        }
    }
}
