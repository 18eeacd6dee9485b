// Stand-in for the ontology library (OCT): a word index over the titles and index terms of one linearization (or foundation) in one language.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;

namespace OCT.NewIndex
{
    public enum MatchLevelEnum
    {
        NoMatch,
        PartialMatch,
        GoodMatch,
    }

    /// <summary>One indexed text of a concept.</summary>
    public sealed class IndexEntry
    {
        internal IndexEntry(IConcept concept, string text, string propertyId)
        {
            Concept = concept;
            Text = text;
            PropertyId = propertyId;
            Words = SingleIndex.Words(text);
        }

        public IConcept Concept { get; }

        public string Text { get; }

        /// <summary>The property the text comes from (Title, Synonym, IndexTerm, Inclusion, ...).</summary>
        public string PropertyId { get; }

        internal IReadOnlyList<string> Words { get; }
    }

    /// <summary>
    /// The index of one linearization (or of the foundation) in one language: every title and
    /// the texts of the indexed properties (Synonym, IndexTerm, Inclusion by default), as
    /// normalized words (lower case, no accents or punctuation, plural 's' dropped).
    /// </summary>
    public partial class SingleIndex
    {
        /// <summary>Part of the index file names.</summary>
        public static string SerializationFormatVersion { get; } = "oct1";

        /// <summary>The properties whose texts are indexed besides the titles.</summary>
        internal static IReadOnlyList<string> IndexedProperties { get; } = ["Synonym", "IndexTerm", "Inclusion"];

        private static readonly HashSet<string> StopWords = ["of", "the", "a", "an"];

        private readonly List<IndexEntry> _entries;

        internal SingleIndex(IOntology ontology, Language language, string releaseId, string linearizationId)
        {
            TheOntology = ontology;
            TheLanguage = language;
            ReleaseId = releaseId;
            LinearizationId = linearizationId;
            _entries = Build(ontology, language).ToList();
        }

        /// <summary>The indexed linearization (or foundation ontology).</summary>
        public IOntology TheOntology { get; }

        public Language TheLanguage { get; }

        internal string ReleaseId { get; }

        /// <summary>"MMS", or "foundation" for the foundation index.</summary>
        internal string LinearizationId { get; }

        public IReadOnlyList<IndexEntry> Entries => _entries;

        /// <summary>Normalized words of a text.</summary>
        public static List<string> Words(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return [];
            }

            var sb = new StringBuilder();
            foreach (var ch in text.Normalize(NormalizationForm.FormD))
            {
                var cat = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (cat == UnicodeCategory.NonSpacingMark)
                {
                    continue;
                }

                sb.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : ' ');
            }

            return sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Where(w => !StopWords.Contains(w))
                .Select(w => w.Length > 3 && w.EndsWith('s') && !w.EndsWith("ss") && !w.EndsWith("is") ? w[..^1] : w)
                .ToList();
        }

        /// <summary>Whether the concept is one of the subtree roots (given by id or URI, with or without release id) or below one.</summary>
        internal static bool InSubtrees(IConcept concept, IEnumerable<string> subtreeFilter)
        {
            if (subtreeFilter == null)
            {
                return true;
            }

            var ids = subtreeFilter.Select(Normalize).ToHashSet();
            if (ids.Count == 0)
            {
                return true;
            }

            return ids.Contains(Normalize(concept.ConceptID)) || concept.TraverseAncestors().Any(a => ids.Contains(Normalize(a.ConceptID)));
        }

        private static string Normalize(string id) => ICD11.ICD11Helper.LinURIWithReleaseIdToLinURIWithoutReleaseId(id?.Trim().TrimEnd('/'));

        private static IEnumerable<IndexEntry> Build(IOntology ontology, Language language)
        {
            foreach (var c in ontology.TraversableConcepts())
            {
                var title = c.GetPreferredTerm(language);
                if (!string.IsNullOrEmpty(title))
                {
                    yield return new IndexEntry(c, title, "Title");
                }

                foreach (var p in IndexedProperties)
                {
                    foreach (var v in c.GetPropertyValues(p, language))
                    {
                        var text = v.TermValue?.Label ?? v.StringValue?.TheString;
                        if (!string.IsNullOrEmpty(text))
                        {
                            yield return new IndexEntry(c, text, p);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The indexes of a set of releases and languages. An index file (a zip holding one text file,
    /// or the text file itself) names what to index with "key: value" lines: release (e.g.
    /// 2025-01), linearization (MMS or foundation) and language (e.g. en); several blocks may be
    /// separated by a blank line. The words are taken from the ontologies given to
    /// <see cref="Initialize"/>.
    /// </summary>
    public class SharedIndexRepository
    {
        private readonly List<(string Release, string LinearizationId, Language Language)> _wanted = new();
        private readonly List<SingleIndex> _indexes = new();

        internal static SharedIndexRepository ReadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Index file not found: " + path, path);
            }

            string text;
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 1 && bytes[0] == (byte)'P' && bytes[1] == (byte)'K')
            {
                using var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
                var entry = zip.Entries.FirstOrDefault(e => e.Length > 0) ?? throw new OCTException("Index file is empty: " + path);
                using var reader = new StreamReader(entry.Open());
                text = reader.ReadToEnd();
            }
            else
            {
                text = OntologyFileReader.ReadAllText(path);
            }

            var repo = new SharedIndexRepository();
            foreach (var block in text.Replace("\r", "").Split("\n\n"))
            {
                var fields = block.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith('#'))
                    .Select(l => l.Split(':', 2)).Where(p => p.Length == 2)
                    .ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                if (fields.Count == 0)
                {
                    continue;
                }

                var lang = Language.GetLanguage(fields.GetValueOrDefault("language") ?? "en")
                    ?? throw new OCTException($"{path}: unknown language '{fields["language"]}'");
                repo._wanted.Add((fields.GetValueOrDefault("release") ?? "", fields.GetValueOrDefault("linearization") ?? "MMS", lang));
            }

            if (repo._wanted.Count == 0)
            {
                throw new OCTException("Index file names no index: " + path);
            }

            return repo;
        }

        /// <summary>Builds the indexes the file names from the ontologies (matched by release id; an empty release matches any).</summary>
        public void Initialize(IEnumerable<InMemoryOntology> ontologies, bool keepExisting = true)
        {
            if (!keepExisting)
            {
                _indexes.Clear();
            }

            var list = ontologies.Where(o => o != null).ToList();
            foreach (var (release, linId, lang) in _wanted)
            {
                var ont = list.FirstOrDefault(o => release == "" || o.ReleaseId == release)
                    ?? throw new OCTException($"No ontology of release {release} to build the index from");
                IOntology target = string.Equals(linId, "foundation", StringComparison.OrdinalIgnoreCase)
                    ? ont
                    : ont.GetLinearization(linId) ?? throw new OCTException($"Release {release} has no linearization {linId}");
                _indexes.Add(new SingleIndex(target, lang, ont.ReleaseId, string.Equals(linId, "foundation", StringComparison.OrdinalIgnoreCase) ? "foundation" : ((ILinearization)target).LinearizationID));
            }
        }

        /// <summary>The index of the release (e.g. "2025-01") and linearization ("MMS" or "foundation"), or null.</summary>
        public SingleIndex GetIndexByVersionAndLinId(string releaseId, string linearizationId) =>
            _indexes.FirstOrDefault(i => i.ReleaseId == releaseId && string.Equals(i.LinearizationId, linearizationId, StringComparison.OrdinalIgnoreCase));
    }
}
