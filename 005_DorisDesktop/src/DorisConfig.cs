/*
 * Holds the app's ICD-11 and DORIS settings and loads their data files in the background. The
 * constructor starts InitializeAsync. That method fetches the language-support list and the
 * language resource file, registers the DORIS zip, and then hands off to
 * InitializeICDResourcesAsync. That method names the ICD data and index files through SetICDAssets
 * and fetches the assets again when their size fingerprint has changed. It then builds, in order,
 * the ontology, the MMS linearization, the DORIS and CodEdit engines, the index and the
 * text-to-code converter. AssetDictionary is the state these steps share, and the Initializing
 * counter, the flags and the events report progress to the UI.
 */
using DorisConfig;
using DorisRuleEngine.CodEditEngine;
using OCT.Base;
using OCT.Base.Helpers;
using OCT.ICD11.DownloadHelper.AzureBlobStorageAccess;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.NewIndex;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using UtilityClasses;

namespace DorisDesktop;

public class DorisConfig : IDorisConfig
{
    private InMemoryOntology? _icd11;
    private InMemoryLinearization? _mms;
    private SingleIndex? _mmsIndex;
    private DorisRuleEngine.TextToCode.TextToCodeConverter? _textToCodeConverter;
    /// <summary>
    /// Counts runs of InitializeICDResourcesAsync that are past their wait loop and not yet
    /// finished; the finally block lowers it and raises OnInitialized when it reaches zero.
    /// </summary>
    private int Initializing = 0;
    public DorisRuleEngine.DorisEngine TheDorisEngine { get; private set; }
    public CodEditEngine TheCodEditEngine { get; private set; }
    public bool UseFreePostcoordinationMatch { get; set; }
    public ILanguageResource TheLanguageResource { get; private set; }
    /// <summary>
    /// Initialized is set in the finally block of a load, while BasicInitialized is set once the
    /// engines exist and before the index loads; a new load resets both.
    /// </summary>
    public bool Initialized { get; private set; } = false;
    public bool BasicInitialized { get; private set; } = false;

    public bool LanguageInitialized { get; private set; } = false;

    public SingleIndex? MmsIndex => _mmsIndex;
    public DorisRuleEngine.TextToCode.TextToCodeConverter TextToCodeConverter => _textToCodeConverter;

    public Language TheLanguage { get; set; }
    public string ICDVersion { get; set; }
    public string DORISVersion { get; set; }
    public InMemoryOntology? TheOntology => _icd11;
    public InMemoryLinearization? MMS => _mms;
    public IEnumerable<Language> SupportedICDLanguages => LanguageSupport.SupportedICDLanguages(ICDVersion);
    public IEnumerable<Language> SupportedPrereleaseICDLanguages => LanguageSupport.SupportedPrereleaseICDLanguages(ICDVersion);

    /// <summary>
    /// Null until InitializeAsync has read languagesupport.json, so every Supported* property
    /// depends on that step having finished.
    /// </summary>
    private LanguageSupport LanguageSupport;
    public IEnumerable<Language> SupportedUILanguages => LanguageSupport.SupportedUILanguages;

    public IEnumerable<string> SupportedICDVersions => LanguageSupport.ICDLanguages.Keys;

    public bool IsSupportedUILanguage => SupportedUILanguages.Contains(TheLanguage);
    /// <summary>
    /// Counts prerelease languages as well, unlike IsICDLanguageSupported further down, which
    /// checks released languages only.
    /// </summary>
    public bool IsSupportedICDLanguage => SupportedICDLanguages.Contains(TheLanguage) || SupportedPrereleaseICDLanguages.Contains(TheLanguage);

    public event EventHandler? OnInitializing;

    public event EventHandler? OnInitialized;

    public event EventHandler? OnLanguageInitialized;

