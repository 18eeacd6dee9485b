/*
 * Adapts the Connection base class to this device over USB HID or BLE by supplying its
 * identifiers, per-command timeouts, a BLE keep-alive and a connect handshake. Incoming chunks
 * pass through GetEffectiveByte, which takes the payload length from byte 1 and copies from byte
 * 2. They then go to Resolve, which gathers them in the inherited messageReceiced buffer until a
 * whole frame is present. Each frame is checksum-tested with PrivateFunction, decoded by
 * ReceiveMessage.Resolve into command, and ResolveEvent is set. messageReceiced and messageLength
 * carry state across Resolve calls, so chunks must arrive in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UsbHid;
using Connection;
using Connection.USB;
using Connection.Class;
using System.Threading;

namespace ZENRANIX
{
    public class ZENRANIX : Connection.Connection, IDisposable
    {
        /// <summary>
        /// Resolve accepts only frames that begin with Header then Device; outgoing requests put
        /// 0xFF in the second slot instead.
        /// </summary>
        private const Byte Header = 0x4D; //'M
        private const Byte Device = 0x41;
        public const String BLEName = "TalleTix O3";

        /// <summary>
        /// dataRead and userIDWrite get 5000 and dataClear gets 15000; every other code, including
        /// unknown ones, falls through to the base value.
        /// </summary>
        protected override int GetTimeout(byte Command, ref Connection.Class.Command Result)
        {
            switch ((Enum.Command)Command)
            {
                case Enum.Command.dataRead:
                    return 5000;
                case Enum.Command.userIDWrite:
                    return 5000;
                case Enum.Command.dataClear:
                    return 15000;

                default:
                    break;
            }
            return base.GetTimeout(Command, ref Result);
        }

        public override Variable Variable
        {
            get { return _Variable; }
        }

        /// <summary>
        /// Reported through Variable: 115200 baud, the USB identifiers 0x04E9 and 0xB594, and a BLE
        /// record built on BLEName.
        /// </summary>
        private readonly Variable _Variable = new Variable(Connection.USB.BaudRate.BaudRate115200, 0x04E9, 0xB594, new Variable.BLE_Information(BLEName, "65520", "65521", "65522", 20));
        public ZENRANIX(string key) : base(key)
        {
        }

        public ZENRANIX(string key, ConnectedDevice hidDevice) : base(key, hidDevice)
        {
        }

        protected override void InitBLE()
        {
            // Over BLE a deviceIDRead request is sent every 1 minute 24 seconds.
            ConnectionKeep = new ConnectionKeep(new TimeSpan(0, 1, 24), async () =>
            {
                await SendMessageAsync(global::ZENRANIX.SendMessage.ToCommand.deviceIDRead()).ConfigureAwait(false);
            });

            base.InitBLE();
        }

        protected override void Device_OnConnected(UsbHidDevice device)
        {
            try
            {
                // The connected event is raised only after a usable userInfoRead reply; a NACK
                // code or a false first tuple item returns without raising it.
                var result = SendMessage(new Message((byte)Enum.Command.userInfoRead, new Byte[][] {
                    new Byte[]{ Header, 0xFF, 0x00, 0x03, (byte)Enum.Command.userInfoRead, 0x01, 0x54 }
                }));
                if (result.Item2.CMD == (byte)Enum.Command.NACK)
                {
                    return;
                }
                if (!result.Item1)
                {
                    return;
                }

                // ProtocolID V<a>.<b>.<c> packs as a*1000 + b*100 + c, e.g. V1.0.7 gives 1007,
                // while V1.0.6 gives 1006 and skips the schedule read.
                String[] versionParts = ((Class.UserInfo)result.Item2.Data).ProtocolID.Trim('V').Split('.');
                int protocolVersion = ((int.Parse(versionParts[0]) * 1000) + (int.Parse(versionParts[1]) * 100) + (int.Parse(versionParts[2])));
                // From 1007 up, the five-schedule read must also succeed before connected is raised.
                if (protocolVersion >= 1007) {
                    result = SendMessage(new Message((byte)Enum.Command.settingRead_FiveSchedule, new Byte[][] {
                        new Byte[]{ Header, 0xFF, 0x00, 0x03, (byte)Enum.Command.settingRead_FiveSchedule, 0x01, 0x63 }
                    }));
                    if (result.Item2.CMD == (byte)Enum.Command.NACK)
                    {
                        return;
                    }
                    if (!result.Item1)
                    {
                        return;
                    }
                    CallOnConnected();
                }
                else
                {
                    CallOnConnected();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a ProtocolID without three numeric parts, is only
                // printed, and the connected event is not raised.
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Whatever KeepConnection holds, the base constructor receives false.
        /// </summary>
        public ZENRANIX(string key, Boolean KeepConnection) : base(key, false)
        {
        }

        /// <summary>
        /// Example: { 0x00, 0x03, a, b, c, ... } yields { a, b, c }; byte 0 is ignored, and a
        /// length beyond the chunk makes Array.Copy throw.
        /// </summary>
        protected override byte[] GetEffectiveByte(byte[] Bytes)
        {
            Byte[] myData = new byte[(int)Bytes[1]];
            Array.Copy(Bytes, 2, myData, 0, (int)Bytes[1]);
            return myData;
        }

        protected override void Resolve(Byte[] EffectiveByte, AutoResetEvent ResolveEvent)
        {
            CallOnReceivedRaw(EffectiveByte);

            // At the start of a new frame, drop leading bytes up to the first 'M' that is followed
            // by the device byte, or up to a lone 'M' as the last byte. If none is found, the chunk
            // is dropped whole.
            if (((messageLength == 0)) && messageReceiced.Count == 0)
            {
                // Example: { 0x00, 0x4D, 0x00, 0x4D, 0x41 } rejects the 'M' at 1, resumes at 2,
                // stops at 3, and the chunk is cut to start there.
                int iIndex = 0;
                while (iIndex != -1)
                {
                    iIndex = Array.IndexOf(EffectiveByte, Header, iIndex);

                    if (iIndex != -1)
                    {
                        if (EffectiveByte.Length >= iIndex + 2)
                        {
                            if (EffectiveByte[iIndex + 1] == Device)
                            {
                                break;
                            }
                            iIndex++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                if (iIndex == -1)
                {
                    return;
                }

                if (iIndex > 0)
                {
                    Byte[] temp = new Byte[EffectiveByte.Length - iIndex];
                    Array.Copy(EffectiveByte, iIndex, temp, 0, EffectiveByte.Length - iIndex);

                    EffectiveByte = temp;
                }
            }

            // With no length known, a chunk starting 'M', 0x41 replaces the buffer, a lone 'M' is
            // appended, and 'M' followed by any other second byte is dropped; all other chunks,
            // including one following a kept lone 'M', are appended.
            if ((messageLength == 0) && (EffectiveByte[0] == Header))
            {
                if (EffectiveByte.Length > 1)
                {
                    if (EffectiveByte[1] == Device)
                    {
                        // A lone 'M' kept from the chunk before was noise: the frame starts here.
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

            // The big-endian length in bytes 2 and 3 counts everything after them, checksum
            // included, so 0x00, 0x03 means a 7-byte frame like the handshake request.
            if ((messageLength == 0) && (messageReceiced.Count >= 4) && (messageReceiced.Count >= 2) && (messageReceiced[0] == Header) && (messageReceiced[1] == Device))
            {
                messageLength = (messageReceiced[2] * 0x100) + messageReceiced[3];
            }

            if (messageLength != 0)
            {
                // A complete frame with a bad checksum stays buffered; the next chunk pushes the
                // count past the expected size and lands in the overflow branch.
                if (messageReceiced.Count == (messageLength + 4)) //收到的資料等於 預計的
                {
                    if (PrivateFunction.ChecksumOK(messageReceiced))
                    {
                        command = ReceiveMessage.Resolve(messageReceiced.ToArray());
                        messageReceiced.Clear();
                        messageLength = 0;
                        ResolveEvent.Set();
                    }
                }
                else if (messageReceiced.Count > (messageLength + 4))
                {
                    // The first messageLength + 4 bytes are tested as a frame and the rest is
                    // rewrapped as { 0x00, count, surplus } in the shape GetEffectiveByte reads,
                    // e.g. length 3 with 10 bytes buffered leaves { 0x00, 0x03, s0, s1, s2 }.
                    Byte[] frame = new Byte[messageLength + 4];
                    List<byte> rewrapped = new List<byte>();
                    Array.Copy(messageReceiced.ToArray(), frame, messageLength + 4);
                    Byte[] surplus = new Byte[(messageReceiced.Count) - (messageLength + 4)];
                    messageReceiced.CopyTo((messageLength + 4), surplus, 0, surplus.Length);
                    rewrapped.AddRange(new byte[] { 0x00, (Byte)(surplus.Length) });
                    rewrapped.AddRange(surplus);
                    if (PrivateFunction.ChecksumOK(new List<byte>(frame)))
                    {
                        command = ReceiveMessage.Resolve(frame);
                        messageReceiced.Clear();
                        messageLength = 0;
                        ResolveEvent.Set();
                    }
                    // The buffer is reset whether or not the frame passed, so a frame that fails
                    // the checksum is dropped.
                    messageReceiced.Clear();
                    messageLength = 0;
                    // Surplus with no 'M' byte is dropped; otherwise it is resubmitted through
                    // ReceivedMessage with the buffer already empty.
                    if (rewrapped.IndexOf(Header) != -1)
                    {
                        messageReceiced.Clear();
                        ReceivedMessage(rewrapped.ToArray());
                    }
                }
            }
        }
    }

}
