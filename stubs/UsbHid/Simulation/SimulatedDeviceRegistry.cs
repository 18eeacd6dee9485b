// Stand-in for the outside library UsbHid (not served by any registry): the list of simulated
// device families.
//
// Design: each device family is one class in its own file, derived from SimulatedHidDevice (the
// bridge side: VID/PID, UART speed, report shape) or, for the 4D frame family, from
// Simulated4DMonitor (frame parsing, checksum, NACK, the shared ID/clock/SN/name/decrypt commands;
// a subclass passes its device byte 0x41/0x42/0x43 and adds or replaces command handlers with
// On(cmd, handler)). A family is plugged in by one line in Families below. SimulatedHidBus plugs
// one device of each family in (the first family listed wins a shared VID/PID) the first time
// discovery runs; a test picks its own with SimulatedHidBus.Attach(device), which takes the place
// of whatever was attached at that VID/PID, and may keep the instance to set its state.
using System;
using System.Collections.Generic;

namespace UsbHid.Simulation
{
    public static class SimulatedDeviceRegistry
    {
        public static readonly IReadOnlyList<Func<SimulatedHidDevice>> Families = new List<Func<SimulatedHidDevice>>
        {
            () => new SimulatedVascularMonitor(),
            () => new SimulatedO3Monitor(),
            () => new SimulatedHomeMonitor(),
            () => new SimulatedOfficeIIMonitor(),
        };
    }
}
