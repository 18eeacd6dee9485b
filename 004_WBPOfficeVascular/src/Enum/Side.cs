namespace WBP_Office_Vascular.Enum
{
    /// <summary>Measured site; the same flags as the program's BodyPart, which it is cast to.</summary>
    [System.Flags]
    public enum Side
    {
        LeftArm = 1,
        RightArm = 2,
        LeftLeg = 4,
        RightLeg = 8,
    }
}
