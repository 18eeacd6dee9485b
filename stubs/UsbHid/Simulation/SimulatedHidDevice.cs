// Stand-in for the outside library UsbHid (not served by any registry): the far end of a device
// path. A simulated device sits behind a USB-UART bridge: the host sets the bridge's UART speed
// with a feature report, writes output reports (byte 1 = count, then the bytes) and reads input
// reports of the same shape. Subclasses are the monitors; they see only the serial bytes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UsbHid.Simulation
{
    public abstract class SimulatedHidDevice
    {
        private readonly object sync = new object();
        private readonly List<UsbHidDevice> handles = new List<UsbHidDevice>();
        private readonly List<SimulatedBleLink> bleLinks = new List<SimulatedBleLink>();

        public abstract uint Vid { get; }
        public abstract uint Pid { get; }

        /// <summary>The UART speed of the monitor behind the bridge.</summary>
        public abstract uint BaudRate { get; }

        public virtual string ProductName => GetType().Name;

        /// <summary>Report ID plus eight bytes, as the callers' reports (00 n and up to 7 bytes).</summary>
        public virtual int ReportLength => 9;

        /// <summary>Name advertised over Bluetooth LE; null for a monitor without Bluetooth.</summary>
        public virtual string BleName => null;

        /// <summary>Bluetooth address: C0:4D and a 32-bit FNV-1a hash of the path.</summary>
        public ulong BleAddress
        {
            get
            {
                uint hash = 2166136261;
                foreach (char c in Path ?? "")
                    hash = (hash ^ c) * 16777619;
                return 0xC0_4D_00_00_00_00UL | hash;
            }
        }

        public int BleSignalStrength { get; set; } = -58;

        /// <summary>Set by SimulatedHidBus when the device is plugged in.</summary>
        public string Path { get; internal set; }

        public bool IsAttached { get; internal set; }

        /// <summary>The UART speed the host set on the bridge; 0 until it sends the feature report.</summary>
        public uint BridgeBaudRate { get; private set; }

        internal void Open(UsbHidDevice handle)
        {
            lock (handles) handles.Add(handle);
        }

        internal void Close(UsbHidDevice handle)
        {
            lock (handles) handles.Remove(handle);
        }

        internal UsbHidDevice[] Handles()
        {
            lock (handles) return handles.ToArray();
        }

        internal void OpenBle(SimulatedBleLink link)
        {
            lock (bleLinks) bleLinks.Add(link);
        }

        internal void CloseBle(SimulatedBleLink link)
        {
            lock (bleLinks) bleLinks.Remove(link);
        }

        internal SimulatedBleLink[] BleLinks()
        {
            lock (bleLinks) return bleLinks.ToArray();
        }

        /// <summary>A Bluetooth write goes straight to the monitor's serial side (no bridge).</summary>
        internal void ReceiveBleWrite(byte[] bytes)
        {
            lock (sync)
            {
                if (IsAttached)
                    OnSerialBytes(bytes);
            }
        }

        /// <summary>
        /// Feature report layout (chosen for this stand-in): report ID, the speed as four bytes
        /// little-endian, data bits, parity, stop bits.
        /// </summary>
        internal void ReceiveFeature(byte[] feature)
        {
            if (feature.Length >= 5)
                BridgeBaudRate = (uint)(feature[1] | feature[2] << 8 | feature[3] << 16 | feature[4] << 24);
        }

        internal void ReceiveOutputReport(byte[] report)
        {
            lock (sync)
            {
                // Bytes sent at another UART speed than the monitor's arrive as noise: dropped.
                if (!IsAttached || BridgeBaudRate != BaudRate || report.Length < 2)
                    return;
                int count = Math.Min(report[1], report.Length - 2);
                OnSerialBytes(report.Skip(2).Take(count).ToArray());
            }
        }

        /// <summary>Bytes the host wrote to the monitor's UART.</summary>
        protected abstract void OnSerialBytes(byte[] bytes);

        /// <summary>Sends bytes from the monitor's UART to every open handle, cut into input
        /// reports, and to every Bluetooth link, cut into notifications of its MTU.</summary>
        protected void SendSerialBytes(byte[] bytes)
        {
            int room = ReportLength - 2;
            var open = Handles();
            for (int i = 0; i < bytes.Length; i += room)
            {
                var chunk = bytes.Skip(i).Take(room).ToArray();
                foreach (var handle in open)
                    handle.Deliver(MakeInputReport(chunk));
            }
            foreach (var link in BleLinks())
                for (int i = 0; i < bytes.Length; i += link.Mtu)
                    link.Notify(bytes.Skip(i).Take(link.Mtu).ToArray());
        }

        /// <summary>Input report: report ID 0, the count at [1], then the bytes.</summary>
        protected virtual byte[] MakeInputReport(byte[] chunk)
        {
            var report = new byte[ReportLength];
            report[1] = (byte)chunk.Length;
            Array.Copy(chunk, 0, report, 2, chunk.Length);
            return report;
        }
    }
}
