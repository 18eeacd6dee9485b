namespace WBP_Office_Vascular.Enum
{
    /// <summary>
    /// Measuring mode, sent with StartRemoteMeasurement and reported with stored data. The code
    /// fixes no values; chosen: the single sites follow the side bits of a status byte (00 right
    /// arm, 01 left arm, 10 right leg, 11 left leg), a side is its arm with its leg, and the other
    /// pairs come after, so every mode with a leg sorts at or after RightLeg as
    /// MData_Measurement.HasABIWave needs.
    /// </summary>
    public enum Enum_HistoryMode : byte
    {
        RightArm = 0,
        LeftArm = 1,
        RightLeg = 2,
        LeftLeg = 3,
        RightSide = 4,
        LeftSide = 5,
        RightArmAndRightLeg = RightSide,
        LeftArmAndLeftLeg = LeftSide,
        RightArmAndLeftArm = 6,
        RightArmAndLeftLeg = 7,
        LeftArmAndRightLeg = 8,
    }
}
