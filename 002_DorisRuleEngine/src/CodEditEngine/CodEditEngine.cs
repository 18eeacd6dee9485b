/*
 * Loads value sets, rules, age-related data and field mappings into one shared EngineSupport, and
 * then checks death certificates against them. Load downloads a rule archive into a cache folder
 * and then calls LoadFromFolderAsync. LoadFromFolderAsync builds EngineSupport and sets
 * IsInitialized, which every check method needs first. LoadAdditional and its helpers merge more
 * sets and rules into that EngineSupport. File checks read certificates in batches, run Compile on
 * each one, possibly in parallel, and stream the results to an output file. Compile writes its
 * reports into the certificate's ExtraFields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using OCT.Base;
using DorisRuleEngine.Engine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Models;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions;
using Newtonsoft.Json;
using SelvaTra.Utils;
using Set = DorisRuleEngine.Sets.Set;

namespace DorisRuleEngine.CodEditEngine
{
    /// <summary>
    /// <c>CodEditEngine</c> contains all methods to load and evaluate Death Certificates.
    /// 
    /// Firstly, we need to load the value sets, the rules and the mappings with <see cref="Load"/> or <see cref="LoadFromFolderAsync"/>.
    /// Additional rules and value sets can be added with <see cref="LoadAdditional"/>.
    ///
    /// Now we can evaluate the Death Certificates of a file with <see cref="LoadAndCheckFromFileAsync"/>,
    /// or a single <see cref="DeathCertificateStandard" /> with <see cref="Compile"/>.
    ///
    /// The reports of the failed checks are stored in the extra fields of each certificate.
    /// </summary>
    public partial class CodEditEngine
    {
        /// <summary>
        /// Passed to the ICD11Handler when loading, where it is cast to ILinearizableOntology, so
        /// it must implement that interface.
        /// </summary>
        private IOntology _ontology;
        public EngineSupport EngineSupport { get; set; }
        public ILanguageResource LanguageResource { get; set; }
        public bool IsInitialized { get; set; } = false;
       public Language Lang { get; set; } = Language.EN;// default language
        /// <summary>
        /// File name of the JSON mappings dictionary, resolved against the base folder in
        /// LoadFromFolderAsync; the DorisEngine constructor can replace it.
        /// </summary>
        public readonly string pathMappings = "OtherConditionMappings.json";
        private readonly int nrThreads = Environment.ProcessorCount;
        private readonly int maxCertThread = 100;

        #region Constructors

        /// <summary>
        /// Only the ontology and a non-null language resource are kept; with no resource given,
        /// LoadFromFolderAsync later reads it from the base folder.
        /// </summary>
        public  CodEditEngine(Classification classification, IOntology? ont = null , Action<DeathCertificateDoris> certificatePreprocessor = null, Action<DeathCertificateDoris> certificatePostprocessor = null, ILanguageResource languageResource =null)
        {
            _ontology = ont;
            if (languageResource is not null)
            {
                LanguageResource = languageResource;
            }
        }
        
         /// <summary>
         /// Copies language, ontology and mappings path from an existing DorisEngine. Its
         /// EngineSupport is reused only when that engine is already initialized; otherwise Load or
         /// LoadFromFolderAsync must still be called before any check.
         /// </summary>
         public CodEditEngine(DorisEngine dorisEngine)
        {
            LanguageResource = dorisEngine.LanguageResource;
            _ontology  = dorisEngine.Ontology;
            Lang = dorisEngine.Lang;
            pathMappings = dorisEngine.GetPathMappings();
            if (dorisEngine.IsInitialized)
            {
                EngineSupport = dorisEngine.EngineSupport;
                IsInitialized = true;
            }
        }
        #endregion
        
        /// <summary>
        /// With no cache folder, a temp subfolder named from the file version and the requested
        /// version is used, for example DORIS_&lt;fileversion&gt;_latest. Utils.Logger and
        /// ClassificationHandler.LocalPath both point at that folder before the archive for the
        /// version is fetched into it and loaded.
        /// </summary>
        public async Task Load(string version = "latest", string? cacheFolder = null)
        {
            cacheFolder = cacheFolder ?? Path.Combine(Path.GetTempPath(), "DORIS_" + DorisEngine.DORIS_FILE_VERSION + "_" + version);
            DorisRuleEngine.Utils.Utils.Logger = cacheFolder;
            Directory.CreateDirectory(cacheFolder);

            ClassificationHandler.LocalPath = cacheFolder;
            var baseUrl = "https://rulefiles.example/doris/";
            await UtilityClasses.HttpHelper.GetWebFileToLocalFolderAsync(baseUrl,cacheFolder, $"DORIS_{DorisEngine.DORIS_FILE_VERSION}_{version}.zip");

                // Loading runs only after the download call has completed, so the folder holds the
                // fetched files when it is read.
                await LoadFromFolderAsync(cacheFolder);
              
                  IsInitialized = true;
        }
        
        /// <summary>
        /// Builds EngineSupport in two stages. The first is a partial engine holding only the
        /// classification handler and language, which is enough to parse sets, rules and age data.
        /// The second is the full engine built from those results. Any exception is printed and
        /// rethrown, so IsInitialized stays unchanged when loading fails.
        /// </summary>
        public async Task LoadFromFolderAsync(string baseFolder)
        {   
            // Falls back to the temp path when Load was not used to set a logger folder.
            if (DorisRuleEngine.Utils.Utils.Logger == null)
            {
                DorisRuleEngine.Utils.Utils.Logger = Path.GetTempPath();
            }
            List<string> errors = new List<string>();

            try
            {
                ClassificationHandler classification = new ICD11Handler((OCT.LinearizationsNS.ILinearizableOntology)_ontology, Lang.LanguageCode);
                Console.WriteLine("Ontology loaded");
                // A resource supplied through a constructor takes precedence over the one in the
                // folder.
                if (LanguageResource == null)
                {
                    LanguageResource = await DorisRuleEngine.Utils.Utils.LoadLanguageResource(baseFolder, DorisEngine.TXT_LANG_RESOURCEFILE);
                }
                // Only the classification handler and language settings are filled; the null slots
                // are the sets, rules and mappings that are still being parsed.
                EngineSupport partialEngine = new EngineSupport(classification, null, null, null, null, null, null, null, lang:Lang, languageResource:LanguageResource);
               
                var pathMappingsContent = await File.ReadAllTextAsync(Path.Combine(baseFolder, pathMappings));
                Dictionary<string, string> certMappings = JsonConvert.DeserializeObject<Dictionary<string, string>>(pathMappingsContent);
                Console.WriteLine("Mappings for the Death Certificate loaded");
                var pathValueSetsContent = await File.ReadAllTextAsync(Path.Combine(baseFolder, classification.SetsInput));
                // Keyed by ValueSetId. ToDictionary throws if two sets share an id, which aborts
                // the whole load.
                var setsId = Set.FromJson(pathValueSetsContent,partialEngine).ToDictionary(k => k.ValueSetId, v => v);
                var valueSets = new Dictionary<string, Set>();

                // Builds the name-keyed view. When two sets share a name the first one enumerated
                // wins, e.g. ids 4 and 9 both named "X" leave only one of them under "X".
                foreach (var set in setsId.Values.ToList())
                {
                    if (!valueSets.ContainsKey(set.Name))
                    {
                        valueSets[set.Name] = set;
                    }
                }
                Console.WriteLine($"Mortality Value Sets Loaded\n");

                var rulesContent = await File.ReadAllTextAsync(Path.Combine(baseFolder, classification.SequenceInput));
                // Rules are given the id-keyed sets so their set references can be resolved while
                // parsing.
                Dictionary<RuleTypeEnum, List<Rule>> rules = Rule.FromJson(rulesContent, partialEngine, setsId, out errors);
                Console.WriteLine($"Mortality Rules Loaded\n");

                Dictionary<IConcept, AgeRelated> ageRelateds = AgeRelated.FromCsv(Path.Combine(baseFolder, classification.AgeRelatedInput),partialEngine);

                Console.WriteLine($"Age Vaue Set Loaded\n");
                
                // The full engine receives both set views, the rules grouped by rule type, the age
                // data and the certificate mappings.
                EngineSupport = new EngineSupport(classification, null, valueSets, setsId, rules, null, ageRelateds, certMappings, Lang, LanguageResource);
                EngineSupport.LanguageResource = partialEngine.LanguageResource;
                IsInitialized = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }


        /// <summary>
        /// Value sets are merged before rules, so rules in the additional file can refer to sets
        /// added in the same call. An empty path skips that step.
        /// </summary>
        public async Task LoadAdditional(string pathToAdditionalRules = "", string pathToAdditionalValueSets = "")
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("DorisEngine not initialized. Please call Load() method first.");
            }
            if (!string.IsNullOrEmpty(pathToAdditionalValueSets))
            {
                await LoadAdditionalValueSets(pathToAdditionalValueSets);
                Console.WriteLine($"Additional VlueSets Loaded\n");
            }
            if (!string.IsNullOrEmpty(pathToAdditionalRules))
            {
                await LoadAdditionalMortalityRules(pathToAdditionalRules);
                Console.WriteLine($"Additional Mortality Rules Loaded\n");
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Merges sets from a CSV, xlsx or JSON file into both the id-keyed and name-keyed
        /// dictionaries of the loaded EngineSupport. Existing entries are replaced. The extension
        /// check ignores case, so ".CSV" is accepted.
        /// </summary>
        public async Task LoadAdditionalValueSets(string pathToAdditionalValueSets = "")
        {
            if (EngineSupport == null || EngineSupport.SetsId == null || EngineSupport.Sets == null)
            {
                throw new InvalidOperationException("DorisEngine not initialized. Please call Load() method first.");
            }
            // An empty path is a no-op, but a null path is not caught by this test.
            if (pathToAdditionalValueSets == "")
            {
                return;
            }
            Dictionary<int, Set> setsId;
            if (Path.GetExtension(pathToAdditionalValueSets).ToLower() == ".csv" || Path.GetExtension(pathToAdditionalValueSets).ToLower() == ".xlsx")
            {
                var sets = CsvConverter.GetValueSetsFromFile(pathToAdditionalValueSets);
                // CSV and Excel sets are processed against the already loaded id map, so they can
                // reference existing sets.
                Set.ProcessSets(sets, EngineSupport, EngineSupport.SetsId);
                setsId = sets.ToDictionary(k => k.ValueSetId, v => v);
            }
            else if (Path.GetExtension(pathToAdditionalValueSets).ToLower() == ".json")
            {
                var pathValueSetsContent = await File.ReadAllTextAsync(pathToAdditionalValueSets);
                setsId = Set.FromJson(pathValueSetsContent, EngineSupport).ToDictionary(k => k.ValueSetId, v => v);
            }
            else
            {
                throw new Exception("Unsupported file format for Value Sets. Only CSV, xlsx and json files are supported.");
            }
            var valueSets = new Dictionary<string, Set>();

            // Within the new file, duplicate names keep the first set, as in LoadFromFolderAsync.
            foreach (var set in setsId.Values.ToList())
            {
                if (!valueSets.ContainsKey(set.Name))
                {
                    valueSets[set.Name] = set;
                }
            }

            foreach (var set in setsId)
            {
                // An id that already exists is replaced. Every loaded rule whose Left or Right
                // points to that id is redirected to the new set object, so rules parsed earlier
                // do not keep using the old one.
                if (EngineSupport.SetsId.ContainsKey(set.Key))
                {
                    Console.WriteLine($"Set with id {set.Key} already exists, updating it.");
                    foreach (var rule in EngineSupport.Rules)
                    {
                        foreach (var r in rule.Value)
                        {
                            if (r.Left.HasValue && r.Left == set.Key)
                            {
                                r.LeftSet = set.Value;
                            }
                            if (r.Right.HasValue && r.Right == set.Key)
                            {
                                r.RightSet = set.Value;
                            }
                        }
                    }
                }
                    // Runs for new and existing ids alike, so the id map always ends up holding
                    // the set from this file.
                    EngineSupport.SetsId[set.Key] = set.Value;
            }
            foreach (var set in valueSets)
            {
                if (EngineSupport.Sets.ContainsKey(set.Key))
                {
                    Console.WriteLine($"Set with id " + set.Key + " already exists, updating it.");
                }
                // Name-keyed entries are overwritten the same way; a new set with an existing name
                // replaces the old one even when the ids differ.
                EngineSupport.Sets[set.Key] = set.Value;
            }
            Console.WriteLine($"Mortality Value Sets Loaded\n");
        }

        /// <summary>
        /// Merges rules from a file into EngineSupport.Rules, grouped by rule type. For CSV or xlsx
        /// input, each rule also gets definedRuleType (Stem by default) unless that is null or
        /// already present. A rule with two types is therefore added to both lists.
        /// </summary>
        public async Task LoadAdditionalMortalityRules(string pathToAdditionalMortalityRules = "", RuleTypeEnum? definedRuleType = RuleTypeEnum.Stem)
        {
            if (EngineSupport == null || EngineSupport.Rules == null)
            {
                throw new InvalidOperationException("DorisEngine not initialized. Please call Load() method first.");
            }
            List<string> errors = new List<string>();
            Dictionary<RuleTypeEnum, List<Rule>> rules;
            if (Path.GetExtension(pathToAdditionalMortalityRules).ToLower() == ".csv" || Path.GetExtension(pathToAdditionalMortalityRules).ToLower() == ".xlsx")
            {
                var rulesList = CsvConverter.GetRulesFromFile(pathToAdditionalMortalityRules);
                // Resolves the rules' set references against the current id map, so additional
                // value sets must be loaded before this call.
                Rule.ProcessRules(rulesList,EngineSupport, EngineSupport.SetsId, out errors);
                rules = new Dictionary<RuleTypeEnum, List<Rule>>();
                foreach(var rule in rulesList)
                {
                      if (definedRuleType != null && !rule.RuleType.Contains((RuleTypeEnum)definedRuleType))
                        {
                            rule.RuleType.Add((RuleTypeEnum)definedRuleType);
                        }
                    foreach (var ruleType in rule.RuleType)
                    {
                      
                        if (!rules.ContainsKey(ruleType))
                        {
                            rules.Add(ruleType, new List<Rule>());
                        }
                        rules[ruleType].Add(rule);
                    }
                }
            }
            else if (Path.GetExtension(pathToAdditionalMortalityRules).ToLower() == ".json")
            {
                var rulesContent = await File.ReadAllTextAsync(pathToAdditionalMortalityRules);
                rules = Rule.FromJson(rulesContent, EngineSupport, EngineSupport.SetsId, out errors);
            }
            else
            {
                throw new Exception("Unsupported file format for Value Sets. Only CSV, xlsx and json files are supported.");
            }

            // Merge rule per type list: a rule whose RuleId is new is appended; one whose RuleId
            // already exists replaces the first matching entry in place, keeping its position in
            // the list.
            foreach (var ruleType in rules)
            {
           
                if (!EngineSupport.Rules.ContainsKey(ruleType.Key))
                {
                    // Creates the list for a rule type that was not present in the loaded rules.
                    EngineSupport.Rules[ruleType.Key] = new List<Rule>();
                }



                foreach (var mr in rules[ruleType.Key])
                {
                    if (!EngineSupport.Rules[ruleType.Key].Any(r => r.RuleId == mr.RuleId))
                    {
                        EngineSupport.Rules[ruleType.Key].Add(mr);
                    }
                    else
                    {
                        for (int i = 0; i < EngineSupport.Rules[ruleType.Key].Count; i++)
                        {
                            if (EngineSupport.Rules[ruleType.Key][i].RuleId == mr.RuleId)
                            {
                                   // The break stops after the first match, so if a list held two
                                   // rules with this id only the earlier one is replaced.
                                   EngineSupport.Rules[ruleType.Key][i] = mr;
                                break;
                            }
                        }
                    }
                }
            }
        }


        #region Instantiation

        /// <summary>
        /// The method evaluates the Death Certificates of a JSON, CSV or Excel file
        /// and writes them with their reports to the output file.
        /// </summary>
        /// <param name="lang"></param>
        public async Task LoadAndCheckFromFileAsync(string certificate_path, string? certificate_path_out = null, bool runInParallel = true, string lang = "en")
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
            }

            var extension = Path.GetExtension(certificate_path)?.ToLower();
            switch (extension)
            {
                case ".json":
                    CheckJsonFile(certificate_path);
                    CompileFromFile(certificate_path, certificate_path_out, runInParallel, lang);
                    break;
                case ".csv":
                    CheckCsvFile(certificate_path);
                    CompileFromCSV(certificate_path, certificate_path_out, runInParallel:runInParallel, lang:lang);
                    break;
                case ".xls":
                    CheckXlsxFile(certificate_path);
                    CompileFromExcel(certificate_path, certificate_path_out, runInParallel, lang);
                    break;
                case ".xlsx":
                    CheckXlsxFile(certificate_path);
                    CompileFromExcel(certificate_path, certificate_path_out, runInParallel, lang);
                    break;
                default:
                    throw new Exception("File extension not supported: " + extension);
            }
        }

        /// <summary>
        /// Streams a JSON file of certificates. It reads up to 100 times the processor count per
        /// batch, compiles the batch and writes each result into one indented JSON array. This
        /// keeps only one batch in memory at a time.
        /// </summary>
        public void CompileFromFile(string certificate_path, string? certificate_path_out = null, bool runInParallel = true, string lang = "en")
        {              
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
            }

            Console.WriteLine("Start evaluating Death Certificates");
            Console.WriteLine(
                "\n---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\t---\n");
            // Starts at 1 and is incremented per written certificate, which is why the final
            // message prints it minus one, e.g. three certificates leave 4 and print 3.
            int evaluated_certificates = 1;
            Dictionary<string, int> counters = new Dictionary<string, int>
            {
                { "total_counter", 0 },
                { "has_warnings", 0 }
            };

            bool endOfTask = false;
            bool hasReachedEnd = false;
            //inputting the Death Certificates from the json file using a stream reader
            List<DeathCertificateStandard> originalCertificates;

            // The batch size is maxCertThread times the processor count, e.g. 100 × 8 = 800
            // certificates per batch on an eight-core machine.
            int nrThreads = Environment.ProcessorCount;
            int maxCertThread = 100;

            int i = 0;//the number of certificates executed at the moment
            string outputPath;
            if (certificate_path_out != null && certificate_path_out!="")
            {
                outputPath = certificate_path_out;
            }
            else
            {
                // Without an explicit output path the result goes next to the input with an
                // "output_" prefix, e.g. data/certs.json becomes data/output_certs.json.
                outputPath = Path.Combine(Path.GetDirectoryName(certificate_path), "output_" + Path.GetFileName(certificate_path));
            }
            var serializer = new JsonSerializer { Formatting = Newtonsoft.Json.Formatting.Indented };
            // Form the file stream using the FileStream and StreamReader classes
            using (FileStream fstream = File.Open(certificate_path, FileMode.Open))
            using (var reader = new StreamReader(fstream))
            using (var jsonReader = new JsonTextReader(reader))
            using (FileStream outputstream = File.Open(outputPath, FileMode.Create))
            using (var writer = new StreamWriter(outputstream))
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                // The output array is opened once and closed after the last batch, so all batches
                // form one JSON array.
                jsonWriter.WriteStartArray();
                while (!hasReachedEnd)
                {
                    originalCertificates = new List<DeathCertificateStandard>();
                    // Only StartObject tokens trigger a read. Deserialize consumes the whole
                    // object, so nested objects inside a certificate are not seen as separate
                    // certificates here.
                    while (!endOfTask && jsonReader.Read())
                    {
                        if (jsonReader.TokenType == JsonToken.StartObject)
                        {
                            {
                                try
                                {
                                    originalCertificates.Add(serializer.Deserialize<DeathCertificateStandard>(jsonReader));
                                }
                                catch (Exception ex)
                                {
                                    // Any deserialization failure stops the whole run with a
                                    // generic format error; the inner exception is not passed on.
                                    throw new Exception( "File format error.");
                                }
                                i++;
                                if (i >= maxCertThread * nrThreads)
                                {
                                    endOfTask = true;
                                }
                            }
                        }
                    }
                    // If the inner loop ended because the reader ran out rather than because the
                    // batch filled, this is the last batch. When the count is an exact multiple of
                    // the batch size, one more empty round runs before the loop ends.
                    if (!endOfTask)
                    {
                        hasReachedEnd = true;
                    }
                    endOfTask = false;
                    i = 0;
                    // Compile writes into each certificate's ExtraFields, so the same list objects
                    // are serialized afterwards with their reports.
                    if (runInParallel)
                    {
                        Parallel.ForEach(originalCertificates, certificate =>
                        {
                            Compile(certificate, lang);
                        });
                    }
                    else
                    {
                        originalCertificates.ForEach(certificate =>
                        {
                            Compile(certificate, lang);
                        });
                    }
                    // Writing happens after the whole batch is compiled, so output order follows
                    // input order even when compilation ran in parallel.
                    foreach (var processedCertificate in originalCertificates)
                    {
                     
                        evaluated_certificates++;

                         serializer.Serialize(jsonWriter, processedCertificate);
                        counters["total_counter"] += 1;
                        // Prints progress whenever the counter reaches a multiple of 10000, i.e.
                        // after the 9999th, 19999th certificate and so on.
                        if (evaluated_certificates % 10000 == 0)
                        {
                            Console.WriteLine(evaluated_certificates);

                        }

                    }

                }
                jsonWriter.WriteEndArray();
            }

            Console.WriteLine($"Evaluation of the last Death Certificate nr. {evaluated_certificates - 1}\n");
            Console.WriteLine($"Total number of certificate: {counters["total_counter"]}");
            Console.WriteLine($"Number of certificates which have warnings: {counters["has_warnings"]}");
        }
        
     
       
        /// <summary>
        /// Deserialize the data and call the evaluation step
        /// </summary>
        /// <param name="certificate_path"></param>
        /// <param name="runInParallel"></param>
        public void CompileFromCSV(string certificate_path, string? certificate_path_out = null, string sep = null , bool runInParallel = true, string lang = "en")
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
            }
            int evaluated_certificates = 1;
            Dictionary<string, int> counters = new Dictionary<string, int>
            {
                { "total_counter", 0 },
                { "has_warnings", 0 }
            };

            // When no separator is given, it is detected from the file on a separate reader, so
            // the main reader below starts again at the beginning.
            if (sep == null)
            {
                using (var reader = File.OpenText(certificate_path))
                {
                    sep = Utils.Utils.DetectDelimiter(reader);
                }
            }
            
            bool endOfTask = false;
            bool hasReachedEnd = false;

            int nrThreads = Environment.ProcessorCount;
            int maxCertThread = 100;

            int i = 0;//the number of certificates executed at the moment
            string outputPath;
            if (certificate_path_out != null && certificate_path_out!="")
            {
                outputPath = certificate_path_out;
            }
            else
            {
                outputPath = Path.Combine(Path.GetDirectoryName(certificate_path), "output_" + Path.GetFileName(certificate_path));
            }
            // MissingFieldFound set to null lets rows with fewer fields than the header be read
            // without an exception.
            var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) {HasHeaderRecord = true, Delimiter = sep, MissingFieldFound = null};
            // Form the file stream using the FileStream and StreamReader classes
            using (var reader = File.OpenText(certificate_path))
            using (var csv = new CsvHelper.CsvReader(reader, config))
            using (var outputstream = new  StreamWriter(outputPath))
            using (var writer = new CsvHelper.CsvWriter(outputstream, config))
            {
                
                csv.Read();
                csv.ReadHeader();
                // Input columns that are not properties of DeathCertificateFlat are collected and
                // passed to the header writer, so the output header can carry extra columns from
                // the input.
                var headers = csv.HeaderRecord.Where(h => !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).ToList();
                 List<string> allheaders=DeathCertificateFlat.GetCSVHeaders(csv);
                 
                DeathCertificateFlat.WriteHeaderCSV(writer, headers);
                writer.NextRecord();
                while (!hasReachedEnd)
                {
                    // Maps each converted certificate to the flat row it came from, so the row can
                    // be updated from the checked certificate after compilation.
                    var originalCertificatesToConverted =
                        new Dictionary<DeathCertificateStandard, DeathCertificateFlat>();
                    while (!endOfTask && csv.Read())
                    {
                        var opDeathCertificateFlat =DeathCertificateFlat.FromCSV(csv,allheaders);
                        originalCertificatesToConverted[
                            DeathCertificateFlat.FromDeathCertificateFlat(opDeathCertificateFlat, EngineSupport, false, false, true)
                            ] = opDeathCertificateFlat;
                        i++;
                        if (i >= maxCertThread * nrThreads)
                        {
                            endOfTask = true;
                        }
                    }

                    if (!endOfTask)
                    {
                        hasReachedEnd = true;
                    }

                    endOfTask = false;
                    i = 0;
                    if (runInParallel)
                    {
                       
                        // Only the standard certificates are compiled; the flat rows are not
                        // touched until the write loop below.
                        Parallel.ForEach(originalCertificatesToConverted.ToList(), certificate =>
                        {
                            Compile(certificate.Key, lang);
                        });
                    }
                    else
                    {
                        
                        foreach (var certificate in originalCertificatesToConverted.ToList())
                        {
                            Compile(certificate.Key, lang);
                        }
                    }
                    // Copies computed values and the processed Part 1 and Part 2 from the checked
                    // certificate into its flat row before writing it, so the output row contains
                    // both the input values and the results.
                    foreach (var certOriginal in originalCertificatesToConverted)
                    {
                        evaluated_certificates++;
                        var processedCertificate = certOriginal.Key;

					        certOriginal.Value.UpdateComputedCodEditValues(processedCertificate);
					        certOriginal.Value.UpdateProcessedPart1andPart2(processedCertificate);
					        DeathCertificateFlat.WriteRowCSV(writer, certOriginal.Value);

					        writer.NextRecord();
					        counters["total_counter"] += 1;
					        if (evaluated_certificates%10000==0)
					        {
						        Console.WriteLine(evaluated_certificates);

					        }
				        }
                }
            }
            Console.WriteLine($"Evaluation of the last Death Certificate nr. {evaluated_certificates - 1}\n");
            Console.WriteLine($"Total number of certificate: {counters["total_counter"]}");
            Console.WriteLine($"Number of certificates which have warnings: {counters["has_warnings"]}");
        }
       
       
        /// <summary>
        /// Deserialize the data and call the evaluation step
        /// </summary>
        /// <param name="certificate_path"></param>
        /// <param name="runInParallel"></param>
        public void CompileFromExcel(string certificate_path, string? certificate_path_out = null, bool runInParallel = true, string lang = "en")
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
            }
            int evaluated_certificates = 1;
            // Leftover temporary files from earlier runs use the tmpcsv_ and output_tmpcsv_
            // prefixes that are created below; these calls target those names.
            Utils.Utils.DeleteFilesTemp("tmpcsv_*");
            Utils.Utils.DeleteFilesTemp("output_tmpcsv_*");

            // The GUID in the name keeps concurrent or repeated runs from sharing a temporary
            // input file.
            var tmpCsvInput = Path.Combine(Path.GetTempPath(),
                "tmpcsv_" + System.Guid.NewGuid().ToString() + ".csv");
            try
            {
                MiniExcelLibs.MiniExcel.ConvertXlsxToCsv(certificate_path,
                   tmpCsvInput);
            }
            catch (Exception)
            {
            }
            // The intermediate result sits beside the temporary input in the temp folder, with an
            // "output_" prefix.
            var tmpCsvOutput =
                Path.Combine(Path.GetDirectoryName(tmpCsvInput), "output_" + Path.GetFileName(tmpCsvInput));
            string outputPath;
            if (certificate_path_out != null && certificate_path_out!="")
            {
                outputPath = certificate_path_out;
            }
            else
            {
                outputPath = Path.Combine(Path.GetDirectoryName(certificate_path), "output_" + Path.GetFileName(certificate_path));
            }
            // An existing output file is removed first, so the save at the end creates it anew.
            if (File.Exists(outputPath))
            {
                File.Delete(outputPath);
            }
            Dictionary<string, int> counters = new Dictionary<string, int>
            {
                { "total_counter", 0 },
                { "has_warnings", 0 }
            };

          
            bool endOfTask = false;
            bool hasReachedEnd = false;

            int nrThreads = Environment.ProcessorCount;
            int maxCertThread = 100;

            int i = 0;//the number of certificates executed at the moment
            // The converted CSV is read with a fixed comma delimiter, with no detection step as in
            // CompileFromCSV.
            var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) {HasHeaderRecord = true, Delimiter = ",", MissingFieldFound = null};
           
            // Form the file stream using the FileStream and StreamReader classes
            using (var reader = File.OpenText(tmpCsvInput))
            using (var csv = new CsvHelper.CsvReader(reader, config))
            using (var outputstream = new  StreamWriter(tmpCsvOutput))
            using (var writer = new CsvHelper.CsvWriter(outputstream, config))
            {

                csv.Read();
                csv.ReadHeader();
                var headers = csv.HeaderRecord.Where(h => !typeof(DeathCertificateFlat).GetProperties().Select(x => x.Name).Contains(h)).ToList();
                
                DeathCertificateFlat.WriteHeaderCSV(writer, headers);
                writer.NextRecord();
                // Here the full header list is read after the output header is written, unlike in
                // CompileFromCSV; both read from the same header record.
                List<string> allheaders=DeathCertificateFlat.GetCSVHeaders(csv);

                while (!hasReachedEnd)
                {
                    var originalCertificatesToConverted =
                        new Dictionary<DeathCertificateStandard, DeathCertificateFlat>();
                    while (!endOfTask && csv.Read())
                    {
                        var opDeathCertificateFlat =DeathCertificateFlat.FromCSV(csv,allheaders);
                        originalCertificatesToConverted[
                            DeathCertificateFlat.FromDeathCertificateFlat(opDeathCertificateFlat, EngineSupport, false, false, true)
                        ] = opDeathCertificateFlat;
                        i++;
                        if (i >= maxCertThread * nrThreads)
                        {
                            endOfTask = true;
                        }
                    }

                    if (!endOfTask)
                    {
                        hasReachedEnd = true;
                    }

                    endOfTask = false;
                    i = 0;
                    if (runInParallel)
                    {
                       
                        // Compiles the keys of the map; the matching flat rows are updated in the
                        // write loop afterwards.
                        Parallel.ForEach(originalCertificatesToConverted.Keys.ToList(), certificate =>
                        {
                            Compile(certificate, lang);
                        });
                    }
                    else
                    {
                
                        foreach (var certificate in originalCertificatesToConverted.Keys.ToList())
                        {
                            Compile(certificate,lang);
                        }
                    }


                    foreach (var certOriginal in originalCertificatesToConverted)
                    {
                        evaluated_certificates++;
                        var processedCertificate = certOriginal.Key;

                            certOriginal.Value.UpdateComputedCodEditValues(processedCertificate);
                            certOriginal.Value.UpdateProcessedPart1andPart2(processedCertificate);

                            DeathCertificateFlat.WriteRowCSV(writer, certOriginal.Value);

												writer.NextRecord();
							counters["total_counter"] += 1;
							if (evaluated_certificates % 10000 == 0)
							{
								Console.WriteLine(evaluated_certificates);

							}
					}
                }
            }
            // The second pass rereads the intermediate CSV into flat rows. Rows that CsvHelper
            // cannot parse are skipped. All remaining rows are held in memory, since MiniExcel
            // writes the workbook in a single call.
            using (var reader2 = File.OpenText(tmpCsvOutput))
            using (var csv2 = new CsvHelper.CsvReader(reader2,config))
            {
                csv2.Read();
                csv2.ReadHeader();
                List<string> allheaders;
                allheaders= DeathCertificateFlat.GetCSVHeaders(csv2);
                List<DeathCertificateFlat> convertedDeathCerts = new List<DeathCertificateFlat>();
                while(csv2.Read())
                {
                    try
                    {
                        convertedDeathCerts.Add(DeathCertificateFlat.FromCSV(csv2,allheaders));
                    }
                    catch (CsvHelper.CsvHelperException)
                    {
                    }
                }
                // Each row is saved through GetAllFields, and the header row is written from those
                // fields.
                MiniExcelLibs.MiniExcel.SaveAs(outputPath, convertedDeathCerts.Select(c => c.GetAllFields()), printHeader: true, configuration: null);
            }
            Console.WriteLine($"Evaluation of the last Death Certificate nr. {evaluated_certificates - 1}\n");
            Console.WriteLine($"Total number of certificate: {counters["total_counter"]}");
            Console.WriteLine($"Number of certificates which have warnings: {counters["has_warnings"]}");
        }
        
        /// <summary>
        /// It checks the Death Certificate with all rules, collects the reports and merges them
        /// into the extra fields of the certificate.
        /// </summary>
        /// <param name="standard"></param>
        /// <param name="lang"></param>
        public void Compile(DeathCertificateStandard standard, string lang = "en")
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Engine not initialized. Please call Load() method first.");
            }
            var deathCertificate = new DeathCertificateDoris(standard);
            if (lang != null)
            {
                // Sets the language on the shared EngineSupport on every call, so parallel calls
                // in one batch all use the same lang value that the batch passes in.
                EngineSupport.Language = Language.GetLanguage(lang);
            }
            List<CodEditReport> reports = new List<CodEditReport>();
            reports.AddRange(deathCertificate.CheckAndBuildConditions(EngineSupport));

            reports.AddRange(deathCertificate.CheckAndBuildAdministrativeField(EngineSupport));
            reports.AddRange(deathCertificate.CheckMinimumMandatoryFields(EngineSupport));
            reports.AddRange(deathCertificate.CheckFrameBFields(EngineSupport));
            
            //Expand rules for each condition
            var codEditRuleApplier = new CodEditRulesChecker(EngineSupport, deathCertificate);
            // Rules without conditions run before pruning, so they still see the certificate's
            // fields in full.
            reports.AddRange(codEditRuleApplier.CheckRulesWithNoConditions());
            
                //Exclude empty fields before checking rules
                    
            List<Field> domFields = deathCertificate.Part1;
            
            List<Field> othFields = new List<Field>();
            othFields.Add(deathCertificate.Part2);
            foreach (var field in domFields.Concat(othFields))
                {
                    // A condition survives only if it is non-null, not empty, and has both a
                    // concept and a postcoordination code. This applies to each Part 1 field and
                    // to Part 2.
                    field.Conditions = field.Conditions.Where(c => c != null && !c.IsEmpty() && c.Concept != null && c.PostcoordinationCode != null).ToList();
                }
                   // Part 1 fields left with no conditions are removed entirely, while Part 2 is
                   // kept even when its list becomes empty.
                   deathCertificate.Part1 = deathCertificate.Part1.Where(f => f != null && f.Conditions.Count>0).ToList();

            reports.AddRange(codEditRuleApplier.CheckRulesNew());
            reports.AddRange(codEditRuleApplier.CheckBackEndRulesForSpecificConditions());


            // Messages are split by ReportMessage.Code: 0 goes to CE-Checks, 1 to
            // CE-ImportantChecks and 2 to CE-HighPriorityChecks, each joined by newlines. Reports
            // with any other code appear only in the issue ids and the tabular report.
            standard.ExtraFields["CE-Checks"] = string.Join("\n",
                reports.Where(r => r.ReportMessage.Code == 0).Select(r => r.ReportMessage.Message));
            
            standard.ExtraFields["CE-ImportantChecks"] = string.Join("\n",
                reports.Where(r => r.ReportMessage.Code == 1).Select(r => r.ReportMessage.Message));
            standard.ExtraFields["CE-HighPriorityChecks"] = string.Join("\n",
                reports.Where(r => r.ReportMessage.Code == 2).Select(r => r.ReportMessage.Message));
            // Issue ids are deduplicated without regard to case, so ids "A1", "a1" and "B2" become
            // "A1,B2", keeping the first spelling seen.
            standard.ExtraFields["CE-IssueIds"] =string.Join(",",reports.Select(r => r.ReportMessage.Id).Distinct(StringComparer.OrdinalIgnoreCase));

            // Holds every report serialized one per line, with surrounding whitespace trimmed from
            // the joined text.
            standard.ExtraFields["CE-TabularReport"] =
              string.Join("\n", reports.Select(r => r.Serialize())).Trim();
        }



        #endregion
    }
}
