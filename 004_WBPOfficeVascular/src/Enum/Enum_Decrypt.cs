namespace WBP_Office_Vascular.Enum
{
    /// <summary>Answer to a decrypt key: the functions it unlocks, or NACK for a refused key.</summary>
    public enum Enum_Decrypt : byte
    {
        AFIB = 0x11,
        CBP = 0x12,
        AFIB_AND_CBP = 0x13,
        NACK = 0x91,
    }
}
