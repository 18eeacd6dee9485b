/*
 * Turns death certificates into computed underlying-cause results. Load or LoadFromFolderAsync
 * reads the rule set, mappings, sets, sequences, add codes and age-related data into one
 * EngineSupport and sets IsInitialized. Every compile entry point then sends each certificate
 * through Compile. The file, CSV and Excel paths read input in batches of maxCertThread times the
 * processor count, compile a batch (in parallel if asked), then write rows, tally statistics and
 * feed the static Anacod3 table; the DeathCertificateDoris overload of Compile runs the reasoner,
 * builds reports, turns failures into rejects and finishes with validation, code formatting and
 * the optional postprocessor.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.DeathCertificate.Doris.Output.Visualization;
using DorisRuleEngine.Engine;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Models;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Microsoft.CSharp.RuntimeBinder;
using MiniExcelLibs;
using Newtonsoft.Json;
using OCT.Base;
using OCT.LinearizationsNS;
using Expressions;
using UtilityClasses;
using Rule = DorisRuleEngine.Rules.Rule;


namespace DorisRuleEngine;

/// <summary>
/// Holds one loaded rule base. EngineSupport is replaced as a whole by LoadFromFolderAsync, and
/// Compile writes EngineSupport.Language whenever it is given a language, so every certificate
/// compiled by this instance, parallel ones included, shares that setting.
/// </summary>
public class DorisEngine
{
    /// <summary>
    /// Passed with the load folder to Utils.LoadLanguageResource when no language resource was
    /// supplied, both in LoadFromFolderAsync and FromCsvToJsonAsync.
    /// </summary>
    public static readonly string TXT_LANG_RESOURCEFILE = @"https://icdcdn.who.int/languageresources/codingtool/languageResources.txt";
    /// <summary>
    /// Part of both the default cache folder name and the archive name built in Load, so changing
    /// it makes Load fetch a different archive into a fresh cache folder.
    /// </summary>
    public static readonly string DORIS_FILE_VERSION = "v2.1";
    
    /// <summary>
    /// Handed to GetClassificationObject and cast there to the type the chosen classification
    /// needs; it may stay null for SMoL.
    /// </summary>
    private IOntology _ontology;
    /// <summary>
    /// File names resolved against the base folder in LoadFromFolderAsync; the mappings file must
    /// deserialize as a flat string-to-string JSON object, the rule set through
    /// StepInstructions.FromJson.
    /// </summary>
    public readonly string pathMappings = "OtherConditionMappings.json";
    public readonly string pathRuleSet = "MainSteps.json";
    private bool _debug;
    
    public string GetPathMappings()
    {
        return pathMappings;
    }

    /// <summary>
    /// Null until LoadFromFolderAsync succeeds; Compile and the flat-row conversions read
    /// classification, rules and language from it.
    /// </summary>
    public EngineSupport EngineSupport { get; set; }
    public IOntology Ontology => _ontology;
    public Classification ClassificationType { get; set; }
    public Language Lang { get; set; } = Language.EN;
    public ILanguageResource LanguageResource { get; set; }
    /// <summary>
    /// Together with maxCertThread this gives the batch size of the file, CSV and Excel paths: 100
    /// certificates per processor, e.g. 800 on an 8-processor machine, are read before a batch is
    /// compiled and written.
    /// </summary>
    private readonly int nrThreads = Environment.ProcessorCount;

    private readonly int maxCertThread = 100;

    /// <summary>
    /// Optional hooks run by Compile on the DeathCertificateDoris wrapper: the preprocessor before
    /// Build, the postprocessor as the very last step, after validation and code formatting.
    /// </summary>
    Action<DeathCertificateDoris> _certificatePreprocessor;
    Action<DeathCertificateDoris> _certificatePostprocessor;

    /// <summary>
    /// Forwarded to each DCReasoner created in Compile.
    /// </summary>
    public bool Debug
    {
        get => _debug;
        set => _debug = value;
    }

    /// <summary>
    /// Set to true by LoadFromFolderAsync only after every input has loaded. The stream, file, CSV
    /// and Excel entry points throw InvalidOperationException while it is false; the
    /// CompileReturnFile methods, Compile and the format converters do not check it.
    /// </summary>
    public bool IsInitialized { get; set; } = false;


    /// <summary>
    /// Only stores the arguments; nothing is loaded here. A null languageResource leaves
    /// LanguageResource unset so that LoadFromFolderAsync fetches one.
    /// </summary>
    public DorisEngine(Classification classification, IOntology ont = null, 
        Action<DeathCertificateDoris> certificatePreprocessor = null, 
        Action<DeathCertificateDoris> certificatePostprocessor = null,
        ILanguageResource languageResource = null)
    {
        ClassificationType = classification;
        _ontology = ont;
        _certificatePreprocessor = certificatePreprocessor;
        _certificatePostprocessor = certificatePostprocessor;
        if (languageResource != null)
        {
            LanguageResource = languageResource;
        }
    }

    #region ----- Load -----

    /// <summary>
    /// Builds a versioned cache name, fetches the matching archive into the cache folder and then
    /// loads from it. ICD10 and SMoL get a prefix while ICD11 uses version unchanged: SMoL with the
    /// default gives SMoL_latest, a temp folder DORIS_v2.1_SMoL_latest and the archive
    /// DORIS_v2.1_SMoL_latest.zip.
    /// </summary>
    public async Task Load(string version="latest", string cacheFolder = null)
    {
        if (ClassificationType == Classification.ICD10)
            version = "ICD10_2019_" + version;
        else if (ClassificationType == Classification.SMoL)
            version = "SMoL_"+ version;
        
        // A caller-supplied cacheFolder replaces the temp location, but the archive name still
        // carries the prefixed version.
        if (cacheFolder == null)
            cacheFolder = Path.Combine(Path.GetTempPath(), "DORIS_"+DORIS_FILE_VERSION+"_" + version);
            
        // Both assignments are static and process-wide, so loading another engine redirects Utils
        // logging and ClassificationHandler's local path for every engine instance.
        Utils.Utils.Logger = cacheFolder;
        Directory.CreateDirectory(cacheFolder);
        
        ClassificationHandler.LocalPath = cacheFolder;
        string baseURL = "https://icd11files.blob.core.windows.net/doris/";
        string fileLocation = $"DORIS_{DORIS_FILE_VERSION}_{version}.zip";
        
        // LoadFromFolderAsync next reads MainSteps.json and the other inputs directly from
        // cacheFolder, so they must be there once this call returns.
        await HttpHelper.GetWebFileToLocalFolderAsync(baseURL, cacheFolder, fileLocation);

        await LoadFromFolderAsync(cacheFolder);
    }

    /// <summary>
    /// Reads every input from baseFolder in a fixed order and builds EngineSupport; any failure is
    /// printed and rethrown, which leaves IsInitialized and the previous EngineSupport as they
    /// were.
    /// </summary>
    public async Task LoadFromFolderAsync(string baseFolder)
    {
        
        // Only sets the log folder when Load has not already chosen the cache folder.
        if (Utils.Utils.Logger == null)
            Utils.Utils.Logger = Path.GetTempPath();
        
        List<string> missingSets = new();
        
        try
        {
            // Load ontology
            ClassificationHandler classification = GetClassificationObject(ClassificationType, _ontology);
            Console.WriteLine("Ontology loaded");

            // Load language resources
            if (LanguageResource == null)
            {
                LanguageResource = await Utils.Utils.LoadLanguageResource(baseFolder, TXT_LANG_RESOURCEFILE);
            }

            // A partial EngineSupport holding just the classification handler, language and
            // language resource; the set, sequence, add-code and age-related parsers receive it
            // before the full rule base exists.
            var partialEngine = new EngineSupport(classification, null, null, null, 
                null, null, null,
                null, Lang,
                LanguageResource);

            // Load the rule set -> Rule set define the sequence of steps to follow
            string content = await File.ReadAllTextAsync(Path.Combine(baseFolder, pathRuleSet));
            // The ordered steps the reasoner follows; LoggerHelper.WriteHeader also reads them
            // later through EngineSupport.RuleSet.
            StepInstructions[]? ruleSet = StepInstructions.FromJson(content);
            Console.WriteLine("Rule set loaded");

            // Load the mappings
            string contentCertificate = await File.ReadAllTextAsync(Path.Combine(baseFolder, pathMappings));
            // Keys and values are kept as strings and passed to the final EngineSupport as the
            // certificate mappings.
            Dictionary<string, string> certMappings = JsonConvert.DeserializeObject<Dictionary<string, string>>(contentCertificate);
            Console.WriteLine("Mappings for the Death Certificate loaded");
            
            // Load sets
            string content_sets = await File.ReadAllTextAsync(Path.Combine(baseFolder, classification.SetsInput));
            // ToDictionary throws on a repeated ValueSetId, which aborts the load. Rule.FromJson
            // below needs this id map, so sets have to load before sequences.
            Dictionary<int, Set> setsId = Set.FromJson(content_sets, partialEngine)
                .ToDictionary(k => k.ValueSetId, v => v);

            // Name lookup keeps the first set met for each name in setsId.Values order; later sets
            // sharing that name are reachable only by id.
            Dictionary<string, Set> sets = new Dictionary<string, Set>();
            foreach (Set set in setsId.Values.ToList())
            {
                if (!sets.ContainsKey(set.Name))
                {
                    sets[set.Name] = set;
                }
            }
            Console.WriteLine("Set based classification loaded");

            // Load the sequences
            string content_sequences = await File.ReadAllTextAsync(Path.Combine(baseFolder, classification.SequenceInput));
            Dictionary<RuleTypeEnum, List<Rule>> rules = Rule.FromJson(content_sequences, partialEngine, setsId, out missingSets);
            Console.WriteLine("Sequences based classification loaded");

            // Load the add codes
            string content_additionalCode = await File.ReadAllTextAsync(Path.Combine(baseFolder, classification.AddCodesInput));
            // Add codes are keyed by string and age-related data by concept, both parsed through
            // the partial engine.
            Dictionary<string, IConcept> additionalCodes = AddCode.FromJson(content_additionalCode, partialEngine);
            Console.WriteLine("Add codes based classification loaded");

            //Load the age related codes
            Dictionary<IConcept, AgeRelated> ageRelated = DorisRuleEngine.Models.AgeRelated.FromCsv(
                Path.Combine(baseFolder, classification.AgeRelatedInput),partialEngine);
            Console.WriteLine("Age related classification loaded\n");

            // Only here does the engine get its full EngineSupport, built from the same
            // classification handler and language resource as the partial one.
            EngineSupport = new EngineSupport(classification, ruleSet, 
                sets, setsId, rules, 
                additionalCodes, ageRelated,
                certMappings, Lang, 
                LanguageResource);
            EngineSupport.LanguageResource = partialEngine.LanguageResource;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            throw;
        }
        
        // Reached only when nothing in the try block threw.
        IsInitialized = true;
    }
    #endregion

    #region ----- File Simple -----

    /// <summary>
    /// Compiles every JSON object in the stream and returns them as one indented JSON array.
    /// Certificates are handled one at a time with fullyAutomatic false, and no statistics or
    /// Anacod3 records are kept. Disposing the StreamReader also disposes the caller's stream.
    /// </summary>
    public StringBuilder CompileFromFile(Stream cert)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
        }
        
        StringBuilder result = new StringBuilder();
        
        DeathCertificateStandard certificate;
        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;
        // result is returned from inside the using blocks; the writers are disposed, and so
        // flushed into the same builder, before the caller receives it.
        using (StreamReader sr = new StreamReader(cert))
        {
            using (JsonReader reader = new JsonTextReader(sr))
            {
                using (StringWriter sw = new StringWriter(result))
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    writer.WriteStartArray();
                    while (reader.Read())
                    {
                        // deserialize only when there's "{" character in the stream
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            // Deserialize consumes the whole object, nested objects included, so
                            // the loop next meets the token after it; a top-level array of objects
                            // or a single object both work.
                            certificate = serializer.Deserialize<DeathCertificateStandard>(reader);
                            // Starts the standard certificate from an empty computed result before
                            // compiling.
                            certificate.UCComputed = new DeathCertificate.Standard.UCComputed();
                            
                            Compile(certificate, false);

                            serializer.Serialize(writer, certificate);
                        }
                    }
                    writer.WriteEndArray();
                    
                    return result;
                }
            }
        }
    }
    
    /// <summary>
    /// Reads CSV rows, compiles each as it is read and returns the rows with computed DORIS values
    /// added, using the detected delimiter for both input and output.
    /// </summary>
    public StringBuilder CompileFromCSV(Stream cert)
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
        }
        
        StringBuilder result = new StringBuilder();
        
        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;

        DeathCertificateStandard certificate;
        // DetectDelimiter reads from the same stream that is read again below; it rewinds the
        // stream to its start, so the stream must be seekable.
        string sep = Utils.Utils.DetectDelimiter(new StreamReader(cert));
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = sep,
            MissingFieldFound = null
        };
        using (StreamReader sr = new StreamReader(cert))
        {
            using (var csvReader = new CsvHelper.CsvReader(sr, csvConfiguration))
            {
                using (StringWriter sw = new StringWriter(result))
                using (var csvWriter = new CsvHelper.CsvWriter(sw, csvConfiguration))
                {
                    // Read then ReadHeader must come first: HeaderRecord and GetCSVHeaders both
                    // depend on the header row.
                    csvReader.Read();
                    csvReader.ReadHeader();

                    // Header columns that match no DeathCertificateFlat property name, compared
                    // case-sensitively, are passed to WriteHeaderCSV; e.g. a column named Comment
                    // with no such property lands in missingRows.
                    List<string> missingRows = csvReader.HeaderRecord.Where(h =>
                        !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).ToList();
                    
                    DeathCertificateFlat.WriteHeaderCSV(csvWriter, missingRows);
                    csvWriter.NextRecord();
                    List<string> headersCSV = DeathCertificateFlat.GetCSVHeaders(csvReader);
                    while (csvReader.Read())
                    {
                        DeathCertificateFlat dcFlat = DeathCertificateFlat.FromCSV(csvReader, headersCSV);
                        // The flat row is converted to the standard form for compiling; the
                        // results are then written back into that same flat object, which is what
                        // gets written out.
                        certificate = DeathCertificateFlat.FromDeathCertificateFlat(dcFlat, EngineSupport);
                        
                        Compile(certificate, false);

                        dcFlat.UpdateComputedDorisValues(certificate);

                        DeathCertificateFlat.WriteRowCSV(csvWriter, dcFlat);
                        csvWriter.NextRecord();
                    }

                    return result;
                }
            }
        }
    }
    #endregion

    #region ----- File -----

    /// <summary>
    /// Compiles a JSON file of certificates into output_&lt;name&gt; beside it (or
    /// certificate_path_out), writes Anacod3 and optional logger CSVs into the input folder and
    /// prints statistics. Input is read in batches, and each batch is compiled in full before its
    /// certificates are serialized, so memory use is bounded by the batch size.
    /// </summary>
    public void CompileFromFile(string certificate_path, string certificate_path_out = null, bool fullyAutomatic = true,
        bool getRuleLogger = false, bool smallRuleLogger = true, bool activeRuleLogger = false, bool runInParallel = true, int runUntill = 0, bool generateAnacode3 = true, string lang = "en")
    {
        
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
        }
        
        Console.WriteLine("Start evaluating Death Certificates");
        Console.WriteLine("\n---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\n");

        int counter = 1;
        
        // Anacod3 is static: Init starts the table that AddRecord fills and ToCsv writes at the
        // end, so two runs at once in one process would share it.
        if (generateAnacode3)
            Anacod3.Init();

        // Counters printed at the end; the CSV and Excel paths use the same four keys.
        Dictionary<string, int> stats = new Dictionary<string, int>()
        {
            {"total_counter", 0},
            {"reject", 0},
            {"has_stated", 0},
            {"stem_stated=stem_computed", 0},
        };
        LoggerHelper loggerHelper = null;
        if (activeRuleLogger)
        {
            string path = Path.GetDirectoryName(certificate_path);
            loggerHelper = new LoggerHelper(EngineSupport.Classification);
            loggerHelper.InitWritter(path, "logger.csv", ",");
            loggerHelper.WriteHeader(EngineSupport.RuleSet);
        }

        // Batch control: newItteration stops the read loop when a batch is full, and
        // processingDone ends the outer loop once a read pass ends without filling a batch or
        // runUntill is passed.
        bool newItteration = false;
        bool processingDone = false;
        int thread_counter = 0;

        string path_out;
        if (certificate_path_out != null && certificate_path_out != "")
            path_out = certificate_path_out;
        else
            path_out = Path.Combine(Path.GetDirectoryName(certificate_path), "output_" + Path.GetFileName(certificate_path));

        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;

        // The output file is created or truncated before reading starts; the array opened below is
        // closed by WriteEndArray after the last batch.
        using (FileStream fs = File.Open(certificate_path, FileMode.Open))
        using (StreamReader sr = new StreamReader(fs))
        using (JsonReader reader = new JsonTextReader(sr))
        using (FileStream fw = File.Open(path_out, FileMode.Create))
        using (StreamWriter sw = new StreamWriter(fw))
        using (JsonTextWriter writer = new JsonTextWriter(sw))
        {
            writer.WriteStartArray();

            // Example with a batch size of 800 and 1,000 certificates: the first pass reads 800
            // and sets newItteration, the second reads 200, reaches the end without filling the
            // batch and sets processingDone. With exactly 800, the second pass reads nothing and
            // ends on an empty batch.
            while (!processingDone)
            {
                //for evaluating multiple certificates in parallel
                List<DeathCertificateStandard> jsonCertificates = new List<DeathCertificateStandard>();
                
                //GET THE CERTIFICATE
                while (!newItteration && reader.Read())
                {
                    // deserialize only when there's "{" character in the stream
                    if (reader.TokenType == JsonToken.StartObject)
                    {
                        try
                        {
                            jsonCertificates.Add(serializer.Deserialize<DeathCertificateStandard>(reader));
                        }
                        catch (Exception ex)
                        {
                            // Any deserialization failure ends the whole run with a plain
                            // Exception carrying the original message.
                            throw new Exception("File format error. " + ex.Message);
                        }
                        thread_counter++;
                        // thread_counter counts certificates in the current batch, not threads.
                        if (thread_counter >= maxCertThread * nrThreads)
                            newItteration = true;
                    }
                }

                if (!newItteration) //break if the entire file is evaluated
                    processingDone = true;

                newItteration = false;
                thread_counter = 0;

                // Parallel.ForEach only affects the compile step; writing and counting below walk
                // the list in read order, so output order matches input order either way.
                if (runInParallel)
                {
                    Parallel.ForEach(jsonCertificates, certificate =>
                    {
                        Compile(certificate, fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    });
                }
                else
                {
                    foreach (DeathCertificateStandard certificate in jsonCertificates)
                    {
                        Compile(certificate, fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    }
                }

                // Writing and counting happen after the batch is compiled, on this thread, so
                // stats, counter and Anacod3 are touched by one thread only.
                foreach (DeathCertificateStandard deathCertificate in jsonCertificates)
                {
                    counter++;
                    serializer.Serialize(writer, deathCertificate);

                    // The computed code is recorded only when present, non-empty and not rejected;
                    // every other certificate is recorded under the fixed code MH2Y with the same
                    // sex and computed age.
                    if (generateAnacode3)
                    {
                        if (deathCertificate.UCComputed !=null && deathCertificate.UCComputed.UC != null && deathCertificate.UCComputed.UC.Code != null &&
                            deathCertificate.UCComputed.UC.Code != "" && !deathCertificate.UCComputed.Reject.Value)
                        {
                            Anacod3.AddRecord(deathCertificate.UCComputed.UC.Code, deathCertificate.AdministrativeData.Sex, deathCertificate.AdministrativeData.GetComputedAge());
                        }
                        else
                            Anacod3.AddRecord("MH2Y", deathCertificate.AdministrativeData.Sex, deathCertificate.AdministrativeData.GetComputedAge());
                    }

                    stats["total_counter"] += 1;
                    // A certificate with no computed result counts as rejected.
                    if (deathCertificate.UCComputed == null || deathCertificate.UCComputed.Reject.Value)
                        stats["reject"] += 1;

                    // has_stated needs both a UCStated object and a stated concept in it.
                    if (deathCertificate.UCStated != null && deathCertificate.HasUCConceptStated())
                        stats["has_stated"] += 1;
                        
                    // Validate holds the stem-code comparison made at the end of Compile.
                    if (deathCertificate.UCComputed != null)
                        if (deathCertificate.UCComputed.Validate.Value)
                            stats["stem_stated=stem_computed"] += 1;

                    // counter starts at 1 and is raised before each write, so after n certificates
                    // it holds n + 1; this prints 10000 after 9,999 certificates, then every
                    // 10,000 after that.
                    if (counter % 10000 == 0)
                    {
                        Console.WriteLine(counter);
                    }

                    // counter exceeds runUntill once runUntill certificates have been written,
                    // e.g. runUntill 5 stops after the 5th; the rest of the current batch is still
                    // written, and no further batch is read.
                    if (runUntill != 0 && counter > runUntill)
                        processingDone = true;
                }
            }

            writer.WriteEndArray();
        }
        
        // Written next to the input as Anacod3_<input name without extension>.csv,
        // comma-separated.
        if (generateAnacode3)
            Anacod3.ToCsv(Path.Combine(Path.GetDirectoryName(certificate_path), "Anacod3_" + Path.GetFileNameWithoutExtension(certificate_path) + ".csv"), ",");

        // counter - 1 equals the number of certificates written.
        Console.WriteLine("Evaluation of the last Death Certificate nr. " + (counter - 1) + "\n");
        Console.WriteLine("Total number of certificate: " + stats["total_counter"]);
        Console.WriteLine("Number of certificates rejected: " + stats["reject"]);
        Console.WriteLine("Number of certificates with the underlying cause stated: " + stats["has_stated"]);
        Console.WriteLine("Number of certificates where the stem code is the same for stated and computed: " +
                          stats["stem_stated=stem_computed"]);
        // Float division: with no stated causes this prints NaN or Infinity rather than throwing.
        Console.WriteLine("Accuracy: " + (float) stats["stem_stated=stem_computed"] / (float) (stats["has_stated"]));

        if (activeRuleLogger)
            loggerHelper.StatisticsToCSV(EngineSupport);
    }
    #endregion

    #region ----- CSV -----

    /// <summary>
    /// Same batch flow as the JSON file method, but rows keep their flat CSV form, results are
    /// written back into each row, and output uses the input delimiter; fullyAutomatic defaults to
    /// false here and there is no runUntill limit.
    /// </summary>
    public void CompileFromCSV(string certificate_path, string certificate_path_out = null, string sep = null, 
        bool fullyAutomatic = false, bool getRuleLogger = false, bool smallRuleLogger = true, 
        bool activeRuleLogger = false, bool generateAnacode3 = true, bool runInParallel = true, string lang = "en")
    {
        
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
        }
        
        int counter = 1;

        Dictionary<string, int> stats = new Dictionary<string, int>()
        {
            {"total_counter", 0},
            {"reject", 0},
            {"has_stated", 0},
            {"stem_stated=stem_computed", 0},
        };

        // The file is opened once just to detect the delimiter and reopened below, so no seeking
        // is needed.
        if (sep == null)
        {
            using (StreamReader reader = File.OpenText(certificate_path))
            {
                sep = Utils.Utils.DetectDelimiter(reader);
            }
        }
        
        LoggerHelper loggerHelper = null;
        if (activeRuleLogger)
        {
            string path = Path.GetDirectoryName(certificate_path);
            loggerHelper = new LoggerHelper(EngineSupport.Classification);
            // The logger CSV uses the same delimiter as the input.
            loggerHelper.InitWritter(path, "logger.csv", sep);
            loggerHelper.WriteHeader(EngineSupport.RuleSet);
        }

        if (generateAnacode3)
            Anacod3.Init();

        bool newItteration = false;
        bool processingDone = false;
        int thread_counter = 0;

        string path_out;
        if (certificate_path_out != null && certificate_path_out != "")
            path_out = certificate_path_out;
        else
            path_out = Path.Combine(Path.GetDirectoryName(certificate_path),
                "output_" + Path.GetFileName(certificate_path));
        
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = sep,
            MissingFieldFound = null
        };
        // Reader and writer share one configuration, so the output keeps the input delimiter and
        // header handling.
        using (TextReader txtReader = File.OpenText(certificate_path))
        using (var csvReader = new CsvHelper.CsvReader(txtReader, csvConfiguration))
        using (StreamWriter txtWriter = new StreamWriter(path_out))
        using (var csvWriter = new CsvHelper.CsvWriter(txtWriter, csvConfiguration))
        {
            csvReader.Read();
            csvReader.ReadHeader();
            List<string> missingRows = csvReader.HeaderRecord.Where(h =>
                !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).ToList();
            
            List<string> headersCSV = DeathCertificateFlat.GetCSVHeaders(csvReader);
            DeathCertificateFlat.WriteHeaderCSV(csvWriter, missingRows);
            csvWriter.NextRecord();

            while (!processingDone)
            {
                //for evaluating multiple certificates in parallel
                // The dictionary is keyed by the Standard object, which keeps each compiled
                // certificate paired with the flat row it came from so the computed values can be
                // written back into that row. Each key is a new object, so rows never collide.
                Dictionary<DeathCertificateStandard, DeathCertificateFlat> flatCertificates =
                    new Dictionary<DeathCertificateStandard, DeathCertificateFlat>();


                //GET THE CERTIFICATE
                while (!newItteration && csvReader.Read())
                {
                    DeathCertificateFlat dcFlat = DeathCertificateFlat.FromCSV(csvReader, headersCSV);
                    flatCertificates[DeathCertificateFlat.FromDeathCertificateFlat(dcFlat, EngineSupport)] = dcFlat;
                    thread_counter++;
                    if (thread_counter >= maxCertThread * nrThreads)
                        newItteration = true;
                }

                if (!newItteration) //break if the entire file is evaluated
                    processingDone = true;

                newItteration = false;
                thread_counter = 0;

                if (runInParallel)
                {
                    // ToList takes a snapshot of the pairs so the parallel loop never enumerates
                    // the dictionary itself; the Standard objects are compiled in place.
                    Parallel.ForEach(flatCertificates.ToList(), certificate =>
                    {
                        Compile(certificate.Key, fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    });
                }
                else
                {
                    foreach (var dc in flatCertificates.ToList())
                    {
                        Compile(dc.Key, fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    }
                }

                foreach (var fc in flatCertificates)
                {
                    counter++;
                    DeathCertificateStandard deathCertificate = fc.Key;

                    // Both calls copy results from the compiled Standard into the flat row before
                    // it is written; rejected certificates are written too.
                    fc.Value.UpdateComputedDorisValues(fc.Key);
                    fc.Value.UpdateProcessedPart1andPart2(fc.Key);

                    DeathCertificateFlat.WriteRowCSV(csvWriter, fc.Value);
                    csvWriter.NextRecord();

                    if (generateAnacode3)
                    {
                        if (deathCertificate.UCComputed != null && deathCertificate.UCComputed.UC != null &&
                            deathCertificate.UCComputed.UC.Code != null &&
                            deathCertificate.UCComputed.UC.Code != "" && !deathCertificate.UCComputed.Reject.Value)
                        {
                            Anacod3.AddRecord(deathCertificate.UCComputed.UC.Code,
                                deathCertificate.AdministrativeData.Sex,
                                deathCertificate.AdministrativeData.GetComputedAge());
                        }
                        else
                            Anacod3.AddRecord("MH2Y", deathCertificate.AdministrativeData.Sex,
                                deathCertificate.AdministrativeData.GetComputedAge());
                    }

                    stats["total_counter"] += 1;
                    if (deathCertificate.UCComputed == null || deathCertificate.UCComputed.Reject.Value)
                        stats["reject"] += 1;

                    if (deathCertificate.UCStated != null && deathCertificate.HasUCConceptStated())
                        stats["has_stated"] += 1;

                    if (deathCertificate.UCComputed != null)
                        if (deathCertificate.UCComputed.Validate.Value)
                            stats["stem_stated=stem_computed"] += 1;
                    
                    if (counter % 10000 == 0)
                    {
                        Console.WriteLine(counter);
                    }
                }
            }
        }
        
        // Same naming as the JSON path; the delimiter stays a comma even when the input used
        // another separator.
        if (generateAnacode3)
            Anacod3.ToCsv(Path.Combine(Path.GetDirectoryName(certificate_path), "Anacod3_" +
                                                                                Path.GetFileNameWithoutExtension(
                                                                                    certificate_path) + ".csv"), ",");

        Console.WriteLine("Evaluation of the last Death Certificate nr. " + (counter - 1) + "\n");
        Console.WriteLine("Total number of certificate: " + stats["total_counter"]);
        Console.WriteLine("Number of certificates rejected: " + stats["reject"]);
        Console.WriteLine("Number of certificates with the underlying cause stated: " + stats["has_stated"]);
        Console.WriteLine("Number of certificates where the stem code is the same for stated and computed: " +
                          stats["stem_stated=stem_computed"]);
        Console.WriteLine("Accuracy: " + (float) stats["stem_stated=stem_computed"] / (float) (stats["has_stated"]));

        if (activeRuleLogger)
            loggerHelper.StatisticsToCSV(EngineSupport);
    }

    #endregion

    #region ----- EXCEL -----

    /// <summary>
    /// Converts the workbook to a temporary CSV, runs the CSV batch flow into a second temporary
    /// CSV, then reads that back and saves it as an xlsx at path_out. Logger output goes to the
    /// temp folder, Anacod3 output beside the workbook.
    /// </summary>
    public void CompileFromExcel(string certificate_path, string certificate_path_out = null, 
        bool fullyAutomatic = false, bool getRuleLogger = false, bool smallRuleLogger = true, 
        bool activeRuleLogger = false, bool generateAnacode3 = true, bool runInParallel = true, string lang = "en")
    {
        if (!IsInitialized)
        {
            throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
        }
        
        int counter = 1;
        // Clears leftovers matching this method's temp-file patterns; the GUID below keeps each
        // new name unique.
        Utils.Utils.DeleteFilesTemp("tmpcsv_*");
        Utils.Utils.DeleteFilesTemp("output_tmpcsv_*");
        
        string tmpfilePath = Path.Combine(Path.GetTempPath(), "tmpcsv_" + Guid.NewGuid().ToString() + ".csv");
        try
        {
            // A failed conversion is swallowed; if the temp CSV was not created, opening it below
            // throws instead.
            MiniExcel.ConvertXlsxToCsv(certificate_path, tmpfilePath);
        }
        catch { }
        
        // Computed rows go to output_tmpcsv_<guid>.csv beside the temp input, not yet to path_out.
        string tmpfilePathOut = Path.Combine(Path.GetDirectoryName(tmpfilePath), "output_" + Path.GetFileName(tmpfilePath));
        
        string path_out;
        if (certificate_path_out != null && certificate_path_out != "")
            path_out = certificate_path_out;
        else
            path_out = Path.Combine(Path.GetDirectoryName(certificate_path), "output_" + Path.GetFileName(certificate_path));

        // Any existing result is removed first so the final SaveAs writes a new workbook.
        if (File.Exists(path_out))
            File.Delete(path_out);
        
        Dictionary<string, int> stats = new Dictionary<string, int>()
        {
            {"total_counter", 0},
            {"reject", 0},
            {"has_stated", 0},
            {"stem_stated=stem_computed", 0},
        };
        
        LoggerHelper loggerHelper = null;
        if (activeRuleLogger)
        {
            // The logger folder is the temp folder holding tmpfilePath, not the workbook's folder.
            string path = Path.GetDirectoryName(tmpfilePath);
            loggerHelper = new LoggerHelper(EngineSupport.Classification);
            loggerHelper.InitWritter(path, "logger.csv", ",");
            loggerHelper.WriteHeader(EngineSupport.RuleSet);
        }

        if (generateAnacode3)
            Anacod3.Init();

        bool newItteration = false;
        bool processingDone = false;
        int thread_counter = 0;

        // A fixed comma is used for both temporary files rather than a detected delimiter.
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = ",",
            MissingFieldFound = null
        };
        using (TextReader txtReader = File.OpenText(tmpfilePath))
        using (var csvReader = new CsvHelper.CsvReader(txtReader, csvConfiguration))
        using (StreamWriter txtWriter = new StreamWriter(tmpfilePathOut))
        using (var csvWriter = new CsvHelper.CsvWriter(txtWriter, csvConfiguration))
        {
            csvReader.Read();
            csvReader.ReadHeader();
            List<string> missingRows = csvReader.HeaderRecord.Where(h =>
                !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).ToList();

            List<string> headersCSV = DeathCertificateFlat.GetCSVHeaders(csvReader);

            DeathCertificateFlat.WriteHeaderCSV(csvWriter, missingRows);
            csvWriter.NextRecord();

            while (!processingDone)
            {
                //for evaluating multiple certificates in parallel
                Dictionary<DeathCertificateStandard, DeathCertificateFlat> flatCertificates =
                    new Dictionary<DeathCertificateStandard, DeathCertificateFlat>();

                //GET THE CERTIFICATE
                while (!newItteration && csvReader.Read())
                {
                    DeathCertificateFlat dcFlat = DeathCertificateFlat.FromCSV(csvReader, headersCSV);
                    flatCertificates[DeathCertificateFlat.FromDeathCertificateFlat(dcFlat, EngineSupport)] = dcFlat;
                    thread_counter++;
                    if (thread_counter >= maxCertThread * nrThreads)
                        newItteration = true;
                }

                if (!newItteration) //break if the entire file is evaluated
                    processingDone = true;

                newItteration = false;
                thread_counter = 0;

                if (runInParallel)
                {
                    // Only the keys are snapshotted here; the flat rows are matched back through
                    // the dictionary when writing, as in CompileFromCSV.
                    Parallel.ForEach(flatCertificates.Keys.ToList(), certificate =>
                    {
                        Compile(certificate,fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    });
                }
                else
                {
                    foreach (DeathCertificateStandard dc in flatCertificates.Keys.ToList())
                    {
                        Compile(dc,fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
                    }
                }

                foreach (var fc in flatCertificates)
                {
                    counter++;
                    DeathCertificateStandard deathCertificate = fc.Key;
                    fc.Value.UpdateComputedDorisValues(fc.Key);
                    fc.Value.UpdateProcessedPart1andPart2(fc.Key);

                    DeathCertificateFlat.WriteRowCSV(csvWriter, fc.Value);
                    csvWriter.NextRecord();

                    if (generateAnacode3)
                    {
                        if (deathCertificate.UCComputed != null && deathCertificate.UCComputed.UC != null &&
                            deathCertificate.UCComputed.UC.Code != null &&
                            deathCertificate.UCComputed.UC.Code != "" && !deathCertificate.UCComputed.Reject.Value)
                        {
                            Anacod3.AddRecord(deathCertificate.UCComputed.UC.Code,
                                deathCertificate.AdministrativeData.Sex,
                                deathCertificate.AdministrativeData.GetComputedAge());
                        }
                        else
                            Anacod3.AddRecord("MH2Y", deathCertificate.AdministrativeData.Sex,
                                deathCertificate.AdministrativeData.GetComputedAge());
                    }

                    stats["total_counter"] += 1;
                    if (deathCertificate.UCComputed == null || deathCertificate.UCComputed.Reject.Value)
                        stats["reject"] += 1;

                    if (deathCertificate.UCStated != null && deathCertificate.HasUCConceptStated())
                        stats["has_stated"] += 1;

                    if (deathCertificate.UCComputed != null)
                        if (deathCertificate.UCComputed.Validate.Value)
                            stats["stem_stated=stem_computed"] += 1;

                    if (counter % 10000 == 0)
                    {
                        Console.WriteLine(counter);
                    }
                }
            }
        }
        
        // Second pass: the computed CSV is read back into flat objects, and rows that fail to
        // parse are silently left out of the workbook.
        using (TextReader txtReader = File.OpenText(tmpfilePathOut))
        using (var csvReader = new CsvHelper.CsvReader(txtReader, csvConfiguration))
        {
            csvReader.Read();
            csvReader.ReadHeader();
            List<string> headersCSV = DeathCertificateFlat.GetCSVHeaders(csvReader);

            List<DeathCertificateFlat> flatCertificates = new List<DeathCertificateFlat>();
            while (csvReader.Read())
            {
                try
                {
                    flatCertificates.Add(DeathCertificateFlat.FromCSV(csvReader, headersCSV));
                }
                catch
                {
                }
            }
            
            // GetAllFields supplies each row's columns to MiniExcel; the temp files stay until the
            // next call clears them.
            MiniExcel.SaveAs(path_out, flatCertificates.Select(c => c.GetAllFields()));
        }

        if (generateAnacode3)
            Anacod3.ToCsv(Path.Combine(Path.GetDirectoryName(certificate_path), "Anacod3_" +
                                                                                Path.GetFileNameWithoutExtension(
                                                                                    certificate_path) + ".csv"), ",");

        Console.WriteLine("Evaluation of the last Death Certificate nr. " + (counter - 1) + "\n");
        Console.WriteLine("Total number of certificate: " + stats["total_counter"]);
        Console.WriteLine("Number of certificates rejected: " + stats["reject"]);
        Console.WriteLine("Number of certificates with the underlying cause stated: " + stats["has_stated"]);
        Console.WriteLine("Number of certificates where the stem code is the same for stated and computed: " +
                          stats["stem_stated=stem_computed"]);
        Console.WriteLine("Accuracy: " + (float) stats["stem_stated=stem_computed"] / (float) (stats["has_stated"]));

        if (activeRuleLogger)
            loggerHelper.StatisticsToCSV(EngineSupport);
    }
    #endregion

    /// <summary>
    /// Converts a JSON certificate file to CSV without compiling; the header comes from
    /// WriteHeader&lt;DeathCertificateFlat&gt;, so columns follow that class's members rather than
    /// WriteHeaderCSV.
    /// </summary>
    public void FromJsonToCsv(string pathIn, string pathOut, string sep = ",")
    {
        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;
        
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = sep,
            MissingFieldFound = null
        };
        
        using (FileStream fs = File.Open(pathIn, FileMode.Open))
        using (StreamReader sr = new StreamReader(fs))
        using (JsonReader reader = new JsonTextReader(sr))
        using (StreamWriter sw = new StreamWriter(pathOut))
        using (var csvWriter = new CsvHelper.CsvWriter(sw, csvConfiguration))
        {
            csvWriter.WriteHeader<DeathCertificateFlat>();
            csvWriter.NextRecord();
            
            // Objects anywhere in the token stream are converted one by one; disposing the CSV
            // writer flushes the output.
            while (reader.Read())
            {
                // deserialize only when there's "{" character in the stream
                if (reader.TokenType == JsonToken.StartObject)
                {
                    DeathCertificateStandard cert = serializer.Deserialize<DeathCertificateStandard>(reader);
                    csvWriter.WriteRecord(DeathCertificateFlat.ToDeathCertificateFlat(cert));
                    csvWriter.NextRecord();
                }
            }
        }
    }

    /// <summary>
    /// Static conversion from CSV to a JSON array without compiling and without a loaded engine.
    /// Only a language resource is loaded from baseFolder, and the EngineSupport built from it has
    /// a null classification and no rules.
    /// </summary>
    public static async Task FromCsvToJsonAsync(string pathIn, string pathOut, string baseFolder, string sep = null)
    {
        ILanguageResource langRes = await Utils.Utils.LoadLanguageResource(baseFolder, TXT_LANG_RESOURCEFILE);
        
        EngineSupport engine = new EngineSupport(null, null, null, null, null, null, null, null, Language.EN, langRes);
        
        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;
        
        if (sep == null)
        {
            using (StreamReader reader = File.OpenText(pathIn))
            {
                sep = Utils.Utils.DetectDelimiter(reader);
            }
        }
        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = sep,
            MissingFieldFound = null
        };
        
        using (TextReader txtReader = File.OpenText(pathIn))
        using (var csvReader = new CsvHelper.CsvReader(txtReader, csvConfiguration))
        using (FileStream fw = File.Open(pathOut, FileMode.Create))
        using (StreamWriter sw = new StreamWriter(fw))
        using (JsonTextWriter writer = new JsonTextWriter(sw))
        {
            writer.WriteStartArray();
            csvReader.Read();
            csvReader.ReadHeader();
            List<string> headersCSV = DeathCertificateFlat.GetCSVHeaders(csvReader);
            while (csvReader.Read())
            {
                // Each row is converted and serialized at once, so only one certificate is held at
                // a time.
                DeathCertificateStandard cert = DeathCertificateFlat.FromDeathCertificateFlat(DeathCertificateFlat.FromCSV(csvReader, headersCSV), engine);
                
                serializer.Serialize(writer, cert);
            }
            writer.WriteEndArray();
        }
    }

    #region ----- Return Budle -----

    /// <summary>
    /// Compiles the list in order and returns it as one indented JSON array; there is no
    /// IsInitialized check, batching, statistics or Anacod3 here. A null lang keeps the engine's
    /// current language.
    /// </summary>
    public StringBuilder CompileReturnFileJson(List<DeathCertificateStandard> certificates, bool fullyAutomatic = true, string lang = null)
    {
        StringBuilder result = new StringBuilder();
        
        Console.WriteLine("Start evaluating Death Certificates");
        Console.WriteLine("\n---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\n");
        JsonSerializer serializer = new JsonSerializer();
        serializer.Formatting = Formatting.Indented;
        
        using (StringWriter sw = new StringWriter(result))
        using (JsonTextWriter writer = new JsonTextWriter(sw))
        {
            writer.WriteStartArray();

            foreach (DeathCertificateStandard certificate in certificates)
            {
                Compile(certificate, fullyAutomatic, false, true, lang);
                serializer.Serialize(writer, certificate);
            }
            writer.WriteEndArray();
            
            return result;
        }
    }

    /// <summary>
    /// CSV counterpart of the JSON bundle, with a comma delimiter and no extra columns in the
    /// header.
    /// </summary>
    public StringBuilder CompileReturnFileCsv(List<DeathCertificateStandard> certificates, bool fullyAutomatic = true, string lang = null)
    {
        StringBuilder result = new StringBuilder();
        
        Console.WriteLine("Start evaluating Death Certificates");
        Console.WriteLine("\n---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\n");

        var csvConfiguration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            HasHeaderRecord = true,
            Delimiter = ",",
            MissingFieldFound = null
        };
        
        // As in the stream methods, the CSV writer is flushed into result when disposed, before
        // the caller gets the builder.
        using (StringWriter sw = new StringWriter(result))
        using (var csvWriter = new CsvHelper.CsvWriter(sw, csvConfiguration))
        {
            DeathCertificateFlat.WriteHeaderCSV(csvWriter, new List<string>());
            csvWriter.NextRecord();

            foreach (DeathCertificateStandard certificate in certificates)
            {
                // The flat row is taken before compiling, from the certificate as received, and
                // the two Update calls after Compile add the results.
                DeathCertificateFlat dcFlat = DeathCertificateFlat.ToDeathCertificateFlat(certificate);
                
                Compile(certificate, fullyAutomatic, false, true, lang);
                
                dcFlat.UpdateComputedDorisValues(certificate);
                dcFlat.UpdateProcessedPart1andPart2(certificate);

                DeathCertificateFlat.WriteRowCSV(csvWriter, dcFlat);
                csvWriter.NextRecord();
            }
            
            return result;
        }
    }

    /// <summary>
    /// Compiles every certificate, flattens each with its results, then writes an xlsx into memory
    /// and returns its bytes. The Select runs Compile during ToList, one certificate at a time.
    /// </summary>
    public async Task<byte[]> CompileReturnFileXlsx(List<DeathCertificateStandard> certificates, bool fullyAutomatic = true, string lang = null)
    {
        // Process certificates.
        var flatCertificates = certificates.Select(c => {
            Compile(c, fullyAutomatic, false, true, lang);
            
            var dcFlat = DeathCertificateFlat.ToDeathCertificateFlat(c);
            
            dcFlat.UpdateComputedDorisValues(c);
            dcFlat.UpdateProcessedPart1andPart2(c);

            return dcFlat;
        }).ToList();

        // Write Excel to stream.
        using var stream = new MemoryStream();
        await stream.SaveAsAsync(flatCertificates.Select(c => c.GetAllFields()));
        
        // Send Excel as bytes.
        return stream.ToArray();
    }
    #endregion

    #region ----- Compilers -----

    /// <summary>
    /// Wraps the standard certificate in a DeathCertificateDoris, compiles it and copies the output
    /// back, so callers see results on the object they passed in. By default the wrapper gets a
    /// fresh UCComputed before compiling; with includeCompute true whatever the wrapper's
    /// constructor set is kept.
    /// </summary>
    public void Compile(DeathCertificateStandard standard, bool fullyAutomatic = true, bool getRuleLogger = false, bool smallRuleLogger = true, string lang = null, bool includeCompute = false)
    {
        DeathCertificateDoris certificate = new DeathCertificateDoris(standard);

        if (!includeCompute)
            certificate.UCComputed = new DeathCertificate.Doris.UCComputed();

        Compile(certificate, fullyAutomatic, getRuleLogger, smallRuleLogger, lang);
        
        standard.CopyOutput(certificate);
    }

    /// <summary>
    /// Runs the whole pipeline for one certificate. Exceptions inside the try become Errors text
    /// plus Reject instead of escaping. The steps after the try run in order: error cleanup, report
    /// reduction, rule-logger attach, timestamp, ICD11 text fill, UCComplete, validation, code
    /// formatting, postprocessor.
    /// </summary>
    public void Compile(DeathCertificateDoris certificate, bool fullyAutomatic = true, bool getRuleLogger = false, bool smallRuleLogger = true, string lang = null)
    {
        if (lang != null)
        {
            // EngineSupport is shared by all certificates, including those compiled in parallel,
            // so this changes the language for later compiles too.
            EngineSupport.Language = Language.GetLanguage(lang);
        }
        
        List<RuleLogger> ruleLogger = null;
        
        try
        {
            if (_certificatePreprocessor != null)
                _certificatePreprocessor(certificate);

            // Build comes before ResetPotentialUCOD and the reasoner, which work on the built
            // certificate.
            certificate.Build(EngineSupport, fullyAutomatic);
            certificate.ResetPotentialUCOD();

            // A new reasoner per certificate; it receives the debug flag, and its rule log is read
            // through GetLogger.
            DCReasoner dcReasoner = new DCReasoner(EngineSupport, certificate, fullyAutomatic, _debug);
            dcReasoner.ExecuteReasoner();
            
            // Report joins the short and full reports with a blank line and a Full report heading
            // between them.
            certificate.UCComputed.Report = certificate.UCComputed.ReportShort + "\n\nFull report:\n" + certificate.UCComputed.ReportFull;

            // The reasoner's markdown entries are merged, then serialized back one per line for
            // ReportTabular and turned into the RuleFlow and RuleProgression structures, with
            // EngineSupport.GetText applied to their text.
            List<MarkdownReport> oldReports = MarkdownReport.DeserializeList(certificate.UCComputed.ReportMarkdown);
            
            MermaidStructureHandler handler = new MermaidStructureHandler(new MermaidStructureGeneratorFactory());
            
            List<MarkdownReport>? reports = MarkdownReport.MergeReports(oldReports);
            
            certificate.ExtraFields["ReportTabular"] = string.Join('\n',reports.Select(r => r.Serialize()));
            certificate.ExtraFields["ReportRuleFlow"] = handler.GenerateStructure("RuleFlow", reports,
                text => EngineSupport.GetText(text));
            certificate.ExtraFields["ReportRuleProgression"] = handler.GenerateStructure("RuleProgression", reports,
                text => EngineSupport.GetText(text));
            
            // RuleId holds ids one per line; e.g. two lines A and B with a trailing newline are
            // trimmed and joined into A,B. An empty string is stored when there is no RuleId.
            certificate.ExtraFields["DRS-IssueIds"] = certificate.UCComputed?.RuleId == null ? "" : string.Join(",", certificate.UCComputed.RuleId.Trim().Split('\n'));
            // The rule log is kept only on success; after an exception it stays null and no rule
            // logger is attached.
            ruleLogger = dcReasoner.GetLogger();
        }
        catch (DorisExpertActionException ex)
        {
            // Expert-action exceptions keep their own message, appended to any earlier errors, and
            // replace ReportTabular with a single entry carrying it.
            certificate.UCComputed.Errors = Extension.AddNextLine(certificate.UCComputed.Errors, ex.Message);
            certificate.UCComputed.Reject = true;
            try
            {
                MarkdownReport report = new MarkdownReport("MCC", true, "", "", null, null, null, 2, ex.Message);
                certificate.ExtraFields["ReportTabular"] = report.Serialize();
            }
            catch
            {
                //ignored
            }
        }
        catch
        {
            // Any other exception replaces Errors with the localized RE_E_ComputationalError text
            // and also appends its report entry to ReportMarkdown.
            certificate.UCComputed.Errors = EngineSupport.GetText("RE_E_ComputationalError");
            certificate.UCComputed.Reject = true;
            try
            {
                MarkdownReport report = new MarkdownReport("MCC", true, "", "", null, null, null, 2, EngineSupport.GetText("RE_E_ComputationalError"));
                certificate.UCComputed.ReportMarkdown = Extension.AddNextLine(certificate.UCComputed.ReportMarkdown, report.Serialize());
                
                certificate.ExtraFields["ReportTabular"] = report.Serialize();
            }
            catch
            {
                //ignored
            }
        }

        // Whenever Errors is non-empty, whatever set it, the result is turned into a reject:
        // report, warnings and both UC fields are emptied, ReportTabular loses its entries with
        // CodeMessage 2, and the two flow structures are rebuilt from what remains.
        if (certificate.UCComputed != null && certificate.UCComputed.Errors != null && certificate.UCComputed.Errors != "")
        {
            certificate.UCComputed.Report = "";
            certificate.UCComputed.Warnings = "";
            certificate.UCComputed.UC = null;
            certificate.UCComputed.UCComplete = null;

            // Read as dynamic, so the DeserializeList overload is chosen at run time from the
            // stored value's type.
            dynamic dynReports = certificate.ExtraFields["ReportTabular"];
            List<MarkdownReport>? reports = MarkdownReport.DeserializeList(dynReports);
            reports = reports.Where(r => r.CodeMessage != 2).ToList();
            certificate.ExtraFields["ReportTabular"] = string.Join('\n',reports.Select(r => r.Serialize()));
            
            certificate.UCComputed.Reject = true;
            
            MermaidStructureHandler handler = new MermaidStructureHandler(new MermaidStructureGeneratorFactory());
            certificate.ExtraFields["ReportRuleFlow"] = handler.GenerateStructure("RuleFlow", reports,
                text => EngineSupport.GetText(text));
            certificate.ExtraFields["ReportRuleProgression"] = handler.GenerateStructure("RuleProgression", reports,
                text => EngineSupport.GetText(text));
        }

        // ReduceNotUsed runs before the rule logger is attached below.
        if (certificate.UCComputed != null)
            certificate.UCComputed.ReduceNotUsed();

        // smallRuleLogger keeps only satisfied rules; otherwise the full log is attached.
        if (getRuleLogger && ruleLogger != null && ruleLogger.Count > 0)
        {
            if (smallRuleLogger)
            {
                certificate.UCComputed.RuleLogger = ruleLogger.Where(x => x.Satisfied).ToList();
            }
            else
            {
                certificate.UCComputed.RuleLogger = ruleLogger;
            }
        }

        if (certificate.UCComputed != null)
        {
            // UTC time formatted to whole seconds with no zone suffix.
            certificate.UCComputed.Timestamp = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
        }

        // For ICD11 only, an empty UC text is filled with the concept's preferred term in the
        // engine's current language.
        if (certificate.UCComputed.UC != null && certificate.UCComputed.UC.Text == "" && certificate.UCComputed.UC.Concept != null
            && EngineSupport.Classification.GetClassification == Classification.ICD11)
        {
            certificate.UCComputed.UC.Text = ((ILinearizationConcept)certificate.UCComputed.UC.Concept).GetPreferredTerm(EngineSupport.Language);
        }
        
        // UCComplete is rebuilt after the text fill, so it sees the preferred term.
        certificate.UCComputed.UpdateUCComplete(EngineSupport);
        // Clears any rule log already on the certificate when logging was not requested.
        if (!getRuleLogger && certificate.UCComputed != null && certificate.UCComputed.RuleLogger != null)
            certificate.UCComputed.RuleLogger.Clear();
        
        // Validate is false for rejects and for certificates with no stated cause; otherwise it
        // compares the stem codes of the computed and stated cause.
        if (certificate.UCComputed.Reject || certificate.UCStated == null || certificate.UCStated.IsEmpty())
        {
            certificate.UCComputed.Validate = false;
        }
        else
        {
            certificate.UCComputed.Validate = certificate.UCComputed.UC.GetRelevantStemCode() == certificate.UCStated.GetRelevantStemCode();
        }
        
        if (certificate.UCComputed != null && certificate.UCComputed.UC != null && certificate.UCComputed.UC.Code != null)
        {
            // Formatting happens after validation, so the comparison above uses the code as the
            // reasoner left it.
            certificate.UCComputed.UC.Code = EngineSupport.Classification.GetFormatedCode(certificate.UCComputed.UC.Code);
        }
        
        // Runs for rejected certificates too, after every other change.
        if (_certificatePostprocessor != null)
            _certificatePostprocessor(certificate);
    }
    #endregion

    #region ----- Verificator -----

    /// <summary>
    /// Maps the classification to its handler, casting ont to the type that handler takes; a
    /// mismatched ontology throws InvalidCastException, SMoL ignores ont, and ICD11 also receives
    /// the engine's language code.
    /// </summary>
    public ClassificationHandler GetClassificationObject(Classification classification, IOntology ont = null)
    {
        switch (classification)
        {
            case Classification.ICD10:
                return new ICD10Handler((OCT.ClaML.ICD10.ICD10Classification)ont);
            case Classification.ICD11:
                return new ICD11Handler((ILinearizableOntology) ont, Lang.LanguageCode);
            case Classification.SMoL:
                return new SMoLHandler();
            default:
                // Any other enum value stops the load with a plain Exception.
                throw new Exception("Revision not set correctly!");
        }
    }
    #endregion
}
