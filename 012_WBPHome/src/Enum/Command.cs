namespace WBP_Home.Enum
{
    /// <summary>
    /// Request codes sent after the 0x12 0x16 0x18 header, and the two one-byte answers ACK and
    /// NAK.
    /// </summary>
    public enum Command : byte
    {
        ACK = 0x06,
        Nack = 0x15,

        BuildConnection = 0x20,
        StopMeasure = 0x21,
        Disconnect = 0x22,

        ID_WriteAndClearData = 0x23,
        ID_Read = 0x24,
        DeviceDateTime_Read = 0x26,
        DateTime_Write = 0x27,
        CasualData_Read = 0x28,
        DiagnosticData_Read = 0x29,
        CasualData_include_each_Read = 0x32,
        DeviceVer_Read = 0x3E,
        TalleTixHomeVersion_Read = 0x3E,
        MemoryIndex_Read = 0x48,
        SingleMemoryDataByIndex_Read = 0x49,
        Measurement_setting_Change = 0x50,
        Measurement_setting_Read = 0x51,

        BPMSetting_Read = 0xF0,
        BPMSetting2_Read = 0xF2,
        SN_Read = 0xF8,
        Device_ID_Read = 0xFA,
        Measure_times_Read = 0xFC,
    }
}
