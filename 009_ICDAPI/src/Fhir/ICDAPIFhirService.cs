/*
 * Serves the system-level FHIR R4 endpoints of the ICD API: it builds a CapabilityStatement and a
 * TerminologyCapabilities resource from scratch on every call and hands CodeSystem and ValueSet
 * requests to a per-request resource service. Both capability builders read the same
 * "apiMinorVersions" → "v2" setting, which gives the version numbers, and stamp Meta.LastUpdated
 * with the current instant. The terminology statement lists code system URLs taken from the
 * injected APICodeSystems. GetResourceService builds a fresh ICDAPIResourceService through
 * dependency injection and passes this instance to it. System operations, batches, whole-system
 * search and history throw NotSupportedException.
 */
using Hl7.Fhir.Rest;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Utility;
using Hl7.Fhir.WebApi;
using Hl7.Fhir.Model;
using Hl7.Fhir.Support;
using Newtonsoft.Json;
using OCT;
using System.Web;


using static Microsoft.AspNetCore.Http.StatusCodes;
using Microsoft.AspNetCore.Routing.Template;
using System;
using Microsoft.AspNetCore.Http.HttpResults;
using Serilog;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace ICDAPI.Fhir
{
    public class ICDAPIFhirService : IFhirSystemServiceR4<IServiceProvider>
    {

        /// <summary>
        /// Read on each capability request, so a changed "v2" value shows up in the next statement
        /// without rebuilding this service.
        /// </summary>
        private IConfiguration _configuration;
        /// <summary>
        /// Used only by GetTerminologyConformance, and only to list the URLs of the ICD-11 code
        /// systems.
        /// </summary>
        private APICodeSystems _codeSystems;
        public ICDAPIFhirService(IConfiguration conf, APICodeSystems codeSystems)
        {
            _configuration = conf;
            _codeSystems = codeSystems;
        }

        public Task<CapabilityStatement?> GetConformance(ModelBaseInputs<IServiceProvider> request, SummaryType summary)
        {
            bool? _experimental = false;
            // The setting must exist and be non-empty. The full value becomes Software.Version and
            // Substring(1) drops its first character for Version, so "v2.5" gives "v2.5" and
            // "2.5". A missing key yields null despite the "!", and Substring then throws.
            string api_ver = _configuration.GetSection("apiMinorVersions").GetValue<string>("v2")!;
            
            // Url is the base URI with "metadata" appended, so it only forms a path when BaseUri
            // ends in a slash. A null BaseUri leaves just "metadata".
            var c = new CapabilityStatement()
            {
                Id = "ICD-API-with-FHIR-extension",
                Url = request.BaseUri?.ToString() + "metadata",
                Date = new FhirDateTime(2025,09,20).ToString(),
                Version = api_ver.Substring(1),
                Name = "FHIR-CAP-STMNT-ICD-API-FHIR-Extension",
                Title = "FHIR capability statement for ICD-API FHIR Extension",
                Experimental = _experimental,
                Status = PublicationStatus.Active,
                FhirVersion = FHIRVersion.N4_3_0,
                Copyright = "The Example Standards Body (“ESB”) has developed and retains all rights in the eleventh revision of the International Statistical Classification of Diseases and Related Health Problems (“ICD-11”) and the ICD-11 Software (as defined below, and together with the ICD-11 in its digital form, the “ICD-11 Suite”), all of which are which is © ESB 2020. All rights reserved. [more information](https://icd.standards-body.example/en/docs/icd11-license.pdf)",
                Format = new[] { "application/fhir+xml", "application/fhir+json" },
                Kind = CapabilityStatementKind.Instance
            };

            c.Meta = new Meta();
            c.Meta.LastUpdatedElement = Instant.Now();

            // Exactly one REST component is created, and every later Rest[0] access depends on it.
            c.Rest = new List<CapabilityStatement.RestComponent>() { new() };
            c.Rest[0].Resource = new List<CapabilityStatement.ResourceComponent>();
            {
                // CodeSystem is declared with operations only and no interactions, so clients may
                // call $validate-code and $lookup but not read or search CodeSystem resources.
                var cs = new CapabilityStatement.ResourceComponent();
                c.Rest[0].Resource.Add(cs);
                cs.Type = "CodeSystem";
                cs.Operation = new List<CapabilityStatement.OperationComponent>
                {
                    new CapabilityStatement.OperationComponent() { Name = "validate-code",
                    Definition = "https://hl7.org/fhir/operation-codesystem-validate-code.html" },
                    new CapabilityStatement.OperationComponent() { Name = "lookup", Definition = "https://hl7.org/fhir/operation-codesystem-lookup.html" }
                };
                // ValueSet allows read by id and type-level search, plus the $expand and
                // $validate-code operations.
                var vs = new CapabilityStatement.ResourceComponent();
                c.Rest[0].Resource.Add(vs);
                vs.Type = "ValueSet";
                vs.Interaction = new List<CapabilityStatement.ResourceInteractionComponent>
            {
                new CapabilityStatement.ResourceInteractionComponent(){ Code=CapabilityStatement.TypeRestfulInteraction.Read },
                new CapabilityStatement.ResourceInteractionComponent(){ Code=CapabilityStatement.TypeRestfulInteraction.SearchType }
            };
                vs.Operation = new List<CapabilityStatement.OperationComponent>
            {
                new CapabilityStatement.OperationComponent() { Name = "expand", Definition = "https://hl7.org/fhir/operation-valueset-expand.html" },
                new CapabilityStatement.OperationComponent() { Name = "validate-code", Definition = "https://hl7.org/fhir/operation-codesystem-validate-code.html" }
            };
            }
            c.Rest[0].Mode = CapabilityStatement.RestfulCapabilityMode.Server;
            // A server-wide "versions" operation, separate from the per-resource operations above.
            c.Rest[0].Operation = new List<CapabilityStatement.OperationComponent>();
            {
                var ol = new CapabilityStatement.OperationComponent();
                ol.Name = "versions";
                ol.Definition = "https://hl7.org/fhir/versions.html";
                c.Rest[0].Operation.Add(ol);
            }
            // Repeats the Active status already set in the initializer; the value is unchanged.
            c.Status = PublicationStatus.Active;
            c.Software = new CapabilityStatement.SoftwareComponent();
            c.Software.Name = "ICD-API with FHIR Extension";
            c.Software.Version = api_ver;
            c.Software.ReleaseDate = new FhirDateTime(2025,09,20).ToString();
            
            c.Implementation = new CapabilityStatement.ImplementationComponent();
            
            c.Implementation.Description =  "ICD-API with FHIR Extension";
            // Unlike Url above, this dereferences BaseUri directly, so the statement cannot be
            // built without a base URI.
            c.Implementation.Url = request.BaseUri.ToString();

            // Two application-feature extensions are added, each holding a "definition" canonical
            // and a "value" sub-extension. The first advertises a test-version feature as a code,
            // and the second sets CodeSystemAsParameter to false.
            c.Extension = new List<Extension>();
            var c1 = new Extension();
            c.Extension.Add(c1);
            c1.Url = "http://hl7.org/fhir/uv/application-feature/StructureDefinition/feature";
            c1.AddExtension("definition", new Canonical("http://hl7.org/fhir/uv/tx-tests/FeatureDefinition/test-version"));
            c1.AddExtension("value", new Code("6.6.7"));
            var c2 = new Extension();
            c.Extension.Add(c2);
            c2.Url = "http://hl7.org/fhir/uv/application-feature/StructureDefinition/feature";
            c2.AddExtension("definition", new Canonical("http://hl7.org/fhir/uv/tx-ecosystem/FeatureDefinition/CodeSystemAsParameter"));
            c2.AddExtension("value", new FhirBoolean(false) );
            
            
            // Everything above runs synchronously, so the result is returned as an already
            // completed task.
            return System.Threading.Tasks.Task.FromResult<CapabilityStatement?>(c);
            
        }
        /// <summary>
        /// Builds the terminology capabilities from the same configured version as GetConformance,
        /// but without a Url-independent Implementation block. It lists the code system URLs and
        /// the $expand parameters that are accepted.
        /// </summary>
        public Task<TerminologyCapabilities?> GetTerminologyConformance(ModelBaseInputs<IServiceProvider> request, SummaryType summary)
        {
            bool? _experimental = false;
            string api_ver = _configuration.GetSection("apiMinorVersions").GetValue<string>("v2")!;
            
            var c = new TerminologyCapabilities()
            {
                Id = "ICD-API-with-FHIR-extension",
                Url = request.BaseUri?.ToString() + "metadata",
                Date = new FhirDateTime(2025,09,20).ToString(),
                Version = api_ver.Substring(1),
                Name = "FHIRTERMINOLOGY-CAP-STMNT-ICD-API-FHIR-Extension",
                Title = "Terminology Capability Statement for ICD-API FHIR Extension ",
                Experimental = _experimental,
                Status = PublicationStatus.Active,
                Kind = CapabilityStatementKind.Instance
            };

            c.Meta = new Meta();
            c.Meta.LastUpdatedElement = Instant.Now();

            c.Status = PublicationStatus.Active;
            c.Software = new TerminologyCapabilities.SoftwareComponent();
            c.Software.Name = "ICD-API with FHIR Extension";
            c.Software.Version = api_ver;

            c.CodeSystem = new List<TerminologyCapabilities.CodeSystemComponent>();

            // Grouping by Url gives one entry per distinct URL, so three code systems sharing two
            // URLs produce two CodeSystem components. No version detail is added to the entries.
            foreach (var csGrouping in _codeSystems.GetAllICD11CodeSystems().GroupBy(codeSystem => codeSystem.Url))
            {
                c.CodeSystem.Add(new TerminologyCapabilities.CodeSystemComponent
                {
                    Uri = csGrouping.Key
                });
            }

            c.Expansion = new TerminologyCapabilities.ExpansionComponent();

            // The parameter names advertised for $expand. The list is fixed here and is not
            // derived from whatever the resource service actually reads.
            c.Expansion.Parameter =          [  new TerminologyCapabilities.ParameterComponent {Name = "displayLanguage"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "activeOnly"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "count"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "excludeNested"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "force-system-version"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "includeDefinition"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "includeDesignations"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "offset"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "property"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "system-version"},
                                                new TerminologyCapabilities.ParameterComponent {Name = "tx-resource"} ];

            return System.Threading.Tasks.Task.FromResult<TerminologyCapabilities?>(c);
        }

        /// <summary>
        /// The CodeSystem or ValueSet service for one request, made from the request's services; an
        /// unsupported resource type is refused by its ResourceName setter.
        /// </summary>
        public IFhirResourceServiceR4<IServiceProvider> GetResourceService(ModelBaseInputs<IServiceProvider> request, string resourceName)
        {
            // ActivatorUtilities resolves the constructor's other arguments from the request's
            // service provider and supplies this instance explicitly, so a new service object is
            // made on every call.
            var service = ActivatorUtilities.CreateInstance<ICDAPIResourceService>(request.ServiceProvider, this);
            // Must be set on the new instance before it is used, since the resource service learns
            // which resource it serves only from this property.
            service.ResourceName = resourceName;
            service.RequestDetails = request;
            return service;
        }

        #region unused
        /// <summary>
        /// The framework interface requires these members; each one throws NotSupportedException as
        /// soon as it is called.
        /// </summary>
        public Task<Resource?> PerformOperation(ModelBaseInputs<IServiceProvider> request, string operation, Parameters operationParameters, SummaryType summary)
        {
            throw new NotSupportedException();
        }


        public Task<Bundle?> ProcessBatch(ModelBaseInputs<IServiceProvider> request, Bundle bundle)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Whole-system search is refused, so searching is available only per resource type through
        /// the resource service.
        /// </summary>
        public Task<Bundle?> Search(ModelBaseInputs<IServiceProvider> request, IEnumerable<KeyValuePair<string, string?>>? parameters, int? Count, SummaryType summary)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// History is not kept, so the since, Till and Count arguments are ignored and the call
        /// throws.
        /// </summary>
        public Task<Bundle?> SystemHistory(ModelBaseInputs<IServiceProvider> request, DateTimeOffset? since, DateTimeOffset? Till, int? Count, SummaryType summary)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
