namespace WBP_Office_Vascular.Enum
{
    /// <summary>Pressure unit shown by the monitor (switch bit set for kPa).</summary>
    public enum Enum_PressureUnit : byte
    {
        mmHg = 0,
        Kpa = 1,
    }
}
