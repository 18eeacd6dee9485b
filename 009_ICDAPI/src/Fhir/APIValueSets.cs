/*
 * Serves ICD-11 postcoordination scales as FHIR ValueSet resources, with searches over them. The
 * constructor builds one info record for each postcoordinatable entity and each of its axes, in
 * the versions that match the configured regex. It files every record in lookup tables by entity
 * and axis, by title, by name or id, and by version. Lookups by URL, id or search parameters then
 * pick from these prebuilt records only. A ValueSet is built from a record on demand, from the
 * entity's scale for that axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Hl7.Fhir.Model;
using Hl7.Fhir.Rest;
using Hl7.Fhir.Support;
using Microsoft.Extensions.Configuration;
using OCT;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace ICDAPI.Fhir
{
    public class APIValueSets
    {
        private const string _WHO = "World Health Organization";

        private ServiceConfig _serviceConfiguration;

        /// <summary>
        /// Every record in creation order; this is the paged list when no search parameter narrows
        /// the selection.
        /// </summary>
        List<PostcoordinationValueSetInfo> _postcoordinationValueSetInfos = new List<PostcoordinationValueSetInfo>();
        /// <summary>
        /// Lookup keyed by entity and axis; used to resolve a canonical URL once its parts have
        /// been turned back into objects.
        /// </summary>
        Dictionary<(IPostcoordinatableLinearizationConcept,PostcoordinationAxis),PostcoordinationValueSetInfo> _postcoordinationValueSetInfoByEntityAxis 
            = new Dictionary<(IPostcoordinatableLinearizationConcept, PostcoordinationAxis), PostcoordinationValueSetInfo>();
        /// <summary>
        /// Keyed by the full title, which is the key for title:exact; title and title:contains scan
        /// the same keys.
        /// </summary>
        Dictionary<string, PostcoordinationValueSetInfo> _postcoordinationValueSetInfoByTitle = new Dictionary<string, PostcoordinationValueSetInfo>();
        Dictionary<string, PostcoordinationValueSetInfo> _postcoordinationValueSetInfoByName = new Dictionary<string, PostcoordinationValueSetInfo>();
        /// <summary>
        /// Version identifier mapped to the records produced from that version, used by the version
        /// and _lastUpdated parameters.
        /// </summary>
        Dictionary<string, List<PostcoordinationValueSetInfo>> _postcoordinationValueSetInfoByVersion = new Dictionary<string, List<PostcoordinationValueSetInfo>>();

        /// <summary>
        /// Builds every lookup table eagerly, so memory and startup time grow with the number of
        /// postcoordinatable entities times their axes.
        /// </summary>
        public APIValueSets(ServiceConfig conf,IConfiguration confSettings)
        {
            this._serviceConfiguration = conf;



            // Regex.IsMatch throws on a null pattern, so this setting has to be present whenever
            // any versions are configured.
            string fhirSupportRegex = confSettings.GetValue<string>("includeFhirReleaseIdsRegex") ;

            foreach (var version in conf.ICD11Conf.versions.Where(c => Regex.IsMatch(c.versionIdentifier, fhirSupportRegex) ))
            {
                List<PostcoordinationValueSetInfo> pcvsProducedByVersion = new List<PostcoordinationValueSetInfo>();
                   // Dictionary.Add throws if the same version identifier is configured twice.
                   this._postcoordinationValueSetInfoByVersion.Add(version.versionIdentifier, pcvsProducedByVersion);

                foreach(var linConf in version.linearizations)
                {
                    // Linearization keys are matched in lower case, so an id of "MMS" in the
                    // configuration resolves to the "mms" entry.
                    var linearization = conf.Icd11Linearizations[linConf.linearizationId.ToLower()].GetVersion(version.versionIdentifier);

                    foreach( IConcept entity in linearization.TraversableConcepts())
                    {
                        if (entity is IPostcoordinatableLinearizationConcept postcoordinatableEntity) //checking if the entity is post-coordinatable 
                        {
                            // Union drops duplicates, so an axis that is both allowed and required
                            // produces a single value set.
                            var relevantAxes = postcoordinatableEntity.GetAllowedAxes().Union(postcoordinatableEntity.GetRequiredAxes());
                            //each axis for this entity is a value set to be added
                            foreach ( PostcoordinationAxis axis in relevantAxes)
                            {
                                var pcvsInfo = new PostcoordinationValueSetInfo() { Axis = axis, LinearizationEntity = postcoordinatableEntity };
                                this._postcoordinationValueSetInfos.Add(pcvsInfo);
                                // These Add calls throw on a duplicate key, so within all included
                                // versions each entity and axis pair, each Title and each Id must
                                // be unique.
                                this._postcoordinationValueSetInfoByEntityAxis.Add((postcoordinatableEntity, axis), pcvsInfo);
                                this._postcoordinationValueSetInfoByTitle.Add(pcvsInfo.Title, pcvsInfo);
                                this._postcoordinationValueSetInfoByName.Add(pcvsInfo.Id, pcvsInfo);
                                pcvsProducedByVersion.Add(pcvsInfo);
                            }
                        }                    
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns null for an ontology with no configured version id; the ValueSet then has no
        /// Version.
        /// </summary>
        public string GetVersionForOntology(IOntology ont)
        {
            string version;
            if (!_serviceConfiguration.OntToVersionId.TryGetValue(ont, out version))
                return null;
            return version;
        }
        
        /// <summary>
        /// Returns null when the record has no entity or the entity has no scale for the axis, so
        /// callers must allow for null results.
        /// </summary>
        public ValueSet GetValueSetByPostcoordinationValueSetInfo(PostcoordinationValueSetInfo pcvsInfo)
        {
            IPostcoordinatableLinearizationConcept entity = pcvsInfo.LinearizationEntity;
            if (entity == null)
                return null;

            PostcoordinationAxis axis = pcvsInfo.Axis;

            PostcoordinationScale scale = entity.GetPostcoordinationScale(axis);

            if (scale == null)
                return null;

            return CreateValueSetFor(entity, scale);
        }

        public PostcoordinationValueSetInfo GetPostcoordinationValueSetInfoByUrl(string url)
        {
            //http://id.who.int/icd/release/11/2022-02/mms/1916038959/postcoordinationScale/stageordate
            string[] entities = url.Split('/');
            if(entities.Length != 11 && entities.Length != 12)
                return null;
            if (!url.StartsWith("http://id.who.int/icd/release/11/"))
                return null;
            string version = entities[6];
            string linId = entities[7];
            string idPart;
            string axisName;

            // A 12-part URL has a two-segment entity id, so indexes 8 and 9 are joined again with
            // "/", and the axis moves to index 11.
            if ( entities.Length == 11)
            {
                idPart = entities[8];
                axisName = entities[10];
            }
            else
            {
                idPart = entities[8] + "/" + entities[9];
                axisName = entities[11];
            }

            return GetPostcoordinationValueSetInfo(linId,version,idPart,axisName);
        }

        /// <summary>
        /// Exact and case-sensitive match on Id, which is also used as the ValueSet Name.
        /// </summary>
        public PostcoordinationValueSetInfo GetPostcoordinationValueSetInfoByNameOrId(string id)
        {
            PostcoordinationValueSetInfo pcvsInfo;
            if (this._postcoordinationValueSetInfoByName.TryGetValue(id, out pcvsInfo))
                return pcvsInfo;
            return null;
        }

        /// <summary>
        /// Scans every record for a case-sensitive prefix of Id; an empty prefix matches all of
        /// them.
        /// </summary>
        public List<PostcoordinationValueSetInfo> GetPostcoordinationValueSetsInfosStartsWithNameOrId(string idpart)
        {
            return _postcoordinationValueSetInfoByName.Values.Where(x => x.Id.StartsWith(idpart)).ToList();
        }

        /// <summary>
        /// Turns URL parts back into objects: linearization, then version, then concept, then axis.
        /// It returns the prebuilt record for them, so a URL in a version the regex left out
        /// resolves to null.
        /// </summary>
        private PostcoordinationValueSetInfo GetPostcoordinationValueSetInfo(string linId, string version, string idPart, string axisName)
        {
            InMemoryMultiVersionOntology multiVersionLinearization = _serviceConfiguration.GetMultiVersionICD11Linearization(linId);
            if (multiVersionLinearization == null)
                return null; // linearization id not supported
            ILinearization linearization = (ILinearization)multiVersionLinearization.GetVersion(version);
            if (linearization == null)
                return null;
            // Concepts are found by their linearization URI, so idPart must be the path after the
            // linearization URI.
            ILinearizationConcept entity = linearization.GetLinearizationConceptByLinUri(linearization.URI + "/" + idPart);
            if (entity == null)
                return null;
            // The axis can only be resolved by its simplified name through an ontology that
            // supports postcoordination; other ontologies give null.
            if (linearization.TheOntology is IPostcoordinationSupportingOntology psOnt )
            {
                if (entity is IPostcoordinatableLinearizationConcept pEntity)
                {
                    var axis = psOnt.GetPostcoordinationAxisBySimplifiedName(axisName);
                    if (axis == null)
                        return null;
                    PostcoordinationValueSetInfo pcvsInfo;
                    if (this._postcoordinationValueSetInfoByEntityAxis.TryGetValue((pEntity,axis), out pcvsInfo))
                        return pcvsInfo;
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// The version defaults to the one mapped to the concept's ontology when the caller passes
        /// none.
        /// </summary>
        private ValueSet CreateValueSetFor(IPostcoordinatableLinearizationConcept pclc, PostcoordinationScale scale, string version = null)
        {
            // 1. Create basic ValueSet
            if(version == null)
                version = GetVersionForOntology(pclc.TheLinearization.TheOntology);
            var vs = new ValueSet
            {
                Url = pclc.URI + "/postcoordinationScale/" + scale.PcAxis.SimplifiedAxisName,
                Title = "Postcoordination scale " + scale.PcAxis.ReadableAxisName +" for entity " + pclc.URI,
                Version = version,
                Experimental = false,
                Status = PublicationStatus.Active,
                Date = pclc.TheOntology.Date.ToFhirDate(),
                Publisher = _WHO 
            };
            vs.Id = "VS." + vs.Url.Substring(30).Replace("postcoordinationScale","pcs").Replace("/",".");
            vs.Name = vs.Id;

            // 2. Compose part 
            vs.Compose = new ValueSet.ComposeComponent();      
            vs.Compose.Include = new List<ValueSet.ConceptSetComponent>();
            // Each scale entity is referenced by its URI in the hosting linearization, within the
            // linearization of the concept being postcoordinated.
            foreach (string uri in scale.GetLinearizationScaleEntities(pclc.TheLinearization.LinearizationID).Select(e => e.EntityInHostingLinearization.URI))
            {
                ValueSet.ConceptSetComponent include = new ValueSet.ConceptSetComponent();
                include.System = pclc.TheLinearization.URI;
                include.Filter = new List<ValueSet.FilterComponent>();
                // An is-a filter includes the given concept and its descendants, so each include
                // stands for a whole subtree of the scale.
                include.Filter.Add(new ValueSet.FilterComponent() { Property = "concept", Op = FilterOperator.IsA, Value = uri });
                vs.Compose.Include.Add(include);
            }
            return vs;
        }

        /// <summary>
        /// Parameters are applied in order and their results are intersected, so they combine as
        /// AND. Paging skips pagesOffset items and then takes count: offset 20 and count 10 give
        /// items 21 to 30. total is counted before paging.
        /// </summary>
        public IEnumerable<ValueSet> GetFilteredValueSets(IEnumerable<KeyValuePair<string, string>> parameters, int count, int pagesOffset, out int total, out bool unsupportedParameter)
        {
            unsupportedParameter = false;

            IEnumerable<PostcoordinationValueSetInfo> pcvsSelection = null;

            foreach (var pInQuery in parameters)
            {
                //STATUS
                if (pInQuery.Key == "status")
                {
                    //we support only active
                    if (pInQuery.Value != "active")
                    {
                        // Every generated value set is active, so any other status leaves nothing
                        // to match.
                        total = 0;
                        return Enumerable.Empty<ValueSet>();
                    }
                    //else do nothing, as all the concepts we are returning are active
                }
                else if (pInQuery.Key == "description" || 
                        pInQuery.Key == "description:exact" || 
                        pInQuery.Key == "description:contains" ||
                        pInQuery.Key == "identifier" ||
                        pInQuery.Key == "reference" ||
                        pInQuery.Key == "reference:exact" ||
                        pInQuery.Key == "reference:contains"
                        )
                {
                    // These value sets carry no description, identifier or reference, so filtering
                    // on one of them matches nothing.
                    total = 0;
                    return Enumerable.Empty<ValueSet>();
                }
                // ID
                else if ( pInQuery.Key == "_id" || pInQuery.Key == "name:exact")
                {
                    var pcvs = GetPostcoordinationValueSetInfoByNameOrId(pInQuery.Value);
                    if(pcvs == null)
                    {
                        total = 0;
                        return Enumerable.Empty<ValueSet>();
                    }
                    // An id that is not in the current selection is skipped, and the earlier
                    // selection stays as it was rather than becoming empty.
                    if(pcvsSelection != null && !pcvsSelection.Contains(pcvs))//we already have an id filter, and this id is not matching the other
                        continue;
                    pcvsSelection = new List<PostcoordinationValueSetInfo>() { pcvs };
                }
                else if(pInQuery.Key == "name")
                {
                    var byName = GetPostcoordinationValueSetsInfosStartsWithNameOrId(pInQuery.Value);
                    // Intersect is deferred, so repeated name filters stack lazily and are only
                    // evaluated when counted or paged.
                    pcvsSelection = pcvsSelection == null ? byName : pcvsSelection.Intersect(byName);
                }
                else if(pInQuery.Key == "url")
                {
                    var pcvs = GetPostcoordinationValueSetInfoByUrl(pInQuery.Value);
                    if (pcvs == null)
                    {
                        total = 0;
                        return Enumerable.Empty<ValueSet>();
                    }
                    if (pcvsSelection != null && !pcvsSelection.Contains(pcvs))//we already have an id filter, and this id is not matching the other
                        continue;
                    pcvsSelection = new List<PostcoordinationValueSetInfo>() { pcvs };
                }
                else if(pInQuery.Key == "title:exact")
                {
                    PostcoordinationValueSetInfo pcvs;
                    if (!this._postcoordinationValueSetInfoByTitle.TryGetValue(pInQuery.Value,out pcvs))
                    {
                        total = 0;
                        return Enumerable.Empty<ValueSet>();
                    }
                    // Wrapped in a list so it can be intersected the same way as the multi-result
                    // filters.
                    List<PostcoordinationValueSetInfo> tmpSelection = new List<PostcoordinationValueSetInfo>() { pcvs };
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if(pInQuery.Key == "title")
                {
                    //we keep only the pcvs linearization ids that are starting with parameter value...
                    var tmpSelection = _postcoordinationValueSetInfoByTitle.Where(k => k.Key.ToLower().StartsWith(pInQuery.Value.ToLower())).Select(k => k.Value);
                    // The title filter is a case-insensitive prefix match on the full title,
                    // unlike title:contains, which is case-sensitive.
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if (pInQuery.Key == "title:contains")
                {
                    //we keep only the pcvs linearization ids are containing the parameter value (case sensitive)
                    var tmpSelection = _postcoordinationValueSetInfoByTitle.Where(k => k.Key.Contains(pInQuery.Value)).Select(k => k.Value);
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if (pInQuery.Key == "_lastUpdated")
                {
                    //we keep only the pcvs produced by versions starting with the given value
                    var tmpSelection = _postcoordinationValueSetInfoByVersion.Where(k => k.Key.StartsWith(pInQuery.Value)).SelectMany(k => k.Value);
                    // _lastUpdated is matched against version identifier prefixes, the same way as
                    // the version parameter.
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if (pInQuery.Key == "version:exact")
                {
                    List<PostcoordinationValueSetInfo> tmpSelection;
                    // An unknown exact version gives an empty result at once, ignoring all later
                    // parameters.
                    if (!this._postcoordinationValueSetInfoByVersion.TryGetValue(pInQuery.Value, out tmpSelection))
                    {
                        total = 0;
                        return Enumerable.Empty<ValueSet>();
                    }
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if (pInQuery.Key == "version")
                {
                    ///we keep only the pcvs linearization ids that are starting with parameter value, as they have been produced by the same version
                    var tmpSelection = _postcoordinationValueSetInfoByVersion.Where(k => k.Key.StartsWith(pInQuery.Value)).SelectMany(k => k.Value);
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else if (pInQuery.Key == "version:contains")
                {
                    ///we keep only the pcvs produced by versions containing the parameter value
                    var tmpSelection = _postcoordinationValueSetInfoByVersion.Where(k => k.Key.Contains(pInQuery.Value)).SelectMany(k => k.Value);
                    if (pcvsSelection == null)
                    {
                        pcvsSelection = tmpSelection;
                    }
                    else
                    {
                        pcvsSelection = pcvsSelection.Intersect(tmpSelection);
                    }
                }
                else
                {
                    // Any unrecognised parameter fails the whole request with HTTP 400 instead of
                    // being ignored.
                    string msg = "Invalid request: parameter " + pInQuery.Key + " unknown";
                    throw new FhirOperationException( msg, HttpStatusCode.BadRequest, OperationOutcome.ForMessage(msg, OperationOutcome.IssueType.NotSupported,OperationOutcome.IssueSeverity.Error));
                }
            }

            // No narrowing parameter: every record is a candidate.
            if (pcvsSelection == null)
            {
                total = this._postcoordinationValueSetInfos.Count();
                // This sequence is not materialised, so the ValueSets are built while the caller
                // enumerates it, and any entry may be null.
                return this._postcoordinationValueSetInfos.Skip(pagesOffset).Take(count).Select(pcvsi => GetValueSetByPostcoordinationValueSetInfo(pcvsi));
            }

            // Count enumerates the deferred selection once, and the page below enumerates it again
            // before ToList fixes the result.
            total = pcvsSelection.Count();
            return pcvsSelection.Skip(pagesOffset).Take(count).Select(pcvsi => GetValueSetByPostcoordinationValueSetInfo(pcvsi)).ToList();
        }
    }
}
