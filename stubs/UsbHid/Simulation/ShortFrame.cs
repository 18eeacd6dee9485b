// Stand-in for the outside library UsbHid (not served by any registry): shared parts of the
// simulated monitors that speak the 12-16-18 family. A request is 12 16 18 CMD; the monitor
// answers ACK 0x06 then its data, or NAK 0x15. A write's data follows its ACK as a second part
// (in 7-byte reports) and is answered with ACK or NAK in turn. Text goes as ASCII hex digits, two
// per character; a block checksum is the sum of the bytes it covers mod 256.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UsbHid.Simulation
{
    internal static class ShortFrame
    {
        public const byte Ack = 0x06;
        public const byte Nak = 0x15;

        /// <summary>Reads the bytes of the host's requests: the command after 12 16 18, or the
        /// second part of the write in progress once <see cref="ExpectData"/> was called.</summary>
        internal sealed class Reader
        {
            private readonly List<byte> pending = new List<byte>();
            private byte writeCommand;
            private int writeLength;

            /// <summary>True while the second part of a write is awaited.</summary>
            public bool Expecting => writeLength > 0;

            /// <summary>The next <paramref name="length"/> bytes are the data of <paramref name="command"/>.</summary>
            public void ExpectData(byte command, int length)
            {
                writeCommand = command;
                writeLength = length;
                pending.Clear();
            }

            /// <summary>Feeds bytes; calls onCommand(cmd) per request and onData(cmd, data) per
            /// finished write part.</summary>
            public void Feed(byte[] bytes, Action<byte> onCommand, Action<byte, byte[]> onData)
            {
                pending.AddRange(bytes);
                while (true)
                {
                    if (writeLength > 0)
                    {
                        if (pending.Count < writeLength)
                            return;
                        var data = pending.Take(writeLength).ToArray();
                        pending.RemoveRange(0, writeLength);
                        var command = writeCommand;
                        writeLength = 0;
                        onData(command, data);
                        continue;
                    }
                    int start = 0;
                    while (start + 2 < pending.Count && !(pending[start] == 0x12 && pending[start + 1] == 0x16 && pending[start + 2] == 0x18))
                        start++;
                    pending.RemoveRange(0, Math.Min(start, pending.Count));
                    if (pending.Count < 4)
                        return;
                    var cmd = pending[3];
                    pending.RemoveRange(0, 4);
                    onCommand(cmd);
                }
            }
        }

        public static byte Sum(IEnumerable<byte> bytes) => (byte)bytes.Sum(x => x);

        /// <summary>The sum mod 256 as two uppercase hex digits, high first.</summary>
        public static byte[] AsciiSum(IEnumerable<byte> bytes) => Encoding.ASCII.GetBytes(Sum(bytes).ToString("X2"));

        /// <summary>ACK, the data, then the block checksum of the data.</summary>
        public static byte[] WithSum(params byte[] data) => new[] { Ack }.Concat(data).Concat(new[] { Sum(data) }).ToArray();

        /// <summary>ACK, the data, then its sum as two hex digits, high first.</summary>
        public static byte[] WithAsciiSum(params byte[] data) => new[] { Ack }.Concat(data).Concat(AsciiSum(data)).ToArray();

        /// <summary>Text as hex digits, padded with "00" to <paramref name="length"/> bytes.</summary>
        public static byte[] HexText(string text, int length)
        {
            var hex = string.Concat(Encoding.ASCII.GetBytes(text ?? "").Select(x => x.ToString("X2"))).PadRight(length, '0');
            return Encoding.ASCII.GetBytes(hex.Substring(0, length));
        }

        /// <summary>Hex-digit pairs back to text, "00" pairs dropped.</summary>
        public static string ReadHexText(byte[] bytes, int offset, int length)
        {
            var sb = new StringBuilder();
            for (int i = offset; i + 1 < offset + length; i += 2)
            {
                var c = Convert.ToByte(Encoding.ASCII.GetString(bytes, i, 2), 16);
                if (c != 0)
                    sb.Append((char)c);
            }
            return sb.ToString();
        }
    }
}
