// Stand-in for the outside library UsbHid (not served by any registry): device discovery.
// It lists the simulated devices attached to SimulatedHidBus.
using System.Collections.Generic;
using System.Linq;
using UsbHid.Simulation;

namespace UsbHid.USB.Classes
{
    public static class DeviceDiscovery
    {
        /// <summary>
        /// The paths (Key) and product names (Value) of the attached devices that match, in the
        /// order they were plugged in.
        /// </summary>
        public static List<KeyValuePair<string, string>> FindHidDevices(VidPidMatcher matcher)
        {
            return SimulatedHidBus.Attached()
                .Where(x => matcher.Matches(x.Vid, x.Pid))
                .Select(x => new KeyValuePair<string, string>(x.Path, x.ProductName))
                .ToList();
        }
    }

    public class VidPidMatcher
    {
        public VidPidMatcher(uint vid, uint pid)
        {
            Vid = vid;
            Pid = pid;
        }

        public uint Vid { get; }
        public uint Pid { get; }

        public bool Matches(uint vid, uint pid) => vid == Vid && pid == Pid;
    }
}
