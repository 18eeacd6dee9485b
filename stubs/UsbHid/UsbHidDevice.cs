// Stand-in for the outside library UsbHid (not served by any registry): one open HID device.
// The device at the other end of the path is a simulated device on SimulatedHidBus; output
// reports go to it and its input reports come back through DataReceived on a reader thread.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UsbHid.Simulation;
using UsbHid.USB.Classes.Messaging;

namespace UsbHid
{
    public class UsbHidDevice : IDisposable
    {
        public delegate void DataReceivedDelegate(byte[] data);
        public delegate void ConnectionDelegate(UsbHidDevice device);

        public event DataReceivedDelegate DataReceived;
        public event ConnectionDelegate OnConnected;
        public event ConnectionDelegate OnDisConnected;

        private readonly SimulatedHidDevice device;
        private readonly BlockingCollection<byte[]> input = new BlockingCollection<byte[]>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private bool disposed;

        /// <summary>
        /// Opens the device at <paramref name="devicePath"/>; with <paramref name="startReading"/>
        /// its input reports are read and raised through DataReceived. An unknown path gives a
        /// handle that is not connected.
        /// </summary>
        public UsbHidDevice(string devicePath, bool startReading)
        {
            DevicePath = devicePath;
            device = SimulatedHidBus.Find(devicePath);
            if (device == null)
                return;

            Vid = device.Vid;
            Pid = device.Pid;
            InputReportByteLength = device.ReportLength;
            OutputReportByteLength = device.ReportLength;
            IsDeviceConnected = device.IsAttached;
            device.Open(this);

            if (startReading)
            {
                var reader = new Thread(ReadLoop) { IsBackground = true, Name = "UsbHid reader " + devicePath };
                reader.Start();
            }
        }

        public string DevicePath { get; }
        public uint Vid { get; }
        public uint Pid { get; }
        public bool IsDeviceConnected { get; private set; }
        public int InputReportByteLength { get; }
        public int OutputReportByteLength { get; }

        /// <summary>Sends a feature report (the callers use it to set the bridge's UART speed).</summary>
        public bool SetFeature(byte[] data)
        {
            if (!IsDeviceConnected || data == null)
                return false;
            device.ReceiveFeature(data);
            return true;
        }

        /// <summary>Writes one output report as given; it is cut or zero-padded to the report length.</summary>
        public bool SendMessage(byte[] message)
        {
            if (!IsDeviceConnected || message == null)
                return false;
            var report = new byte[OutputReportByteLength];
            Array.Copy(message, report, Math.Min(message.Length, report.Length));
            device.ReceiveOutputReport(report);
            return true;
        }

        public bool SendMessage(CommandMessage message)
        {
            return message != null && SendMessage(message.ToReport());
        }

        internal void Deliver(byte[] report)
        {
            try { input.Add(report); }
            catch (InvalidOperationException) { } // handle closed
        }

        internal void Unplugged()
        {
            if (!IsDeviceConnected)
                return;
            IsDeviceConnected = false;
            OnDisConnected?.Invoke(this);
        }

        internal void Replugged()
        {
            if (IsDeviceConnected || disposed)
                return;
            IsDeviceConnected = true;
            OnConnected?.Invoke(this);
        }

        private void ReadLoop()
        {
            try
            {
                foreach (var report in input.GetConsumingEnumerable(stop.Token))
                    DataReceived?.Invoke(report);
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            IsDeviceConnected = false;
            device?.Close(this);
            input.CompleteAdding();
            stop.Cancel();
        }
    }
}
