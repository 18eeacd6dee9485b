namespace WBP_Office_Vascular.Enum
{
    /// <summary>
    /// Waveform format asked for by dataRead and StartRemoteMeasurement. The code fixes no values;
    /// chosen to equal the matching wave resolutions the program stores them as (none 0, 1024 Hz
    /// PWV 3, mini-resolution pulse wave 5).
    /// </summary>
    public enum Enum_DataFormat : byte
    {
        No_Raw_Data = 0,
        Full_PWV_raw_data = 3,
        PVP = 5,
    }
}
