using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WBP_Office_I.Class;
using WBP_Office_I.Enum;

namespace WBP_Office_I
{
    /// <summary>
    /// Office I driver. Requests go out in both frame families (ToCommand): long frames
    /// 4D FF LH LL CMD … for the ID, user and SN reads and writes, short commands 12 16 18 CMD for
    /// the rest. A short command is answered with ACK 0x06 (then its data) or NAK 0x15, attributed
    /// to the message last sent. During a remote measurement the monitor also sends, unasked,
    /// the one-byte events 0xD1 count down, 0xD2 pump, 0xD3 over, 0xD4 busy, 0xD5 error followed
    /// by the measurement record, and 0x3F followed by the oscillation wave. Every decoded reply
    /// and event is raised through OnReceived, in order, on a thread of its own, so a handler may
    /// send and wait for replies.
    /// </summary>
    public class WBP_Office_I : Connection.Connection
    {
        private const byte Header = 0x4D;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        public const string BLEName = "Office I";

        /// <summary>First model: 04B4:5500 at 9600 baud; V2 firmware: 04D9:B554 at 115200 baud.</summary>
        private readonly Connection.Variable _Variable = new Connection.Variable(Connection.USB.BaudRate.BaudRate9600, 0x4B4, 0x5500, null);
        private readonly Connection.Variable _Variable_Second = new Connection.Variable(Connection.USB.BaudRate.BaudRate115200, 0x4D9, 0xB554, null);

        /// <summary>Copy of the message last sent; short replies are attributed to it.</summary>
        private Connection.Class.Message sent = new Connection.Class.Message(0);

        private Task events = Task.CompletedTask;

        public WBP_Office_I(string key) : base(key) { }
        public WBP_Office_I(string key, Connection.Class.ConnectedDevice hidDevice) : base(key, hidDevice) { }

        public override Connection.Variable Variable => _Variable;
        public override Connection.Variable Variable_Second => _Variable_Second;

        protected override void Inject_SendMessage(ref Connection.Class.Message message, ref bool Reset, ref int Timeout)
        {
            sent = message.DeepClone();
            base.Inject_SendMessage(ref message, ref Reset, ref Timeout);
        }

        /// <summary>
        /// Byte 1 is the count: on VID 04B4 in its low nibble (0xF0 | n), otherwise the whole byte.
        /// </summary>
        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            int length = VID == 0x4B4 ? Bytes[1] & 0x0F : Bytes[1];
            var effective = new byte[length];
            Array.Copy(Bytes, 2, effective, 0, length);
            return effective;
        }

        protected override void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent)
        {
            CallOnReceivedRaw(EffectiveByte);
            messageReceiced.AddRange(EffectiveByte);
            while (messageReceiced.Count > 0 && TakeOne(ResolveEvent))
            {
            }
        }

        /// <summary>
        /// Takes one reply or event off the front of the buffer; false while it is incomplete.
        /// </summary>
        private bool TakeOne(AutoResetEvent resolveEvent)
        {
            var buffer = messageReceiced;
            byte first = buffer[0];

            if (first == Header)
            {
                if (buffer.Count < 4)
                    return false;
                int total = buffer[2] * 256 + buffer[3] + 4;
                if (buffer.Count < total)
                    return false;
                var frame = Take(total);
                int sum = frame.Take(total - 2).Sum(x => x) % 65536;
                if (total >= 7 && sum == frame[total - 2] * 256 + frame[total - 1])
                    Answer(ReceiveMessage.Resolve(frame), resolveEvent);
                return true;
            }

            switch (first)
            {
                case (byte)Command.CountDown:
                case (byte)Command.Pump:
                case (byte)Command.Over:
                case (byte)Command.Busy:
                    Take(1);
                    Raise(new Connection.Class.Command() { CMD = first });
                    return true;

                case (byte)Command.Error:
                    if (buffer.Count < 1 + ReceiveMessage.RecordLength)
                        return false;
                    Raise(new Connection.Class.Command() { CMD = first, Data = ReceiveMessage.Record(Take(1 + ReceiveMessage.RecordLength), 1) });
                    return true;

                case (byte)Command.Read_ABI_Oscillation:
                    // 3F, one byte, sample rate, seconds, then 4 bytes per sample.
                    if (buffer.Count < 4 || buffer.Count < 4 + buffer[2] * buffer[3] * 4)
                        return false;
                    var wave = new Connection.Class.Command() { CMD = first, Data = new Data_ABI(Take(4 + buffer[2] * buffer[3] * 4), 0) };
                    if (sent.Command == first)
                        Answer(wave, resolveEvent);
                    else
                        Raise(wave);
                    return true;

                case NAK:
                    Take(1);
                    Answer(new Connection.Class.Command() { CMD = (byte)Command.NACK }, resolveEvent);
                    return true;

                case ACK:
                    return TakeAnswer(resolveEvent);

                default:
                    // Not the start of anything: dropped.
                    Take(1);
                    return true;
            }
        }

        /// <summary>
        /// The ACK and data answering the short command last sent.
        /// </summary>
        private bool TakeAnswer(AutoResetEvent resolveEvent)
        {
            var reply = new Connection.Class.Command() { CMD = sent.Command };
            switch ((Command)sent.Command)
            {
                case Command.Read_VersionAndSettings:
                    // ACK, 54 bytes (the model name as hex digits at [4..13], the settings at
                    // [48..54]), sum of the 54 bytes mod 256.
                    if (messageReceiced.Count < 56)
                        return false;
                    var settings = Take(56);
                    if (settings.Skip(1).Take(54).Sum(x => x) % 256 != settings[55])
                        return true;
                    reply.Data = new VersionAndSettings(settings) { GetFromDevice = true };
                    break;

                case Command.Read_PresetSetting:
                    // ACK, the 7 bytes PresetSettings reads, their sum mod 256.
                    if (messageReceiced.Count < 9)
                        return false;
                    var preset = Take(9);
                    if (preset.Skip(1).Take(7).Sum(x => x) % 256 != preset[8])
                        return true;
                    reply.Data = new PresetSettings(preset.Skip(1).ToArray());
                    break;

                case Command.Read_SingleMemoryRecords:
                    if (messageReceiced.Count < 1 + ReceiveMessage.RecordLength)
                        return false;
                    reply.Data = ReceiveMessage.Record(Take(1 + ReceiveMessage.RecordLength), 1);
                    if (reply.Data == null)
                        return true;
                    break;

                case Command.Write_VersionAndSettings:
                    Take(1);
                    // Two steps: the ACK of the header sends the settings, the ACK of the
                    // settings completes the write.
                    if (sent.Index == 0)
                    {
                        sent.Index = 1;
                        SendMessage(sent, null, 1, false);
                        return true;
                    }
                    reply.Data = ACK;
                    break;

                default:
                    Take(1);
                    reply.Data = ACK;
                    break;
            }
            Answer(reply, resolveEvent);
            return true;
        }

        private byte[] Take(int count)
        {
            var bytes = messageReceiced.Take(count).ToArray();
            messageReceiced.RemoveRange(0, Math.Min(count, messageReceiced.Count));
            return bytes;
        }

        private void Answer(Connection.Class.Command reply, AutoResetEvent resolveEvent)
        {
            command = reply;
            resolveEvent.Set();
            Raise(reply);
        }

        private void Raise(Connection.Class.Command reply)
        {
            events = events.ContinueWith(_ => CallOnReceived(reply));
        }
    }
}
