namespace WBP_Office
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Office II driver on top of the shared Connection: it sets per-command timeouts, the USB and
    /// BLE identifiers, and how incoming chunks are reassembled into frames. Replies and the
    /// device's own remote-measurement events are raised through OnReceived.
    /// </summary>
    public class WBP_Office : Connection.Connection
    {
        private const byte Header = 0x4D; //'M
        private const byte Device = 0x42; //'B

        public const string BLEName = "TalleTix Office";

        /// <summary>
        /// Long operations get longer waits. StopRemoteMeasurement also presets a result with its
        /// own CMD and waits only 100 ms.
        /// </summary>
        protected override int GetTimeout(byte Command, ref Connection.Class.Command Result)
        {
            switch ((global::WBP_Office.Enum.Command)Command)
            {
                case global::WBP_Office.Enum.Command.dataClear:
                    return 10000;
                case global::WBP_Office.Enum.Command.StopRemoteMeasurement:
                    Result = new Connection.Class.Command() { CMD = (byte)global::WBP_Office.Enum.Command.StopRemoteMeasurement, };
                    return 100;
                case global::WBP_Office.Enum.Command.dataRead:
                    return 15000;
                default:
                    return base.GetTimeout(Command, ref Result);
            }
        }

        public override Connection.Variable Variable
        {
            get { return _Variable; }
        }

        private readonly Connection.Variable _Variable = new Connection.Variable(Connection.USB.BaudRate.BaudRate115200, 0x4D9, 0xB554,
            new Connection.Variable.BLE_Information(BLEName, "65520", "65521", "65522", 20));

        public WBP_Office(string key) : base(key) { }
        public WBP_Office(string key, Connection.Class.ConnectedDevice hidDevice) : base(key, hidDevice) { }
        public WBP_Office(string key, bool KeepConnection) : base(key, false) { }

        protected override void InitBLE()
        {
            // Periodically reads the device ID so the Bluetooth link stays active.
            ConnectionKeep = new Connection.Class.ConnectionKeep(TimeSpan.FromMinutes(1.4), async () =>
            {
                await SendMessageAsync(global::WBP_Office.SendMessage.ToCommand.deviceIDRead(), null, 3, true).ConfigureAwait(false);
            });

            base.InitBLE();
        }

        /// <summary>
        /// Each transport chunk holds its payload length at byte 1 and the payload from byte 2.
        /// </summary>
        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            byte[] EffectiveByte = new byte[Bytes[1]];
            Array.Copy(Bytes, 2, EffectiveByte, 0, Bytes[1]);
            return EffectiveByte;
        }

        /// <summary>
        /// Reassembles frames of 4D 42, a 16-bit length, then length bytes counted from index 4
        /// onward, ending in a checksum. The whole frame is length + 4 bytes.
        /// </summary>
        protected override void Resolve(byte[] EffectiveByte, AutoResetEvent ResolveEvent)
        {
            // At the start of a frame, bytes before the first 4D 42 pair are dropped. A lone 4D as
            // the last byte is kept for the next chunk; a chunk with neither is dropped whole.
            if (messageLength == 0 && messageReceiced.Count == 0)
            {
                int headerIndex = 0;
                while (headerIndex != -1)
                {
                    headerIndex = Array.IndexOf(EffectiveByte, Header, headerIndex);
                    if (headerIndex != -1)
                    {
                        if (EffectiveByte.Length >= (headerIndex + 2))
                        {
                            if (EffectiveByte[headerIndex + 1] == Device)
                            { break; }
                            else { headerIndex += 1; }
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (headerIndex == -1)
                { return; }

                if (headerIndex > 0)
                {
                    byte[] trimmed = new byte[EffectiveByte.Length - headerIndex];
                    Array.Copy(EffectiveByte, headerIndex, trimmed, 0, EffectiveByte.Length - headerIndex);
                    EffectiveByte = trimmed;
                }
            }

            // A chunk starting with 'M' and a different device byte is dropped.
            if (messageLength == 0 && EffectiveByte[0] == Header)
            {
                if (EffectiveByte.Length > 1)
                {
                    if (EffectiveByte[1] == Device)
                    {
                        // A lone 4D kept from the chunk before was noise: the frame starts here.
                        messageReceiced.Clear();
                        messageReceiced.AddRange(EffectiveByte);
                    }
                }
                else
                {
                    messageReceiced.AddRange(EffectiveByte);
                }
            }
            else
            {
                messageReceiced.AddRange(EffectiveByte);
            }

            if (messageLength == 0 && messageReceiced.Count >= 4 && messageReceiced[0] == Header && messageReceiced[1] == Device)
            {
                messageLength = (messageReceiced[2] * 256) + messageReceiced[3];
            }

            if (messageLength != 0)
            {
                // The frame is resolved only when the byte count matches exactly and the checksum
                // holds. Otherwise the buffer keeps growing until it overshoots.
                if (messageReceiced.Count == (messageLength + 4) && PrivateFunction.ChecksumOK(messageReceiced))
                {
                    command = ReceiveMessage.Resolve(messageReceiced.ToArray());

                    CallOnReceived(command);
                    messageReceiced.Clear();
                    messageLength = 0;

                    ResolveEvent.Set();
                }
                else if (messageReceiced.Count > (messageLength + 4))
                {
                    // Overflow: the first frame is split off and the surplus is re-wrapped with a
                    // two-byte chunk prefix and fed back through the receive path.
                    byte[] frame = new byte[messageLength + 4];
                    List<byte> rewrapped = new List<byte>();

                    Array.Copy(messageReceiced.ToArray(), frame, messageLength + 4);
                    byte[] surplus = new byte[messageReceiced.Count - (messageLength + 4)];

                    messageReceiced.CopyTo(messageLength + 4, surplus, 0, surplus.Length);
                    rewrapped.AddRange(new byte[] { 0x00, (byte)surplus.Length });
                    rewrapped.AddRange(surplus);

                    if (PrivateFunction.ChecksumOK(new List<byte>(frame)))
                    {
                        command = ReceiveMessage.Resolve(frame);

                        CallOnReceived(command);
                        ResolveEvent.Set();
                    }

                    messageReceiced.Clear();
                    messageLength = 0;

                    if (rewrapped.IndexOf(Header) != -1)
                    {
                        ReceivedMessage(rewrapped.ToArray());
                    }
                }
            }
        }
    }
}
