/*
 * Supplies fixed connection values as static properties. These are a baud-rate setting taken from
 * Connection.USB.BaudRate, a device byte, and two VID/PID pairs. Every getter except BaudRate
 * returns a literal, and nothing here chooses between the two pairs.
 */
using Connection.USB;

namespace ZENRANIX_I
{
    public class Variable
    {
        public static byte[] BaudRate
        {
            get
            {
                return Connection.USB.BaudRate.BaudRate9600;
            }
        }
        public static byte Device {
            get {
                return 0x29;
            }
        }
        public static uint VID {
            get {
                return 0x4B4;
            }
        }
        public static uint PID {
            get {
                return 0x5500;
            }
        }
        public static uint VID_Second {
            get {
                return 0x04d9;
            }
        }
        public static uint PID_Second {
            get {
                return 0xB564;
            }
        }
    }
}
