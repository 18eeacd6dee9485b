/*
 * Converts classification codes between forms, in single lists or across rule and set JSON files:
 * ICD-11 codes to ICD-11 URIs and back, ICD-10 codes and ranges to concept IDs, and ICD-10 to SMoL
 * labels. The directory drivers pass each input file to a per-file mapper. That mapper
 * deserializes Rule or Set objects with Converter.SettingsGlobal, rebuilds each one by copying its
 * metadata, sends only CodeTo, Include and Exclude through a list mapper, and writes the result as
 * JSON. The list mappers share the static engineSupport, and the ICD-11 ones create it when it is
 * unset. Range handling walks the concept tree through SplitRange and the ordering helpers, which
 * follow first-parent chains. A failed lookup throws and stops the whole file.
 */
using CsvHelper.Configuration;
using CsvHelper;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using OCT.ICD11;
using OCT.LinearizationsNS;
using System.Globalization;
using Language = OCT.Base.Language;
using OCT.Base;

namespace DorisRuleEngine.Helper
{
	public class CodeMapper
	{

		/// <summary>
		/// Shared by every mapper in the class. MapAllFilesInDirectory, MapICD11CodesToICD11URI and
		/// MapICD11URIToICD11Codes create it with an ICD11Handler when it or its Classification is
		/// null. Otherwise an assigned value persists across calls, so the ICD-10 methods that use
		/// it depend on what was set before them.
		/// </summary>
		public static EngineSupport engineSupport;

		/// <summary>
		/// Runs two batch jobs in turn: one directory of rule files from ICD-11 codes to URIs, then
		/// another from URIs back to codes. The outputs go to fixed absolute directories on the
		/// local machine.
		/// </summary>
		public static void Pipe()
		{
			MapAllFilesInDirectory(Path.Combine("Data", "Sequences", "SpecialInstructions", "ICD11 CodeVersion"), "C:/Users/garvaza/Desktop/M1_URI", MapPairICD11CodeToURI);
			MapAllFilesInDirectory(Path.Combine("Data", "Sequences", "SpecialInstructions", "ICD11"), "C:/Users/garvaza/Desktop/M1_CODE", MapPairICD11URITOCode);
		}

		/// <summary>
		/// Treats each line of every .csv or .txt file as an ICD-11 code or code range and writes
		/// the matching concept IDs, one per line, to a file of the same name. The output directory
		/// is the parent path plus "_OUT": "work/in" gives "work_OUT", while "work/in/" gives
		/// "work/in_OUT".
		/// </summary>
		public static void ComputeAllFilesInDirectory(string path)
		{
			if (!Directory.Exists(path))
			{
				Console.WriteLine("Directory path does not exist: " + path);
			}
			string[] files = Directory.GetFiles(path);

			string outPath = Path.GetDirectoryName(path) + "_OUT";
			if (!Directory.Exists(outPath))
			{
				Directory.CreateDirectory(outPath);
			}

			foreach (string filePath in files)
			{
				if (Path.GetExtension(filePath) == ".csv" || Path.GetExtension(filePath) == ".txt")
				{
					List<string> inList = FromFile(filePath);
					var outFilePath = Path.Combine(outPath, Path.GetFileName(filePath));
					// An existing output file stops the run with an exception. Files handled
					// earlier in the loop stay written, and later ones are not processed.
					if (File.Exists(outFilePath))
					{
						throw new Exception("File already exists: " + outFilePath);
					}
					// A blank input line comes back as null and is written as an empty line, so
					// output lines match input lines for single codes. A range line expands to
					// several IDs, which shifts every following line.
					ToFile(Path.Combine(outPath, Path.GetFileName(filePath)), MapICD11CodesToICD11URI(inList).Select(x=>x!=null ? x.Concept.ConceptID : "").ToList());
				}
			}


		}

		/// <summary>
		/// Writes, for every input line, the line, a tab and its quoted concept IDs. A blank line
		/// closes a block and adds a "BLOCK:" line with the IDs collected since the previous blank,
		/// and the file ends with an "ALL:" line holding every ID. For the lines "A", "" and "B"
		/// the output is the A line, BLOCK with A's IDs, an empty line, the B line, BLOCK with B's
		/// IDs, an empty line, and ALL with both.
		/// </summary>
		public static void ComputeAllFilesInDirectorySmartManagement(string pathIn)
		{
			if (!Directory.Exists(pathIn))
			{
				Console.WriteLine("Directory path does not exist: " + pathIn);
			}
			string[] files = Directory.GetFiles(pathIn);

			string outPath = Path.GetDirectoryName(pathIn) + "_OUT";
			if (!Directory.Exists(outPath))
			{
				Directory.CreateDirectory(outPath);
			}
			List<string> resultList;

			foreach (string filePath in files)
			{
				if (Path.GetExtension(filePath) == ".csv" || Path.GetExtension(filePath) == ".txt")
				{
					List<string> inList = FromFile(filePath);
					var outFilePath = Path.Combine(outPath, Path.GetFileName(filePath));
					if (File.Exists(outFilePath))
					{
						throw new Exception("File already exists: " + outFilePath);
					}

					List<string> blockResults = new List<string>();
					List<string> pageResults = new List<string>();
					resultList = new List<string>();
					foreach (var line in inList)
					{
						// Skips blank lines that come before the first mapped code, so a leading
						// blank line does not produce an empty BLOCK. Once a code has been mapped,
						// consecutive blank lines each emit a BLOCK line, even an empty one.
						if (pageResults.Count == 0 && line.Trim()=="")
						{
							continue;
						}
						if (line.Trim()=="")
						{
							resultList.Add("BLOCK:\t" + string.Join(", ", blockResults));
							blockResults = new List<string>();
							// A null record is written by ToFile as an empty line and separates
							// the blocks visually.
							resultList.Add(null);
							continue;
						}
						// Only nonblank lines reach this call, so no null placeholder appears. A
						// range line can still give several conditions.
						List<Condition > codes = MapICD11CodesToICD11URI(new List<string> { line });
						resultList.Add(line + "\t" + string.Join(", ", codes.Select(x=>"\"" + x.Concept.ConceptID + "\"")));
						
						blockResults.AddRange(codes.Select(x => "\"" + x.Concept.ConceptID + "\""));
						pageResults.AddRange(codes.Select(x => "\"" + x.Concept.ConceptID + "\""));
					}
					// A trailing BLOCK line is added only when the last block has IDs, since a
					// final blank line has already closed it.
					if (blockResults.Count > 0)
					{
						resultList.Add("BLOCK:\t" + string.Join(", ", blockResults));
					}
					resultList.Add(null);
					resultList.Add("ALL:\t" + string.Join(", ", pageResults));
					ToFile(Path.Combine(outPath, Path.GetFileName(filePath)), resultList);
				}
			}


		}

