/*
 * Enum_Part gives each limb one bit, and each Enum_Office_Part value is the sum of its limbs'
 * bits, e.g. RightArm_LeftLeg = 2 + 4 = 6.
 */
namespace BriveLix.Enums
{
    public enum Enum_Office_Part
    {
        None = 0,
        LeftArm = 1,
        RightArm = 2,
        BothArm = 3,
        LeftArm_LeftLeg = 5,
        LeftArm_RightLeg = 9,
        RightArm_LeftLeg = 6,
        RightArm_RightLeg = 10,
    }

    public enum Enum_Part
    {
        LeftArm = 1,
        RightArm = 2,
        LeftLeg = 4,
        RightLeg = 8,
    }
}
