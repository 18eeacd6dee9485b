// Stand-in for the Windows Bluetooth LE radio (WinRT advertisement watcher and GATT link) that
// the device transport scans and connects with; the Windows API cannot be had here. The devices
// it hears are the simulated monitors on SimulatedHidBus that have a Bluetooth name; a link
// writes to the monitor's serial side and notifies its replies in chunks of the link's MTU.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UsbHid.Simulation
{
    public static class SimulatedBleRadio
    {
        /// <summary>Whether the radio is there and switched on.</summary>
        public static bool IsAvailable { get; set; } = true;

        /// <summary>The advertisements heard now. Throws when the radio is off.</summary>
        public static IReadOnlyList<BleAdvertisement> Scan()
        {
            if (!IsAvailable)
                throw new InvalidOperationException("The Bluetooth radio is off.");
            return SimulatedHidBus.Attached()
                .Where(x => !string.IsNullOrEmpty(x.BleName))
                .Select(x => new BleAdvertisement(x))
                .ToList();
        }

        /// <summary>Opens a GATT link to the device with <paramref name="id"/>; null when it is not heard.</summary>
        public static SimulatedBleLink Connect(string id, int mtu)
        {
            if (!IsAvailable)
                return null;
            var device = SimulatedHidBus.Attached().FirstOrDefault(x => !string.IsNullOrEmpty(x.BleName) && BleAdvertisement.IdOf(x) == id);
            return device == null ? null : new SimulatedBleLink(device, mtu);
        }
    }

    public class BleAdvertisement
    {
        internal BleAdvertisement(SimulatedHidDevice device)
        {
            Id = IdOf(device);
            Name = device.BleName;
            Address = device.BleAddress;
            SignalStrength = device.BleSignalStrength;
            IsConnected = device.BleLinks().Length > 0;
        }

        internal static string IdOf(SimulatedHidDevice device) => "BluetoothLE#" + device.BleAddress.ToString("X12");

        public string Id { get; }
        public string Name { get; }
        public ulong Address { get; }
        /// <summary>RSSI in dBm.</summary>
        public int SignalStrength { get; }
        public bool IsConnected { get; }
    }

    public class SimulatedBleLink : IDisposable
    {
        private readonly SimulatedHidDevice device;
        private readonly BlockingCollection<byte[]> notifications = new BlockingCollection<byte[]>();

        internal SimulatedBleLink(SimulatedHidDevice device, int mtu)
        {
            this.device = device;
            Mtu = mtu;
            device.OpenBle(this);
            new Thread(() =>
            {
                foreach (var bytes in notifications.GetConsumingEnumerable())
                    Notified?.Invoke(bytes);
            }) { IsBackground = true, Name = "BLE notifications" }.Start();
        }

        public int Mtu { get; }
        public bool IsConnected => device.IsAttached && device.BleLinks().Contains(this);

        /// <summary>Raised with each notification from the monitor.</summary>
        public event Action<byte[]> Notified;
        public event Action Disconnected;

        /// <summary>Writes up to Mtu bytes to the monitor's write characteristic.</summary>
        public bool Write(byte[] bytes)
        {
            if (!IsConnected || bytes.Length > Mtu)
                return false;
            device.ReceiveBleWrite(bytes);
            return true;
        }

        internal void Notify(byte[] bytes)
        {
            try { notifications.Add(bytes); }
            catch (InvalidOperationException) { } // link closed
        }

        internal void Dropped()
        {
            notifications.CompleteAdding();
            Disconnected?.Invoke();
        }

        public void Dispose()
        {
            device.CloseBle(this);
            notifications.CompleteAdding();
        }
    }
}
