/*
 * Serves the FHIR R4 CodeSystem and ValueSet endpoints: it answers reads, searches and the lookup,
 * validate-code and expand operations, and refuses create, delete, history and capability calls.
 * The ResourceName property selects which of the two resource types a call acts on, and every
 * public entry point branches on it, so it must be set before any call (and RequestDetails too,
 * before a search). Operation requests flow from PerformOperation into private handlers that read
 * the FHIR Parameters and resolve a code system or value set through the injected APICodeSystems
 * and APIValueSets. They then pick a display language and return Parameters, a ValueSet or an
 * OperationOutcome. Both searches delegate filtering to the same helpers and share one bundle
 * builder, which adds paging links driven by _count and _getpagesoffset.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Hl7.Fhir.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using ICDAPI;
using OCT.Base;

using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using Microsoft.AspNetCore.WebUtilities;
using Hl7.Fhir.WebApi;
using Hl7.Fhir.Utility;
using Microsoft.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using ICDAPI.Controllers;


namespace ICDAPI.Fhir
{
    public class ICDAPIResourceService : IFhirResourceServiceR4<IServiceProvider>
    {

        /// <summary>
        /// Supplies the base URI that SearchResult puts on the bundle and into each entry's full
        /// URL; SearchResult reads it without a null check, so it must be set before any search.
        /// </summary>
        public  ModelBaseInputs<IServiceProvider> RequestDetails { get; set; }


        /// <summary>
        /// The injected services are kept for the lifetime of this instance. The code system and
        /// value set helpers resolve all urls, ids and filters, and the context accessor supplies
        /// the current request for the language header and the paging links.
        /// </summary>
        private ICDAPIFhirService _apiFhirServiceInstance;
        private APICodeSystems _apiCodeSystemsInstance;
        private APIValueSets _apiValueSetsInstance;
        private ServiceConfig _serviceConfigInstance;
        private ICDServiceSerializer _icdServiceSerializerInstance;
        private IHttpContextAccessor _contextAccessor;
        /// <summary>
        /// Holds one of the names in _supportedResources once set; until then it is null, and Get,
        /// PerformOperation and Search fall through to their error branches.
        /// </summary>
        private string _resourceName;

        /// <summary>
        /// The only values ResourceName accepts; Contains compares with default string equality, so
        /// the match is exact and case-sensitive.
        /// </summary>
        static private string[] _supportedResources = { "CodeSystem", "ValueSet" };


        /// <summary>
        /// Cache of the request's Accept-Language header, filled by the AcceptLanguageHeader
        /// getter.
        /// </summary>
        private StringSegment _aceptLanguageheader = null;
        /// <summary>
        /// Upper bound on the concepts an expand may return, and also the default page size when a
        /// search has no _count; a search without _count returns at most 100 entries per page.
        /// </summary>
        int MAX_VALUESETEXPANSION = 100;


        /// <summary>
        /// Only stores each collaborator it receives; nothing is resolved until a request method
        /// runs.
        /// </summary>
        public ICDAPIResourceService(ICDAPIFhirService fhirService,
                                     APICodeSystems apiCodeSystems,
                                     APIValueSets apiValueSets,
                                     ServiceConfig serviceConfig,
                                     ICDServiceSerializer icdServiceSerializerInstance,
                                     IHttpContextAccessor contextAccessor)

        {
            _apiFhirServiceInstance = fhirService;
            _apiCodeSystemsInstance = apiCodeSystems;
            _serviceConfigInstance = serviceConfig;
            _icdServiceSerializerInstance = icdServiceSerializerInstance;
            _apiValueSetsInstance = apiValueSets;
            _contextAccessor = contextAccessor;
        }

        /// <summary>
        /// On first use, while the field still equals null, builds the segment from the
        /// Accept-Language header of the current HttpContext, and afterwards returns the stored
        /// segment. HttpContext is dereferenced directly, so this needs an active request.
        /// </summary>
        private StringSegment AcceptLanguageHeader

        {
            get
            {
                if (_aceptLanguageheader == null)
                {
                    _aceptLanguageheader = new StringSegment(_contextAccessor.HttpContext.Request.Headers[HeaderNames.AcceptLanguage]);
                }
                return _aceptLanguageheader;
            }

        }

        /// <summary>
        /// Setting a name outside _supportedResources throws a FhirOperationException with status
        /// 404 and leaves the previous value in place.
        /// </summary>
        public string ResourceName { get
            {
                return _resourceName;
            }
            set { if (_supportedResources.Contains(value))
                    _resourceName = value;
                else
                    throw new FhirOperationException("Resource name not supported: " + value, HttpStatusCode.NotFound,
                                                  OperationOutcome.ForMessage("Resource name not supported: " + value,
                                                  OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
            }

        }

        public ICDAPIFhirService ApiFhirServiceInstance { get { return _apiFhirServiceInstance;} }

        public APICodeSystems ApiCodeSystemsInstance { get { return _apiCodeSystemsInstance; } }

        public APIValueSets ApiValueSetsInstance { get { return _apiValueSetsInstance; } }

        public ServiceConfig ServiceConfigInstance { get { return _serviceConfigInstance; } }
        public ICDServiceSerializer ICDServiceSerializerInstance { get { return _icdServiceSerializerInstance; } }



        /// <summary>
        /// Writes are refused: instead of returning a task, the call throws a
        /// FhirOperationException with status 400 and an OperationOutcome of type NotSupported.
        /// </summary>
        public Task<Resource> Create(Resource resource, string ifMatch, string ifNoneExist, DateTimeOffset? ifModifiedSince)
        {
            string message = "operation is not supported on this server";
            throw new FhirOperationException(message, HttpStatusCode.BadRequest,
            OperationOutcome.ForMessage(message,
            OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }

        /// <summary>
        /// Deletion is refused the same way as Create, with status 400 and issue type NotSupported.
        /// </summary>
        public Task<string> Delete(string id, string ifMatch)
        {

            string message = "operation is not supported on this server";
            throw new FhirOperationException(message, HttpStatusCode.BadRequest,
            OperationOutcome.ForMessage(message,
            OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }

        /// <summary>
        /// Sends a read by id to the code system or value set reader according to ResourceName. Any
        /// other state ends in a 400 NotSupported exception.
        /// </summary>
        public Task<Resource> Get(string resourceId, string VersionId, SummaryType summary)
        {

            if (ResourceName == "CodeSystem")
            {
                return GetCodeSystem(resourceId, VersionId, summary);
            }
            else if (ResourceName == "ValueSet")
            {
                return GetValueSet(resourceId, VersionId, summary);
            }

            string message = "operation is not supported on this server";
            throw new FhirOperationException(message, HttpStatusCode.BadRequest,
            OperationOutcome.ForMessage(message,
            OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }




        /// <summary>
        /// No capability component is produced; callers get the same 400 NotSupported exception.
        /// </summary>
        public Task<CapabilityStatement.ResourceComponent> GetRestResourceComponent()
        {
            string message = "operation is not supported on this server";
            throw new FhirOperationException(message, HttpStatusCode.BadRequest,
            OperationOutcome.ForMessage(message,
            OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }

        /// <summary>
        /// Instance history is not served, so this also throws the 400 NotSupported exception.
        /// </summary>
        public Task<Bundle> InstanceHistory(string ResourceId, DateTimeOffset? since, DateTimeOffset? Till, int? Count, SummaryType summary)
        {
            string message = "operation is not supported on this server";
            throw new FhirOperationException(message, HttpStatusCode.BadRequest,
            OperationOutcome.ForMessage(message,
            OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));

        }

        /// <summary>
        /// Handles an operation on one instance: it resolves the id to its canonical url, appends
        /// that url to operationParameters as a 'url' parameter and reuses the type-level overload,
        /// so the handlers work only from urls. The append changes the caller's Parameters object.
        /// An unknown id throws status 400 with issue type NotFound.
        /// </summary>
        public Task<Resource> PerformOperation(string id, string operation, Parameters operationParameters, SummaryType summary)
        {

            if (ResourceName == "CodeSystem")
            {
                // The CodeSystem resource is needed here only for its Url.
                CodeSystem codeSystem = _apiCodeSystemsInstance.GetICD11CodeSystemFromResourceId(id);
                if (codeSystem != null)
                {
                    operationParameters.Add("url", new FhirUri(codeSystem.Url));
                    return PerformOperation(operation, operationParameters, summary);
                }
                else
                {
                    string message = "The CodeSystem " + id + " does not exist";
                    throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                    OperationOutcome.ForMessage(message,
                    OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
                }
            }
            else if (ResourceName == "ValueSet")
            {
                // Value sets are found by name or id, the same lookup GetValueSet uses for reads.
                PostcoordinationValueSetInfo ValueSetInfo = ApiValueSetsInstance.GetPostcoordinationValueSetInfoByNameOrId(id);
                if (ValueSetInfo != null)
                {
                    operationParameters.Add("url", new FhirUri(ValueSetInfo.Url));
                    return PerformOperation(operation, operationParameters, summary);
                }
                else
                {
                    string message = "The ValueSet " + id + " does not exist";
                    throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                    OperationOutcome.ForMessage(message, OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
                }
            }

            string message2 = "operation : " + operation + " is not supported on this server for this endpoint";
            throw new FhirOperationException(message2, HttpStatusCode.BadRequest,
                                          OperationOutcome.ForMessage(message2,
                                          OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }

        /// <summary>
        /// Routes a type-level operation: lookup only for CodeSystem, validate-code for either
        /// type, and expand only for ValueSet. Every other combination, such as lookup on ValueSet,
        /// expand on CodeSystem or validate-code with no resource name, reaches the exception at
        /// the end.
        /// </summary>
        public Task<Resource> PerformOperation(string operation, Parameters operationParameters, SummaryType summary)
        {
            if (operation == "lookup" && ResourceName == "CodeSystem")
            {
                return PerformLookupOperation(operationParameters, summary);
            }
            else if (operation == "validate-code")
            {
                if (ResourceName == "CodeSystem")
                {
                    return PerformValidateCodeOperationForCodeSystem(operationParameters, summary);
                }
                else if (ResourceName == "ValueSet")
                {
                    return PerformValidateCodeOperationForValueSet(operationParameters, summary);
                }
            }
            else if (operation == "expand" && ResourceName == "ValueSet")
            {
                return PerformExpandValueSet(operationParameters, summary);
            }

            string message2 = "operation : " + operation + " is not supported on this server for this endpoint";
            throw new FhirOperationException(message2, HttpStatusCode.BadRequest,
                                          OperationOutcome.ForMessage(message2,
                                          OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
        }




        /// <summary>
        /// Expands a postcoordination value set found by its url. The handler fetches the value
        /// set's ValueSet resource and turns the descendants of its scale, for the value set's
        /// axis, into the contains list of the expansion.
        /// </summary>
        private Task<Resource> PerformExpandValueSet(Parameters operationParameters, SummaryType summary)
        {
            string valueSetnameOrUri;

            // The ?. makes an absent parameter come out as null rather than throwing.
            DataType url = operationParameters["url"]?.Value;
            if (url != null)
            {
                valueSetnameOrUri = url.ToString();
            }
            else
            {
                // A missing url is returned as an OperationOutcome result rather than thrown; the
                // later failures in this method throw.
                return Task.FromResult((Resource)OperationOutcome.ForMessage(
                        "Unsupported parameters used: Please provide the url for the ValueSet",
                        OperationOutcome.IssueType.Incomplete, OperationOutcome.IssueSeverity.Error));
            }

            DataType displayLanguage = operationParameters["displayLanguage"]?.Value;

            // An explicit displayLanguage parameter wins. Otherwise the first recognised
            // Accept-Language entry is used, and English when there is none.
            Language octLang;
            if (displayLanguage != null)
            {
                octLang = Language.GetLanguage(displayLanguage.ToString());
            }
            else
            {
                octLang = GetLanguageToBeUsed();
                if (octLang == null) { octLang = Language.EN; }
            }

            PostcoordinationValueSetInfo ValueSetInfo = ApiValueSetsInstance.GetPostcoordinationValueSetInfoByUrl(valueSetnameOrUri);

            if (ValueSetInfo == null)
            {
                string message = "The ValueSet " + valueSetnameOrUri + " does not exist";
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                        OperationOutcome.ForMessage(message,
                        OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
            }

            ValueSet ValueSetResource = ApiValueSetsInstance.GetValueSetByPostcoordinationValueSetInfo(ValueSetInfo);

            // Taking one element more than the limit tells whether the scale is too large without
            // enumerating all of it: with a limit of 100, getting exactly 101 results means at
            // least 101 descendants exist.
            IEnumerable<ScaleEntity> scaleEntities = ValueSetInfo.LinearizationEntity.GetPostcoordinationScale(ValueSetInfo.Axis).DescendantLinearizationScaleEntities(
                    ValueSetInfo.LinearizationEntity.TheLinearization.LinearizationID).Take(MAX_VALUESETEXPANSION + 1);

            // An oversized value set is refused as a whole, with issue type TooCostly and severity
            // Warning inside a 400 exception; 100 or fewer concepts are expanded in full.
            if (scaleEntities.Count() == MAX_VALUESETEXPANSION + 1)
            {
                string message = "The ValueSet " + valueSetnameOrUri + " cannot be expanded - too large";
                throw new FhirOperationException(message, HttpStatusCode.BadRequest, OperationOutcome.ForMessage(message,
                            OperationOutcome.IssueType.TooCostly, OperationOutcome.IssueSeverity.Warning));
            }

            List<ValueSet.ContainsComponent> expansionConceptsList = new List<ValueSet.ContainsComponent>();
            foreach (ScaleEntity s in scaleEntities)
            {
                // Each code comes from the entity in the hosting linearization, while the system
                // is the linearization URI without minor version; the display is the preferred
                // term in the chosen language.
                expansionConceptsList.Add(new ValueSet.ContainsComponent
                {
                    Code = s.EntityInHostingLinearization.TheCode,
                    System = ValueSetInfo.LinearizationEntity.TheLinearization.URIWithoutMinorVersion,
                    Display = s.EntityInHostingLinearization.GetPreferredTerm(octLang)
                });
            }

            // Any earlier contains list is replaced, not extended.
            if (ValueSetResource.Expansion == null)
            {
                ValueSetResource.Expansion = new ValueSet.ExpansionComponent();
            }
            ValueSetResource.Expansion.Contains = new List<ValueSet.ContainsComponent>(expansionConceptsList);

            return Task.FromResult((Resource)ValueSetResource);

        }


        /// <summary>
        /// Checks whether a code belongs to a postcoordination value set. Missing inputs come back
        /// as an OperationOutcome. Version conflicts, an unknown code system and an unknown value
        /// set throw 400 exceptions. A code that is absent or tied to another linearization yields
        /// Parameters with result false.
        /// </summary>
        private Task<Resource> PerformValidateCodeOperationForValueSet(Parameters operationParameters, SummaryType summary)
        {

            string codeStr;
            string url;
            string systemVersion = null;
            string valueSetVersion = null;
            string systemStr = null;

            DataType valueSeturl = operationParameters["url"]?.Value;
            DataType code = operationParameters["code"]?.Value;
            DataType system = operationParameters["system"]?.Value;
            DataType systemVer = operationParameters["systemVersion"]?.Value;
            DataType valueSetVer = operationParameters["valueSetVersion"]?.Value;

            // url, code and system are all required; if any one is missing, an OperationOutcome of
            // type Incomplete is returned instead of a result.
            if ((valueSeturl != null) && (code != null) && (system != null))
            {
                url = valueSeturl.ToString();
                codeStr = code.ToString();
                systemStr = system.ToString();
            }
            else
            {
                return Task.FromResult((Resource)OperationOutcome.ForMessage(
                        "Unsupported parameters used: Please provide url, code and system parameters",
                        OperationOutcome.IssueType.Incomplete, OperationOutcome.IssueSeverity.Error));
            }
            if (systemVer != null)
            {
                systemVersion = systemVer.ToString();
            }

            if (valueSetVer != null)
            {
                valueSetVersion = valueSetVer.ToString();
            }

            // The release version is read by position as the seven characters from index 33 of the
            // value set url, the index right after the 33-character release prefix tested in the
            // code system handlers. Both optional version parameters must equal this text exactly.
            var valueSetVersionFromUrl = url.Substring(33, 7);

            // A version conflict is treated as a request error (status 400, issue type NotFound),
            // not as result false.
            if (systemVersion != null && systemVersion != valueSetVersionFromUrl)
            {
                string message = "The systemVersion " + systemVersion + " is not compatible with the valueSet Id which is specific to a version";
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                        OperationOutcome.ForMessage(message,
                        OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
            }
            if (valueSetVersion != null && valueSetVersion != valueSetVersionFromUrl)
            {
                string message = "The valueSetVersion " + valueSetVersion + " is not compatible with the valueSet Id which is specific to a version";
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                        OperationOutcome.ForMessage(message,
                        OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
            }

            // The code system is resolved from its url plus systemVersion when one was given; on a
            // null result the thrown message names the version when one was asked for.
            IOntology ont = _apiCodeSystemsInstance.GetOntFromCodeSystemUrl(systemStr, systemVersion);

            if (ont == null)
            {
                string message = "The CodeSystem " + systemStr + " does not exist";

                if (systemVersion != null)
                {
                    message = message + " for version " + systemVersion;
                }

                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                            OperationOutcome.ForMessage(message, OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
            }

            // Membership is checked only against linearizations; any other ontology answers result
            // false, with no message.
            if(ont is not ILinearization)
            {
                Parameters result3 = new Parameters();
                result3.Add("result", new FhirBoolean(false));
                return Task.FromResult((Resource)result3);

            }


            ILinearization lin = (ILinearization)ont;

            PostcoordinationValueSetInfo ValueSetInfo = ApiValueSetsInstance.GetPostcoordinationValueSetInfoByUrl(url);

            if (ValueSetInfo == null)
            {
                string message = "The ValueSet " + url + " does not exist";
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                        OperationOutcome.ForMessage(message,
                        OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
            }

            // The value set must belong to the same linearization object that was resolved from
            // system and version. Otherwise the answer is result false with a message, not an
            // exception.
            if (ValueSetInfo.LinearizationEntity.TheLinearization != lin)
            {

                string message = "The ValueSet " + url + " does not exist in the CodeSystem " + systemStr;

                if (systemVersion != null)
                {
                    message = message + " for version " + systemVersion;
                }

                Parameters result3 = new Parameters();
                result3.Add("result", new FhirBoolean(false));
                result3.Add("message", new FhirString(message));
                return Task.FromResult((Resource)result3);

            }

            // The code may be given as a code or in any of the URI forms that
            // GetLinEntityByUriOrCode tries.
            IConcept linEnt = GetLinEntityByUriOrCode(codeStr, lin);

            if (linEnt == null)
            {
                Parameters result33 = new Parameters();
                result33.Add("result", new FhirBoolean(false));
                result33.Add("message", new FhirString("The CodeSystem " + systemStr + " does not contain code " + codeStr));
                return Task.FromResult((Resource)result33);
            }

            // Membership is decided by the scale of the value set's axis within this
            // linearization; this path returns only the boolean, without a display or message.
            bool validated = (ValueSetInfo.LinearizationEntity.GetPostcoordinationScale(ValueSetInfo.Axis).Contains(lin.LinearizationID, (ILinearizationConcept)linEnt));

            Parameters result3a = new Parameters();
            result3a.Add("result", new FhirBoolean(validated));
            return Task.FromResult((Resource)result3a);
        }


        /// <summary>
        /// Validates a code against the code system named by the 'url' parameter. It handles
        /// postcoordinated combinations and single concepts, and optionally compares a supplied
        /// display with the preferred term. For a valid code it reports the display, a message and
        /// the version, and on the single-concept path also the system and code.
        /// </summary>
        private Task<Resource> PerformValidateCodeOperationForCodeSystem(Parameters operationParameters, SummaryType summary)
        {
            string codeStr, url, systemStr;
            string versionStr = null;
            string displayStr = null;

            DataType systemX = operationParameters["url"]?.Value;
            DataType code = operationParameters["code"]?.Value;
            DataType ver = operationParameters["version"]?.Value;
            DataType disp = operationParameters["display"]?.Value;
            DataType display = operationParameters["displayLanguage"]?.Value;

            if ((systemX != null) && (code != null))
            {
                url = systemX.ToString();
                codeStr = code.ToString();

                versionStr = (ver != null) ? ver.ToString() : null;
                displayStr = (disp != null) ? disp.ToString() : null;
            }
            else
            {
                return Task.FromResult((Resource)OperationOutcome.ForMessage(
                                        "Unsupported parameters used: Please provide url and code parameters",
                                        OperationOutcome.IssueType.Incomplete, OperationOutcome.IssueSeverity.Error));
            }

            // When no version is given and the code is a release URI, the version comes from the
            // seven characters after the URI's 33-character prefix, so a versioned URI selects its
            // own release.
            if (versionStr == null && codeStr != null && codeStr.StartsWith("http://id.who.int/icd/release/11/2"))
            {
                versionStr = codeStr.Substring(33, 7);
            }


            IOntology cs = ApiCodeSystemsInstance.GetOntFromCodeSystemUrl(url, versionStr);

            Language octLang;

            if (display != null)
            {
                octLang = Language.GetLanguage(display.ToString());
            }
            else
            { 
                octLang = GetLanguageToBeUsed(); 
            }
            // English replaces the language both when none was found and when the code system does
            // not list it as supported. The supported check is skipped while cs is null, because
            // that case returns just below.
            if (octLang == null || (cs != null && !cs.SupportedLanguages.Contains(octLang)))
            {
                octLang = Language.EN;
            }

            // An unknown code system is returned as an OperationOutcome of type NotFound, with the
            // version named when one was requested or implied.
            if (cs == null)
            {
                string versionText = versionStr != null ? "version:" + versionStr : "";

                return Task.FromResult((Resource)OperationOutcome.ForMessage($"CodeSystem {url} ({versionText}) could not be found ",
                                OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
            }

            // A code counts as a URI when it starts with the identifier host prefix shared with
            // the release URIs.
            bool codeIsUri = (codeStr.StartsWith("http://id.who.int"));

            // A plain code containing '&' or '/' is a combination, for example 'A&B'. A URI always
            // holds slashes, so for URIs only ' & ' or ' / ' with spaces around it marks a
            // combination.
            bool isPCCc = (!codeIsUri && (codeStr.Contains("&") || codeStr.Contains("/"))) ||
              (codeIsUri && (codeStr.Contains(" & ") || codeStr.Contains(" / ")));

            Parameters result = new Parameters();

            if (isPCCc)
            {
                // Combinations are parsed only against linearizations; for any other code system,
                // a code flagged as a combination falls through to the single-concept lookup
                // below.
                ILinearization? ll = cs as ILinearization;

                if (ll != null)
                {
                    PostcoordinationCodeSetResult pcs_result;

                    if (codeIsUri)
                    {
                        pcs_result = PostcoordinationCodeSet.CreateFromLinUri(ll, codeStr, false);
                    }
                    else
                    {
                        pcs_result = PostcoordinationCodeSet.CreateFromCode(ll, codeStr, false);
                    }

                    // A parse error answers only result false, with no message.
                    if (pcs_result.Error)
                    {
                        result.Add("result", new FhirBoolean(false));
                    }
                    else
                    {
                        result.Add("result", new FhirBoolean(true));
                        // The label is built in the chosen language, and the reported version is
                        // the linearization's minor version.
                        result.Add("display", new FhirString(pcs_result.PCCS.GetLabel(octLang, true, false)));
                        string message = $"The CodeSystem {url} contains {codeStr} as postcoordination combination";

                        result.Add("message", new FhirString(message));
                        result.Add("version", new FhirString(ll.MinorVersion));
                    }

                    return Task.FromResult((Resource)result);
                }
            }


            // Linearizations search through the four-step lookup; other ontologies use GetConcept
            // alone.
            IConcept? foundConcept;

            if (cs is ILinearization)
            {
                foundConcept = GetLinEntityByUriOrCode(codeStr, (ILinearization)cs);
            }
            else
            {
                foundConcept = cs.GetConcept(codeStr);
            }

            if (foundConcept != null)
            {
                string lbl = foundConcept.GetPreferredTerm(octLang);

                // A supplied display is compared with the preferred term, ignoring case and
                // surrounding spaces. A mismatch gives result false and leaves out the display and
                // every other detail.
                if (displayStr != null && lbl.Trim().ToLower() != displayStr.Trim().ToLower())
                {
                    result.Add("result", new FhirBoolean(false));

                }
                else
                {
                    result.Add("result", new FhirBoolean(true));
                    result.Add("display", new FhirString(lbl));

                    // For a linearization concept, the message names its versionless URI and adds
                    // the code only when the code is non-empty, and the version comes from the
                    // concept's linearization. For other concepts, the version is echoed only when
                    // the request supplied or implied one.
                    if (foundConcept is ILinearizationConcept)
                    {
                        string message = "The CodeSystem " + url + " contains " + ((ILinearizationConcept)foundConcept).UriWithoutMinorVersion;

                        if (((ILinearizationConcept)foundConcept).TheCode != "")
                        {
                            message = message + " (code:" + ((ILinearizationConcept)foundConcept).TheCode + ")";
                        }

                        result.Add("message", new FhirString(message));
                        result.Add("version", new FhirString(((ILinearizationConcept)foundConcept).TheLinearization.MinorVersion));

                    }
                    else
                    {
                        result.Add("message", new FhirString("The CodeSystem " + url + " contains " + codeStr));

                        if (versionStr != null)
                        {
                            result.Add("version", new FhirString(versionStr));
                        }
                    }

                    result.Add("system", new FhirUri(url));
                    result.Add("code", new FhirString(codeStr));
                }
            }
            else
            {
                result.Add("result", new FhirBoolean(false));
            }

            return Task.FromResult((Resource)result);


        }





        /// <summary>
        /// Finds a concept by trying four lookups in a fixed order: by code, by
        /// GetLinearizationConcept, by linearization URI, then by URI without minor version. The
        /// first non-null answer wins, so a string that matches as a code is never tried as a URI;
        /// null means that none matched.
        /// </summary>
        private static IConcept GetLinEntityByUriOrCode(string codeStr, ILinearization lin)
        {
            IConcept linEnt;

            linEnt = lin.GetLinearizationConceptByCode(codeStr);

            if (linEnt == null)
            {
                linEnt = lin.GetLinearizationConcept(codeStr);
                
                if (linEnt == null)
                {
                    
                    linEnt = lin.GetLinearizationConceptByLinUri(codeStr);

                    if (linEnt == null)
                    {
                        linEnt = lin.GetLinearizationConceptByVersionlessLinUri(codeStr);

                    }
                }

            }

            return linEnt;
        }


        /// <summary>
        /// Implements lookup. It takes system and code (with an optional version), or else a
        /// coding, then resolves the code system, chooses a display language and hands the code to
        /// the postcoordinated or the single-concept builder. Missing inputs and unknown systems
        /// are returned as OperationOutcome resources rather than thrown.
        /// </summary>
        private Task<Resource> PerformLookupOperation(Parameters operationParameters, SummaryType summary)
        {
            string codeStr, url;
            string? version = null;


            DataType system = operationParameters["system"]?.Value;
            DataType code = operationParameters["code"]?.Value;
            DataType ver = operationParameters["version"]?.Value;
            Coding? coding = (Coding)operationParameters["coding"]?.Value;
            DataType display = operationParameters["displayLanguage"]?.Value;

            Language octLang;
            if (display != null)
            {
                octLang = Language.GetLanguage(display.ToString());
            }
            else
            {
                octLang = GetLanguageToBeUsed();
            }
            if (octLang == null)
            {
                octLang = Language.EN;
            }

            // system and code together take precedence; the coding, with its own version, is used
            // only when either of them is missing.
            if ((system != null) && (code != null))
            {
                url = system.ToString();
                codeStr = code.ToString();
                if (ver != null)
                {
                    version = ver.ToString();
                }

            }
            else if (coding != null)
            {
                url = coding.System;
                codeStr = coding.Code;
                version = coding.Version;
            }
            else
            {
                return Task.FromResult((Resource)OperationOutcome.ForMessage(
                                        "Unsupported parameters used: Either provide system & code or a coding",
                                        OperationOutcome.IssueType.Incomplete, OperationOutcome.IssueSeverity.Error));
            }

            // Same version inference as in validate-code: a release-URI code supplies its own
            // version when none was passed.
            if (version == null && codeStr != null && codeStr.StartsWith("http://id.who.int/icd/release/11/2"))
            {
                version = codeStr.Substring(33, 7);
            }

            IOntology ont = ApiCodeSystemsInstance.GetOntFromCodeSystemUrl(url, version);


            if (ont == null)
            {
                string versionText = version != null ? "version:" + version : "";

                return Task.FromResult((Resource)OperationOutcome.ForMessage($"CodeSystem {url} {versionText} could not be found",
                    OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
            }

            // English also replaces a language that the resolved code system does not list as
            // supported.
            if (octLang == null || !ont.SupportedLanguages.Contains(octLang))
            {
                octLang = Language.EN;
            }

            bool codeIsUri = (codeStr.StartsWith("http://id.who.int"));

            // Same combination test as in validate-code: plain codes split on '&' or '/', URIs
            // only on ' & ' or ' / ' with spaces.
            bool isPCCc = (!codeIsUri && (codeStr.Contains("&") || codeStr.Contains("/"))) ||
              (codeIsUri && (codeStr.Contains(" & ") || codeStr.Contains(" / ")));

            if (isPCCc){
                return PostcoordinatedEntityResourceFromCodeOrUri(codeStr, url!, octLang, ont, codeIsUri);
            }

            return EntityResourceFromCodeOrUri(codeStr, url!, octLang, ont);

        }

        
        /// <summary>
        /// Parses a combination from its URI form or its code form and returns it as Parameters in
        /// the chosen language. A parse error, or a code system that is not a linearization, yields
        /// an OperationOutcome of type NotFound naming the code and the system.
        /// </summary>
        private Task<Resource> PostcoordinatedEntityResourceFromCodeOrUri(string codeStr, string urlStr, Language octLang, IOntology ont, bool codeIsUri)
        {

            PostcoordinationCodeSetResult result;

            ILinearization? ll = ont as ILinearization;

            if (ll != null)
            {

                if (codeIsUri)
                {
                    result = PostcoordinationCodeSet.CreateFromLinUri(ll, codeStr, false);


                }
                else
                {
                    result = PostcoordinationCodeSet.CreateFromCode(ll, codeStr, false);
                }

                if (result.Error)
                {
                    return Task.FromResult((Resource)OperationOutcome.ForMessage(
                    "Code " + codeStr + " could not be found in the CodeSystem " + urlStr,
                    OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
                }
                return Task.FromResult((Resource)result.PCCS.AsParameters(octLang, this));
            }

            return Task.FromResult((Resource)OperationOutcome.ForMessage(
                    "Code " + codeStr + " could not be found in the CodeSystem " + urlStr,
                    OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));

        }

        /// <summary>
        /// Looks up a single concept and renders it as Parameters. Linearizations accept codes and
        /// URIs through GetLinEntityByUriOrCode, other ontologies only GetConcept, and an unfound
        /// code yields an OperationOutcome of type NotFound.
        /// </summary>
        private Task<Resource> EntityResourceFromCodeOrUri(string codeStr, string urlStr, Language octLang, IOntology ont)
        {
            IConcept? foundConcept;

            if (ont is ILinearization)
            {
                foundConcept = GetLinEntityByUriOrCode(codeStr, (ILinearization)ont);
            }
            else
            {
                foundConcept = ont.GetConcept(codeStr);
            }

            if (foundConcept != null)
            {
                return Task.FromResult((Resource)foundConcept.AsParameters(octLang, this));
            }

            return Task.FromResult((Resource)OperationOutcome.ForMessage(
                        "Code " + codeStr + " could not be found in the CodeSystem " + urlStr,
                        OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error));
        }





        /// <summary>
        /// The search as the FHIR controller calls it: the page size from _count (default 100) and
        /// the page start from _getpagesoffset, the parameter of the next links.
        /// </summary>
        public Task<Bundle> Search(IEnumerable<KeyValuePair<string, string>> parameters, int? count, SummaryType summary, string sortby)
        {
            // If _getpagesoffset appears more than once, the last one wins. It is removed from the
            // parameters passed on, and a missing or non-numeric value gives offset 0; for example
            // _getpagesoffset=200 with _count=50 asks for the 50 results starting at offset 200.
            string? offset = parameters.LastOrDefault(p => p.Key == "_getpagesoffset").Value;
            return Search(parameters.Where(p => p.Key != "_getpagesoffset"), count ?? MAX_VALUESETEXPANSION, int.TryParse(offset, out int o) ? o : 0, summary);
        }

        /// <summary>
        /// Routes the search by ResourceName; with no resource name set, it throws
        /// NotImplementedException.
        /// </summary>
        public Task<Bundle> Search(IEnumerable<KeyValuePair<String, string>> parameters, int count, int pagesOffset, SummaryType summary)
        {

            // Example https://localhost:44385/fhirapi/CodeSystem?url=http://id.who.int/mms2/2024-07-01
            // Example https://localhost:44385/fhirapi/CodeSystem?url=http://id.who.int/mms2/2024-07-01&timestamp=le2024

            if (ResourceName == "CodeSystem")
            {
                return SearchCodeSystem(parameters, count, pagesOffset, summary);
            }
            else if (ResourceName == "ValueSet")
            {
                return SearchValueSet(parameters, count, pagesOffset, summary);
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// The value set helper pages by itself: it receives count and offset and reports the full
        /// number of matches through total, so the bundle is built with alreadyPaged set. If the
        /// helper flags any parameter as unsupported, the whole search becomes a 400 error that
        /// lists every parameter as key=value joined with '&amp;'.
        /// </summary>
        private Task<Bundle> SearchValueSet(IEnumerable<KeyValuePair<string, string>> parameters, int count, int pagesOffset, SummaryType summary)
        {
            bool unsupported;
            int total;

            IEnumerable<Resource> filtered = _apiValueSetsInstance.GetFilteredValueSets(parameters, count, pagesOffset, out total, out unsupported);

            if (unsupported)
            {
                string message = "Unsupported search parameters used: " + String.Join("&", parameters.Select((KeyValuePair<string, string> k) => { return k.Key + "=" + k.Value; }));
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                                                 OperationOutcome.ForMessage(message,
                                                 OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
            }

            return SearchResult(filtered, count, pagesOffset, true, total);

        }

        /// <summary>
        /// The code system helper returns the full match list, so SearchResult counts it for the
        /// total and cuts out the page itself.
        /// </summary>
        private Task<Bundle> SearchCodeSystem(IEnumerable<KeyValuePair<string, string>> parameters, int count, int pagesOffset, SummaryType summary)
        {
            bool unsupported;

            IEnumerable<Resource> filtered = _apiCodeSystemsInstance.GetFilteredICD11CodeSystems(parameters, out unsupported);

            if (unsupported)
            {
                string message = "Unsupported search parameters used: " + String.Join("&", parameters.Select((KeyValuePair<string, string> k) => { return k.Key + "=" + k.Value; }));
                throw new FhirOperationException(message, HttpStatusCode.BadRequest,
                                                 OperationOutcome.ForMessage(message,
                                                 OperationOutcome.IssueType.NotSupported, OperationOutcome.IssueSeverity.Error));
            }

            return SearchResult(filtered, count, pagesOffset, false);

        }

        /// <summary>
        /// Type history is not served and throws NotImplementedException.
        /// </summary>
        public Task<Bundle> TypeHistory(DateTimeOffset? since, DateTimeOffset? Till, int? Count, SummaryType summary)
        {
            throw new NotImplementedException();
        }




        /// <summary>
        /// Builds the searchset Bundle for both searches. It stamps a new urn:uuid id, the local
        /// time and the base URI, sets the total, derives the next and previous links from the
        /// request URL, and adds one entry per resource on the page. With alreadyPaged false the
        /// page is cut from filtered by Skip and Take; otherwise filtered is the page and total has
        /// to be passed in.
        /// </summary>
        private Task<Bundle> SearchResult(IEnumerable<Resource> filtered, int count, int pagesOffset, bool alreadyPaged = false, int total = -1)
        {


            IEnumerable<Resource> page;

            Bundle FilteredBundle = new Bundle();
            // A new Bundle may have no Meta yet, so one is created before LastUpdated is set.
            if (FilteredBundle.Meta == null) { FilteredBundle.Meta = new Meta(); }

            FilteredBundle.Meta.LastUpdated = DateTime.Now;
            FilteredBundle.Id = new Uri("urn:uuid:" + Utility.ToFhirId(Guid.NewGuid())).OriginalString;
            FilteredBundle.Type = Bundle.BundleType.Searchset;
            FilteredBundle.ResourceBase = RequestDetails.BaseUri;

            if (alreadyPaged)
            {
                FilteredBundle.Total = total;
            }
            else
            {
                FilteredBundle.Total = filtered.Count();
            }

            // The links keep the request's scheme, host and path and rebuild only the query, so
            // other query parameters such as url carry over to the next and previous pages.
            string selfLeftPart = _contextAccessor.HttpContext.Request.RequestUri().GetLeftPart(UriPartial.Path);


            FilteredBundle.SelfLink = _contextAccessor.HttpContext.Request.RequestUri();
            // One parsed dictionary serves both links. The next link is turned into a Uri before
            // the previous-link block overwrites _getpagesoffset, so the two blocks must stay in
            // this order.
            Dictionary<string, StringValues> QSParamsDict = QueryHelpers.ParseQuery(FilteredBundle.SelfLink.Query);


            // A next link is added only when more results lie beyond this page. For example, with
            // total=250, offset=100 and count=100, next offset=200.
            if (FilteredBundle.Total > pagesOffset + count)
            {
                if (QSParamsDict.ContainsKey("_getpagesoffset"))
                {
                    QSParamsDict["_getpagesoffset"] = (pagesOffset + count).ToString();
                }
                else
                {
                    QSParamsDict.Add("_getpagesoffset", (pagesOffset + count).ToString());
                }

                // _count is added only when absent, which keeps the client's own value; writing
                // out the default keeps later pages at the same size.
                if (!QSParamsDict.ContainsKey("_count"))
                {
                    QSParamsDict.Add("_count", count.ToString());
                }

                FilteredBundle.NextLink = new Uri(QueryHelpers.AddQueryString(selfLeftPart, QSParamsDict));
            }

            // Any positive offset gets a previous link, even one smaller than count.
            if (pagesOffset > 0)
            {

                // Steps back one page without going below zero: offset 150 with count 100 gives
                // 50, and offset 100 with count 100 gives 0.
                string pfset = (pagesOffset > count ? pagesOffset - count : 0).ToString();

                if (QSParamsDict.ContainsKey("_getpagesoffset"))
                {
                    QSParamsDict["_getpagesoffset"] = pfset;
                }
                else
                {
                    QSParamsDict.Add("_getpagesoffset", pfset);
                }

                if (!QSParamsDict.ContainsKey("_count"))
                {
                    QSParamsDict.Add("_count", count.ToString());
                }

                FilteredBundle.PreviousLink = new Uri(QueryHelpers.AddQueryString(selfLeftPart, QSParamsDict));
            }

            if (alreadyPaged) { page = filtered; } else { page = filtered.Skip(pagesOffset).Take(count); }


            foreach (Resource r in page )
            {
                // Each entry's full URL is built from the base URI, type name, id and version, and
                // its search mode is set to Include.
                FilteredBundle.AddResourceEntry(r, ResourceIdentity.Build(RequestDetails.BaseUri, r.TypeName, r.Id, r.VersionId).OriginalString).
                    Search = new()
                    {
                        Mode = Bundle.SearchEntryMode.Include
                    };
            }

            return Task.FromResult(FilteredBundle);
        }

        /// <summary>
        /// Reads a code system by resource id; an unknown id throws with status 404 and issue type
        /// NotFound.
        /// </summary>
        private Task<Resource> GetCodeSystem(string resourceId, string VersionId, SummaryType summary)
        {
            CodeSystem codeSystem = ApiCodeSystemsInstance.GetICD11CodeSystemFromResourceId(resourceId);

            if (codeSystem != null)
            {
                return Task.FromResult((Resource)codeSystem);
            }

            string message = "Resource id not available: " + resourceId + " for " + ResourceName;

            throw new FhirOperationException(message, HttpStatusCode.NotFound,
                                              OperationOutcome.ForMessage(message,
                                              OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error)); ;

        }

        /// <summary>
        /// Reads a value set by name or id and returns the ValueSet built from its info; an unknown
        /// id throws with status 404 and issue type NotFound.
        /// </summary>
        private Task<Resource> GetValueSet(string resourceId, string versionId, SummaryType summary)
        {

            PostcoordinationValueSetInfo ValueSetInfo = ApiValueSetsInstance.GetPostcoordinationValueSetInfoByNameOrId(resourceId); 

            if (ValueSetInfo != null)
            {
                return Task.FromResult((Resource)(ApiValueSetsInstance.GetValueSetByPostcoordinationValueSetInfo(ValueSetInfo)));
            }

            else
            {

                    string message = "Resource id not available: " + resourceId + "  for " + ResourceName;

                    throw new FhirOperationException(message, HttpStatusCode.NotFound,
                                                  OperationOutcome.ForMessage(message,
                                                  OperationOutcome.IssueType.NotFound, OperationOutcome.IssueSeverity.Error)); ;
            }

            

        }




        /// <summary>
        /// Picks the first Accept-Language entry that maps to a known Language, in the order
        /// GetAcceptedLanguages yields them. A five-character tag that is not known as a whole is
        /// retried with its first two characters, for example 'fr-CA' and then 'fr'. It returns
        /// null when nothing matches or when anything in the loop throws, and each of its three
        /// callers then falls back to English.
        /// </summary>
        private Language GetLanguageToBeUsed()
        {
            try
            { 
                foreach (StringSegment accLang in ICDAPIController.GetAcceptedLanguages(AcceptLanguageHeader))
                {
                    Language LL = Language.GetLanguage(accLang.ToString());
                    if (LL != null)
                    {
                        return LL;
                    }
                    else
                    {
                        if (accLang.Length == 5) {
                            LL = Language.GetLanguage(accLang.Subsegment(0, 2).ToString());
                            if (LL != null)
                            {
                                return LL;
                            }
                        }
                    }
                }
           }
            catch { return null; }

            return null; 
        }







    }

}
