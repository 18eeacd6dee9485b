/*
 * Keeps a name-filtered map of heard Bluetooth LE monitors, keyed by advertisement Id, and on each
 * timer pass diffs what the radio hears against it. InitScan sets the names and interval and
 * empties the map, so call it before StartScan; the interval only takes effect when StartScan
 * builds the timer. ScanOnce does all bookkeeping under one lock and raises the events after it is
 * released, so no handler runs while the lock is held. Example: a monitor heard on one pass is
 * added, then updated if its IsConnected flips, then removed on the first pass it is missing, and
 * added again if heard later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UsbHid.Simulation;

namespace Connection.Class.GATT
{
    /// <summary>
    /// Scans for Bluetooth LE monitors whose advertised name is one of the names given to
    /// InitScan. Every interval it reports new devices (DeviceAdded), devices no longer heard
    /// (DeviceRemoved), a changed connection state (DeviceUpdated) and the signal strength of
    /// each device heard (address to dBm).
    /// </summary>
    public static class BLE_Scanner
    {
        /// <summary>
        /// Guards names, interval, known and timer; it also serializes overlapping timer passes
        /// when a scan outlasts the interval.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// The same WatcherDevice instance stays in the map across passes, so handlers holding it
        /// see later SignalStrength and IsConnected changes.
        /// </summary>
        private static readonly Dictionary<string, WatcherDevice> known = new Dictionary<string, WatcherDevice>();
        private static List<string> names = new List<string>();
        private static int interval = 1000;
        private static Timer timer;

        public static event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public static event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public static event EventHandler<DeviceUpdatedEventArgs> DeviceUpdated;
        public static event EventHandler<Dictionary<ulong, int>> SignalStrengthUpdated;

        public static void InitScan(List<string> deviceNames, int scanInterval)
        {
            lock (sync)
            {
                // Copied, so later changes to the caller's list do not alter filtering.
                names = deviceNames.ToList();
                interval = scanInterval;
                // Emptying the map makes the next pass report every heard monitor as added again.
                known.Clear();
            }
        }

        /// <summary>Starts scanning; throws when the radio is off.</summary>
        public static void StartScan()
        {
            // Called once outside the lock so a radio that is off throws to the caller before any
            // timer exists.
            SimulatedBleRadio.Scan();
            lock (sync)
            {
                // Disposing any previous timer keeps a second StartScan from running two scan
                // loops.
                timer?.Dispose();
                // Due time 0 runs the first pass at once.
                timer = new Timer(_ => ScanOnce(), null, 0, interval);
            }
        }

        public static void StopScan()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private static void ScanOnce()
        {
            var added = new List<WatcherDevice>();
            var updated = new List<WatcherDevice>();
            var removed = new List<WatcherDevice>();
            var strengths = new Dictionary<ulong, int>();
            lock (sync)
            {
                IReadOnlyList<BleAdvertisement> heard;
                // An off radio counts as hearing nothing, so that pass reports every known device
                // as removed.
                try { heard = SimulatedBleRadio.Scan(); }
                catch (InvalidOperationException) { heard = new BleAdvertisement[0]; }

                heard = heard.Where(x => names.Contains(x.Name)).ToList();
                foreach (var ad in heard)
                {
                    // Keyed by Address, while the map is keyed by Id.
                    strengths[ad.Address] = ad.SignalStrength;
                    if (known.TryGetValue(ad.Id, out var device))
                    {
                        // A strength change alone raises no DeviceUpdated; it is only reported
                        // through SignalStrengthUpdated.
                        device.SignalStrength = ad.SignalStrength;
                        if (device.IsConnected != ad.IsConnected)
                        {
                            device.IsConnected = ad.IsConnected;
                            updated.Add(device);
                        }
                    }
                    else
                    {
                        device = new WatcherDevice
                        {
                            Id = ad.Id,
                            Address = ad.Address,
                            Name = ad.Name,
                            IsEnabled = true,
                            IsConnected = ad.IsConnected,
                            Kind = Enums.DeviceKind.AssociationEndpoint,
                            SignalStrength = ad.SignalStrength,
                        };
                        known[ad.Id] = device;
                        added.Add(device);
                    }
                }
                // Copied with ToList because the loop removes from the map it is enumerating.
                foreach (var id in known.Keys.Where(id => !heard.Any(x => x.Id == id)).ToList())
                {
                    removed.Add(known[id]);
                    known.Remove(id);
                }
            }
            added.ForEach(x => DeviceAdded?.Invoke(null, new DeviceAddedEventArgs(x)));
            updated.ForEach(x => DeviceUpdated?.Invoke(null, new DeviceUpdatedEventArgs(x)));
            removed.ForEach(x => DeviceRemoved?.Invoke(null, new DeviceRemovedEventArgs(x)));
            // Raised on every pass, with an empty map when nothing matching is heard.
            SignalStrengthUpdated?.Invoke(null, strengths);
        }
    }
}
