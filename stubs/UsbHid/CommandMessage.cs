// Stand-in for the outside library UsbHid (not served by any registry): one output report built
// from a count byte and its data.
using System;

namespace UsbHid.USB.Classes.Messaging
{
    public class CommandMessage
    {
        /// <summary>
        /// Report layout: report ID 0, then <paramref name="command"/> (the callers put the data
        /// count there), then the data, zero-padded to <paramref name="reportLength"/>.
        /// </summary>
        public CommandMessage(byte command, byte[] data, int reportLength)
        {
            Command = command;
            Data = data ?? new byte[0];
            ReportLength = reportLength;
        }

        public byte Command { get; }
        public byte[] Data { get; }
        public int ReportLength { get; }

        public byte[] ToReport()
        {
            var report = new byte[ReportLength];
            report[1] = Command;
            Array.Copy(Data, 0, report, 2, Math.Min(Data.Length, ReportLength - 2));
            return report;
        }
    }
}
