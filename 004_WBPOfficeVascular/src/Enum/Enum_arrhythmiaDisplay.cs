namespace WBP_Office_Vascular.Enum
{
    /// <summary>Arrhythmia display byte of userInfo; values as the O3 driver's arrhythmiaDisplay.</summary>
    public enum Enum_arrhythmiaDisplay : byte
    {
        NONE = 0,
        IHB = 1,
        PAD = 2,
    }
}