    /// <summary>
    /// Maps an asset key to its file name inside AppDataDirectory and its download Url; the
    /// fingerprint and ReadAssets walk every entry.
    /// </summary>
    public Dictionary<string, AssetInfo> AssetDictionary = new();
    public DorisConfig(Language language, string icdVersion, string dorisVersion, string defaultDatasetFolder)
    {
        ICDVersion = icdVersion;
        DORISVersion = dorisVersion;
        TheLanguage = language;
        DefaultDatasetFolder = defaultDatasetFolder;
        // The task is not awaited, so the constructor returns before any file exists; callers rely
        // on the flags and events.
        Task.Run(InitializeAsync);
    }
    public IEnumerable<Language> SupportedICDLanguagesByVersion(string version) => LanguageSupport.SupportedICDLanguages(version);

    public async Task InitializeAsync() {
        AssetDictionary.Add(nameof(LanguageSupport), new AssetInfo
        {
            Name = "languagesupport.json",
            Url = "https://files.example/doris/languagesupport.json"
        });
        // With checkNewVersion false, a copy shipped in the app package is used in preference to a
        // download.
        await GetFile(nameof(LanguageSupport), checkNewVersion: false);

        var filePath = Path.Combine(FileSystem.Current.AppDataDirectory, AssetDictionary[nameof(LanguageSupport)].Name);
        // GetFile always leaves the file in AppDataDirectory, so the file is read from there. This
        // must finish before SetICDAssets, which asks LanguageSupport about prerelease languages.
        LanguageSupport = LanguageSupport.Deserialize(File.ReadAllText(filePath));

        AssetDictionary.Add("LanguageResourceFile", new AssetInfo
        {
            Name = "languageResources.txt",
            Url = "https://content.example/languageresources/codingtool/languageResources.txt"
        });
        await GetFile("LanguageResourceFile", false);

        TheLanguageResource = new LanguageResourceNS.LanguageResource(Path.Combine(FileSystem.Current.AppDataDirectory, "languageResources.txt"));

        // Handlers run before LanguageInitialized is set, so inside a handler the flag still reads
        // false.
        OnLanguageInitialized?.Invoke(this, new EventArgs());

        LanguageInitialized = true;

        AssetDictionary.Add("DorisZipFile", new AssetInfo
        {
            Name = $"DORIS_{DorisRuleEngine.DorisEngine.DORIS_FILE_VERSION}_{DORISVersion}.zip"
        });
        // The Url is built from the Name, so it ends in the file name; GetFile later splits that
        // last segment off again.
        AssetDictionary["DorisZipFile"].Url = "https://files.example/doris/" + AssetDictionary["DorisZipFile"].Name;
        try
        {
            // Exceptions escaping the ICD load are dropped here, so the background task ends
            // without surfacing them.
            _ = await InitializeICDResourcesAsync(TheLanguage).ConfigureAwait(false);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Names the ICD data and index assets for a language and the current version. For example, an
    /// English language code of en, release data and version 2025-01-24 give
    /// icd11_2025-01-24_release-icf-mms_en.pbf.gz.
    /// </summary>
    public void SetICDAssets(Language language)
    {
        var icfPart = "icf-";
        // Only version 2023-01-23 drops the icf- segment from both file names.
        if (ICDVersion == "2023-01-23") icfPart = "";
        var releaseType = "release";
        if (SupportedPrereleaseICDLanguages.Contains(language)) releaseType = "prerelease";
        var languageCodesToUse = language.LanguageCode;
        if (language != Language.EN)
        {
            // The language is paired with en and the pair is sorted, so a code of fr yields en-fr
            // while ar yields ar-en.
            languageCodesToUse = string.Join("-", new[] { language.LanguageCode, "en" }.OrderBy(l => l));
        }
        // Existing entries are renamed in place, so a change of language or version reuses the
        // same keys.
        if (AssetDictionary.ContainsKey("ICDPBF"))
        {
            AssetDictionary["ICDPBF"].Name = $"icd11_{ICDVersion}_{releaseType}-{icfPart}mms_{languageCodesToUse}.pbf.gz";
        }
        else
        {
            AssetDictionary.Add("ICDPBF", new AssetInfo
            {
                Name = $"icd11_{ICDVersion}_{releaseType}-{icfPart}mms_{languageCodesToUse}.pbf.gz",
            });
        }
        if (AssetDictionary.ContainsKey("ICDIX"))
        {
            // The index name uses only the chosen language code, without the en pairing.
            AssetDictionary["ICDIX"].Name = $"ix_({ICDVersion})_foundation-{icfPart}mms_{language.LanguageCode}_{SingleIndex.SerializationFormatVersion}.pbf.zip";
        }
        else
        {
            AssetDictionary.Add("ICDIX", new AssetInfo
            {
                Name = $"ix_({ICDVersion})_foundation-{icfPart}mms_{language.LanguageCode}_{SingleIndex.SerializationFormatVersion}.pbf.zip",
            });
        }
        
        // The URLs are set after the names so they always follow the current names.
        AssetDictionary["ICDPBF"].Url = "https://content.example/customversions/" + AssetDictionary["ICDPBF"].Name;
        AssetDictionary["ICDIX"].Url = "https://content.example/released-index-files/" + AssetDictionary["ICDIX"].Name;
    }
   
    /// <summary>
    /// Builds a fingerprint from the app version plus each asset's key, name and file size. It
    /// returns @@ as soon as any file is missing, which makes ReadAssets fetch again.
    /// </summary>
    private string GetHashForAssets()
    {
        // Including the app version means an app update changes the fingerprint and forces the
        // assets to be read again.
        var str = AppInfo.Current.VersionString + "\n";
        foreach (var assetInfoKey in AssetDictionary)
        {
            var filepath = Path.Combine(FileSystem.Current.AppDataDirectory, assetInfoKey.Value.Name);
            var info = new System.IO.FileInfo(filepath);
            if (!info.Exists)
                return "@@";
            str += $"{assetInfoKey.Key}|{assetInfoKey.Value.Name}|{info.Length}\n";
        }

        return str;
    }

    /// <summary>
    /// Single-asset form of the fingerprint: @@ when the file is missing, otherwise key|name|length
    /// without a trailing newline.
    /// </summary>
    private string GetHashForAsset(string assetInfoKey)
    {
        var asset = AssetDictionary[assetInfoKey];
        var filepath = Path.Combine(FileSystem.Current.AppDataDirectory, asset.Name);
        var info = new System.IO.FileInfo(filepath);
        if (!info.Exists)
            return "@@";
        return $"{assetInfoKey}|{asset.Name}|{info.Length}";
    }

    public void ChangeLanguage(Language language)
    {
        if (TheLanguage == language)
            return;
        
        TheLanguage = language;

        // Listeners hear of the new language before any ICD data reload begins.
        OnLanguageInitialized?.Invoke(this, new EventArgs());

        if (IsSupportedICDLanguage)
        {
            // Not awaited: the reload keeps running after this method returns.
            InitializeICDResourcesAsync(TheLanguage).ConfigureAwait(false);
        }
        else
        {
            // The loaded ontology stays as it is; only the converter is replaced by a
            // parameterless one.
            _textToCodeConverter = new();
        }

        // Saved so MauiProgram starts with this language next time.
        Preferences.Default.Set<string>("language", language.LanguageCode);
    }

    public void ChangeICDVersion(string version)
    {
        if (ICDVersion == version)
            return;
        // Versions missing from the language-support list are ignored.
        if(SupportedICDVersions.Contains (version))
        {
            ICDVersion = version;
            if (IsSupportedICDLanguage)
            {
                InitializeICDResourcesAsync(TheLanguage).ConfigureAwait(false);
            }
            else
            {
                // When the current language has no ICD data for the new version, English data is
                // loaded instead.
                InitializeICDResourcesAsync(Language.EN).ConfigureAwait(false);
                _textToCodeConverter = new();
            }

        }

    }

    public async Task<bool> InitializeICDResourcesAsync(Language language)
    {
        // Names are set before waiting, so a queued run loads the files of the newest request.
        SetICDAssets(language);

        while (Initializing > 0) 
        { 
            await Task.Delay (200);
        }

        // Opening the writer on this path replaces the previous run's log.
        using var initlog = new StreamWriter(Path.Combine(FileSystem.Current.AppDataDirectory, "initlog.txt"));
        try
        {
            // The flags are reset and OnInitializing is raised only when no other run is counted.
            if (Initializing == 0)
            {
                Initialized = false;
                BasicInitialized = false;
                OnInitializing?.Invoke(this, new EventArgs());
            }
            else
            {
                while (Initializing > 0)
                {
                    await Task.Delay (200);
                }
            }

            Initializing++;

            await ReadAssets(initlog).ConfigureAwait(false);

            initlog.WriteLine("Loading ICD-11");
            initlog.Flush();

            // Reads the gzipped protobuf named by SetICDAssets for this language and version.
            _icd11 = InMemoryOntology.ProtoCreateFromSerialization(Path.Combine(FileSystem.Current.AppDataDirectory, AssetDictionary["ICDPBF"].Name));

            initlog.WriteLine("Loaded ICD-11 " + _icd11.Date.ToString("yyyy-MM-dd"));

            initlog.Flush();

            _mms = (InMemoryLinearization)_icd11.GetLinearization("MMS");
            // Returning here still passes through the finally block.
            if (_mms == null)
                return false;
            TheDorisEngine = new DorisRuleEngine.DorisEngine(DorisRuleEngine.Classification.ICD11, _icd11, null, null, null);


            // Loads the engine data from AppDataDirectory, where GetFile unpacked the DORIS zip.
            await TheDorisEngine.LoadFromFolderAsync(FileSystem.Current.AppDataDirectory).ConfigureAwait(false);

            TheDorisEngine.EngineSupport.LanguageResource = this.TheLanguageResource;
            TheDorisEngine.EngineSupport.Language = this.TheLanguage;
            TheCodEditEngine = new CodEditEngine(TheDorisEngine);
            initlog.WriteLine("created DORIS Engine object");
            initlog.Flush();

            // Basic readiness is announced only when this run is the only one counted.
            if (Initializing == 1)
            {
                BasicInitialized = true;
                OnInitialized?.Invoke(this, new EventArgs());
            }

            var ixPath = Path.Combine(FileSystem.Current.AppDataDirectory, AssetDictionary["ICDIX"].Name);

            initlog.WriteLine("LoadingIndex Index:" + ixPath);
            initlog.Flush();

            var repo = await OCT.ICD11.ICD11RelatedExtensions.CreateIndexFromLocalZipFile(ixPath).ConfigureAwait(false);

            if (repo == null)
                return false;

            initlog.WriteLine("Loaded Index");
            initlog.Flush();

            initlog.WriteLine("Initialized Index");
            initlog.Flush();

            repo.Initialize(new[] { _icd11 },true);

            // The first seven characters keep the year and month, so 2025-01-24 becomes 2025-01.
            _mmsIndex = repo.GetIndexByVersionAndLinId(ICDVersion.Substring(0, 7), "MMS");

            initlog.WriteLine("Loaded MMS Index " + _mmsIndex.TheLanguage.LanguageName);
            initlog.Flush();

            _textToCodeConverter = new(_mmsIndex);

            initlog.WriteLine("Text to code converter initialized");
            initlog.Flush();

            initlog.Close();
        }
        catch (Exception e)
        {
            initlog.WriteLine("Error:" + e.Message);
            initlog.Flush();
            return false;
        }
        finally
        {
            // When the last overlapping run finishes, Initialized becomes true even if the load
            // failed or stopped early, so the pages waiting on it go on. The early returns of
            // false also reach this point.
            Initializing--;
            if (Initializing == 0)
            {
                OnInitialized?.Invoke(this, new EventArgs());
                Initialized = true;
            }
        }
        return true;
    }

    /// <summary>
    /// Decides whether assets must be fetched by comparing the stored fingerprint in assetHash.txt
    /// with a fresh one. A missing hash file, a missing asset or a mismatch all cause a fetch.
    /// </summary>
    private async Task ReadAssets(StreamWriter initlog)
    {
        var hashFileName = Path.Combine(FileSystem.Current.AppDataDirectory, "assetHash.txt");
        bool readAssets;
        if (!System.IO.File.Exists(hashFileName))
        {
            readAssets = true;
        }
        else
        {

            var assetHash = GetHashForAssets();
            if (assetHash == "@@")
            {
                readAssets = true;
            }
            else
            {
                var oldHash = System.IO.File.ReadAllText(hashFileName);
                if (oldHash == assetHash)
                    readAssets = false;
                else
                {
                    readAssets = true;
                }
            }
        }
        if (readAssets)
        {
            initlog.WriteLine("Assets not read yet. Reading Assets..");
            initlog.Flush();

            // Skips the two files InitializeAsync has already fetched.
            foreach (var item in AssetDictionary.Where(a => a.Value.Name != "languagesupport.json" && a.Value.Name != "languageResources.txt"))
            {
                await GetFile(item.Key);
            }
            // The fingerprint is stored only after every fetch has completed, so an interrupted
            // fetch is retried on the next load.
            System.IO.File.WriteAllText(hashFileName, GetHashForAssets());
            
        }
        else
        {
            initlog.WriteLine("Assets already read. Skipping..");
            initlog.Flush();
        }
        
        
    }

    public bool IsUILanguageSupported => SupportedUILanguages.Contains(TheLanguage);
    public bool IsICDLanguageSupported => SupportedICDLanguages.Contains(TheLanguage);

    public async Task RefreshLanguageResources()
    {
        // Passing true skips the packaged copy and downloads the file again. The fingerprint is
        // then rewritten because the new size would otherwise trigger a full reload.
        await GetFile("LanguageResourceFile", true);
        System.IO.File.WriteAllText(Path.Combine(FileSystem.Current.AppDataDirectory, "assetHash.txt"), GetHashForAssets());
    }

    public string DefaultDatasetFolder { get; set; }

    /// <summary>
    /// Copies the packaged file into AppDataDirectory when one exists and checkNewVersion is false,
    /// and unpacks it if it is a zip; otherwise it downloads from the Url.
    /// </summary>
    private async Task GetFile(string assetInfoKey, bool checkNewVersion = false)
    {
        AssetInfo fileInfo = AssetDictionary[assetInfoKey];

        if (await FileSystem.Current.AppPackageFileExistsAsync(fileInfo.Name) && !checkNewVersion)
        {
            var targetFile = Path.Combine(FileSystem.Current.AppDataDirectory, fileInfo.Name);
            using (var inputStream = await FileSystem.Current.OpenAppPackageFileAsync(fileInfo.Name))
            using (var outputStream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await inputStream.CopyToAsync(outputStream);
            }
            if (targetFile.EndsWith(".zip"))
            {
                var cacheFolder = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;
                DorisConfig.Unzip(targetFile, true, cacheFolder);
            }
        }
        else
        {
            var localCacheFolder = Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory;
            var lastPart = fileInfo.Url.Split('/').Last();
            var uri = fileInfo.Url;
            // The last Url segment is cut off to get the folder address. For example,
            // .../doris/languagesupport.json passes .../doris/, and the file is saved under
            // fileInfo.Name.
            await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(uri[..^lastPart.Length], localCacheFolder, fileInfo.Name);
        }
    }

    /// <summary>
    /// With force set, everything is extracted over existing files. Otherwise the archive is
    /// extracted only if at least one entry's file name is absent from localCacheFolder.
    /// </summary>
    public static void Unzip(string localFile, bool force, string localCacheFolder) {
       
        // Unzip
        using (var archive = System.IO.Compression.ZipFile.OpenRead(localFile))
        {
            if (force)
            {
                archive.MyExtractToDirectory(localCacheFolder, true);
                return;
            }

            // Entry names here have no folder part, so each is looked for directly under
            // localCacheFolder.
            var zipentries = from e in archive.Entries
                             select e.Name;
            var notexists = false;
            foreach (var eentryname in zipentries)
            {
                if (!File.Exists(Path.Combine(localCacheFolder, eentryname)))
                {
                    notexists = true;
                    break;
                }
            }
            if (notexists)
            {
                archive.MyExtractToDirectory(localCacheFolder, true);
            }
        }

    }


}
