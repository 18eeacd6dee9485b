// Stand-in for the ontology library (OCT): which languages each ICD version and the user interface support (languagesupport.json).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OCT.Base.Helpers
{
    /// <summary>
    /// Reads languagesupport.json:
    /// { "uiLanguages": ["en", ...], "icdLanguages": { "2025-01": { "release": ["en", ...], "prerelease": [...] } } }.
    /// Unknown language codes are skipped.
    /// </summary>
    public class LanguageSupport
    {
        private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        [JsonPropertyName("uiLanguages")]
        public List<string> UILanguageCodes { get; set; } = new();

        /// <summary>ICD version → its languages.</summary>
        [JsonPropertyName("icdLanguages")]
        public Dictionary<string, ICDVersionLanguages> ICDLanguages { get; set; } = new();

        [JsonIgnore]
        public IEnumerable<Language> SupportedUILanguages => ToLanguages(UILanguageCodes);

        public static LanguageSupport Deserialize(string json) =>
            JsonSerializer.Deserialize<LanguageSupport>(json, Options) ?? throw new OCTException("languagesupport.json is empty");

        /// <summary>The released languages of the ICD version (none for an unknown version).</summary>
        public IEnumerable<Language> SupportedICDLanguages(string icdVersion) =>
            ToLanguages(icdVersion != null && ICDLanguages.TryGetValue(icdVersion, out var v) ? v.Release : null);

        public IEnumerable<Language> SupportedPrereleaseICDLanguages(string icdVersion) =>
            ToLanguages(icdVersion != null && ICDLanguages.TryGetValue(icdVersion, out var v) ? v.Prerelease : null);

        private static List<Language> ToLanguages(IEnumerable<string> codes) =>
            (codes ?? []).Select(Language.GetLanguage).Where(l => l != null).Distinct().ToList();

        public class ICDVersionLanguages
        {
            [JsonPropertyName("release")]
            public List<string> Release { get; set; } = new();

            [JsonPropertyName("prerelease")]
            public List<string> Prerelease { get; set; } = new();
        }
    }
}
