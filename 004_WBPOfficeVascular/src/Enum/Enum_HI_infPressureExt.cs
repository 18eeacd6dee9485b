/*
 * Converts Enum_HI_infPressure values to and from text without the underscores their names need,
 * e.g. _160 becomes "160".
 */
namespace WBP_Office_Vascular.Enum
{
    public static class Enum_HI_infPressureExt
    {
        public static string GetString(this Enum_HI_infPressure enum_HI_InfPressure)
        {
            // Only underscores are removed, so Auto stays "Auto" and the output parses back
            // through TryParse.
            return enum_HI_InfPressure.ToString().Replace("_", "");
        }

        public static bool TryParse(
          this System.Enum @enum,
          string s,
          out Enum_HI_infPressure enum_HI_InfPressure)
        {
            // Underscores are stripped and the text is lowercased first, so "AUTO", "_200" and
            // "200" all match.
            switch (s.Replace("_", "").ToLower())
            {
                case "auto":
                    enum_HI_InfPressure = Enum_HI_infPressure.Auto;
                    return true;
                case "160":
                    enum_HI_InfPressure = Enum_HI_infPressure._160;
                    return true;
                case "180":
                    enum_HI_InfPressure = Enum_HI_infPressure._180;
                    return true;
                case "200":
                    enum_HI_InfPressure = Enum_HI_infPressure._200;
                    return true;
                case "220":
                    enum_HI_InfPressure = Enum_HI_infPressure._220;
                    return true;
                case "240":
                    enum_HI_InfPressure = Enum_HI_infPressure._240;
                    return true;
                default:
                    // Unrecognised text still sets Auto but returns false, so callers must check
                    // the result before they use the value.
                    enum_HI_InfPressure = Enum_HI_infPressure.Auto;
                    return false;
            }
        }
    }
}
