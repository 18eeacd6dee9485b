/*
 * Lists the protocol's one-byte command and reply codes, plus the small enums used to decode
 * records and settings. Command derives from byte, so casting a member gives its wire value
 * directly. Mode and Side match the two-bit fields that SetIndex extracts, and PressureUnit
 * matches bit 0 of the BPMSetting byte.
 */
namespace WBP_Office_I.Enum
{
    public enum Command : byte
    {
        None = 0x00,
        NACK = 0x91,
        /// <summary>
        /// Codes 0xd1 to 0xd5 share the high nibble 0xd and differ only in the low three bits.
        /// </summary>
        CountDown = 0xd1, //0b_1101_0001 倒數
        Pump = 0xd2, //0b_1101_0010 打氣
        Over = 0xd3, //0b_1101_0011 停止
        Busy = 0xd4, //0b_1101_0100
        Error = 0xd5, //0b_1101_0101 量測錯誤
        StopRemoteMeasurement = 0x21,
        StartRemoteMeasurement = 0x25,
        /// <summary>
        /// Read_SingleMemoryRecordstWithFormulaMAP has the same value, 0x29, so casting 0x29 back
        /// to Command cannot tell the two apart.
        /// </summary>
        Read_SingleMemoryRecords = 0x29,
        Select_Left = 0x30,
        Select_Right = 0x31,
        Select_Both = 0x32,
        HideDataOnScreen = 0x33,
        ShowDataOnScreen = 0x34,
        Select_ArmAndLeg = 0x35,
        Read_VersionAndSettings = 0x3e,
        Write_VersionAndSettings = 0xf1,
        Read_ABI_Oscillation = 0x3f,
        Read_PresetSetting = 0XF3,
        Read_UserIDAndVersion = 0x05,
        Write_UserID = 0x6,
        Read_DeviceIDAndInfo = 0x0b,
        StartRemoteMeasurementWithFormulaMAP = 0x45,
        Read_SingleMemoryRecordstWithFormulaMAP = 0x29,
        Read_Device_SN = 0x0f,
        Write_DeviceIDAndClearInfo = 0x0a,
        Write_Device_SN = 0x1f
    }

    public enum Error
    {
        /// <summary>
        /// NULL (0) is distinct from None (0x30), and an unset Error field holds NULL.
        /// </summary>
        NULL = 0x00,
        None = 0x30,
        Error1 = 0x31,
        Error2 = 0x32,
        Error3 = 0x33,
        Error5 = 0x35,
        LowBattery = 0x42
    }

    public enum Mode
    {
        Auscultation = 0b_00, //人工
        Screen = 0b_01,
        Routine = 0b_10, //量測
        ABI = 0b_11, //ABI
    }

    /// <summary>
    /// Part values are never sent themselves; SelectPart maps each one to its own Select command.
    /// </summary>
    public enum Part
    {
        LeftArm,
        RightArm,
        BothArm,
        ArmAndLeg
    }

    public enum PressureUnit : byte
    {
        /// <summary>
        /// kPa
        /// </summary>
        Kpa = 0b_00_000_001,
        /// <summary>
        ///  mmHg
        /// </summary>
        mmHg = 0b_00_000_000
    }

    public enum RecommendedArm
    {
        OverCriterion = 0,
        Left,
        Right,
    }

    public enum Side
    {
        Left = 0b_00,
        Right = 0b_01,
        Both = 0b_10,
    }

    public enum Version
    {
        /// <summary>
        /// 0x30:ABI
        /// </summary>
        ABI = 0x30,
        /// <summary>
        /// 0x32:AFS
        /// </summary>
        AFS = 0x32,
        /// <summary>
        /// 0x31:RESERVED
        /// </summary>
        Reserved = 0x31
    }
}
