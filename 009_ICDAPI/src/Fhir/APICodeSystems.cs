/*
 * Builds FHIR CodeSystem resources for the ICD-11 releases picked by a configured regex: one for
 * each release's foundation and one for each of its listed linearizations. Each resource is paired
 * with the ontology it describes. The lookup methods then map between resource id, canonical url
 * plus version, and ontology in both directions. Search filtering adds lazy Where clauses over
 * that one list, one per recognised query parameter. A second class derives the title, id and url
 * of a postcoordination value set from an entity and an axis.
 */
using ICDTextAnalyzers;

using Hl7.Fhir.Model;
using Hl7.Fhir.Utility;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using HI = Microsoft.AspNetCore.Html.HtmlString;
using Language = OCT.Base.Language;

namespace ICDAPI.Fhir {
    public class APICodeSystems
    {
        /// <summary>
        /// Each name matches three query forms: bare for a prefix match, ":exact" for equality and
        /// ":contains" for a substring match. "url" and "system" both read Url. The dynamic result
        /// is cast to object so that "?." and ToString run on the boxed value.
        /// </summary>
        private readonly (string paramName, Func<CodeSystem, dynamic> getValue)[] _paramToFieldMap = {
            ("_id", cs => cs.Id),
            ("_lastUpdated", cs => cs.Meta.LastUpdated),
            ("url", cs => cs.Url),
            ("name", cs => cs.Name),
            ("title", cs => cs.Title),
            ("description", cs => cs.Description),
            ("status", cs => cs.Status?.GetLiteral()),
            ("version", cs => cs.Version),
            ("system", cs => cs.Url)
        };

        /// <summary>
        /// Filled only in the constructor, in release order, with each foundation ahead of its
        /// linearizations; every lookup below scans it linearly.
        /// </summary>
        private List<CodeSystemInfo> _codeSystemLookup = new List<CodeSystemInfo>();

        public APICodeSystems(ServiceConfig conf, Microsoft.Extensions.Configuration.IConfiguration confSettings)
        {
            var fhirSupportRegex = confSettings.GetValue<string>("includeFhirReleaseIdsRegex");
            // Releases whose versionIdentifier does not match the regex get no code systems at
            // all.
            foreach (var release in conf.ICD11Conf.versions.Where(c => System.Text.RegularExpressions.Regex.IsMatch(c.versionIdentifier, fhirSupportRegex))) {
                var langs = release.languages.Select(l => Language.GetLanguage(l));
                // The resource is always built from the historical foundation entry. For the
                // default release, however, the paired ontology is conf.ICD11Foundation, so
                // GetICD11CodeSystemFromOnt finds that release only by that instance.
                var codeSystem = CreateICD11CodeSystem(conf.HistoricalFoundations[release.versionIdentifier], release.versionIdentifier, langs);
                codeSystem.Version = release.versionIdentifier;
                _codeSystemLookup.Add(new CodeSystemInfo { 
                        TheCodeSystem = codeSystem,
                        TheOntology = release.defaultVersion ? conf.ICD11Foundation : conf.HistoricalFoundations[release.versionIdentifier]
                    });
                foreach (var l in release.linearizations) {
                    // The linearization is looked up by its lower-cased id and then narrowed to
                    // this release's version.
                    var lin = (OCT.LinearizationsNS.ILinearization)conf.Icd11Linearizations[l.linearizationId.ToLower()].GetVersion(release.versionIdentifier);
                    var csLin = CreateICD11CodeSystem(lin, release.versionIdentifier, langs);
                    csLin.Version = release.versionIdentifier;
                    _codeSystemLookup.Add(new CodeSystemInfo { 
                        TheCodeSystem = csLin,
                        TheOntology = lin
                    });
                }
            }
        }

        public IEnumerable<CodeSystem> GetAllICD11CodeSystems() => _codeSystemLookup.Select(cs => cs.TheCodeSystem);

