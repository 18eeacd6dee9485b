/*
 * Groups the configured historical foundations, their linearizations and their index identifiers
 * by language, then loads one shared search index repository per language and serves single
 * indexes and cached auto-coders from it. The constructor only fills the two per-language maps.
 * Initialize must run before GetSingleIndex or GetAutoCoding, because both read the repositories
 * it adds. LoadIndex either takes the latest cloud index or builds a file name from the sorted
 * identifiers, the linearizations loaded for the language and the serialization format version.
 */
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.NewIndex;

namespace ICDAPI.Searching
{
    public class NewIndexAccessor
    {
        public NewIndexAccessor(ServiceConfig serviceConfig)
        {
            _serviceConfig = serviceConfig;
            foreach (var hf in serviceConfig.HistoricalFoundations)
            {
                // A foundation whose key is missing from the configured ICD-11 versions is only
                // logged; its languages and ontologies are still registered below.
                if (_serviceConfig.ICD11Conf.versions.Where(v => v.versionIdentifier == hf.Key).FirstOrDefault() == null)
                {
                    Serilog.Log.Error($"Could not find the historical version:{hf.Key}");
                }
                var theF = hf.Value;
                // The foundation ontology itself is the key for the configuration entry that lists
                // its languages, index variants and linearizations.
                var versionInfo = serviceConfig.OntConfiguration[theF];
                foreach (var lang in versionInfo.languages)
                {
                    var theLangAsLangType = OCT.Base.Language.GetLanguage(lang);
                    if (theLangAsLangType == null)
                    {
                        Serilog.Log.Error($"Unknown language code:{lang}");
                        // An unknown language code is skipped for this foundation, so that
                        // language gets nothing from it.
                        continue;
                    }
                    List<string> indexIdsForLanguage;
                    // Both per-language lists are created the first time a language appears and
                    // are reused by every later foundation that lists it.
                    if (_indexIdentifiersPerLanguage.ContainsKey(theLangAsLangType))
                    {
                        indexIdsForLanguage = _indexIdentifiersPerLanguage[theLangAsLangType];
                    }
                    else
                    {
                        indexIdsForLanguage = new List<string>();
                        _indexIdentifiersPerLanguage.Add(theLangAsLangType, indexIdsForLanguage);
                    }
                    List<OCT.Base.IOntology> versionsForLanguage;
                    if (_versionsPerLanguage.ContainsKey(theLangAsLangType))
                    {
                        versionsForLanguage = _versionsPerLanguage[theLangAsLangType];
                    }
                    else
                    {
                        versionsForLanguage = new List<OCT.Base.IOntology>();
                        _versionsPerLanguage.Add(theLangAsLangType, versionsForLanguage);
                    }

                    // The membership checks keep each ontology only once per language, even when
                    // it comes up again through another foundation.
                    if (!_versionsPerLanguage[theLangAsLangType].Contains(theF)) _versionsPerLanguage[theLangAsLangType].Add(theF);

                    // A language-specific index variant takes the place of the full version string
                    // as that language's index identifier.
                    if (versionInfo.languageSpecificIndexVariants != null && versionInfo.languageSpecificIndexVariants.ContainsKey(lang))
                    {
                        indexIdsForLanguage.Add(versionInfo.languageSpecificIndexVariants[lang]);
                    }
                    else
                    {
                        indexIdsForLanguage.Add(versionInfo.fullVersion);
                    }
                    foreach (var linConf in versionInfo.linearizations)
                    {
                        // Linearizations that the foundation cannot resolve come back null and are
                        // left out.
                        var lin = theF.GetLinearization(linConf.linearizationId);
                        if (lin != null && !_versionsPerLanguage[theLangAsLangType].Contains(lin)) _versionsPerLanguage[theLangAsLangType].Add(lin);
                    }


                }
            }
        }

