// Stand-in for the ontology library (OCT): the catalogue of ICD-11 releases, listing the releases of the sample data under data/icd11/.
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;

namespace OCT.ICD11
{
    /// <summary>A release: its ids, linearizations and languages.</summary>
    public class VersionInfo
    {
        public VersionInfo(string shortVersion, string longVersion, bool isPrerelease, IEnumerable<string> linearizationIds, IEnumerable<Language> languages)
        {
            ShortVersion = shortVersion;
            LongVersion = longVersion;
            IsPrerelease = isPrerelease;
            LinearizationIds = linearizationIds.ToList();
            Languages = languages.ToList();
        }

        /// <summary>e.g. "2025-01".</summary>
        public string ShortVersion { get; }

        /// <summary>The version in file names, e.g. "2025-01".</summary>
        public string LongVersion { get; }

        public bool IsPrerelease { get; }

        public IReadOnlyList<string> LinearizationIds { get; }

        public IReadOnlyList<Language> Languages { get; }

        /// <summary>The linearizations the release has in the language (none when it lacks the language).</summary>
        public IEnumerable<string> GetLinearizationsForLanguage(Language language) =>
            Languages.Contains(language) ? LinearizationIds : [];
    }

    public static class ReleasedVersions
    {
        /// <summary>The releases, newest first.</summary>
        public static IEnumerable<VersionInfo> DefaultVersionInfos { get; } =
        [
            new VersionInfo("2025-01", "2025-01", false, ["MMS"], [Language.EN, Language.FR]),
            new VersionInfo("2024-01", "2024-01", false, ["MMS"], [Language.EN]),
        ];

        /// <summary>The release with the short version and release state, or null.</summary>
        public static Task<VersionInfo> GetVersionInfoByShortVersion(string shortVersion, bool isPrerelease) =>
            Task.FromResult(DefaultVersionInfos.FirstOrDefault(v => v.ShortVersion == shortVersion && v.IsPrerelease == isPrerelease));
    }

    public static class IndexAndRelatedExtensions
    {
        /// <summary>
        /// The index texts of a linearization entity: its own Synonym, IndexTerm and Inclusion
        /// values, then the titles and those values of the foundation descendants that the
        /// linearization folds into it (they have no entity of their own there).
        /// </summary>
        public static IEnumerable<IPropertyValue> GetAllIndexTerms(ILinearizationConcept concept, Language language)
        {
            var own = IndexTexts(concept, language);
            var folded = concept.SubclassInclusions.SelectMany(f => f.GetPropertyValues("Title", language).Concat(IndexTexts(f, language)));
            return own.Concat(folded).ToList();
        }

        private static IEnumerable<IPropertyValue> IndexTexts(IConcept c, Language language) =>
            new[] { "Synonym", "IndexTerm", "Inclusion" }.SelectMany(p => c.GetPropertyValues(p, language));
    }
}