		/// <summary>
		/// Rebuilds every rule in an ICD-10 rule file with codes and ranges replaced by concept
		/// IDs. CodeTo keeps only the first concept of its expansion. If a range string is not a
		/// concept of its own, that is the lowest ConceptID of the split.
		/// </summary>
		public static void MapPairICD10RangeToCode(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			List<Rule> rules = JsonConvert.DeserializeObject<List<Rule>>(json, Converter.SettingsGlobal);

			List<Rule> RulesToAdd = new List<Rule>();

			foreach (Rule rule in rules)
			{
				// A fresh Rule is built rather than the input being edited, so only the properties
				// assigned here reach the output. Any other property keeps the Rule default.
				Rule NewRule = new Rule();
				NewRule.RuleType = rule.RuleType;
				NewRule.Description = rule.Description;
				NewRule.CodeTo = rule.CodeTo != null ? MapICD10RangeToICD10List(new List<string> { rule.CodeTo }).First().ConceptID : null;
				NewRule.RefGuideReference = rule.RefGuideReference;
				NewRule.Tags = rule.Tags;

				if (rule.LeftSet != null)
				{
				NewRule.LeftSet = new Set();
				NewRule.LeftSet.Name = rule.LeftSet.Name;
				NewRule.LeftSet.Description = rule.LeftSet.Description;
				NewRule.LeftSet.Tags = rule.LeftSet.Tags;
				NewRule.LeftSet.IncludeSets = rule.LeftSet.IncludeSets;
				NewRule.LeftSet.ExcludeSets = rule.LeftSet.ExcludeSets;
				// A null Include or Exclude stays null in the output instead of becoming an empty
				// list.
				if (rule.LeftSet.Include != null)
				{
					NewRule.LeftSet.Include = MapICD10RangeToICD10List(rule.LeftSet.Include.ToList()).Select(x => x.ConceptID).ToList();
				}
				if (rule.LeftSet.Exclude != null)
				{
					NewRule.LeftSet.Exclude = MapICD10RangeToICD10List(rule.LeftSet.Exclude.ToList()).Select(x => x.ConceptID).ToList();
				}
				}

				if (rule.RightSet != null)
				{
				NewRule.RightSet = new Set();
				NewRule.RightSet.Name = rule.RightSet.Name;
				NewRule.RightSet.Description = rule.RightSet.Description;
				NewRule.RightSet.Tags = rule.RightSet.Tags;
				NewRule.RightSet.IncludeSets = rule.RightSet.IncludeSets;
				NewRule.RightSet.ExcludeSets = rule.RightSet.ExcludeSets;
				if (rule.RightSet.Include != null)
				{
					NewRule.RightSet.Include = MapICD10RangeToICD10List(rule.RightSet.Include.ToList()).Select(x => x.ConceptID).ToList();
				}
				if (rule.RightSet.Exclude != null)
				{
					NewRule.RightSet.Exclude = MapICD10RangeToICD10List(rule.RightSet.Exclude.ToList()).Select(x => x.ConceptID).ToList();
				}
				}
				RulesToAdd.Add(NewRule);
			}

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(RulesToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Calls mapMethod with the input path and an output path of the same file name in pathOut,
		/// for each .json file directly inside pathIn. engineSupport is made ready first because
		/// the ICD-11 mappers passed here need its Classification.
		/// </summary>
		public static void MapAllFilesInDirectory(string pathIn, string pathOut, Action<string, string> mapMethod)
		{
			if (!Directory.Exists(pathIn))
			{
				Console.WriteLine("Directory path does not exist: " + pathIn);
			}

			if (!Directory.Exists(pathOut))
			{
				Console.WriteLine("Directory path does not exist: " + pathOut);
			}

			string[] files = Directory.GetFiles(pathIn).Select(p => Path.GetFileName(p)).ToArray();

			if (engineSupport == null || engineSupport.Classification == null)
			{
				// Only the classification handler and the language are supplied; every other
				// EngineSupport argument is null.
				engineSupport = new EngineSupport(new ICD11Handler(null, null), null, null, null, null, null, null, null, Language.EN, null); ;
			}

			foreach (string filePath in files)
			{
				if (Path.GetExtension(filePath) != ".json")
				{
					continue;
				}
				FromFile(Path.Combine(pathIn, filePath));

				mapMethod(Path.Combine(pathIn, filePath), Path.Combine(pathOut, Path.GetFileName(filePath)));
			}


		}

		/// <summary>
		/// Rebuilds every rule in a file with ICD-11 codes or ranges replaced by URIs. A range in
		/// CodeTo keeps only its first expanded condition. Include, Exclude and CodeTo entries must
		/// not be blank: a blank one maps to null, and reading Concept from it throws.
		/// </summary>
		public static void MapPairICD11CodeToURI(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			List<Rule> rules = JsonConvert.DeserializeObject<List<Rule>>(json, Converter.SettingsGlobal);

			List<Rule> RulesToAdd = new List<Rule>();

			foreach (Rule rule in rules)
			{
				Rule NewRule = new Rule();
				NewRule.RefGuideReference = rule.RefGuideReference;
				NewRule.RuleType = rule.RuleType;
				NewRule.Description = rule.Description;
				NewRule.Tags = rule.Tags;
				NewRule.CodeTo = rule.CodeTo != null ? MapICD11CodesToICD11URI(new List<string> { rule.CodeTo }).First().Concept.ConceptID : null;
				if (rule.LeftSet != null)
				{
					NewRule.LeftSet = new Set();
					NewRule.LeftSet.Name = rule.LeftSet.Name;
					NewRule.LeftSet.Description = rule.LeftSet.Description;
					NewRule.LeftSet.Tags = rule.LeftSet.Tags;
					NewRule.LeftSet.IncludeSets = rule.LeftSet.IncludeSets;
					NewRule.LeftSet.ExcludeSets = rule.LeftSet.ExcludeSets;
					if (rule.LeftSet.Include != null)
					{
						NewRule.LeftSet.Include = MapICD11CodesToICD11URI(rule.LeftSet.Include.ToList()).Select(x => x.Concept.ConceptID).ToList();
					}
					if (rule.LeftSet.Exclude != null)
					{
						NewRule.LeftSet.Exclude = MapICD11CodesToICD11URI(rule.LeftSet.Exclude.ToList()).Select(x => x.Concept.ConceptID).ToList();
					}
				}
				if (rule.RightSet != null)
				{
					NewRule.RightSet = new Set();
					NewRule.RightSet.Name = rule.RightSet.Name;
					NewRule.RightSet.Description = rule.RightSet.Description;
					NewRule.RightSet.Tags = rule.RightSet.Tags;
					NewRule.RightSet.IncludeSets = rule.RightSet.IncludeSets;
					NewRule.RightSet.ExcludeSets = rule.RightSet.ExcludeSets;
					if (rule.RightSet.Include != null)
					{
						NewRule.RightSet.Include = MapICD11CodesToICD11URI(rule.RightSet.Include.ToList()).Select(x => x.Concept.ConceptID).ToList();
					}
					if (rule.RightSet.Exclude != null)
					{
						NewRule.RightSet.Exclude = MapICD11CodesToICD11URI(rule.RightSet.Exclude.ToList()).Select(x => x.Concept.ConceptID).ToList();
					}
				}
				RulesToAdd.Add(NewRule);
			}

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(RulesToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Rebuilds every rule with ICD-11 URIs turned back into codes. Include and Exclude can
		/// come out shorter than they went in, because a concept with neither a code nor a range
		/// string is dropped by MapICD11URIToICD11Codes.
		/// </summary>
		public static void MapPairICD11URITOCode(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			List<Rule> rules = JsonConvert.DeserializeObject<List<Rule>>(json, Converter.SettingsGlobal);

			List<Rule> RulesToAdd = new List<Rule>();

			foreach (Rule rule in rules)
			{
				Rule NewRule = new Rule();
				NewRule.RuleType = rule.RuleType;
				NewRule.Description = rule.Description;
				NewRule.CodeTo = rule.CodeTo != null ? MapICD11URIToICD11Codes(new List<string> { rule.CodeTo }).First() : null;
				NewRule.Description = rule.Description;
				NewRule.RefGuideReference = rule.RefGuideReference;
				NewRule.Tags = rule.Tags;

				if (rule.LeftSet != null)
				{
				NewRule.LeftSet = new Set();
				NewRule.LeftSet.Name = rule.LeftSet.Name;
				NewRule.LeftSet.Description = rule.LeftSet.Description;
				NewRule.LeftSet.Tags = rule.LeftSet.Tags;
				NewRule.LeftSet.IncludeSets = rule.LeftSet.IncludeSets;
				NewRule.LeftSet.ExcludeSets = rule.LeftSet.ExcludeSets;
				if (rule.LeftSet.Include != null)
				{
					NewRule.LeftSet.Include = MapICD11URIToICD11Codes(rule.LeftSet.Include.ToList());
				}
				if (rule.LeftSet.Exclude != null)
				{
					NewRule.LeftSet.Exclude = MapICD11URIToICD11Codes(rule.LeftSet.Exclude.ToList());
				}
				}

				if (rule.RightSet != null)
				{
				NewRule.RightSet = new Set();
				NewRule.RightSet.Name = rule.RightSet.Name;
				NewRule.RightSet.Description = rule.RightSet.Description;
				NewRule.RightSet.Tags = rule.RightSet.Tags;
				NewRule.RightSet.IncludeSets = rule.RightSet.IncludeSets;
				NewRule.RightSet.ExcludeSets = rule.RightSet.ExcludeSets;
				if (rule.RightSet.Include != null)
				{
					NewRule.RightSet.Include = MapICD11URIToICD11Codes(rule.RightSet.Include.ToList());
				}
				if (rule.RightSet.Exclude != null)
				{
					NewRule.RightSet.Exclude = MapICD11URIToICD11Codes(rule.RightSet.Exclude.ToList());
				}
				}
				RulesToAdd.Add(NewRule);
			}

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(RulesToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Rewrites a Set array file with Include and Exclude URIs turned into ICD-11 codes. Name,
		/// tags, import lists and ValueSetId are carried over unchanged.
		/// </summary>
		public static void MapSetsICD11URIToCode(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			Set[] sets = JsonConvert.DeserializeObject<Set[]>(json, Converter.SettingsGlobal);

			List<Set> setsToAdd = new List<Set>();
			foreach (Set set in sets)
			{
				Set newSet = new Set();
				newSet.Name = set.Name;
				newSet.Description = set.Description;
				newSet.Tags = set.Tags;
				newSet.IncludeSets = set.IncludeSets;
				newSet.ExcludeSets = set.ExcludeSets;
				newSet.ValueSetId = set.ValueSetId;
				if (set.Include != null)
				{
					newSet.Include = MapICD11URIToICD11Codes(set.Include.ToList()).ToList();
				}
				if (set.Exclude != null)
				{
					newSet.Exclude = MapICD11URIToICD11Codes(set.Exclude.ToList()).ToList();
				}
				setsToAdd.Add(newSet);
			}

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(setsToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Rewrites a Set array file with ICD-11 codes turned into URIs, then spreads tags down the
		/// import graph before writing.
		/// </summary>
		public static void MapSetsICD11CodeToURI(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			Set[] sets = JsonConvert.DeserializeObject<Set[]>(json, Converter.SettingsGlobal);

			List<Set> setsToAdd = new List<Set>();
			foreach (Set set in sets)
			{
				Set newSet = new Set();
				newSet.Name = set.Name;
				newSet.Description = set.Description;
				newSet.Tags = set.Tags;
				newSet.IncludeSets = set.IncludeSets;
				newSet.ExcludeSets = set.ExcludeSets;
				newSet.ValueSetId = set.ValueSetId;
				if (set.Include != null)
				{
					newSet.Include = MapICD11CodesToICD11URI(set.Include.ToList()).Select(x=>x.Concept.ConceptID).ToList();
				}
				if (set.Exclude != null)
				{
					newSet.Exclude = MapICD11CodesToICD11URI(set.Exclude.ToList()).Select(x => x.Concept.ConceptID).ToList();
				}
				setsToAdd.Add(newSet);
			}

			// The copied list holds the same Set objects, so the tags widened here are what the
			// serializer writes. This call also throws on duplicate names or IDs and on import
			// cycles, and in those cases no file is written.
			GetTagsFromRecursiveImports(setsToAdd.ToList());

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(setsToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Checks that names and ValueSetIds are unique, then starts a walk from every set. The
		/// walk gives each set it reaches through IncludeSets or ExcludeSets the tags of the sets
		/// above it. For example, if A with tags [x] includes B with [y], B ends as [x, y].
		/// </summary>
		public static void GetTagsFromRecursiveImports(List<Set> sets)
		{
			Dictionary<int, Set> d_sets = new Dictionary<int, Set>();
			HashSet<string> names = new HashSet<string>();
			foreach (var set in sets)
			{
				if (names.Contains(set.Name))
				{
					throw new Exception("Set name duplicated: " + set.Name);
				}
				if (d_sets.ContainsKey(set.ValueSetId))
				{
					throw new Exception("Set id duplicated: " + set.Name);
				}
				names.Add(set.Name);
				d_sets[set.ValueSetId] = set;
			}
			foreach (var set in sets)
			{
				// A new name set for each root means the same set may be reached again from
				// another root. This throws only on a cycle along one import path.
				GetTagsRecursive(d_sets, set, new List<string>(), new HashSet<string>());
			}
		}

		/// <summary>
		/// names holds the sets on the current import path only. Each set is added before its
		/// children are visited and removed after, so a set reached again through another branch is
		/// allowed, while a set that imports itself directly or indirectly throws.
		/// </summary>
		public static void GetTagsRecursive(Dictionary<int, Set> d_sets, Set set, List<string> tags, HashSet<string> names)
		{
			if (names.Contains(set.Name))
			{
				throw new Exception("Duplicate set name: " +set.Name);
			}
			names.Add(set.Name);
			// Union keeps the inherited tags first and drops duplicates. The new list goes only to
			// this set's children, so sibling branches do not share tags.
			tags = tags.Union(set.Tags).ToList();
			// Diagnostic output: prints the original tags of the set named "Classification"
			// whenever inheritance adds to them.
			if (set.Name == "Classification" && tags.Count != set.Tags.Count)
			{
				Console.WriteLine(string.Join(',',set.Tags));
			}
			set.Tags = tags;
			d_sets[set.ValueSetId] = set;
			if (set.IncludeSets != null)
			{
				foreach (int childId in set.IncludeSets)
				{
					// Indexing throws KeyNotFoundException when a child ID is not defined in the
					// same file. Excluded sets inherit tags in the same way as included ones.
					GetTagsRecursive(d_sets, d_sets[childId],tags,names);
				}
			}
			if (set.ExcludeSets != null)
			{
				foreach (int childId in set.ExcludeSets)
				{
					GetTagsRecursive(d_sets, d_sets[childId], tags, names);
				}
			}
			names.Remove(set.Name);
		}


		/// <summary>
		/// Rewrites a Set array file so that Include and Exclude hold sorted SMoL labels instead of
		/// ICD-10 codes and ranges.
		/// </summary>
		public static void MapICD10SetsToSMoL(string InFile, string OutFile)
		{
			string json = File.ReadAllText(InFile);

			Set[] sets = JsonConvert.DeserializeObject<Set[]>(json, Converter.SettingsGlobal);

			List<Set> setsToAdd = new List<Set>();
			foreach (Set set in sets)
			{
				Set newSet = new Set();
				newSet.Name = set.Name;
				newSet.Description = set.Description;
				newSet.Tags = set.Tags;
				newSet.IncludeSets = set.IncludeSets;
				newSet.ExcludeSets = set.ExcludeSets;
				newSet.ValueSetId = set.ValueSetId;
				if (set.Include != null)
				{
					newSet.Include = MapICD10ToSMoL(set.Include.ToList()).ToList();
				}
				if (set.Exclude != null)
				{
					newSet.Exclude = MapICD10ToSMoL(set.Exclude.ToList()).ToList();
				}
				setsToAdd.Add(newSet);
			}

			File.WriteAllText(OutFile, JsonConvert.SerializeObject(setsToAdd, Converter.SettingsGlobal));

		}

		/// <summary>
		/// Returns every line as read, without trimming. Blank lines are kept, since the callers
		/// rely on them as placeholders or block breaks.
		/// </summary>
		public static List<string> FromFile(string input)
		{
			List <string> res = new List <string>();
			using (var reader = File.OpenText(input))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
                    res.Add(line);
                }
			}
			return res;
		}

		/// <summary>
		/// Writes each record as one line, and a null record writes an empty line. The directory
		/// callers check that the target does not exist before calling.
		/// </summary>
		public static void ToFile(string output, List<string> records)
		{
			using(FileStream fs = File.Open(output, FileMode.OpenOrCreate)){
				using (StreamWriter sw = new StreamWriter(fs))
				{
					foreach(var rec in records)
					{
                        sw.WriteLine(rec);
					}
				}
			}
				
		}


		/// <summary>
		/// Builds a map from ICD-10 leaf concepts to SMoL labels out of the tab-separated table in
		/// Data/SMoL, read again on every call. It then collects the labels of the input concepts'
		/// leaves. The result is distinct and sorted. Leaves with no label are printed and skipped.
		/// </summary>
		public static List<string> MapICD10ToSMoL(List<string> icd10List)
		{
			var infiles = MapICD10RangeToICD10List(icd10List);

			Dictionary <IConcept, string> conceptMap = new Dictionary<IConcept, string>();
			using (var reader = File.OpenText(Path.Combine("Data", "SMoL", "ICD10toSMoL.csv")))
			{
				var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord=true, Delimiter = "\t" , MissingFieldFound =null};
				using (var csv = new CsvReader(reader, config))
				{
					// With HasHeaderRecord set, Read does not skip the header on its own; this
					// first Read consumes it. Fields are then read by index.
					csv.Read();
					while (csv.Read())
					{
						Set set = new Set();
						List <Condition> conditionsInclude = new List<Condition>();
						// Column 1 holds the included codes and ranges, separated by commas. Each
						// piece is trimmed and expanded through MapICD10RangeToICD10List, so a
						// piece that cannot be resolved throws.
						foreach (var x in MapICD10RangeToICD10List(csv.GetField<string>(1).Split(',').Select(x => x.Trim()).ToList()))
						{
							conditionsInclude.Add(new Condition(x));
						}
						set.IncludeConditions = conditionsInclude;
						conditionsInclude = new List<Condition>();
						// Column 2 holds optional exclusions; a missing or blank field leaves the
						// exclude list empty.
						if (csv.GetField<string>(2) != null && csv.GetField<string>(2).Trim() != "")
						{
							foreach (var x in MapICD10RangeToICD10List(csv.GetField<string>(2).Split(',').Select(x => x.Trim()).ToList()))
							{
								conditionsInclude.Add(new Condition(x));
							}
						}
						set.ExcludeConditions = conditionsInclude;
						set.GetLeavesInclude();
						// Only keys of OptimizedInclude that have no children get a label, so the
						// map is keyed by leaves alone.
						foreach (IConcept concept in set.OptimizedInclude.Where(x=>x.Key.Children==null || x.Key.Children.ToList().Count==0).Select(x => x.Key).ToList())
						{
							// A leaf keeps the first label it received, unless a later row's label
							// contains the current one as a substring. For example, "Cancer" is
							// replaced by "Cancer, lung" but not by "Stroke".
							if (!conceptMap.ContainsKey(concept) || csv.GetField<string>(0).Contains(conceptMap[concept]))
							{
								conceptMap[concept] = csv.GetField<string>(0);
							}
						}
					}
				}
			}

			HashSet<string> outcodes = new HashSet<string>();
			foreach (var concept in infiles)
			{
				// A concept with children is replaced by its leaf descendants, since the map has
				// leaves only. The HashSet collapses the labels that several leaves share.
				if (concept.Children != null && concept.Children.ToList().Count > 0)
				{
					foreach (var desc in concept.TraverseDescendants().Where(x=>x.Children==null || x.Children.ToList().Count == 0))
					{
						if (!conceptMap.ContainsKey(desc))
						{
							Console.WriteLine("Code has no mapping: "+desc.ConceptID);
							continue;
						}
						outcodes.Add(conceptMap[desc]);
					}
				}
				else
				{
					if (!conceptMap.ContainsKey(concept))
					{
						Console.WriteLine("Code has no mapping: " + concept.ConceptID);
						continue;
					}
					outcodes.Add(conceptMap[concept]);
				}
			}
			return outcodes.OrderBy(x => x).ToList();
		}


		/// <summary>
		/// Trims each entry. A blank entry yields a null placeholder, a single code yields one
		/// condition, and an "A-B" range expands to conditions covering A through B in tree order.
		/// Any unknown code, a range with more than two parts, or a post-coordinated range start
		/// throws. With compactRanges, duplicates and subsumed entries are dropped and complete
		/// sibling groups are merged into their parent.
		/// </summary>
		public static List<Condition> MapICD11CodesToICD11URI(List<string> icd11CodeList, bool compactRanges = false)
		{
			List<Condition> icd11URIList = new List<Condition>();
			List<string> errors = new List<string>();

			if (engineSupport == null || engineSupport.Classification == null)
			{
				engineSupport = new EngineSupport(new ICD11Handler(null, null), null, null, null, null, null, null, null, Language.EN, null); ;
			}

			foreach (var icd11Code in icd11CodeList)
			{
				string code = icd11Code.Trim();
				if (code == "")
				{
					icd11URIList.Add(null);
					continue;
				}
				List<string> range = code.Split('-').Select(x => x.Trim()).ToList();
				// Inserts a dot after the fourth character of a part that is longer than four
				// characters and has no dot, so "1A000" becomes "1A00.0". Only the range endpoints
				// use this form; a single code is looked up exactly as written.
				range = range.Select(x => { if (x.Length > 4 && !x.Contains(".")) { x = x.Insert(4, ".") ; } return x; }).ToList();
				switch (range.Count)
				{
					case 1:
						Condition referencedCondition = GetConditionFromCode(engineSupport, code, errors);
						if (referencedCondition != null)
						{
							icd11URIList.Add(referencedCondition);
						}
						else
						{
							throw new NullContributableIdException("Code not found: " + code);
						}
						break;
					case 2:
						var referencedConditionRange = range.Select(x => { return GetConditionFromCode(engineSupport, x, errors); }).ToList();
						if (referencedConditionRange.Contains(null))
						{
							throw new NullContributableIdException("Code not found in range: " + range[referencedConditionRange.IndexOf(null)]);
						}
						// Range expansion works on bare concepts, and the expanded entries are
						// looked up again by ConceptID alone, so a post-coordinated start is
						// rejected.
						if (referencedConditionRange[0].PostcoordinationCode.IsPostcoordinated())
						{
							throw new FormatException("In range, no post-coordination allowed: " + range?.ToString());
						}
						icd11URIList.AddRange(SplitRange(referencedConditionRange[0].Concept, referencedConditionRange[1].Concept).Select(c => { return engineSupport.Classification.GetCondition(engineSupport, c.ConceptID, errors); }));
						break;
					default:
						throw new FormatException("Range has not 2 values: " + code);
				}
			}
			if (compactRanges)
			{
				List<Condition> conditionsToRemove = new List<Condition>();
				List<Condition> conditionsToAdd = new List<Condition>();
				// The foreach keeps enumerating the original list object, because the variable is
				// reassigned rather than the list changed. Removal happens inside the loop, so of
				// two entries with the same URI the first is dropped and the second, no longer
				// seeing its twin, is kept.
				foreach (var condition in icd11URIList)
				{
					if (icd11URIList.Any(sc => condition != sc && condition.PostcoordinationCode.GetTheURIString(false, false) == sc.PostcoordinationCode.GetTheURIString(false, false)))
					{
						conditionsToRemove.Add(condition);
					}
					else if (icd11URIList.Any(sc => condition != sc && sc.PostcoordinationCode.IsSupersetOf(condition.PostcoordinationCode)))
					{
						conditionsToRemove.Add(condition);
					}
					icd11URIList = icd11URIList.Except(conditionsToRemove).ToList();
					conditionsToRemove = new List<Condition>();
				}
				// Each pass looks at the first ancestor TraverseAncestors yields for every entry.
				// When all of that parent's children are present as plain, non-post-coordinated
				// entries, the children are removed and the parent is added. The pass repeats, so
				// a full family that has just merged can merge again into the grandparent. The
				// loop ends after a pass that removes nothing.
				while (true)
				{
					conditionsToRemove = new List<Condition>();
					foreach (var condition in icd11URIList)
					{
						List<IConcept> parents = condition.Concept.TraverseAncestors().ToList();
						// conditionsToAdd is checked so that a parent is queued once per pass, not
						// once for each of its children.
						if (parents.Count > 0 && conditionsToAdd.Any(sc => { return sc.Concept.ConceptID == parents[0].ConceptID; }) == false)
						{
							if (parents[0].Children.All(x => { return icd11URIList.Where(sc => !sc.PostcoordinationCode.IsPostcoordinated()).Select(sc => sc.Concept).Contains(x); }))
							{
								// If the parent is already in the list, only its children are
								// removed and no second copy is added.
								if (!icd11URIList.Select(sc => sc.Concept.ConceptID).Contains(parents[0].ConceptID))
								{
									conditionsToAdd.Add(engineSupport.Classification.GetCondition(engineSupport, parents[0].ConceptID, errors));
								}
								conditionsToRemove.AddRange(icd11URIList.Where(sc => parents[0].Children.Contains(sc.Concept)));
							}
						}
					}
					icd11URIList = icd11URIList.Except(conditionsToRemove).ToList();
					icd11URIList.AddRange(conditionsToAdd);
					if (conditionsToRemove.Count <= 0)
					{
						conditionsToRemove = new List<Condition>();
						conditionsToAdd = new List<Condition>();
						break;
					}
					conditionsToRemove = new List<Condition>();
					conditionsToAdd = new List<Condition>();
				}
			}
			return icd11URIList;
		}


		/// <summary>
		/// Resolves a code to its URI and then to a Condition. The cast needs
		/// engineSupport.Classification to be an ICD11Handler; any other handler throws
		/// InvalidCastException.
		/// </summary>
		public static Condition GetConditionFromCode(EngineSupport engineSupport, string code, List<string> errors) 
		{
			string uri = ((ICD11Handler)engineSupport.Classification).FromCodeToURI(engineSupport, code, errors, false, false);
			Condition? referencedCondition = engineSupport.Classification.GetCondition(engineSupport, uri, errors);
			return referencedCondition;
		}

        /// <summary>
        /// Resolves each URI to a condition, with the classification's root URI expanding to every
        /// root concept, and throws if any entry is missing. Without compaction, each concept gives
        /// its code, or its range string when the code is empty, or nothing when both are empty.
        /// With compaction, the entries are turned into ranges, sorted by tree position, and merged
        /// into "code" or "first-last" strings.
        /// </summary>
        public static List<string> MapICD11URIToICD11Codes(List<string> icd11URIList, bool compactRanges = false)
		{
			List<string> errors = new List<string>();
			List<Condition> outCodeList = new List<Condition>();

			if (engineSupport == null || engineSupport.Classification == null)
			{
				engineSupport = new EngineSupport(new ICD11Handler(null, null), null, null, null, null, null, null, null, Language.EN, null); ;
			}


			foreach (var icd11URI in icd11URIList)
			{
				// The root comparison uses the raw entry, while every other entry is trimmed
				// before the lookup.
				if (icd11URI == engineSupport.Classification.GetRoot())
				{
					outCodeList.AddRange(engineSupport.Classification.GetRootConcepts().Select(x => engineSupport.Classification.GetCondition(engineSupport, x.ConceptID, errors)));
					continue;
				}
				outCodeList.Add(engineSupport.Classification.GetCondition(engineSupport, icd11URI.Trim(), errors));
			}

			if (outCodeList.Contains(null) || outCodeList.Select(c => c.Concept).Contains(null))
			{
				throw new NullContributableIdException("Code not found in list");
			}

			if (compactRanges)
			{
				List<List<Condition>> rangeCompactList = new List<List<Condition>>();
				foreach (var cond in outCodeList)
				{
					// A concept with children becomes a pair of its first and last leaf, carrying
					// the original post-coordination code. A leaf stays a one-item entry.
					if (cond.Concept.Children != null && cond.Concept.Children.Any())
					{
						var startCond = new Condition(GetFirstLeafChildren(cond.Concept));
						startCond.PostcoordinationCode = cond.PostcoordinationCode;
						var endCond = new Condition(GetLastLeafChildren(cond.Concept));
						endCond.PostcoordinationCode = cond.PostcoordinationCode;
						rangeCompactList.Add(new List<Condition> { startCond, endCond });
					}
					else
					{
						rangeCompactList.Add(new List<Condition> { cond });
					}
				}

				foreach (var x in rangeCompactList)
				{
					foreach (var y in x)
					{
						if (y == null || y.Concept == null)
						{
							Console.WriteLine("fwe");
						}
					}
				}
				// The entries are sorted by the position of their first concept.
				rangeCompactList.Sort(delegate (List<Condition> t1, List<Condition> t2) { return IsConceptBefore(t1[0].Concept, t2[0].Concept) ? -1 : (IsConceptBefore(t2[0].Concept, t1[0].Concept) ? 1 : 0); });
				Console.WriteLine(string.Join(", ", rangeCompactList.Select(l => string.Join("-", l.Select(c=>((ILinearizationConcept)c.Concept).TheCode)))));
				int i = 0;
				// i advances only when no merge happens, so a widened entry is compared again with
				// its new neighbour.
				while (i < rangeCompactList.Count - 1)
				{
					// The next entry starts inside or under the current one and ends no later than
					// the current end, so it adds nothing and is removed.
					if (IsConceptBefore(rangeCompactList[i].First().Concept, rangeCompactList[i + 1].First().Concept) || ConceptsAreParenting(rangeCompactList[i].First().Concept, rangeCompactList[i + 1].First().Concept))
					{

						if (IsConceptBefore(rangeCompactList[i + 1].First().Concept, rangeCompactList[i].Last().Concept))
						{
							if (IsConceptBefore(rangeCompactList[i + 1].Last().Concept, rangeCompactList[i].Last().Concept) || ConceptsAreParenting(rangeCompactList[i].Last().Concept, rangeCompactList[i + 1].Last().Concept))
							{
								rangeCompactList.RemoveAt(i + 1);
								continue;
							}
						}
					}

					// The next entry touches or overlaps the current one, or starts right after
					// its end, so the current end is moved to the next entry's end. For example,
					// leaves L1-L5 followed by L6 become L1-L6.
					if (ConceptsAreParenting(rangeCompactList[i].Last().Concept, rangeCompactList[i + 1].First().Concept) ||
						IsConceptBefore(rangeCompactList[i + 1].First().Concept, rangeCompactList[i].Last().Concept) ||
						ConceptsAreConsecutive(rangeCompactList[i].Last().Concept, rangeCompactList[i + 1].First().Concept))
					{
						if (rangeCompactList[i].Count == 1)
						{
							rangeCompactList[i].Add(rangeCompactList[i + 1].Last());
						}
						else
						{
							rangeCompactList[i][rangeCompactList[i].Count - 1] = rangeCompactList[i + 1].Last();
						}
						rangeCompactList.RemoveAt(i + 1);
						continue;
					}
					i++;
				}
				// A one-item entry prints its code, and a pair prints "start-end" using the leaf
				// codes.
				return rangeCompactList.Select(l => string.Join("-", l.Select(c => ((ILinearizationConcept)c.Concept).TheCode))).ToList();
			}
			List<string> outCodes = new List<string>();
			foreach(var concept in outCodeList.Select(c => c.Concept).ToList())
			{
				if (((ILinearizationConcept)concept).TheCode == "")
				{
					if(((ILinearizationConcept)concept).GetRangeString() != "")
					outCodes.Add(((ILinearizationConcept)concept).GetRangeString());
				}
				else { 
					outCodes.Add(((ILinearizationConcept)concept).TheCode);
				}
			}
			return outCodes;
		}


	

		/// <summary>
		/// Builds each concept's first-parent chain up to a root and strips the shared top of both
		/// chains. It then compares where the two diverging ancestors sit, among the children of
		/// the deepest shared ancestor or among the ontology's root concepts. Equal concepts are
		/// not before each other. Ordering follows first parents only.
		/// </summary>
		public static bool IsConceptBefore(IConcept first, IConcept second)
		{
			if (first == second)
			{
				Console.WriteLine("False");
				return false;
			}
			List<IConcept> firstAncestors= new List<IConcept> { first };
			while (firstAncestors[firstAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				firstAncestors.Add(firstAncestors[firstAncestors.Count - 1].Parents.ToList()[0]);
			}
			List<IConcept> secondAncestors = new List<IConcept> { second };
			while (secondAncestors[secondAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				secondAncestors.Add(secondAncestors[secondAncestors.Count - 1].Parents.ToList()[0]);
			}
			IConcept anyConceptRoot = firstAncestors.Last();

			// When this loop ends, anyConceptRoot holds the deepest ancestor the two chains share.
			while (firstAncestors.Last() == secondAncestors.Last())
			{
				anyConceptRoot = firstAncestors.Last();
				firstAncestors.Remove(firstAncestors.Last());
				secondAncestors.Remove(secondAncestors.Last());
			}
			// A diverging ancestor with no parents means the two concepts lie under different
			// roots, so the root order decides.
			if (!firstAncestors.Last().Parents.Any())
			{
				return firstAncestors.Last().TheOntology.RootConcepts.ToList().IndexOf(firstAncestors.Last()) < firstAncestors.Last().TheOntology.RootConcepts.ToList().IndexOf(secondAncestors.Last());
			}
			return anyConceptRoot.Children.ToList().IndexOf(firstAncestors.Last()) < anyConceptRoot.Children.ToList().IndexOf(secondAncestors.Last());

		}

		/// <summary>
		/// True when the concepts are the same or one is an ancestor of the other, in either
		/// direction.
		/// </summary>
		public static bool ConceptsAreParenting(IConcept first, IConcept second)
		{
			if (first == second)
			{
				return true;
			}
			if (second.TraverseAncestors().Contains(first))
			{
				return true;
			}
			if (first.TraverseAncestors().Contains(second))
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// True when second comes directly after first in tree order. Below the point where the
		/// chains diverge, first must be the last child at every level and second the first child,
		/// and the two diverging ancestors must be adjacent siblings. For example, under P with
		/// children [Q, R], Q's last child and R's first child are consecutive.
		/// </summary>
		public static bool ConceptsAreConsecutive(IConcept first, IConcept second)
		{
			if (ConceptsAreParenting(first, second))
			{
				return false;
			}
			List<IConcept> firstAncestors = new List<IConcept> { first };
			while (firstAncestors[firstAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				firstAncestors.Add(firstAncestors[firstAncestors.Count - 1].Parents.ToList()[0]);
			}
			List<IConcept> secondAncestors = new List<IConcept> { second };
			while (secondAncestors[secondAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				secondAncestors.Add(secondAncestors[secondAncestors.Count - 1].Parents.ToList()[0]);
			}
			IConcept anyConceptRoot = firstAncestors.Last();

			while (firstAncestors.Last() == secondAncestors.Last())
			{
				anyConceptRoot = firstAncestors.Last();
				firstAncestors.Remove(firstAncestors.Last());
				secondAncestors.Remove(secondAncestors.Last());
			}
			while (firstAncestors.Count > 1)
			{
				if (firstAncestors[0] != firstAncestors[1].Children.Last()) return false;
				firstAncestors.RemoveAt(0);
			}
			while (secondAncestors.Count > 1)
			{
				if (secondAncestors[0] != secondAncestors[1].Children.First()) return false;
				secondAncestors.RemoveAt(0);
			}
			if (!firstAncestors[0].Parents.Any())
			{
				return firstAncestors[0].TheOntology.RootConcepts.ToList().IndexOf(secondAncestors[0]) - firstAncestors[0].TheOntology.RootConcepts.ToList().IndexOf(firstAncestors[0]) == 1;
			}
			return anyConceptRoot.Children.ToList().IndexOf(secondAncestors[0]) - anyConceptRoot.Children.ToList().IndexOf(firstAncestors[0]) == 1;

		}

		/// <summary>
		/// Follows first children down to a leaf; a concept without children is returned as is.
		/// </summary>
		public static IConcept GetFirstLeafChildren(IConcept root)
		{
			if (root.Children != null && root.Children.Any())
			{
				return GetFirstLeafChildren(root.Children.First());
			}
			else
			{
				return root;
			}
		}

		/// <summary>
		/// Follows last children down to a leaf, giving the end of the span a grouping concept
		/// covers.
		/// </summary>
		public static IConcept GetLastLeafChildren(IConcept root)
		{
			if (root.Children != null && root.Children.Any())
			{
				return GetLastLeafChildren(root.Children.Last());
			}
			else
			{
				return root;
			}
		}

		/// <summary>
		/// Turns ICD-10 entries into concepts. "root" gives every root concept, a single code gives
		/// its concept, and an "X-Y" range gives its own concept if one exists under that name,
		/// else the concepts covering X to Y. A dot is inserted after the third character of an
		/// endpoint longer than three with no dot, so "A000" becomes "A00.0".
		/// </summary>
		public static List<IConcept> MapICD10RangeToICD10List(List<string> icd10Range)
		{
			List<string> errors = new List<string>();
			List<IConcept> outConcepts = new List<IConcept>();
			


            ClassificationHandler classification = new ICD10Handler(null);

            foreach (var code in icd10Range)
            {

                string codeLocal = code.Trim();
                // The "root" check compares the untrimmed entry. The local ICD10Handler is used
                // only for this case; every other lookup goes through the static engineSupport,
                // which this method never creates.
                if (code == "root")
                {
                    outConcepts.AddRange(classification.GetRootConcepts());
                    continue;
                }
                List<string> range = codeLocal.Split('-').Select(x => x.Trim()).ToList();
				range = range.Select(x => { if (x.Length > 3 && !x.Contains(".")) { x = x.Insert(3, "."); } return x; }).ToList();
				switch (range.Count)
                {
                    case 1:
                        IConcept referencedCondition = engineSupport.Classification.GetConcept(engineSupport, range[0], errors);
                        if (referencedCondition != null)
                        {
                            outConcepts.Add(referencedCondition);
                        }
                        else
                        {
                            throw new NullContributableIdException("Code not found: " + codeLocal);
                        }
                        break;
                    case 2:
                        var referencedConceptRange = engineSupport.Classification.GetConcept(engineSupport, string.Join("-",range), errors);
                        if (referencedConceptRange != null)
                        {
							outConcepts.Add(referencedConceptRange);
                        }
                        else
                        {
                            var ranges = range.Select(x => engineSupport.Classification.GetConcept(engineSupport, x, errors)).ToList();
                            if (ranges.Contains(null))
                            {
                                throw new NullContributableIdException("Code not found in range: " + range[ranges.IndexOf(null)]);
                            }
                            outConcepts.AddRange(SplitRange(ranges[0], ranges[1]));
							// After a split, the whole accumulated list is re-sorted by ConceptID,
							// including concepts from earlier entries, so output order need not
							// follow input order.
							outConcepts = outConcepts.OrderBy(x => x.ConceptID).ToList();
                        }
						break;
                    default:
                        throw new FormatException("Range has not 2 values: " + codeLocal);
                }
            }
			return outConcepts;
        }

		/// <summary>
		/// Returns the concepts covering start through end in tree order. A group of siblings that
		/// is fully covered is replaced by its parent. If the two are equal or one contains the
		/// other, only the outer one is returned.
		/// </summary>
		private static List<IConcept> SplitRange(IConcept start, IConcept end)
		{
			List<IConcept> outList = new List<IConcept>();
			// startAncestors begins at start's parents and excludes start itself, while
			// endAncestors begins with end. So startAncestors[0] is always the level above the
			// current start node.
			List<IConcept> startAncestors = start.Parents.ToList();
            while (startAncestors[startAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				startAncestors.Add(startAncestors[startAncestors.Count - 1].Parents.ToList()[0]);
			}
			List<IConcept> endAncestors = new List<IConcept> { end };
			while (endAncestors[endAncestors.Count - 1].Parents.ToList().Count > 0)
			{
				endAncestors.Add(endAncestors[endAncestors.Count - 1].Parents.ToList()[0]);
			}


			if (start == end)
			{
				outList.Add(start);
				return outList;
			}
			if (start.DescendantsDistinct().Contains(end))
			{
				outList.Add(start);
				return outList;
			}
			if (end.DescendantsDistinct().Contains(start))
			{
				outList.Add(end);
				return outList;
			}
			outList.Add(start);
            List<IConcept> siblings;
            // Climbs from start until a level shared with end's chain is reached, adding the later
            // siblings at each level. If the parent P has children [a, b, c] and start is a, all
            // three are covered and replaced by P, and the climb continues from P.
            while (startAncestors.Count > 0 && !endAncestors.Contains(startAncestors[0]))
			{
				siblings = startAncestors[0].Children.ToList();
				for (int i = siblings.IndexOf(start) + 1; i < siblings.Count; i++)
				{
					outList.Add(siblings[i]);
				}
				if (siblings.All(x => outList.IndexOf(x)!= -1))
				{
					siblings.ForEach(x => outList.Remove(x));
					outList.Add(startAncestors[0]);
				}
				start = startAncestors[0];
				startAncestors.Remove(startAncestors[0]);
			}
			// start climbed to a root without meeting end's chain, so the root concepts strictly
			// between the two top roots are added.
			if (startAncestors.Count == 0)
			{
				siblings = start.TheOntology.RootConcepts.ToList();
				for (int i = siblings.IndexOf(start) + 1; i < siblings.IndexOf(endAncestors[endAncestors.Count-1]); i++)
				{
					outList.Add(siblings[i]);
				}
			}
			else
			{
				siblings = startAncestors[0].Children.ToList();
				// The child of the shared ancestor on end's path sits one position before the
				// shared ancestor in endAncestors. The siblings strictly between the two branches
				// are added.
				for (int i = siblings.IndexOf(start) + 1; i < siblings.IndexOf(endAncestors[endAncestors.IndexOf(startAncestors[0])-1]); i++)
				{
					outList.Add(siblings[i]);
				}
			}
			// Removing end from its own chain makes endAncestors[0] end's parent, matching how
			// startAncestors is laid out.
			endAncestors.Remove(endAncestors[0]);
			outList.Add(end);
			while (endAncestors.Count > 0 && !startAncestors.Contains(endAncestors[0]))
			{
				siblings = endAncestors[0].Children.ToList();
				// Adds the siblings that come before end at each level on the way up, with the
				// same collapse into the parent as on the start side.
				for (int i = 0; i < siblings.IndexOf(end); i++)
				{
					outList.Add(siblings[i]);
				}
				if (siblings.All(x => outList.IndexOf(x) != -1))
				{
					siblings.ForEach(x => outList.Remove(x));
					outList.Add(endAncestors[0]);
				}
				end = endAncestors[0];
				endAncestors.Remove(endAncestors[0]);
			}
			// At the shared level, if every child is now covered, the children are replaced by the
			// shared ancestor taken from end's chain.
			if (startAncestors.Count > 0)
			{
				siblings = startAncestors[0].Children.ToList();
				if (siblings.All(x => outList.IndexOf(x) != -1))
				{
					siblings.ForEach(x => outList.Remove(x));
					outList.Add(endAncestors[0]);
				}
			}
			return outList;
		}



	}

}
