/*
 * Holds one heard monitor as BLE_Scanner reports it, plus three event-argument types that each
 * carry one such device to the DeviceAdded, DeviceUpdated and DeviceRemoved handlers.
 */
using System;
using System.Collections.Generic;

namespace Connection.Class.GATT
{
    /// <summary>A Bluetooth LE device heard by BLE_Scanner.</summary>
    public class WatcherDevice
    {
        /// <summary>
        /// Key of the scanner's map; a device missing from a pass is matched by this value.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Key of the address-to-dBm map in SignalStrengthUpdated.
        /// </summary>
        public ulong Address { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDefault { get; set; }
        public string Name { get; set; }
        public bool IsPaired { get; set; }
        public bool IsConnected { get; set; }
        public Enums.DeviceKind Kind { get; set; }
        /// <summary>
        /// Starts empty rather than null, so reading it needs no null check.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();
        /// <summary>RSSI in dBm of the last advertisement.</summary>
        public int SignalStrength { get; set; }
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(WatcherDevice device) => Device = device;
        public WatcherDevice Device { get; }
    }

    public class DeviceUpdatedEventArgs : EventArgs
    {
        public DeviceUpdatedEventArgs(WatcherDevice device) => Device = device;
        public WatcherDevice Device { get; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(WatcherDevice device) => Device = device;
        public WatcherDevice Device { get; }
    }
}
