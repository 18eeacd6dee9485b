/*
 * Builds the service's classification setup at start-up: reads settings from IConfiguration,
 * resolves the data and cache folders, then loads the ICD-10 ClaML classifications and the ICD-11
 * foundations with their linearizations into in-memory ontologies. The constructor calls
 * Initialize, which runs InitializeICD10 before InitializeICD11, because the ICD-11 step reads the
 * ICD-10 configuration to build the combined minor-version list. Each loaded ontology is
 * registered in dictionaries keyed by ontology or version identifier. The getters, GetBrowserUrl
 * and GetProperties later read these to map an ontology or concept back to its configuration.
 * ICD-11 versions come from an explicit icd11Conf.versions list, or are built from the
 * comma-separated include setting.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using OCT.Base;
using OCT.ClaML;
using OCT.ICD11;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.StringStreamNS;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Web;

namespace ICDAPI;

public class ServiceConfig
{
    public  ICD11Conf ICD11Conf => _icd11Conf;

    public  ICD10Conf ICD10Conf => _icd10Conf;

    /// <summary>
    /// Maps each loaded ICD-11 foundation and each of its linearizations to the ICD11Version entry
    /// it was loaded from.
    /// </summary>
    public Dictionary<IOntology, ICD11Version> OntConfiguration => _ontConfiguration;
    /// <summary>
    /// Keyed by linearization instance, so the same linearization id in two versions gives two
    /// separate entries.
    /// </summary>
    public Dictionary<ILinearization, LinearizationConf> LinConfiguration => _linConfiguration;

    public Dictionary<ClaMLClassification, ICD10Version> ICD10VersionsDict => _icd10VersionsDict;
    /// <summary>
    /// Keyed by versionIdentifier and holds every loaded foundation, the default one included.
    /// </summary>
    public Dictionary<string, InMemoryOntology> HistoricalFoundations => _historicalFoundations;
    /// <summary>
    /// Keyed by the lower-cased linearization id; each value collects that linearization across all
    /// loaded versions.
    /// </summary>
    public Dictionary<string, InMemoryMultiVersionOntology> Icd11Linearizations => _icd11Linearizations;

    public ICD11Version DefaultICD11Version => _defaultICD11Version;

    public bool RunningInContainer { get; set; }
    public string? ContainerId { get; set; }
    public string? CT11FilenameCSS { get; set; }
    public string? CT11FilenameJS { get; set; }

    private string? _applicationBaseFolder;
    private string? _applicationDataFolder;
    private ICD11Conf? _icd11Conf;
    private ICD10Conf? _icd10Conf;
    private IConfiguration? _appConfig;
    /// <summary>
    /// Comma-separated entries of the form version_languages; read only when icd11Conf has no
    /// versions list.
    /// </summary>
    private string? _include;
    private ICD11Version? _defaultICD11Version;
    private InMemoryMultiVersionOntology? _icd10Versions;
    private readonly Dictionary<string, InMemoryMultiVersionOntology> _icd11Linearizations = new();
    private readonly Dictionary<string, InMemoryOntology> _historicalFoundations = new();
    private readonly Dictionary<IOntology, ICD11Version> _ontConfiguration = new();
    private readonly Dictionary<ILinearization, LinearizationConf> _linConfiguration = new();
    private readonly Dictionary<ClaMLClassification, ICD10Version> _icd10VersionsDict = new();
    /// <summary>
    /// Maps each loaded foundation, but not its linearizations, to its versionIdentifier.
    /// </summary>
    public Dictionary<IOntology, string> OntToVersionId = new();

    private string? _applicationCacheFolder;
    private  ILanguageResource? _theLanguageResource;
    private string? _searchServiceUrl;
    private string[]? _minorVersionsArray;
    private InMemoryOntology? _icd11Foundation;

    /// <summary>
    /// Property lists per ontology, filtered by the included-property settings; GetProperties
    /// serves these instead of the full Properties.
    /// </summary>
    private readonly Dictionary<IOntology, IEnumerable<IProperty>> _cachedProperties = new();

    /// <summary>
    /// Reads no configuration and loads nothing, so every loaded-data getter stays unset.
    /// </summary>
    public ServiceConfig()
    {

    }
    public ServiceConfig(string applicationBaseFolder,string environmentName, IConfiguration config)
    {
        _applicationBaseFolder = applicationBaseFolder;

        _appConfig = config;

        _searchServiceUrl = _appConfig.GetValue<string>("searchServiceUrl");
        
        _include = _appConfig.GetValue<string>("include");

        // Case-insensitive prefix test, so an environment name such as "ContainerDev" also counts.
        RunningInContainer = environmentName.ToLower().StartsWith("container");
        // ContainerId is set only when the configured value differs from this fixed string;
        // otherwise it stays null.
        if (config.GetValue<string>("containerId")!="##CONTAINER_ID##")
        {
            ContainerId = config.GetValue<string>("containerId");
        }

        // True whenever the WEBSITE_INSTANCE_ID environment variable exists, whatever its value.
        bool inAzure = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID") != null;

        _applicationDataFolder = _applicationBaseFolder + "/Data/";

        _applicationCacheFolder = _appConfig.GetValue<string>("applicationCacheFolder");

        // Without an applicationCacheFolder setting, the system temp path is used.
        if (_applicationCacheFolder == null)
        {
            _applicationCacheFolder = Path.GetTempPath();
        }

        // The token is substituted only when all three conditions hold; for example
        // "cache/{WEBSITE_INSTANCE_ID}" with instance "abc1" becomes "cache/abc1", and the folder
        // is created if missing.
        if (inAzure && RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && _applicationCacheFolder.Contains("{WEBSITE_INSTANCE_ID}"))
        {
            string instanceId = System.Environment.GetEnvironmentVariable("WEBSITE_INSTANCE_ID")!;
            _applicationCacheFolder = _applicationCacheFolder!.Replace("{WEBSITE_INSTANCE_ID}", instanceId);
            if (!Directory.Exists(_applicationCacheFolder))
            {
                Directory.CreateDirectory(_applicationCacheFolder);
            }
        }

        Log.Information("application cache folder:" + _applicationCacheFolder);
        // Must run before the coding-tool check below, because _icd11Conf is only assigned inside
        // Initialize.
        Initialize();


        // Keeps the name of whichever .css and .js file Directory.GetFiles lists first; the folder
        // must exist, or GetFiles throws.
        if (_icd11Conf.EnableCodingTool)
        {
            string? result = Directory.GetFiles(_applicationBaseFolder + "/wwwroot/ct11/ect/", "*.css").FirstOrDefault();
            if (result == null)
            {
                Log.Error("Error in getting CSS file for the Coding Tool");
            }
            else
            {
                FileInfo f = new FileInfo(result);
                CT11FilenameCSS = f.Name;
            }
            result = Directory.GetFiles(_applicationBaseFolder + "/wwwroot/ct11/ect/", "*.js").FirstOrDefault();
            if (result == null)
            {
                Log.Error("Error in getting JS file for the Coding Tool");
                return;
            }
            FileInfo f2 = new FileInfo(result);
            CT11FilenameJS = f2.Name;
        }




    }

    /// <summary>
    /// ICD-10 is loaded first because InitializeICD11 reads _icd10Conf when it builds the
    /// minor-version list.
    /// </summary>
    public void Initialize()
    {
        _theLanguageResource = new LanguageResourceNS.LanguageResource(ApplicationBaseFolder + "/Data/languageResources.txt");
        InitializeICD10();
        InitializeICD11();
    }

    private void InitializeICD11()
    {
        _icd11Conf = _appConfig.GetSection("icd11Conf").Get<ICD11Conf>();

        // An explicit versions list takes precedence, and the include setting is then ignored
        // entirely.
        if (_icd11Conf.versions != null)
        {
            InitializeICD11(_icd11Conf.versions);
            return;
        }
        if (_include == null)
        {
            // With neither setting, only the first default released version is loaded, in English
            // only.
            _include = OCT.ICD11.ReleasedVersions.DefaultVersionInfos.First().ShortVersion + "_en";
        }

        _icd11Conf.versions = new List<ICD11Version>();

        // Entries are trimmed, so "a_en, b-pre_en-fr" yields "a_en" and "b-pre_en-fr"; malformed
        // entries are logged and skipped, not fatal.
        foreach (string versionString in _include!.Split(",").Select(v=>v.Trim()))
        {
            string[] versionsStuff = versionString.Split("_");
            if(versionsStuff.Length!=2 && versionsStuff.Length!=3)
            {
                Log.Error("Error in include version " + versionString);
                continue;
            }
            bool isPrerelease = false;
            string versionPart;

            // A "-pre" suffix marks a prerelease and is cut off: "v2-pre" becomes versionPart "v2"
            // with isPrerelease true.
            if(versionsStuff[0].EndsWith("-pre"))
            {
                isPrerelease = true;
                versionPart = versionsStuff[0][..^4];

            } 
            else
            {
                versionPart = versionsStuff[0];
            }

            // Blocks on the asynchronous lookup; an unknown version throws and stops start-up,
            // unlike a malformed entry.
            VersionInfo? vInfo = OCT.ICD11.ReleasedVersions.GetVersionInfoByShortVersion(versionPart,isPrerelease).Result;
            if(vInfo == null)
            {
                Log.Error(versionPart +" is not a valid ICD-11 release");
                throw new OCT.Base.OCTException("Invalid classification version provided in the include "+versionPart);
            }
            // Languages are hyphen-separated, so "en-fr" becomes the list "en", "fr".
            string[] languagesString = versionsStuff[1].Split("-", StringSplitOptions.None);
          

            ICD11Version icd11Version = new ICD11Version();
            icd11Version.fullVersion = vInfo.LongVersion;
            icd11Version.isPrerelease = isPrerelease;
            icd11Version.languages = languagesString.ToList();
            //support for multiple editions in one release really only has value when in the dev portal mode
            string[] editionParts = versionPart.Split('|', StringSplitOptions.None);  
            // The identifier is the text before the first '|', e.g. "a|b" gives "a", while the
            // URLs below keep the whole versionPart.
            icd11Version.versionIdentifier = editionParts.Length == 1 ? versionPart : editionParts[0];
            icd11Version.languages = languagesString.ToList();
            // The literal "{lang}" token stays in the stored URL and is replaced per request by
            // GetBrowserUrl.
            icd11Version.browserUrl = $"https://icd.who.int/browse/{versionPart}/foundation/" + "{lang}";

            // A single unknown language code throws and aborts the whole start-up.
            foreach (string lang in icd11Version.languages)
            {
                if(Language.GetLanguage(lang)== null)
                {
                    Log.Error(lang + " is not a valid language code for the release " + versionPart);
                    throw new OCT.Base.OCTException(lang + " is not a valid language code for the release " + versionPart);
                }
            }
           
            icd11Version.dailyUpdates = false;
            icd11Version.linearizations = new();
            // One linearization entry per id the release reports; the id is upper-cased for
            // configuration and lower-cased inside the URL.
            foreach (string linearizationId in vInfo.LinearizationIds)
            {
                icd11Version.linearizations.Add(new LinearizationConf
                {
                    linearizationId = linearizationId.ToUpper(),
                    browserUrl = $"https://icd.who.int/browse/{versionPart}/{linearizationId.ToLower()}/" + "{lang}"
                });
            }

            _icd11Conf.versions.Add(icd11Version);

        }
        // The first built entry becomes the default, which satisfies the exactly-one-default rule;
        // if every entry was skipped, the empty list makes InitializeICD11 throw.
        if (_icd11Conf.versions.Any())
        {
            _icd11Conf.versions[0].defaultVersion = true;
        }
        InitializeICD11(_icd11Conf.versions);
    }

    private void InitializeICD11(List<ICD11Version> icd11Versions)
    {
        // Shared string mode stays open while all versions load and is closed by EditingFinished
        // at the end of this method, so every foundation uses one string holder.
        SharedStringHolder<ArrayStringHolder>.Instance.EnableSharedMode(new ArrayStringHolder());

        IEnumerable<ICD11Version> defaultVersions = icd11Versions.Where(c => c.defaultVersion);
        // Zero defaults or more than one default both throw before anything is loaded.
        if (defaultVersions.Count() != 1)
        {
            throw new ConfigurationFileException("A default foundation must be specified in the configuration and there cannot be more than one");
        }

        _defaultICD11Version = defaultVersions.Single();

        try
        {
            Log.Information("Loading ICD-11 " + _defaultICD11Version.TheSource);
            // A source starting with "cloud" is fetched into the cache folder; any other source is
            // read as a serialized file path.
            if (_defaultICD11Version.TheSource.StartsWith("cloud"))
            {
                if (_appConfig.GetValue<bool>("includeDebugMode", false)) //when debugging in Visual Studio, allows faster startup by reading serialized version from file
                {
                    // The file name replaces "cloud" with "icd11" and adds ".pbf.gz", so "cloudX"
                    // becomes "icd11X.pbf.gz" inside includeDebugModeFolder.
                    string f = Path.Combine(_appConfig.GetValue<string>("includeDebugModeFolder")!, _defaultICD11Version.TheSource.Replace("cloud","icd11")+".pbf.gz");
                    _icd11Foundation = InMemoryOntology.ProtoCreateFromSerialization(f);
                }
                else
                {
                    _icd11Foundation = OCT.ICD11.ICD11RelatedExtensions.CreateFromCloudUsingVersionText(_defaultICD11Version.TheSource, ApplicationCacheFolder);
                }
            }
            else
            {
                _icd11Foundation = InMemoryOntology.ProtoCreateFromSerialization(_defaultICD11Version.TheSource);
            }
            // Dictionary.Add throws on a repeated key, so a later version with the same
            // versionIdentifier fails.
            OntToVersionId.Add(_icd11Foundation, _defaultICD11Version.versionIdentifier);
            _historicalFoundations.Add(_defaultICD11Version.versionIdentifier, _icd11Foundation);

        }
        catch (Exception e)
        {
            // The message only selects the log text; the exception is always rethrown, so start-up
            // stops.
            if (e.Message.StartsWith("Couldn't find"))
            {
                Log.Error("Couldn't find the classification " + _defaultICD11Version.TheSource);
            }
            else
            {
                Log.Error("Error occurred loading the classification " + _defaultICD11Version.TheSource);
            }

            Log.Fatal("Could not load ICD-11 " + _defaultICD11Version.TheSource);
            throw;
        }

        // Sets a one-time large-object-heap compaction and forces an aggressive blocking full
        // collection, releasing memory used during loading before more versions are read.
        GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
        GC.Collect(2, GCCollectionMode.Aggressive, true, true);
        GC.Collect();

        if (_icd11Foundation == null)
        {
            throw new OCT.Base.OCTException("Could not load ICD-11 from the cloud");
        }

        // Iterates every version, the default included; non-default versions skip the debug-mode
        // file and reuse of the foundation, while the default reuses the one loaded above.
        foreach (ICD11Version version in icd11Versions)
        {

            InMemoryOntology? ontology;
            if (!version.defaultVersion)
            {
                Log.Information("Loading " + version.TheSource);

                if (version.TheSource.StartsWith("cloud"))
                {
                    ontology = OCT.ICD11.ICD11RelatedExtensions.CreateFromCloudUsingVersionText(version.TheSource, ApplicationCacheFolder);
                }
                else
                {
                    ontology = InMemoryOntology.ProtoCreateFromSerialization(version.TheSource);
                }
                GC.Collect(2, GCCollectionMode.Aggressive, true, true);
                GC.Collect();

                _historicalFoundations.Add(version.versionIdentifier, ontology);
                OntToVersionId.Add(ontology, version.versionIdentifier);
            }
            else
            {
                ontology = _icd11Foundation;
            }

            // includedFoundationProperties must be configured, because it is dereferenced for
            // every property.
            _cachedProperties.Add(ontology, ontology.Properties.Where(p=>ICD11Conf.includedFoundationProperties!.Contains(p.PropertyID)).ToList());
            _ontConfiguration.Add(ontology, version);

            foreach (string language in version.languages)
            {
                Language? lang = Language.GetLanguage(language);
                if (lang == null)
                {
                    Log.Error("Configuration uses an unknown language code " + language);
                    continue;
                }
            }
           
            
            // Registers linearizations only after the foundation is in _ontConfiguration and
            // _cachedProperties.
            ConfigureLinearizations(version, ontology);

        }

        SharedStringHolder<ArrayStringHolder>.Instance.TheStringHolder.EditingFinished();


        // ICD-11 identifiers come first, then ICD-10 ones; Union drops repeats, so "a","b" plus
        // "b","c" gives "a","b","c".
        IEnumerable<string>? icd11Minor = ICD11Conf.versions?.Select(v => v.versionIdentifier) ?? Enumerable.Empty<string>();
        if (_icd10Conf?.versions == null)
        {
            _minorVersionsArray = icd11Minor.ToArray() ;
        }
        else
        {
            IEnumerable<string>? icd10Minor = ICD10Conf.versions?.Select(v => v.versionIdentifier) ?? Enumerable.Empty<string>();
            _minorVersionsArray = icd11Minor.Union(icd10Minor).ToArray();
        }
       
    }

    public string SearchServiceURL => _searchServiceUrl!;

    /// <summary>
    /// Linearizations are tested first because they are also stored in OntConfiguration, and their
    /// own URL lives in LinConfiguration; an unregistered ontology throws KeyNotFoundException.
    /// </summary>
    public  string GetBrowserUrl(Language lang,IOntology ont)
    {
        string? browserPreUrl = null;
        if (ont is ILinearization linearization)
        {
            browserPreUrl = LinConfiguration[linearization].browserUrl;
        }
        else if (ont is ClaMLClassification claMlClassification)
        {
            browserPreUrl = ICD10VersionsDict[claMlClassification].browserUrl;
        }
        else
        {
            browserPreUrl = OntConfiguration[ont].browserUrl;
        }

        // A stored URL not starting with "http" yields "NA"; otherwise "{lang}" takes the language
        // code, e.g. "fr".
        if(!browserPreUrl.StartsWith("http"))
        {
            return "NA";
        }
        return browserPreUrl.Replace("{lang}",lang.LanguageCode);
        
    }

    public string GetBrowserUrl(Language lang,IConcept con)
    {
        string? browserPreUrl = null;

        if (con is ILinearizationConcept linearizationConcept)
        {
            browserPreUrl = LinConfiguration[linearizationConcept.TheLinearization].browserUrl;

            if (linearizationConcept.IsResidualOther)
            {
                // Drops the fixed entity URI prefix from the start and id length plus 7 characters
                // from the end; a 3-character linearization id removes 10 trailing characters
                // before "/other" is appended.
                int codeLength = linearizationConcept.TheLinearization.LinearizationID.Length + 6 + 1;
                string code = con.ConceptID["http://id.who.int/icd/entity/".Length..^codeLength];

                return browserPreUrl.Replace("{lang}",lang.LanguageCode) +"#"+ code + "/other";
            }

            if (linearizationConcept.IsResidualUnspecified)
            {
                // Same cut with 12 instead of 6, so a 3-character linearization id removes 16
                // trailing characters before "/unspecified" is appended.
                int codeLength = linearizationConcept.TheLinearization.LinearizationID.Length + 12 + 1;
                string code = con.ConceptID["http://id.who.int/icd/entity/".Length..^codeLength];
                return browserPreUrl.Replace("{lang}",lang.LanguageCode) + "#" + code + "/unspecified";
            }

            // Ordinary linearization concepts keep everything after the entity prefix; a ConceptID
            // shorter than the prefix makes the slice throw.
            string code2 = con.ConceptID["http://id.who.int/icd/entity/".Length..];
            return browserPreUrl.Replace("{lang}",lang.LanguageCode) + "#" + code2;

        }
        if(con is ClaMLClassItem ci)
        {

            browserPreUrl = ICD10VersionsDict[ci.TheClassification].browserUrl;
            // ClaML ids are URL-encoded and placed after "#/", unlike the ICD-11 fragments above.
            string encId = HttpUtility.UrlEncode(con.ConceptID);
            return browserPreUrl.Replace("{lang}", lang.LanguageCode)+"#/"+encId;
        }
      
        // Any other concept is treated as a foundation entity and located through its owning
        // ontology.
        browserPreUrl = OntConfiguration[con.TheOntology].browserUrl;

        string browserUrl = browserPreUrl.Replace("{lang}", lang.LanguageCode);
        return browserUrl + "#" + con.ConceptID["http://id.who.int/icd/entity/".Length..];
        
    }

    /// <summary>
    /// Each configured linearization is fetched from the foundation and cast to
    /// InMemoryLinearization (another type makes the cast throw), then registered in both
    /// configuration dictionaries.
    /// </summary>
    private void ConfigureLinearizations(ICD11Version icd11Version, InMemoryOntology foundation)
    {
        foreach (LinearizationConf linConf in icd11Version.linearizations)
        {
            InMemoryLinearization lin = (InMemoryLinearization)foundation.GetLinearization(linConf.linearizationId);
            _linConfiguration.Add(lin, linConf);
            _ontConfiguration.Add(lin, icd11Version);

            // Keeps plain included ids, plus linearization-specific ids whose plain form is
            // included and whose linearization id matches this one; the query is lazy, so it is
            // re-run each time GetProperties' result is enumerated.
            IEnumerable<IProperty> cached = lin.Properties.Where(p =>
                ICD11Conf.includedLinearizationProperties!.Contains(p.PropertyID)
                || 
                (ICD11Conf.includedLinearizationProperties!.Contains(p.PropertyID.GetPlainLinerizationSpecificPropertyId()) && lin.LinearizationID == p.PropertyID.GetLinIdForLinearizationSpecificProperty() )
                );
            _cachedProperties.Add(lin, cached);
            lin.MinorVersion = icd11Version.versionIdentifier!;
            InMemoryMultiVersionOntology? mlObject;
            string linId = linConf.linearizationId.ToLower();

            // One multi-version object per lower-cased id is shared by every version that has this
            // linearization.
            if (_icd11Linearizations.ContainsKey(linId))
            {
                mlObject = _icd11Linearizations[linId];
            }
            else
            {
                mlObject = new InMemoryMultiVersionOntology("11", linId);
                _icd11Linearizations.Add(linId, mlObject);
            }
            // Every language is validated for every version, but titles are set only from the
            // default version.
            foreach (string lang in icd11Version.languages)
            {

                Language? language = Language.GetLanguage(lang);
                if (language == null)
                {
                    throw new ConfigurationFileException("Unsupported language code " + lang);
                }

                if (icd11Version.defaultVersion)
                {
                    mlObject.SetLocalizedTitle(language, lin.GetLocalizedLongName(language));
                }

            }

            // The default version's identifier becomes the latest version of this multi-version
            // object.
            mlObject.AddOntology(icd11Version.versionIdentifier, lin);
            if (icd11Version.defaultVersion)
            {
                mlObject.SetLatestVersion(icd11Version.versionIdentifier);
            }
            lin.IndexPropertyValues = IndexAndRelatedExtensions.GetAllIndexTerms;

        }
    }

    public void RefreshICD11()
    {

    }

    private void InitializeICD10()
    {

        // Created even when ICD-10 is not configured, so ICD10Versions is never null after
        // Initialize.
        _icd10Versions = new InMemoryMultiVersionOntology("10",null);

        _icd10Conf = _appConfig.GetSection("icd10Conf").Get<ICD10Conf>();

        // Without an icd10Conf section or versions, ICD-10 loads nothing and the minor-version
        // list holds only ICD-11 identifiers.
        if (_icd10Conf?.versions == null)
        {
            return;
        }

        // languageSpecificInfo must be present here; unknown language codes are logged and
        // skipped.
        foreach (LanguageSpecificInfo lang in _icd10Conf.languageSpecificInfo!)
        {
            Language? language = Language.GetLanguage(lang.language!);
            if (language == null)
            {
                Log.Error("Configuration uses an unknown language code " + lang.language); continue;
            }

            _icd10Versions!.SetLocalizedTitle(language, lang.longName);
        }

        string? latest = null;
        // A second latest entry throws at once; no latest entry throws after the loop.
        foreach (ICD10Version version in _icd10Conf.versions)
        {
            if (version.latest)
            {
                if (latest == null)
                {
                    latest = version.versionIdentifier;
                }
                else
                {
                    throw new ConfigurationFileException("More than one latest icd10 is configured!");
                }
            }

            // The first language entry is the main one: a "cloud_" source uses the cache folder,
            // any other source is relative to the Data folder.
            LanguageSpecificInfo mainInfo = version.languageSpecificInfo!.First();
            ClaMLClassification theClassification;
            if (mainInfo.source!.StartsWith("cloud_"))
            {
                theClassification = new(mainInfo.source, mainInfo.shortName!, mainInfo.shortName!, "10", version.versionIdentifier!, 0, ProcessModifiersEnum.AsLinearization,ApplicationCacheFolder);
            }
            else
            {
                theClassification = new(ApplicationDataFolder + mainInfo.source, mainInfo.shortName!, mainInfo.shortName!, "10", version.versionIdentifier!, 0, ProcessModifiersEnum.AsLinearization); //will cache here, weird if not present
            }

            // If the date does not parse, a numeric versionIdentifier gives January 1 of that
            // year; a non-numeric or out-of-range value gives DateTime.MinValue.
            if (DateTime.TryParseExact(version.date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime d))
            {
                theClassification.Date = d;
            }
            else
            {
                Log.Error("Error parsing date:" + version.date);
                try
                {
                    theClassification.Date = new DateTime(Convert.ToInt32(version.versionIdentifier), 1, 1);
                }
                catch
                {
                    theClassification.Date = DateTime.MinValue;
                }
            }
            // A version whose main language is unknown is built and dated but never added to
            // either collection.
            Language? mainLanguage = Language.GetLanguage(mainInfo.language!);
            if (mainLanguage == null)
            {
                Log.Error("Configuration uses an unknown language code " + mainInfo.language); continue;
            }

            theClassification.SetLocalizedLongName(mainLanguage, mainInfo.longName!);
            theClassification.SetLocalizedShortName(mainLanguage, mainInfo.shortName!);



            // Extra languages are loaded into the same classification; here a plain "cloud" prefix
            // selects the cache folder.
            foreach (LanguageSpecificInfo lang in version.languageSpecificInfo!.Skip(1))
            {
                if (lang.source!.StartsWith("cloud"))
                {
                    theClassification.LoadOtherLanguageVersionFromFile(lang.source, lang.shortName!, lang.longName!, ApplicationCacheFolder);
                }
                else
                {
                    theClassification.LoadOtherLanguageVersionFromFile(ApplicationDataFolder + lang.source, lang.shortName!, lang.longName!); //will cache here, weird if not present
                }

            }
            // Registered under its versionIdentifier for lookups and under the instance for
            // GetBrowserUrl and GetProperties.
            _icd10Versions.AddOntology(version.versionIdentifier, theClassification);
            _icd10VersionsDict.Add(theClassification, version);

        }

        if (latest == null)
        {
            throw new ConfigurationFileException("No latest icd10 is configured!");
        }

        _icd10Versions.SetLatestVersion(latest);

    }
    public string ApplicationBaseFolder => _applicationBaseFolder!;
    public string ApplicationDataFolder => _applicationDataFolder!;
    public string ApplicationCacheFolder => _applicationCacheFolder!;

    public IOntology ICD11Foundation => _icd11Foundation!;

    /// <summary>
    /// Lookup is case-insensitive because keys are stored lower-cased; an unknown name returns
    /// null.
    /// </summary>
    public InMemoryMultiVersionOntology? GetMultiVersionICD11Linearization(string linearizationName)
    {
        linearizationName = linearizationName.ToLower();
        if (_icd11Linearizations.ContainsKey(linearizationName))
        {
            return _icd11Linearizations[linearizationName];
        }
        return null;
    }

    /// <summary>
    /// Exact, case-sensitive match on versionIdentifier; an unknown version returns null.
    /// </summary>
    internal InMemoryOntology? GetHistoricalVersion(string version)
    {
        if (_historicalFoundations.ContainsKey(version))
        {
            return _historicalFoundations[version];
        }
        return null;
    }

    public InMemoryMultiVersionOntology ICD10Versions => _icd10Versions!;
    public  ILanguageResource TheLanguageResource => _theLanguageResource!;

    public  string[] MinorVersionsArray => _minorVersionsArray!;

    /// <summary>
    /// ICD-11 ontologies get their filtered cached list, registered ICD-10 classifications get all
    /// their properties, and any other ontology throws.
    /// </summary>
    public IEnumerable<IProperty> GetProperties(IOntology ont)
    {
        if (_cachedProperties.ContainsKey(ont))
        {
            return _cachedProperties[ont];
        }

        if (ont is ClaMLClassification cml && _icd10VersionsDict.ContainsKey(cml))
        {
            return ont.Properties;
        }

        throw new OCTException("Could not get properties");
    }
}
