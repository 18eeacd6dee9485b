namespace WBP_Office_Vascular.Enum
{
    /// <summary>ABI error byte of a record; the E codes take their numbers, NA is chosen (the code fixes no values).</summary>
    public enum ABI_Error : byte
    {
        None = 0,
        E21 = 21,
        E23 = 23,
        E25 = 25,
        NA = 0xFF,
    }
}
