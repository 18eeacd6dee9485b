// Stand-in for the outside library UsbHid (not served by any registry): a simulated Office
// Vascular monitor (4D family, reply byte 0x43) answering from its own state: user info, the BPM
// settings, the function switches, the device ID and counters, the clock and the stored
// measurements (45-byte records, both sides).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UsbHid.Simulation
{
    public class SimulatedVascularMonitor : Simulated4DMonitor
    {
        public SimulatedVascularMonitor() : base(0x43)
        {
            FirmwareVersion = "A12";
            FirmwareDate = new DateTime(2021, 5, 10);
            MaxMemory = 300;
            Features = 0b0001_1110;             // bit 4 PWV, 3 ABI, 2 CBP, 1 AFib
            Battery = 58;
            Protocol = new byte[] { 10, 2 };
            ArrhythmiaDisplay = 1;
            UserId = "VASCULAR-01";
            SerialNumber = "SV43-000123";
            BluetoothName = "Office Vascular";

            On(0x00, _ => DataReadAll());
            On(0x03, _ => { Records.Clear(); return Ack; });
            On(0x07, _ => Settings.ToArray());
            On(0x08, frame => { Settings = frame.Skip(5).Take(15).ToArray(); return Ack; });
            On(0x0B, _ => DeviceId());
            On(0x10, _ => new[] { FunctionSet1, FunctionSet2 });
        }

        public override uint Vid => 0x04D9;
        public override uint Pid => 0xB554;

        /// <summary>BPM settings as the write frame carries them at [5..19]: height, 3 zero, high
        /// inflation pressure (2), switches, 2 zero, rest time (2), interval (2), measure count, 0.</summary>
        public byte[] Settings { get; set; } = { 170, 0, 0, 0, 0, 0, 0, 0, 0, 0, 60, 0, 60, 3, 0 };

        public byte FunctionSet1 { get; set; } = 0b0001_1111;
        public byte FunctionSet2 { get; set; }

        public byte[] DeviceIdBytes { get; set; } = { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC };
        /// <summary>0x42 USB and Bluetooth, 0x55 USB only.</summary>
        public byte ConnectType { get; set; } = 0x42;
        public int MeasureTimesRight { get; set; } = 41;
        public int MeasureTimesLeft { get; set; } = 17;

        /// <summary>Mode of the stored history ([5] of the dataReadAll reply).</summary>
        public byte HistoryMode { get; set; } = 0;
        /// <summary>Setting bits of the stored history: bit 0 AFib, 1 CBP, 2 ABI, 3 PWV, 4 exclude first.</summary>
        public byte HistorySettings { get; set; } = 0b0000_0011;

        public List<Record> Records { get; } = new List<Record>
        {
            new Record { Time = new DateTime(2024, 3, 5, 8, 30, 0), Right = new SideResult { Systole = 128, Diastole = 82, Map = 97, MeanCbp = 95, Pvr = 40, Csbp = 118, Cpp = 36 }, Hr = 72, MeasureNumber = 1, Height = 170 },
            new Record { Time = new DateTime(2024, 3, 5, 8, 32, 0), Right = new SideResult { Systole = 124, Diastole = 80, Map = 95, MeanCbp = 93, Pvr = 41, Csbp = 115, Cpp = 35 }, Hr = 70, MeasureNumber = 2, Height = 170 },
            new Record { Time = new DateTime(2024, 3, 6, 19, 5, 0), Right = new SideResult { Systole = 2, Status = 0b0000_0100 }, Hr = 0, MeasureNumber = 1, Height = 170 },
        };

        /// <summary>[5] 0, [6..11] ID, [12] connect type, [14..16] right count, [18..32] five right
        /// error counters (3 bytes each), [33..35] left count, [37..51] five left error counters.</summary>
        private byte[] DeviceId()
        {
            var payload = new List<byte> { 0 };
            payload.AddRange(DeviceIdBytes);
            payload.Add(ConnectType);
            payload.Add(0);
            payload.AddRange(Count(MeasureTimesRight));
            payload.Add(0);
            payload.AddRange(new byte[15]);
            payload.AddRange(Count(MeasureTimesLeft));
            payload.Add(0);
            payload.AddRange(new byte[15]);
            return payload.ToArray();
        }

        private static byte[] Count(int value) => new[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        /// <summary>[5] mode, [6..7] record count, [8] setting bits, [9..11] 0, then 45-byte records.</summary>
        private byte[] DataReadAll()
        {
            var payload = new List<byte> { HistoryMode };
            payload.AddRange(Word(Records.Count));
            payload.Add(HistorySettings);
            payload.AddRange(new byte[3]);
            foreach (var record in Records)
                payload.AddRange(record.ToBytes());
            return payload.ToArray();
        }

        /// <summary>One side: condition, systole, diastole, formula MAP, 3 unused, status (bit 1
        /// CBP error, bit 2 error, bits 5..4 side), MAP, mean CBP (2), PVR (2), CSBP, CPP.</summary>
        public class SideResult
        {
            public byte Condition { get; set; }
            public byte Systole { get; set; }
            public byte Diastole { get; set; }
            public byte FormulaMap { get; set; }
            public byte Status { get; set; }
            public byte Map { get; set; }
            public int MeanCbp { get; set; }
            public int Pvr { get; set; }
            public byte Csbp { get; set; }
            public byte Cpp { get; set; }

            internal byte[] ToBytes()
            {
                return new[] { Condition, Systole, Diastole, FormulaMap, (byte)0, (byte)0, (byte)0, Status, Map }
                    .Concat(Word(MeanCbp)).Concat(Word(Pvr)).Concat(new[] { Csbp, Cpp }).ToArray();
            }
        }

        public class Record
        {
            /// <summary>Right side; null when not measured (sent as 0xFE).</summary>
            public SideResult Right { get; set; }
            public SideResult Left { get; set; }
            public byte MeasureNumber { get; set; }
            public byte Hr { get; set; }
            /// <summary>ABI times 100.</summary>
            public int Abi { get; set; }
            public int Ptt { get; set; }
            public int Pwv { get; set; }
            public byte Height { get; set; }
            /// <summary>Info bits 2..6 (IAD warnings, AFib, low battery, PWV error); bits 0..1 carry the year's top bits.</summary>
            public byte Info { get; set; }
            public DateTime Time { get; set; }
            public byte AbiError { get; set; }

            /// <summary>45 bytes; the date packs year-2000 (6 bits: top two in the info byte, low
            /// four in the high nibble of the next), month, day (5 bits), hour (5), minute (6).</summary>
            internal byte[] ToBytes()
            {
                var bytes = new List<byte>();
                bytes.AddRange(Right?.ToBytes() ?? Absent());
                bytes.AddRange(Left?.ToBytes() ?? Absent());
                bytes.Add(MeasureNumber);
                bytes.Add(Hr);
                bytes.AddRange(Word(Abi));
                bytes.AddRange(Word(Ptt));
                bytes.AddRange(Word(Pwv));
                bytes.Add(Height);
                int year = Time.Year - 2000;
                bytes.Add((byte)((Info & 0xFC) | ((year >> 4) & 0x03)));
                bytes.Add((byte)(((year & 0x0F) << 4) | Time.Month));
                bytes.Add((byte)((Time.Day << 3) | (Time.Hour >> 2)));
                bytes.Add((byte)(((Time.Hour & 0x03) << 6) | Time.Minute));
                bytes.Add(AbiError);
                bytes.Add(0);
                return bytes.ToArray();
            }

            private static byte[] Absent()
            {
                var side = new byte[15];
                side[0] = 0xFE;
                return side;
            }
        }
    }
}
