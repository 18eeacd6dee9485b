/*
 * Contract for a service handling one FHIR R4 resource type, generic over TSP, which flows into
 * its request details. Every member is asynchronous. Create, read and operations yield single
 * resources. History and search yield bundles. Delete yields a string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;

namespace Hl7.Fhir.WebApi
{
    public interface IFhirResourceServiceR4<TSP>
    {
        string ResourceName { get; }
        ModelBaseInputs<TSP> RequestDetails { get; }

        Task<CapabilityStatement.ResourceComponent> GetRestResourceComponent();
        Task<Resource> Create(Resource resource, string ifMatch, string ifNoneExist, DateTimeOffset? ifModifiedSince);
        Task<Resource> Get(string resourceId, string VersionId, SummaryType summary);
        Task<string> Delete(string id, string ifMatch);
        Task<Bundle> TypeHistory(DateTimeOffset? since, DateTimeOffset? Till, int? Count, SummaryType summary);
        Task<Bundle> InstanceHistory(string ResourceId, DateTimeOffset? since, DateTimeOffset? Till, int? Count, SummaryType summary);
        /// <summary>
        /// Paging uses count per page plus a page offset.
        /// </summary>
        Task<Bundle> Search(IEnumerable<KeyValuePair<string, string>> parameters, int count, int pagesOffset, SummaryType summary);
        Task<Resource> PerformOperation(string id, string operation, Parameters operationParameters, SummaryType summary);
        /// <summary>
        /// Without an id, the operation targets the resource type rather than one instance.
        /// </summary>
        Task<Resource> PerformOperation(string operation, Parameters operationParameters, SummaryType summary);
    }
}
