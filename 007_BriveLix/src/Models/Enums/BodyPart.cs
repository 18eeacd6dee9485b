/*
 * Limb bit flags: each single limb owns one bit, and the paired members OR these bits, so
 * LeftArm_RightLeg is 1 | 8 = 9.
 */
using System;
using System.ComponentModel;
using BriveLix.Models.Attributes;
using BriveLix.ViewModels.Converter;

namespace BriveLix.Models.Enums
{
    [Flags]
    [TypeConverter(typeof(EnumLocalizeTypeConverter))]
    public enum BodyPart
    {
        /// <summary>
        /// Only None carries its own Localize text here.
        /// </summary>
        [Localize("---")]
        None = 0,
        LeftArm = 1,
        RightArm = 2,
        LeftLeg = 4,
        RightLeg = 8,
        BothArm = LeftArm | RightArm,
        LeftArm_LeftLeg = LeftArm | LeftLeg,
        LeftArm_RightLeg = LeftArm | RightLeg,
        RightArm_LeftLeg = RightArm | LeftLeg,
        RightArm_RightLeg = RightArm | RightLeg,
    }
}
