namespace WBP_Office_Vascular.Enum
{
    /// <summary>State in a RemoteStatus frame; values chosen (the code fixes none).</summary>
    public enum Enum_Status : byte
    {
        Start_BP_measurement = 1,
        Wait_countdown_for_next_measurement = 2,
        Manual_press_IO_to_stop_measurement = 3,
        LowBattery = 4,
    }
}
