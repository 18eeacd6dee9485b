/*
 * Body postures shown through a localizing type converter; Unknown is first, so it is the default
 * value 0.
 */
using System.ComponentModel;
using BriveLix.Models.Attributes;
using BriveLix.ViewModels.Converter;

namespace BriveLix.Models.Enums
{
    [TypeConverter(typeof(EnumLocalizeTypeConverter))]
    public enum Posture
    {
        [Localize("---")]
        Unknown,
        Supine,
        SemiSupine,
        Sitting,
        Standing,
    }
}
