namespace WBP_Office_Vascular.Enum
{
    /// <summary>Clock display: 24 hours, or 12 hours with AM/PM (switch bit set).</summary>
    public enum Enum_AMPM : byte
    {
        o24 = 0,
        o12 = 1,
    }
}
