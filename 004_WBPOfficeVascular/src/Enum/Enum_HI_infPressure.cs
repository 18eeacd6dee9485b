namespace WBP_Office_Vascular.Enum
{
    /// <summary>Highest inflation pressure in mmHg; Auto lets the monitor choose.</summary>
    public enum Enum_HI_infPressure
    {
        Auto = 0,
        _160 = 160,
        _180 = 180,
        _200 = 200,
        _220 = 220,
        _240 = 240,
    }
}
