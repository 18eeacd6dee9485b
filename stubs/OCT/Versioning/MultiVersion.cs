// Stand-in for the ontology library (OCT): one classification or linearization across its releases.
using OCT.Base;
using OCT.Versioning;

namespace OCT.Versioning
{
    /// <summary>The releases of one classification or linearization (e.g. ICD-11 MMS 2024-01 and 2025-01).</summary>
    public interface IMultiVersionOntology : IResource
    {
        IEnumerable<Language> Languages { get; }

        IOntology LatestOntology { get; }

        IEnumerable<IOntology> Versions { get; }

        string GetLocalizedTitle(Language language);
    }

    /// <summary>One entity across the releases that hold it.</summary>
    public interface IMultiVersionConcept : IResource
    {
        IMultiVersionOntology MultiVersionOntology { get; }

        IConcept LatestConcept { get; }

        IEnumerable<IConcept> Versions { get; }
    }
}

namespace OCT.InMemory
{
    /// <summary>
    /// Releases of one classification ("11" with a linearization id, or "10"), keyed by release id;
    /// its URI is http://id.who.int/icd/release/{major}[/{linid}].
    /// </summary>
    public class InMemoryMultiVersionOntology : IMultiVersionOntology
    {
        private readonly Dictionary<string, IOntology> _versions = new();
        private readonly Dictionary<Language, string> _titles = new();
        private string _latest;

        public InMemoryMultiVersionOntology(string majorVersion, string linearizationId)
        {
            MajorVersion = majorVersion;
            LinearizationId = linearizationId;
        }

        private string MajorVersion { get; }

        private string LinearizationId { get; }

        public string URI => $"http://id.who.int/icd/release/{MajorVersion}" + (LinearizationId == null ? "" : "/" + LinearizationId.ToLowerInvariant());

        /// <summary>Languages of any release.</summary>
        public IEnumerable<Language> Languages => _versions.Values.SelectMany(v => v.SupportedLanguages).Distinct();

        public IOntology LatestOntology => _latest == null ? null : _versions.GetValueOrDefault(_latest);

        public IEnumerable<IOntology> Versions => _versions.OrderBy(v => v.Key, StringComparer.Ordinal).Select(v => v.Value);

        public void AddOntology(string releaseId, IOntology ontology) => _versions[releaseId] = ontology;

        public void SetLatestVersion(string releaseId)
        {
            if (!_versions.ContainsKey(releaseId))
            {
                throw new OCTException("Unknown release " + releaseId);
            }

            _latest = releaseId;
        }

        /// <summary>The release, or null.</summary>
        public IOntology GetVersion(string releaseId) => releaseId == null ? null : _versions.GetValueOrDefault(releaseId);

        public void SetLocalizedTitle(Language language, string title) => _titles[language] = title;

        public string GetLocalizedTitle(Language language) => InMemoryOntology.Localized(_titles, language);
    }
}
