using System.Text.RegularExpressions;

namespace DCComponents
{
    /// <summary>
    /// Converts between the certificate's standard form of a duration (ISO 8601, e.g. "P3D",
    /// "P2Y", "PT4H") and the value and unit the editor shows. The unit keys are those of the
    /// editor's duration lists. An unknown duration is the empty duration "P", which the engine
    /// reads as no duration.
    /// </summary>
    public static class Utils
    {
        private static readonly Regex Standard = new(@"^P(\d+[YMWD])*(T(\d+[HMS])+)?$", RegexOptions.IgnoreCase);
        private static readonly Regex Part = new(@"(\d+)([YMWDHS])", RegexOptions.IgnoreCase);

        private static readonly Dictionary<char, string> DateUnits = new() { { 'Y', "Years" }, { 'M', "Months" }, { 'W', "Weeks" }, { 'D', "Days" } };
        private static readonly Dictionary<char, string> TimeUnits = new() { { 'H', "Hours" }, { 'M', "Minutes" }, { 'S', "Seconds" } };

        /// <summary>
        /// The number of the first (largest) unit written, e.g. 2 for "P2Y6M"; null for the empty
        /// duration and for text that is no standard duration.
        /// </summary>
        public static int? DurationFromStandardGetValue(string? duration) => Read(duration).Value;

        /// <summary>
        /// The unit key of the first unit written ("Years", …, "Seconds"), "Unknown" for the empty
        /// duration "P", null for text that is no standard duration.
        /// </summary>
        public static string? DurationFromStandardGetType(string? duration) => Read(duration).Type;

        /// <summary>
        /// The standard form of a value in one unit: (3, "Days") gives "P3D", (4, "Hours") "PT4H";
        /// "Unknown" gives "P".
        /// </summary>
        public static string DurationToStandard(int value, string type)
        {
            foreach (var unit in DateUnits.Where(u => u.Value == type))
                return $"P{value}{unit.Key}";
            foreach (var unit in TimeUnits.Where(u => u.Value == type))
                return $"PT{value}{unit.Key}";
            return "P";
        }

        private static (int? Value, string? Type) Read(string? duration)
        {
            duration = duration?.Trim().ToUpperInvariant();
            if (duration == null || !Standard.IsMatch(duration))
                return (null, null);
            var part = Part.Match(duration);
            if (!part.Success)
                return (null, "Unknown");
            // M means months before the T and minutes after it.
            int t = duration.IndexOf('T');
            var units = t >= 0 && part.Index > t ? TimeUnits : DateUnits;
            return (int.Parse(part.Groups[1].Value), units[part.Groups[2].Value[0]]);
        }
    }
}
