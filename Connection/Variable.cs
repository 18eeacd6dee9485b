namespace Connection
{
    /// <summary>How a driver's monitor is reached: the bridge's UART speed, its USB IDs and its
    /// Bluetooth LE identity (null when it has none).</summary>
    public class Variable
    {
        public Variable(byte[] baudRate, uint vid, uint pid, BLE_Information ble)
        {
            BaudRate = baudRate;
            VID = vid;
            PID = pid;
            BLE = ble;
        }

        public byte[] BaudRate { get; }
        public uint VID { get; }
        public uint PID { get; }
        public BLE_Information BLE { get; }

        /// <summary>Advertised name, GATT service, write and notify characteristics (16-bit UUIDs
        /// in decimal, 65520 = 0xFFF0) and the payload size of one write.</summary>
        public class BLE_Information
        {
            public BLE_Information(string name, string service, string write, string notify, int mtu)
            {
                Name = name;
                Service = service;
                Write = write;
                Notify = notify;
                MTU = mtu;
            }

            public string Name { get; }
            public string Service { get; }
            public string Write { get; }
            public string Notify { get; }
            public int MTU { get; }
        }
    }
}