        /// <summary>
        /// Chooses between the latest cloud index and a named cloud file for one language, and
        /// blocks on the asynchronous loader through Result.
        /// </summary>
        public SharedIndexRepository LoadIndex(OCT.Base.Language lang)
        {
            SharedIndexRepository indexRepo;
            // If any identifier for the language is "current", the latest cloud index is used and
            // all other identifiers are ignored.
            if (_indexIdentifiersPerLanguage[lang].Contains("current"))
            {
                indexRepo = OCT.ICD11.ICD11RelatedExtensions.CreateIndexFromLatestCloudVersionAsync(null).Result;
            }
            else
            {
                var indexNamePrefix = "ix_";
                var allLinearizationsByVersionInput = new List<string>();
                // Identifiers are sorted, so the name does not depend on configuration order;
                // identifiers B and A give "ix_(A)(B)".
                foreach (var version in _indexIdentifiersPerLanguage[lang].OrderBy<string, string>(e => e))
                {
                    indexNamePrefix += $"({version})";
                    // Each identifier selects the released versions with that long version and
                    // this language, and contributes the linearizations they offer for the
                    // language.
                    var allLinearizationsForTheVersion =
                        OCT.ICD11.ReleasedVersions
                            .DefaultVersionInfos
                            .Where(v => v.LongVersion == version && v.Languages.Contains(lang))
                            .SelectMany(v => v.GetLinearizationsForLanguage(lang));
                    allLinearizationsByVersionInput.AddRange(allLinearizationsForTheVersion);
                }
                allLinearizationsByVersionInput = allLinearizationsByVersionInput.Distinct().ToList();

                var availableLinearizationsInRuntime =
                    _versionsPerLanguage[lang].OfType<ILinearization>().Select(x=>x.LinearizationID).Distinct().OrderBy(x=>x);
                var runtimeLinearizationsNotRequested = 
                    availableLinearizationsInRuntime.Except(allLinearizationsByVersionInput);
                // When released versions name any linearizations and some loaded ones are not
                // among them, only the overlap is kept. For example, loaded {a,b,c} with requested
                // {a,c} gives "a-c". Otherwise every loaded linearization is named.
                if (allLinearizationsByVersionInput.Any() && runtimeLinearizationsNotRequested.Any())
                {
                    availableLinearizationsInRuntime = availableLinearizationsInRuntime.Intersect(allLinearizationsByVersionInput).OrderBy(x=>x);
                }
                var allLinearizations = string.Join("-", availableLinearizationsInRuntime).ToLower();

                var extension = ".zip";
                // A serialization format version containing "3." or "4." selects .gz; any other
                // selects .zip.
                if (SingleIndex.SerializationFormatVersion.Contains("3.")
                    || SingleIndex.SerializationFormatVersion.Contains("4."))
                {
                    extension = ".gz";
                }
                // With identifiers A and B, linearizations mms and icf, language en and format F,
                // the name is "ix_(A)(B)_foundation-icf-mms_en_F.pbf" plus the extension chosen
                // above.
                indexNamePrefix += $"_foundation-{allLinearizations}_{lang.LanguageCode}_{SingleIndex.SerializationFormatVersion}.pbf{extension}";
                Serilog.Log.Information($"loading {indexNamePrefix}");

                indexRepo = OCT.ICD11.ICD11RelatedExtensions.CreateIndexFromCloudUsingFileNameAsync(indexNamePrefix, _serviceConfig.ApplicationCacheFolder).Result;
            }
            return indexRepo;
        }

        /// <summary>
        /// Loads the repositories one language at a time, running forced full collections after
        /// each load and before that repository is initialized.
        /// </summary>
        public void Initialize()
        {
            foreach (var lang in _indexIdentifiersPerLanguage.Keys)
            {
                var indexRepo = LoadIndex(lang);
                // A blocking, compacting, aggressive collection of all generations, followed by a
                // default full collection, runs before the next language is loaded.
                GC.Collect(2, GCCollectionMode.Aggressive, true, true);
                GC.Collect();
                _indexRepos.Add(lang, indexRepo);
                // Each repository is initialized with the distinct in-memory ontologies of every
                // language, not only its own.
                indexRepo.Initialize(
                    _versionsPerLanguage.SelectMany(e => e.Value)
                        .OfType<InMemoryOntology>()
                        .Distinct(),
                        true
                    );
            }
        }

        /// <summary>
        /// The language must have been loaded by Initialize; otherwise the dictionary lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public SingleIndex? GetSingleIndex(OCT.Base.IOntology ont, string? releaseId, OCT.Base.Language lang)
        {
            // A null release falls back to the default ICD-11 version identifier.
            if (releaseId == null) releaseId = _serviceConfig.DefaultICD11Version.versionIdentifier;
            var repo = _indexRepos[lang];

            if (ont is ILinearization linearization)
            {
                return repo.GetIndexByVersionAndLinId(releaseId, linearization.LinearizationID);
            }
            // Any ontology that is not a linearization is looked up under the id "foundation".
            return repo.GetIndexByVersionAndLinId(releaseId, "foundation");
        }

        private Dictionary<string, AutoCoding> _autoCodingByKey = new Dictionary<string, AutoCoding>();
        /// <summary>
        /// Results are cached per ontology, release and language; the cache is locked, so concurrent
        /// first calls share one instance.
        /// </summary>
        public AutoCoding? GetAutoCoding(OCT.Base.IOntology ont, string? releaseId,
            OCT.Base.Language lang)
        {
            var key = GetAutoCodingKey(ont, releaseId, lang);
            lock (_autoCodingByKey)
            {
                if (_autoCodingByKey.ContainsKey(key)) return _autoCodingByKey[key];
                // The auto-coder is built while the lock is held, so a slow index lookup holds
                // back other callers. The cache key uses the release id before any default is
                // applied.
                var newAutoCoding = new AutoCoding(GetSingleIndex(ont, releaseId, lang));
                _autoCodingByKey.Add(key, newAutoCoding);
                return newAutoCoding;
            }
        }

        /// <summary>
        /// Joins ontology id, release id and language code with underscores. A null release gives
        /// "X__en", a key separate from the one for the default release, even though both reach the
        /// same index.
        /// </summary>
        private string GetAutoCodingKey(OCT.Base.IOntology ont, string? releaseId, OCT.Base.Language lang)
        {
            return ont.OntologyID + "_" + releaseId + "_" + lang.LanguageCode;
        }

        private ServiceConfig _serviceConfig;
        /// <summary>
        /// Filled by Initialize, with one repository per language.
        /// </summary>
        private Dictionary<OCT.Base.Language, SharedIndexRepository> _indexRepos = new();
        /// <summary>
        /// Foundations and their resolved linearizations for each language, filled by the
        /// constructor and read when indexes are loaded and initialized.
        /// </summary>
        private Dictionary<OCT.Base.Language, List<OCT.Base.IOntology>> _versionsPerLanguage = new();
        /// <summary>
        /// Index identifiers for each language, each either a full version or a language-specific
        /// variant; its keys decide which languages Initialize loads.
        /// </summary>
        private Dictionary<OCT.Base.Language, List<string>> _indexIdentifiersPerLanguage = new();
    }
}
