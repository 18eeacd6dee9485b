// Stand-in for the outside library UsbHid (not served by any registry): a simulated Office II
// monitor (4D family, reply byte 0x42, the same USB IDs as the Office Vascular) answering from its
// own state: user info, the BPM settings, the device ID, the clock, the stored measurements
// (15-byte O3 records) with their pulse waves, and remote measurement: after a start it reports
// its status, then the result of the next queued measurement (stored like any other), then that
// result's wave when one was asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace UsbHid.Simulation
{
    public class SimulatedOfficeIIMonitor : Simulated4DMonitor
    {
        private static readonly byte[] WaveMarker = { 0x15, 0xFE, 0x0A, 0x0D };

        private readonly object gate = new object();
        private CancellationTokenSource run;

        public SimulatedOfficeIIMonitor() : base(0x42)
        {
            FirmwareVersion = "C03";
            FirmwareDate = new DateTime(2023, 2, 14);
            MaxMemory = 300;
            Features = 0b0000_0010;             // bit 2 CBP, 1 AFib (the activated options)
            Battery = 55;
            Protocol = new byte[] { 10, 1 };
            SerialNumber = "SOF2-000042";
            BluetoothName = "TalleTix Office";

            On(0x00, _ => DataReadAll());
            On(0x01, DataRead);
            On(0x03, _ => { Records.Clear(); return Ack; });
            On(0x07, _ => Settings.ToArray());
            On(0x08, frame => { Settings = frame.Skip(5).Take(15).ToArray(); return Ack; });
            On(0x0B, _ => DeviceId());
            On(0x25, StartRemoteMeasurement);
            On(0x26, _ => { StopRun(); return Ack; });
        }

        public override uint Vid => 0x04D9;
        public override uint Pid => 0xB554;

        /// <summary>BPM settings as the write frame carries them at [5..19]: auscultation pressure
        /// (2), 2 zero, high inflation pressure (2), switches (bit 0 hide, 1 silent, 2 average
        /// without the first, 3 CBP, 4 AFib, 5 AM/PM, 6 kPa), auscultation hide, 0, rest time (2),
        /// interval (2), measure count, 0.</summary>
        public byte[] Settings { get; set; } = { 0, 0, 0, 0, 0, 0, 0b0000_1010, 0, 0, 0, 60, 0, 60, 3, 0 };

        public byte[] DeviceIdBytes { get; set; } = { 0x20, 0x23, 0x42, 0x00, 0x00, 0x42 };
        public byte ConnectType { get; set; } = 0x42;
        public int MeasureTimes { get; set; } = 87;

        /// <summary>Pause between the frames of a remote measurement (the countdown is not waited out).</summary>
        public TimeSpan EventDelay { get; set; } = TimeSpan.FromMilliseconds(50);

        public List<Record> Records { get; } = new List<Record>
        {
            new Record { Condition = 1, Systole = 134, Diastole = 86, Hr = 71, Time = new DateTime(2024, 4, 2, 10, 15, 0), Map = 102, MeanCbp = 99, Pvr = 42, Csbp = 124, Cpp = 40, Wave = new[] { 512, 640, 700, 610, 530 }, CalibratedWave = new[] { 86, 110, 124, 105, 90 } },
            new Record { Condition = 0, Systole = 129, Diastole = 83, Hr = 69, Time = new DateTime(2024, 4, 2, 10, 17, 0), Afib = true, Map = 98, MeanCbp = 0xFFFF, Pvr = 0xFFFF },
        };

        /// <summary>Results the next remote measurements give, in order; with none left a
        /// measurement fails (condition 6, no values).</summary>
        public Queue<Record> NextMeasurements { get; } = new Queue<Record>();

        protected override void OnSerialBytes(byte[] bytes)
        {
            // Replies and remote-measurement frames go out one whole frame at a time.
            lock (gate) base.OnSerialBytes(bytes);
        }

        /// <summary>[5] 0, [6..11] ID, [12] connect type, [14..16] measure count, [18..32] five
        /// error counters (3 bytes each).</summary>
        private byte[] DeviceId()
        {
            var payload = new List<byte> { 0 };
            payload.AddRange(DeviceIdBytes);
            payload.Add(ConnectType);
            payload.Add(0);
            payload.AddRange(new[] { (byte)(MeasureTimes >> 16), (byte)(MeasureTimes >> 8), (byte)MeasureTimes });
            payload.Add(0);
            payload.AddRange(new byte[15]);
            return payload.ToArray();
        }

        /// <summary>[5] 0, [6..7] record count, [8..11] 0, then 15-byte records.</summary>
        private byte[] DataReadAll()
        {
            var payload = new List<byte> { 0 };
            payload.AddRange(Word(Records.Count));
            payload.AddRange(new byte[4]);
            foreach (var record in Records)
                payload.AddRange(record.ToBytes());
            return payload.ToArray();
        }

        /// <summary>Request [5..6] record index (0-based), [7] format; NACK for a record without a wave.</summary>
        private byte[] DataRead(byte[] frame)
        {
            int index = frame[5] * 256 + frame[6];
            if (index >= Records.Count || Records[index].CalibratedWave == null)
                return null;
            return WavePayload(Records[index], frame[7]);
        }

        /// <summary>[5] format, the raw samples (none for format 0), 15 FE 0A 0D, the calibrated samples; 16 bits each.</summary>
        private static byte[] WavePayload(Record record, byte format)
        {
            var payload = new List<byte> { format };
            if (format != 0)
                foreach (var sample in record.Wave ?? new int[0])
                    payload.AddRange(Word(sample));
            payload.AddRange(WaveMarker);
            foreach (var sample in record.CalibratedWave)
                payload.AddRange(Word(sample));
            return payload.ToArray();
        }

        /// <summary>Request [5] the wave format to send after each result; the reply echoes it.</summary>
        private byte[] StartRemoteMeasurement(byte[] frame)
        {
            byte format = frame[5];
            StopRun();
            var cancel = run = new CancellationTokenSource();
            Task.Run(() => Measure(format, cancel.Token));
            return new[] { format };
        }

        private void StopRun()
        {
            run?.Cancel();
            run = null;
        }

        /// <summary>Countdown status, measuring status, the result (stored), then its wave.</summary>
        private async Task Measure(byte format, CancellationToken cancel)
        {
            try
            {
                int restTime = Settings[9] * 256 + Settings[10];
                int total = Settings[13];

                await Task.Delay(EventDelay, cancel);
                Send(cancel, 0x27, new byte[] { 2, 1, (byte)total }.Concat(Word(restTime)).Concat(Word(restTime)).ToArray());
                await Task.Delay(EventDelay, cancel);
                Send(cancel, 0x27, new byte[] { 1, 1, (byte)total, 0, 0 }.Concat(Word(restTime)).ToArray());
                await Task.Delay(EventDelay, cancel);

                Record result;
                lock (gate)
                {
                    result = NextMeasurements.Count > 0 ? NextMeasurements.Dequeue() : new Record { Condition = 6 };
                    var now = Clock ?? DateTime.Now;
                    result.Time = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                    Records.Add(result);
                    MeasureTimes++;
                }
                // [5] 0, [6..7] stored records, [8..9] this run's count, [10] switches, [11] 0, the record.
                Send(cancel, 0x28, new byte[] { 0 }.Concat(Word(Records.Count)).Concat(Word(1)).Concat(new[] { Settings[6], (byte)0 }).Concat(result.ToBytes()).ToArray());

                if (format != 0 && result.CalibratedWave != null)
                {
                    await Task.Delay(EventDelay, cancel);
                    Send(cancel, 0x01, WavePayload(result, format));
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void Send(CancellationToken cancel, byte command, byte[] payload)
        {
            lock (gate)
            {
                cancel.ThrowIfCancellationRequested();
                SendFrame(command, payload);
            }
        }

        /// <summary>An O3 record with the pulse wave the monitor keeps for it (raw and calibrated).</summary>
        public class Record : SimulatedO3Monitor.Record
        {
            public int[] Wave { get; set; }
            public int[] CalibratedWave { get; set; }
        }
    }
}
