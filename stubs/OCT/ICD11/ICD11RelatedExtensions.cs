// Stand-in for the ontology library (OCT): ICD-11 loading helpers. Everything is read from local files; nothing reaches the network.
using System.Text.RegularExpressions;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.NewIndex;

namespace OCT.ICD11
{
    public static class ICD11RelatedExtensions
    {
        /// <summary>
        /// Folder searched when a caller gives none: the environment variable OCT_CACHE_FOLDER,
        /// else the program's folder.
        /// </summary>
        internal static string DefaultCacheFolder { get; set; } =
            Environment.GetEnvironmentVariable("OCT_CACHE_FOLDER") is { Length: > 0 } f ? f : AppContext.BaseDirectory;

        /// <summary>
        /// Loads the release a version text names, e.g. "cloud_2024-01-09_prerelease-icf-mms_en",
        /// from the cache folder: the file icd11_{text without "cloud_"} with the ending .pbf.gz,
        /// .txt.gz or .txt. A version text that is itself an existing file path is read directly.
        /// A missing file is an error naming the files looked for.
        /// </summary>
        public static InMemoryOntology CreateFromCloudUsingVersionText(string versionText, string cacheFolder = null)
        {
            if (string.IsNullOrWhiteSpace(versionText))
            {
                throw new OCTException("No ICD-11 version given");
            }

            if (File.Exists(versionText))
            {
                return InMemoryOntology.ProtoCreateFromSerialization(versionText);
            }

            var folder = string.IsNullOrEmpty(cacheFolder) ? DefaultCacheFolder : cacheFolder;
            var stem = "icd11_" + (versionText.StartsWith("cloud_", StringComparison.OrdinalIgnoreCase) ? versionText[6..] : versionText);
            var candidates = new[] { stem + ".pbf.gz", stem + ".txt.gz", stem + ".txt" }.Select(n => Path.Combine(folder, n)).ToList();
            var found = candidates.FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException($"ICD-11 release '{versionText}' is not available locally; looked for {string.Join(", ", candidates)}", candidates[0]);
            return InMemoryOntology.ProtoCreateFromSerialization(found);
        }

        /// <summary>
        /// Reads an index description file: a zip holding one text file, or the text file itself
        /// (see <see cref="SharedIndexRepository"/> for its lines). The index is built when the
        /// repository is initialized with the ontologies.
        /// </summary>
        public static Task<SharedIndexRepository> CreateIndexFromLocalZipFile(string path)
        {
            return Task.FromResult(SharedIndexRepository.ReadFromFile(path));
        }

        /// <summary>
        /// Reads the index description file of that name from the cache folder; for a name ending
        /// in .pbf.zip or .pbf.gz the plain text file with the ending .txt is taken when present.
        /// </summary>
        public static Task<SharedIndexRepository> CreateIndexFromCloudUsingFileNameAsync(string fileName, string cacheFolder)
        {
            var folder = string.IsNullOrEmpty(cacheFolder) ? DefaultCacheFolder : cacheFolder;
            var text = Path.Combine(folder, Regex.Replace(fileName, @"\.pbf\.(zip|gz)$", ".txt"));
            return CreateIndexFromLocalZipFile(File.Exists(text) ? text : Path.Combine(folder, fileName));
        }

        /// <summary>Reads the newest index description file (ix_*, by name) of the default cache folder.</summary>
        public static Task<SharedIndexRepository> CreateIndexFromLatestCloudVersionAsync(string cacheFolder)
        {
            var folder = string.IsNullOrEmpty(cacheFolder) ? DefaultCacheFolder : cacheFolder;
            var latest = Directory.Exists(folder) ? Directory.GetFiles(folder, "ix_*").OrderBy(f => f, StringComparer.Ordinal).LastOrDefault() : null;
            return CreateIndexFromLocalZipFile(latest ?? throw new FileNotFoundException("No index file (ix_*) in " + folder));
        }
    }

    public static class ICD11Helper
    {
        /// <summary>Drops the release id from a linearization URI: .../release/11/2025-01/mms/123 → .../release/11/mms/123.</summary>
        public static string LinURIWithReleaseIdToLinURIWithoutReleaseId(this string uri) =>
            uri == null ? null : Regex.Replace(uri, @"(/release/[^/]+)/\d{4}-\d{2}(-\d{2})?/", "$1/");
    }

    public static class ICD11ConceptExtensions
    {
        /// <summary>Whether a linearization concept is in the extension codes chapter (code "X").</summary>
        public static bool IsInXChapter(this IConcept concept) => ChapterCode(concept) == "X";

        /// <summary>Whether a linearization concept is in the functioning chapter (code "V").</summary>
        public static bool IsInVChapter(this IConcept concept) => ChapterCode(concept) == "V";

        private static string ChapterCode(IConcept concept) =>
            concept is ILinearizationConcept lc ? lc.GetChapter()?.TheCode : null;
    }
}
