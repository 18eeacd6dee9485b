namespace WBP_Office_Vascular.Enum
{
    /// <summary>Links the monitor has (byte 12 of the device ID reply); values as the O3 driver's ConnectType.</summary>
    public enum Enum_ConnectType : byte
    {
        USBOnly = 0x55,
        BothOfUSBAndBT = 0x42,
    }
}
