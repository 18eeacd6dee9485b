using UsbHid;

namespace Connection.Class
{
    /// <summary>A USB HID device found and opened by the caller, handed to a driver.</summary>
    public class ConnectedDevice
    {
        public ConnectedDevice(UsbHidDevice usbHidDevice)
        {
            UsbHidDevice = usbHidDevice;
        }

        public UsbHidDevice UsbHidDevice { get; }
    }
}
