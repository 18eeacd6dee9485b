namespace Connection.USB
{
    /// <summary>
    /// Feature reports that set the UART speed of the monitors' USB-to-serial bridge: report ID,
    /// the speed in four bytes little-endian, 8 data bits, no parity, one stop bit (code 0).
    /// </summary>
    public static class BaudRate
    {
        public static byte[] BaudRate9600 => new byte[] { 0x00, 0x80, 0x25, 0x00, 0x00, 0x08, 0x00, 0x00 };

        public static byte[] BaudRate115200 => new byte[] { 0x00, 0x00, 0xC2, 0x01, 0x00, 0x08, 0x00, 0x00 };
    }
}
