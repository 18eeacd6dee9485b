using CsvHelper;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OCT.Base;
using OCT.ClaML;
using OCT.ClaML.ICD10;
using OCT.ICD11;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using OCT.SimpleText;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DorisRuleEngine
{
    /// <summary>
    /// Represents a generic classification handler.
    /// </summary>
    public abstract class ClassificationHandler
    {
        /// <summary>
        /// Gets the classification used for processing the DC.
        /// </summary>
        /// <value>Gets the classification.</value>
        public abstract Classification GetClassification { get; }

        /// <summary>
        /// Gets the classification handler's set input file path.
        /// </summary>
        /// <value>Gets the classification handler's set input.</value>
        public abstract string SetsInput { get; }

        /// <summary>
        /// Gets the classification handler's sequence input file path.
        /// </summary>
        /// <value>Gets the classification handler's sequence's input file.</value>
        public abstract string SequenceInput { get; }

        /// <summary>
        /// Gets the classification handler's add codes input file path.
        /// </summary>
        /// <value>Gets the classification handler's add codes input.</value>
        public abstract string AddCodesInput { get; }

        /// <summary>
        /// Gets the classification handler's age related input file path.
        /// </summary>
        /// <value>Gets the classification handler's age related input.</value>
        public abstract string AgeRelatedInput { get; }

        /// <summary>
        /// Gets the classification handler's ontology.
        /// </summary>
        /// <value>Gets the classification handler's ontology.</value>
        public abstract IOntology Ontology { get; }

        /// <summary>
        /// Gets or sets the local path.
        /// </summary>
        /// <value>The local path.</value>
        public static string LocalPath { get; set; }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>Doris.Condition.</returns>
        public abstract DeathCertificate.Doris.Condition GetCondition(EngineSupport engineSupport, string id, List<string> errors);

        /// <summary>
        /// Gets the concept.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>IConcept.</returns>
        public abstract IConcept GetConcept(EngineSupport engineSupport, string id, List<string> errors);

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns>System.String.</returns>
        public abstract string GetRoot();

        /// <summary>
        /// Determines whether the specified value is root concept.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the specified value is root concept; otherwise, <c>false</c>.</returns>
        public abstract bool IsRootConcept(string value);

        /// <summary>
        /// Gets the root concepts.
        /// </summary>
        /// <returns>List&lt;IConcept&gt;.</returns>
        public abstract List<IConcept> GetRootConcepts();

        /// <summary>
        /// Gets the given code formatted based on the classification in use.
        /// </summary>
        /// <param name="s">The s.</param>
        public string GetFormatedCode(string s)
        {
            // The dot positions, 3 for ICD-10 and 4 for ICD-11, match where each handler's
            // GetConcept inserts a dot. Other classifications return the code unchanged.
            return GetClassification switch
            {
                Classification.ICD10 => s.AddIfMissing('.', 3),
                Classification.ICD11 => s.AddIfMissing('.', 4),
                _ => s,
            };
        }

        /// <summary>
        /// Gets the underlying ontology.
        /// </summary>
        /// <param name="entity" type="IConcept">
        /// <paramref name="entity"/>
        /// </param>
        public static IOntology GetOntology(IConcept entity)
        {
            // A linearization concept yields its linearization, not the foundation ontology behind
            // it.
            IOntology? result = null;
            if (entity is ILinearizationConcept lc)
            {
                result = lc.TheLinearization;
            }
            else if (entity is ClaMLClassItem)
            {
                result = entity.TheOntology;
            }
            else
            {
                // Anything else, including null and concepts of other ontology types, throws.
                throw new Exception("Set Contains expects a linearization concept or a ClaMLClassItem");
            }

            return result;
        }
    }

    /// <summary>
    /// Represents the handler for the ICD-11 classification.
    /// </summary>
    public class ICD11Handler : ClassificationHandler
    {
        /// <summary>
        /// These are bare relative file names. This handler only reports them and never opens them.
        /// </summary>
        private readonly string setsPath = "ValueSets.json";
        private readonly string sequencesPath = "Rules.json";
        private readonly string addCodesPath = "AddCodes.json";
        private readonly string ageRelatedInput = "AgeRelated.csv";
        private ILinearizableOntology icd11Foundation;

        private IOntology _mms;

        /// <summary>
        /// The root
        /// </summary>
        public const string root = "http://id.who.int/icd/release/11/mms";
        /// <summary>
        /// Initializes a new instance of the <see cref="ICD11Handler"/> class.
        /// </summary>
        /// <param name="ont">The ont.</param>
        /// <param name="lang">The lang.</param>
        public ICD11Handler(ILinearizableOntology? ont = null, string? lang = null)
        {
            if (ont != null)
            {
                // A supplied ontology is used as is, and the language is then ignored.
                icd11Foundation = ont;
            }
            else
            {
                // A null or empty language falls back to "en". Any other value goes through
                // GetLang before the cloud version text is built.
                string version = lang == null || lang == "" ? "en" : DorisRuleEngine.Utils.Utils.GetLang(lang);
                icd11Foundation = ICD11RelatedExtensions.CreateFromCloudUsingVersionText($"cloud_2024-01-09_prerelease-icf-mms_{version}");
            }

            // Other members cast _mms back to InMemoryLinearization, so the ontology must produce
            // an in-memory MMS linearization. The cast here throws if it does not.
            _mms = (InMemoryLinearization)icd11Foundation.GetLinearization(GetLinearizationID);
        }

        /// <summary>
        /// Gets the classification handler's Set input file path.
        /// </summary>
        /// <value>Gets the classification handler's Sets input.</value>
        public override string SetsInput => setsPath;

        /// <summary>
        /// Gets the classification handler's Sequence input file path.
        /// </summary>
        /// <value>Gets the set ht e classification handler's Sequence input.</value>
        public override string SequenceInput => sequencesPath;

        /// <summary>
        /// Gets the classification handler's AddCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AddCodes input.</value>
        public override string AddCodesInput => addCodesPath;

        /// <summary>
        /// Gets the classification handler's AgeRelatedCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AgeRelatedCodes input.</value>
        public override string AgeRelatedInput => ageRelatedInput;

        /// <summary>
        /// Gets the classification's ontology.
        /// </summary>
        /// <value>Gets the classification handler's ontology.</value>
        public override IOntology Ontology => _mms;

        /// <summary>
        /// Gets the classification.
        /// </summary>
        /// <value>Gets the classification.</value>
        public override Classification GetClassification => Classification.ICD11;

        /// <summary>
        /// Gets the linearization identifier.
        /// </summary>
        /// <value>Gets the linearization identifier.</value>
        public static string GetLinearizationID => "MMS";
        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>Doris.Condition.</returns>
        public override DeathCertificate.Doris.Condition GetCondition(EngineSupport engineSupport, string id, List<string> errors)
        {
            // A null or empty id is reported with the same localised message as an unresolved one.
            if (id is null || id == "")
            {
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }

            List<string> ids;

            if (!id.Contains("http"))
            {
                // Without a URI, '/' separates a stem code from the codes combined with it, and
                // spaces are dropped first. For example, "AB12.3 / XY45" yields "AB12.3" and
                // "XY45".
                ids = id.Replace(" ", "").Split('/').Select(x => x.Trim(['\r', '\n', '\t'])).ToList();
            }
            else
            {
                // Stacked URIs are themselves full of slashes, so each "/http" that starts a new
                // URI becomes "$http" and the split is on '$'. For example, "A/httpB" yields "A"
                // and "httpB", while the slashes inside each URI stay intact.
                ids = id.Replace(" ", "").Replace("/http", "$http").Split('$').Select(x => x.Trim(['\r', '\n', '\t'])).ToList();
            }

            ids = ids.Select(s =>
            {
                // This removes a path segment of four digits, a hyphen and two digits, so a
                // release-specific URI can match the versionless one. For example,
                // ".../11/1234-56/mms" becomes ".../11/mms". At the end of the string the segment
                // leaves a trailing "/".
                const string pattern = @"/\d{4}-\d{2}(/|$)";
                return Regex.Replace(s, pattern, "/");
            }).ToList();
            List<List<IConcept>> results = [];
            foreach (string f in ids)
            {
                // Within one group, '&' joins members that are resolved separately. The errors
                // list is shared with the caller, so any entry already in it, even one added
                // before this call, ends the method here. An empty list is needed on entry to get
                // a result.
                List<IConcept> conc = f.Split('&').ToList().Select(x => x.Trim(['\r', '\n', '\t'])).Select(x => GetConcept(engineSupport, x, errors)).ToList();
                if (errors.Count > 0)
                {
                    return null;
                }

                // Any member that resolved to null rejects the whole input, not just that member.
                if (conc.Contains(null))
                {
                    errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                    return null;
                }

                results.Add(conc);
            }

            // If a later group's first concept causes the first group's first concept, that group
            // moves to the front so the causing condition becomes the stem. Only the first match
            // moves.
            for (int i = 1; i < results.Count; i++)
            {
                if (DCReasoner.IsCausingConditionOf(results[i][0] as InMemoryLinearizationConcept, results[0][0] as InMemoryLinearizationConcept))
                {
                    results.Move(i, 0);
                    break;
                }
            }

            // If any concept has no code, no code string can be built. The result is then built
            // from the first concept's ID alone with ReuseFoundation, and every other group and
            // member is left out.
            if (!results.All(l => l.All(c => ((ILinearizationConcept)c).TheCode != null && ((ILinearizationConcept)c).TheCode != "")))
            {
                DeathCertificate.Doris.Condition con = new(new PostcoordinationCodeSet((ILinearization)_mms, results[0][0].ConceptID, PCCSSourceEnum.ReuseFoundation));

                return con.Concept != null ? con : null;
            }
            else
            {
                // Codes are joined back in the same shape they were parsed from: '&' inside a
                // group and '/' between groups. For example, [[A,B],[C]] becomes "A&B/C".
                var res = PostcoordinationCodeSet.CreateFromCode((ILinearization)_mms, string.Join("/", results.Select(l => string.Join("&", l.Select(c => ((ILinearizationConcept)c).TheCode)))), true);
                if (res.Error)
                {
                    errors.Add(res.ErrorMessage);
                    return null;
                }

                DeathCertificate.Doris.Condition c = new(res.PCCS);

                return c.Concept != null ? c : null;
            }
        }

        /// <summary>
        /// Converts an EC to a URI.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <param name="ignoreMissing">not read: a code that is not found is always added to errors, which the callers rely on</param>
        /// <param name="forceTerminal">only return terminal uri</param>
        public string FromCodeToURI(EngineSupport engineSupport, string? id, List<string> errors, bool ignoreMissing = true, bool forceTerminal = true)
        {
            id = id?.Trim();

            if (id is null || id == "")
            {
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }

            try
            {
                var res = PostcoordinationCodeSet.CreateFromCode((ILinearization)_mms, id, true);
                if (!res.Error)
                {
                    // forceTerminal is passed on to the code set, and the URI that comes back is
                    // normalised to root by UriToId.
                    return UriToId(res.PCCS.GetTheURIString(forceTerminal, false));
                }

                // A code that fails to parse and one that throws while parsing both add the same
                // localised message and return null.
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }
            catch (Exception)
            {
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }
        }

        /// <summary>
        /// Gets the eC from code.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        public PostcoordinationCodeSetResult GetPCFromCode(EngineSupport engineSupport, string? id)
        {
            // Empty input and exceptions give null. A result whose Error flag is set is still
            // returned, so callers check Error as well as null.
            id = id?.Trim();

            if (id is null || id == "")
            {
                return null;
            }

            try
            {
                return PostcoordinationCodeSet.CreateFromCode((ILinearization)_mms, id, true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// U to ID.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public static string UriToId(string uri)
        {
            // The pattern matches the release prefix plus up to 20 characters before "mms" and
            // replaces it with root. This drops any release segment in between. The quantifier is
            // greedy, so within those 20 characters the last "mms" is the one matched.
            string pattern = @"http:\/\/id\.who\.int\/icd\/release.{0,20}mms";
            string replacement = root;

            return Regex.Replace(uri, pattern, replacement);
        }

        /// <summary>
        /// Gets the concept.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>IConcept.</returns>
        public override IConcept GetConcept(EngineSupport engineSupport, string id, List<string> errors)
        {
            if (id is null || id == "")
            {
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }

            // Only URIs are split here, at "/http". A code string such as "A/B" stays one id. The
            // lazy match keeps each part up to its first '&', so "U1&U2" is looked up as "U1".
            List<string> ids = id.Replace(" ", "").Replace("/http", "$http").Split('$').Select(x => x.Trim(['\r', '\n', '\t'])).Select(x => Regex.Match(x, ".+?(?=&|$)").Value).ToList();
            List<IConcept?> concepts = [];
            foreach (string idselem in ids)
            {
                // Lookups run from the most exact to the loosest: linearization URI, versionless
                // linearization URI, foundation URI projected to MMS, and finally code. A string
                // is treated as a code only when no URI matches.
                IConcept idelem = (InMemoryLinearizationConcept)((InMemoryLinearization)_mms).GetLinearizationConcept(idselem);
                if (idelem == null)
                {
                    idelem = (InMemoryLinearizationConcept)((InMemoryLinearization)_mms).GetLinearizationConceptByVersionlessLinUri(idselem);
                }

                if (idelem == null)
                {
                    idelem = GetFromFoundation(idselem);
                }

                if (idelem == null)
                {
                    idelem = GetFromCode(idselem);
                }

                if (idelem == null)
                {
                    errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                    return null;
                }

                concepts.Add(idelem);
            }

            if (concepts.Count == 0)
            {
                errors.Add(string.Format(engineSupport.GetText("RE_W_IV_LinearizationMMSNotFound"), id));
                return null;
            }

            // Every part must resolve or the call returns null, but only the first part's concept
            // is returned.
            return concepts[0];
        }

        private IConcept GetFromFoundation(string id)
        {
            InMemoryConcept c = (InMemoryConcept)((IOntology)icd11Foundation).GetConcept(id);
            if (c == null)
            {
                return null;
            }

            return (InMemoryLinearizationConcept)c.GetLinearizationProjectionEntity("MMS");
        }

        private IConcept GetFromCode(string id)
        {
            // Codes starting with X or x are left as they are. Any other code longer than four
            // characters gets a dot at index 4 unless one is already there. For example, "AB12C"
            // becomes "AB12.C".
            if (!id.StartsWith("X") && !id.StartsWith("x"))
            {
                if (id.Length > 4)
                {
                    if (id[4] != '.')
                    {
                        id = id.Insert(4, ".");
                    }
                }
            }

            return (InMemoryLinearizationConcept)((InMemoryLinearization)_mms).GetLinearizationConceptByCode(id);
        }
        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetRoot()
        {
            return root;
        }

        /// <summary>
        /// Determines whether the specified value is root concept.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the specified value is root concept; otherwise, <c>false</c>.</returns>
        public override bool IsRootConcept(string value)
        {
            // The value is compared to the versionless root. A release-specific URI matches only
            // after UriToId.
            return value == root;
        }

        /// <summary>
        /// Gets the root concepts.
        /// </summary>
        /// <returns>List&lt;IConcept&gt;.</returns>
        public override List<IConcept> GetRootConcepts()
        {
            return _mms.RootConcepts.ToList();
        }
    }

    /// <summary>
    /// Represents the handler for the ICD-10 classification.
    /// </summary>
    public class ICD10Handler : ClassificationHandler
    {
        private readonly string setsPath = "ValueSets.json";
        private readonly string sequencesPath = "Rules.json";
        private readonly string addCodesPath = "AddCodes.json";
        private readonly string ageRelatedInput = "AgeRelated.csv";

        private IOntology _ontology;

        /// <summary>
        /// The root
        /// </summary>
        public const string root = "root";
        /// <summary>
        /// Initializes a new instance of the <see cref="ICD10Handler"/> class.
        /// </summary>
        /// <param name="ont">The ont.</param>
        public ICD10Handler(ICD10Classification ont)
        {
            if (ont != null)
            {
                _ontology = ont;
            }
            else
            {
                // With no ontology supplied, LocalPath must already be set. Path.Combine throws on
                // a null path.
                _ontology = new ICD10Classification("2019", Path.Combine(LocalPath, "icd102019en.xml"), "en", (ILanguageResource)null, false, true, true);
            }
        }

        /// <summary>
        /// Gets the classification handler's Set input file path.
        /// </summary>
        /// <value>Gets the classification handler's Sets input.</value>
        public override string SetsInput => setsPath;

        /// <summary>
        /// Gets the classification handler's Sequence input file path.
        /// </summary>
        /// <value>Gets the set ht e classification handler's Sequence input.</value>
        public override string SequenceInput => sequencesPath;

        /// <summary>
        /// Gets the classification handler's AddCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AddCodes input.</value>
        public override string AddCodesInput => addCodesPath;

        /// <summary>
        /// Gets the classification handler's AgeRelatedCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AgeRelatedCodes input.</value>
        public override string AgeRelatedInput => ageRelatedInput;

        /// <summary>
        /// Gets the classification's ontology.
        /// </summary>
        /// <value>Gets the classification handler's ontology.</value>
        public override IOntology Ontology => _ontology;

        /// <summary>
        /// Gets the classification.
        /// </summary>
        /// <value>Gets the classification.</value>
        public override Classification GetClassification => Classification.ICD10;

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetRoot()
        {
            return root;
        }

        /// <summary>
        /// Determines whether the specified value is root concept.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the specified value is root concept; otherwise, <c>false</c>.</returns>
        public override bool IsRootConcept(string value)
        {
            // ICD-10 and SMoL both use the plain marker "root", so the comparison is an exact
            // string match.
            return value == root;
        }

        /// <summary>
        /// Gets the root concepts.
        /// </summary>
        /// <returns>List&lt;IConcept&gt;.</returns>
        public override List<IConcept> GetRootConcepts()
        {
            return _ontology.RootConcepts.ToList();
        }
        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>Doris.Condition.</returns>
        public override DeathCertificate.Doris.Condition GetCondition(EngineSupport engineSupport, string id, List<string> errors)
        {
            // GetConcept reports its own errors. A Condition is still built around a null concept
            // and then discarded by the check below.
            DeathCertificate.Doris.Condition c = new(GetConcept(engineSupport, id, errors), null);

            return c.Concept != null ? c : null;
        }

        /// <summary>
        /// Gets the concept.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>IConcept.</returns>
        public override IConcept GetConcept(EngineSupport engineSupport, string id, List<string> errors)
        {
            if (id is null || id == "")
            {
                errors.Add("The category Id is missing");
                return null;
            }

            IConcept h;
            string idc = id;
            h = _ontology.GetConcept(idc);
            if (h != null)
            {
                return h;
            }

            // The id is first tried exactly as given. Only after that fails is a dot inserted at
            // index 3 when missing, so "A001" is retried as "A00.1". Ids of three characters or
            // fewer get only the first lookup.
            if (id.Length > 3)
            {
                if (id[3] != '.')
                {
                    idc = idc.Insert(3, ".");
                }
            }

            h = _ontology.GetConcept(idc);
            if (h == null)
            {
                // Unlike ICD-11, the messages here are fixed English text, not localised through
                // engineSupport.
                errors.Add("ICD-10 category not found: " + id);
                return null;
            }

            return h;
        }
    }

    /// <summary>
    /// Represents the handler for the SMoL nvolvement indicators.
    /// </summary>
    public class SMoLHandler : ClassificationHandler
    {
        /// <summary>
        /// SMoL rule files live under Data folders. The ICD handlers give bare file names, and the
        /// age-related file is the same for all three handlers.
        /// </summary>
        private readonly string setsPath = Path.Combine("Data", "Sets", "SMoL.json");
        private readonly string sequencesPath = Path.Combine("Data", "Sequences", "SMoL.json");
        private readonly string addCodesPath = Path.Combine("Data", "AddCodes", "SMoL.json");
        private readonly string ageRelatedInput = "AgeRelated.csv";

        /// <summary>
        /// Static, so every SMoLHandler shares one ontology, loaded on first use of the type from a
        /// path relative to the working directory. A load failure surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static readonly IOntology _ontology = SimpleTextOntology.LoadFromText(Path.Combine("Data", "SMoL", "SMoL_ICD.txt"), "SMoL");

        /// <summary>
        /// The root
        /// </summary>
        public const string root = "root";

        /// <summary>
        /// Gets the classification handler's Set input file path.
        /// </summary>
        /// <value>Gets the classification handler's Sets input.</value>
        public override string SetsInput => setsPath;

        /// <summary>
        /// Gets the classification handler's Sequence input file path.
        /// </summary>
        /// <value>Gets the set ht e classification handler's Sequence input.</value>
        public override string SequenceInput => sequencesPath;

        /// <summary>
        /// Gets the classification handler's AddCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AddCodes input.</value>
        public override string AddCodesInput => addCodesPath;

        /// <summary>
        /// Gets the classification handler's AgeRelatedCode input file path.
        /// </summary>
        /// <value>Gets the classification handler's AgeRelatedCodes input.</value>
        public override string AgeRelatedInput => ageRelatedInput;

        /// <summary>
        /// Gets the classification's ontology.
        /// </summary>
        /// <value>Gets the classification handler's ontology.</value>
        public override IOntology Ontology => _ontology;

        /// <summary>
        /// Gets the classification.
        /// </summary>
        /// <value>Gets the classification.</value>
        public override Classification GetClassification => Classification.SMoL;

        /// <summary>
        /// Gets the root.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string GetRoot()
        {
            return root;
        }

        /// <summary>
        /// Determines whether the specified value is root concept.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the specified value is root concept; otherwise, <c>false</c>.</returns>
        public override bool IsRootConcept(string value)
        {
            return value == root;
        }

        /// <summary>
        /// Gets the root concepts.
        /// </summary>
        /// <returns>List&lt;IConcept&gt;.</returns>
        public override List<IConcept> GetRootConcepts()
        {
            return _ontology.RootConcepts.ToList();
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>Doris.Condition.</returns>
        public override DeathCertificate.Doris.Condition GetCondition(EngineSupport engineSupport, string id, List<string> errors)
        {
            DeathCertificate.Doris.Condition c = new(GetConcept(engineSupport, id, errors), null);

            return c.Concept != null ? c : null;
        }

        /// <summary>
        /// Gets the concept.
        /// </summary>
        /// <param name="engineSupport">The engine support.</param>
        /// <param name="id">The id.</param>
        /// <param name="errors">The errors.</param>
        /// <returns>IConcept.</returns>
        public override IConcept GetConcept(EngineSupport engineSupport, string id, List<string> errors)
        {
            if (id is null || id == "")
            {
                errors.Add("The category Id is missing");
                return null;
            }

            // The id is used exactly as given, with no dot inserted. When nothing is found, null
            // is returned and nothing is added to errors.
            return _ontology.GetConcept(id);
        }
    }
}