        /// <summary>
        /// Parameters combine with AND. A parameter that matches no form sets unsupportedParameter
        /// but filters nothing. For example, "name=ICD&amp;status:exact=active" keeps resources
        /// whose Name starts with "ICD" and whose status code is exactly "active". A repeated key
        /// adds another filter.
        /// </summary>
        public IEnumerable<CodeSystem> GetFilteredICD11CodeSystems(IEnumerable<KeyValuePair<string, string>> parameters, out bool unsupportedParameter) {
            unsupportedParameter = false;
            IEnumerable<CodeSystem> cs = GetAllICD11CodeSystems();
            foreach (var pInQuery in parameters) {
                bool parameterSupported = false;
                foreach (var supportedP in _paramToFieldMap) {
                    if (pInQuery.Key == $"{supportedP.paramName}:exact") {
                        // Exact match compares the field's string form (the FHIR code for status)
                        // with the query string; a field without a value never matches.
                        cs = cs.Where(cs => ((object)supportedP.getValue(cs))?.ToString() == pInQuery.Value);
                        parameterSupported = true;
                    }
                    else if (pInQuery.Key == supportedP.paramName) {
                        // A field without a value yields null, and "== true" turns that into no
                        // match rather than an exception. The lambdas capture per-iteration
                        // foreach variables, so each deferred filter keeps its own parameter and
                        // getter.
                        cs = cs.Where(cs => ((object)supportedP.getValue(cs))?.ToString().StartsWith(pInQuery.Value) == true);
                        parameterSupported = true;
                    }
                    else if (pInQuery.Key == $"{supportedP.paramName}:contains") {
                        cs = cs.Where(cs => ((object)supportedP.getValue(cs))?.ToString().Contains(pInQuery.Value) == true);
                        parameterSupported = true;
                    }
                }
                if (!parameterSupported) {
                    unsupportedParameter = true;
                }
            }
            // Nothing is evaluated until the caller enumerates the result.
            return cs;
        }

        /// <summary>
        /// Because IOntology is an interface, "==" compares references. SingleOrDefault throws if
        /// two entries share one ontology instance.
        /// </summary>
        public CodeSystem GetICD11CodeSystemFromOnt(OCT.Base.IOntology ont) => _codeSystemLookup.Where(cs => cs.TheOntology == ont).SingleOrDefault().TheCodeSystem;

        public CodeSystem GetICD11CodeSystemFromUrl(string url, string? version = null) {
            if (version == null) {
                // With no version, the highest Version under default string ordering wins, so
                // "2024-01" beats "2023-01". The method returns null when no url matches.
                return _codeSystemLookup.Where(cs => cs.TheCodeSystem.Url == url).OrderByDescending(cs => cs.TheCodeSystem.Version).Select(cs => cs.TheCodeSystem).FirstOrDefault();
            }
            else {
                return _codeSystemLookup.Where(cs => cs.TheCodeSystem.Url == url && cs.TheCodeSystem.Version == version).Select(c => c.TheCodeSystem).FirstOrDefault();
            }
        }

        public CodeSystem GetICD11CodeSystemFromResourceId(string id) => _codeSystemLookup.Where(cs => cs.TheCodeSystem.Id == id).Select(c => c.TheCodeSystem).FirstOrDefault();

        /// <summary>
        /// Uses the same selection rules as GetICD11CodeSystemFromUrl but returns the paired
        /// ontology, so both calls agree for the same url and version.
        /// </summary>
        public OCT.Base.IOntology GetOntFromCodeSystemUrl(string url, string? version = null) {
            if (version == null) {
                return _codeSystemLookup.Where(cs => cs.TheCodeSystem.Url == url).OrderByDescending(cs => cs.TheCodeSystem.Version).Select(cs => cs.TheOntology).FirstOrDefault();
            }
            else {
                return _codeSystemLookup.Where(cs => cs.TheCodeSystem.Url == url && cs.TheCodeSystem.Version == version).Select(c => c.TheOntology).FirstOrDefault();
            }
        }

        static string GetResourceId(string ontId, string versionId) => ontId.Replace("_", "-") + "-" + versionId;


