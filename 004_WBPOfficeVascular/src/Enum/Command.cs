/*
 * Names the request bytes sent to the monitor; each value equals the Enum_Command member for the
 * same request, so a cast between the two enums keeps the meaning.
 */
namespace WBP_Office_Vascular.Enum
{
    /// <summary>The request codes of Enum_Command under the names SendMessage.ToCommand uses.</summary>
    public enum Command : byte
    {
        DataReadAll = 0x00,
        DataRead = 0x01,
        DataClear = 0x03,
        BluetoothDisconnect = 0x04,
        UserInfoRead = 0x05,
        UserID_Write = 0x06,
        SettingRead_BPM = 0x07,
        SettingWrite_BPM = 0x08,
        DeviceID_Read = 0x0B,
        TimeRead = 0x0C,
        TimeWrite = 0x0D,
        DeviceSNRead = 0x0F,
        SettingRead_BPM_Function = 0x10,
        BluetoothNameRead = 0x13,
        DeviceSNWrite = 0x1F,
        DeviceDecrypt = 0x21,
        /// <summary>
        /// The reply-only bytes of Enum_Command (RemoteStatus, MeasurementResults, NACK) have no
        /// member here.
        /// </summary>
        StartRemoteMeasurement = 0x25,
        StopRemoteMeasurement = 0x26,
    }
}
