namespace WBP_Office_Vascular.Enum
{
    /// <summary>
    /// Command byte of a request and of the reply that answers it (the request codes are those the
    /// frames in SendMessage.ToCommand carry). RemoteStatus and MeasurementResults are frames the
    /// monitor sends by itself during a remote measurement; the code fixes no value for them, so
    /// 0x27 and 0x28 are chosen.
    /// </summary>
    public enum Enum_Command : byte
    {
        dataReadALL = 0x00,
        dataRead = 0x01,
        dataClear = 0x03,
        bluetoothDisconnect = 0x04,
        userInfoRead = 0x05,
        userIDWrite = 0x06,
        settingRead_BPM = 0x07,
        settingWrite_BPM = 0x08,
        deviceIDRead = 0x0B,
        timeRead = 0x0C,
        timeWrite = 0x0D,
        /// <summary>0x0F with 0 at [5].</summary>
        deviceSNRead = 0x0F,
        settingRead_BPM_Function = 0x10,
        bluetoothnameRead = 0x13,
        /// <summary>0x0F with 1 at [5], recoded by ReceiveMessage.</summary>
        deviceSNWrite = 0x1F,
        deviceDecrypt = 0x21,
        StartRemoteMeasurement = 0x25,
        StopRemoteMeasurement = 0x26,
        RemoteStatus = 0x27,
        MeasurementResults = 0x28,
        NACK = 0x91,
    }
}