        /// <summary>
        /// A linearization gets its url without the minor version and "classified-with" hierarchy.
        /// Any other ontology is treated as the foundation, with its full URI and "is-a" hierarchy.
        /// </summary>
        static CodeSystem CreateICD11CodeSystem(OCT.Base.IOntology ont, string versionId, IEnumerable<OCT.Base.Language> langs) {
            var cs = new CodeSystem();
            if (ont is OCT.LinearizationsNS.ILinearization lin) {
                cs.Url = lin.URIWithoutMinorVersion; // could be ont.URI with whocFull as the default language
                cs.HierarchyMeaning = CodeSystem.CodeSystemHierarchyMeaning.ClassifiedWith;
                // With version "2024-01", MMS gives the id "ICD-11-MMS-2024-01". Any other
                // linearization gives "<LinearizationID>-2024-01".
                if (lin.LinearizationID == "MMS") {
                    cs.Id = "ICD-11-MMS-" + versionId;
                }
                else {
                    cs.Id = lin.LinearizationID + "-" + versionId;
                }
            }
            else {
                cs.Url = ont.URI;
                cs.HierarchyMeaning = CodeSystem.CodeSystemHierarchyMeaning.IsA;
                cs.Id = "WHOFICFoundation-" + versionId;
            }
            cs.Version = versionId;
            cs.Name = ont.GetLocalizedLongName(Language.EN);
            cs.Publisher = "World Health Organization";
            cs.VersionId = versionId;
            cs.Meta.VersionId = versionId;
            cs.Meta.LastUpdated = ont.Date;
            cs.Description = new Markdown(ont.GetLocalizedLongName(Language.EN));
            // English is skipped because Name and Description already hold English text. Each
            // other language adds one translation extension to the description, holding the long
            // name, a newline and the description, and one to the name, holding the long name
            // only.
            foreach (Language l in langs.Where(langs => langs != Language.EN)) {
                cs.DescriptionElement.Extension.Add(new Extension 
                { 
                    Url= "http://hl7.org/fhir/StructureDefinition/translation",
                    Extension = new List<Extension>() { 
                        new Extension { Url = "lang", Value = new Code(l.LanguageCode) },
                        new Extension { Url = "content", Value = new Markdown(ont.GetLocalizedLongName(l) + "\n" + ont.GetLocalizedDescription(l))}
                    }
                });
                cs.NameElement.Extension.Add(new Extension 
                { 
                    Url= "http://hl7.org/fhir/StructureDefinition/translation",
                    Extension = new List<Extension>() { 
                        new Extension { Url = "lang", Value = new Code(l.LanguageCode) },
                        new Extension { Url = "content", Value = new FhirString(ont.GetLocalizedLongName(l)) }
                    }
                });
            }
            cs.CaseSensitive = false;
            cs.Compositional = true;
            cs.VersionNeeded = false;
            // Concepts are not embedded in the resource; only its metadata is published.
            cs.Content = CodeSystemContentMode.NotPresent;
            cs.Experimental = true;
            cs.Status = PublicationStatus.Active;
            return cs;
        }
    }

    /// <summary>
    /// Identifies the value set of allowed values for one postcoordination axis of one
    /// linearization entity; Title, Id and Url are all computed on each access from the two
    /// properties.
    /// </summary>
    public class PostcoordinationValueSetInfo
    {
        public OCT.PostCoordination.IPostcoordinatableLinearizationConcept LinearizationEntity { get; set; }
        public OCT.PostCoordination.PostcoordinationAxis Axis { get; set; }

        public string Title => $"Postcoordination scale {Axis.ReadableAxisName} for entity {LinearizationEntity.URI}";
        public string Id => Url.Replace("http://id.who.int/icd/release/", "VS.").Replace("/", ".");
        // suppose we could use canonical versioned url (with the version of the foundation + linearization) as <url>|<foundation/linearization release version>
        public string Url => LinearizationEntity.URI + "/pcs/" + Axis.SimplifiedAxisName;
    }
}
