// Stand-in for the outside library UsbHid (not served by any registry): base of the simulated
// monitors that speak the 4D frame family. Request 4D FF LH LL CMD payload CSH CSL, reply
// 4D DEV LH LL CMD payload CSH CSL; LH LL counts CMD through the checksum, the checksum is the
// byte sum of everything before it mod 65536, big-endian. A command with no handler, a handler
// that returns null, and a frame with a bad checksum get the 8-byte NACK (0x91 at [5]).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UsbHid.Simulation
{
    public abstract class Simulated4DMonitor : SimulatedHidDevice
    {
        public const byte Header = 0x4D;
        public const byte Nack = 0x91;

        /// <summary>Payload of a plain acknowledgement: one status byte 0.</summary>
        protected static readonly byte[] Ack = { 0x00 };

        private readonly Dictionary<byte, Func<byte[], byte[]>> handlers = new Dictionary<byte, Func<byte[], byte[]>>();
        private readonly List<byte> pending = new List<byte>();
        private TimeSpan? clockOffset = TimeSpan.Zero;

        protected Simulated4DMonitor(byte deviceByte)
        {
            DeviceByte = deviceByte;

            On(0x04, _ => Ack);                     // Bluetooth disconnect
            On(0x05, _ => UserInfo());
            On(0x06, WriteUserId);
            On(0x0C, ReadClock);
            On(0x0D, WriteClock);
            On(0x0F, ReadWriteSerialNumber);                // [5] 0 read, 1 write
            On(0x13, _ => Ascii(BluetoothName, 17));
            On(0x21, _ => null);                    // decrypt: every key is refused
        }

        /// <summary>Reply byte at [1]: 0x41, 0x42 or 0x43.</summary>
        public byte DeviceByte { get; }

        public override uint BaudRate => 115200;

        public override string BleName => BluetoothName;

        public string UserId { get; set; } = "";
        public string SerialNumber { get; set; } = "";
        public string BluetoothName { get; set; } = "";

        public string FirmwareVersion { get; set; } = "";
        public DateTime FirmwareDate { get; set; } = new DateTime(2020, 1, 1);
        public int MaxMemory { get; set; }
        /// <summary>Feature (option) bits of the user-info reply; each family's bits are listed where it sets them.</summary>
        public byte Features { get; set; }
        /// <summary>Battery voltage times 10.</summary>
        public byte Battery { get; set; }
        /// <summary>Protocol version: decimal digits of the first byte and the second byte (10, 2 is V1.0.2).</summary>
        public byte[] Protocol { get; set; } = { 10, 0 };
        public byte ArrhythmiaDisplay { get; set; }

        /// <summary>The monitor's clock; null when it has not been set.</summary>
        public DateTime? Clock
        {
            get => clockOffset == null ? (DateTime?)null : DateTime.Now + clockOffset.Value;
            set => clockOffset = value == null ? (TimeSpan?)null : value.Value - DateTime.Now;
        }

        /// <summary>Requests received, in order (command bytes).</summary>
        public List<byte> Received { get; } = new List<byte>();

        /// <summary>Adds or replaces the handler of <paramref name="command"/>: it gets the whole
        /// request frame and returns the reply payload (after the command byte), or null to NACK.</summary>
        protected void On(byte command, Func<byte[], byte[]> handler) => handlers[command] = handler;

        /// <summary>From now on <paramref name="command"/> is answered with a NACK.</summary>
        public void Refuse(byte command) => handlers.Remove(command);

        protected override void OnSerialBytes(byte[] bytes)
        {
            pending.AddRange(bytes);
            while (true)
            {
                // Resynchronise on the request header 4D FF.
                int start = 0;
                while (start < pending.Count && !(pending[start] == Header && (start + 1 == pending.Count || pending[start + 1] == 0xFF)))
                    start++;
                pending.RemoveRange(0, start);
                if (pending.Count < 4)
                    return;
                int total = pending[2] * 256 + pending[3] + 4;
                if (total < 7)
                {
                    pending.RemoveAt(0);
                    continue;
                }
                if (pending.Count < total)
                    return;
                var frame = pending.Take(total).ToArray();
                pending.RemoveRange(0, total);
                Answer(frame);
            }
        }

        private void Answer(byte[] frame)
        {
            byte command = frame[4];
            lock (Received) Received.Add(command);
            byte[] payload = null;
            if (ChecksumOK(frame) && handlers.TryGetValue(command, out var handler))
                payload = handler(frame);
            SendFrame(command, payload ?? new[] { Nack });
        }

        /// <summary>Sends 4D DEV LH LL CMD payload CSH CSL.</summary>
        protected void SendFrame(byte command, byte[] payload)
        {
            int length = 1 + payload.Length + 2;
            var frame = new List<byte> { Header, DeviceByte, (byte)(length >> 8), (byte)length, command };
            frame.AddRange(payload);
            int sum = frame.Sum(x => x) % 65536;
            frame.Add((byte)(sum >> 8));
            frame.Add((byte)sum);
            SendSerialBytes(frame.ToArray());
        }

        protected static bool ChecksumOK(byte[] frame)
        {
            int sum = frame.Take(frame.Length - 2).Sum(x => x) % 65536;
            return sum == frame[frame.Length - 2] * 256 + frame[frame.Length - 1];
        }

        /// <summary>ASCII text zero-padded (or cut) to <paramref name="length"/> bytes.</summary>
        protected static byte[] Ascii(string text, int length)
        {
            var bytes = new byte[length];
            var ascii = Encoding.ASCII.GetBytes(text ?? "");
            Array.Copy(ascii, bytes, Math.Min(ascii.Length, length));
            return bytes;
        }

        /// <summary>ASCII text of <paramref name="length"/> bytes from <paramref name="offset"/>, up to the first zero.</summary>
        protected static string ReadAscii(byte[] frame, int offset, int length)
        {
            var bytes = frame.Skip(offset).Take(length).TakeWhile(x => x != 0).ToArray();
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>[5..34] user ID, [35..37] firmware, [38..40] firmware date, [41..42] max memory,
        /// [43] features, [44] battery, [45..46] protocol, [47] arrhythmia display.</summary>
        private byte[] UserInfo()
        {
            var payload = new List<byte>();
            payload.AddRange(Ascii(UserId, 30));
            payload.AddRange(Ascii(FirmwareVersion, 3));
            payload.AddRange(new[] { (byte)(FirmwareDate.Year - 2000), (byte)FirmwareDate.Month, (byte)FirmwareDate.Day });
            payload.AddRange(Word(MaxMemory));
            payload.Add(Features);
            payload.Add(Battery);
            payload.AddRange(Protocol);
            payload.Add(ArrhythmiaDisplay);
            return payload.ToArray();
        }

        private byte[] WriteUserId(byte[] frame)
        {
            UserId = ReadAscii(frame, 5, 30);
            return Ack;
        }

        /// <summary>[5] status (0x91 = clock not set), [6..11] year-2000, month, day, hour, minute, second.</summary>
        private byte[] ReadClock(byte[] frame)
        {
            var now = Clock;
            if (now == null)
                return new byte[] { Nack, 0, 0, 0, 0, 0, 0 };
            var t = now.Value;
            return new byte[] { 0, (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        private byte[] WriteClock(byte[] frame)
        {
            try
            {
                Clock = new DateTime(2000 + frame[5], frame[6], frame[7], frame[8], frame[9], frame[10]);
                return Ack;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>Read: [5] 0, then 21 ASCII bytes. Write: [5] 1, "WSN", 20 ASCII bytes; reply [5] 1.</summary>
        private byte[] ReadWriteSerialNumber(byte[] frame)
        {
            if (frame[5] == 0)
                return new byte[] { 0 }.Concat(Ascii(SerialNumber, 21)).ToArray();
            if (frame[5] == 1 && frame.Length >= 31 && ReadAscii(frame, 6, 3) == "WSN")
            {
                SerialNumber = ReadAscii(frame, 9, 20);
                return new byte[] { 1 };
            }
            return null;
        }

        protected static byte[] Word(int value) => new[] { (byte)(value >> 8), (byte)value };
    }
}
