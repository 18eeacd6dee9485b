// Stand-in for the outside library UsbHid (not served by any registry): the USB ports the
// simulated devices are plugged into. One device per VID/PID.
using System.Collections.Generic;
using System.Linq;

namespace UsbHid.Simulation
{
    public static class SimulatedHidBus
    {
        private static readonly object sync = new object();
        private static readonly List<SimulatedHidDevice> attached = new List<SimulatedHidDevice>();
        private static bool defaultsPlugged;
        private static int nextPort;

        /// <summary>
        /// Plugs <paramref name="device"/> in, unplugging the device attached at the same VID/PID;
        /// returns its path. Handles still open on a device that is plugged back in reconnect.
        /// </summary>
        public static string Attach(SimulatedHidDevice device)
        {
            var unplugged = new List<SimulatedHidDevice>();
            lock (sync)
            {
                defaultsPlugged = true;
                unplugged.AddRange(attached.Where(x => x.Vid == device.Vid && x.Pid == device.Pid && x != device));
                unplugged.ForEach(x => attached.Remove(x));
                if (!attached.Contains(device))
                {
                    if (device.Path == null)
                        device.Path = $"sim-hid://{device.Vid:X4}:{device.Pid:X4}/{++nextPort}";
                    attached.Add(device);
                    device.IsAttached = true;
                }
            }
            unplugged.ForEach(Unplugged);
            foreach (var handle in device.Handles())
                handle.Replugged();
            return device.Path;
        }

        /// <summary>Unplugs <paramref name="device"/>; its open handles report OnDisConnected.</summary>
        public static void Detach(SimulatedHidDevice device)
        {
            bool removed;
            lock (sync)
            {
                defaultsPlugged = true;
                removed = attached.Remove(device);
            }
            if (removed)
                Unplugged(device);
        }

        /// <summary>Unplugs every device (defaults included).</summary>
        public static void Clear()
        {
            List<SimulatedHidDevice> removed;
            lock (sync)
            {
                defaultsPlugged = true;
                removed = attached.ToList();
                attached.Clear();
            }
            removed.ForEach(Unplugged);
        }

        internal static IReadOnlyList<SimulatedHidDevice> Attached()
        {
            lock (sync)
            {
                if (!defaultsPlugged)
                {
                    defaultsPlugged = true;
                    foreach (var create in SimulatedDeviceRegistry.Families)
                    {
                        var device = create();
                        if (!attached.Any(x => x.Vid == device.Vid && x.Pid == device.Pid))
                        {
                            device.Path = $"sim-hid://{device.Vid:X4}:{device.Pid:X4}/{++nextPort}";
                            device.IsAttached = true;
                            attached.Add(device);
                        }
                    }
                }
                return attached.ToList();
            }
        }

        internal static SimulatedHidDevice Find(string path)
        {
            return Attached().FirstOrDefault(x => x.Path == path);
        }

        private static void Unplugged(SimulatedHidDevice device)
        {
            device.IsAttached = false;
            foreach (var handle in device.Handles())
                handle.Unplugged();
            foreach (var link in device.BleLinks())
            {
                device.CloseBle(link);
                link.Dropped();
            }
        }
    }
}
