/*
 * Serves the Foundation endpoints: the top-level ontology, a single entity, a text search and an
 * auto-coding best match. Each action first resolves the ontology version. A missing release id
 * selects the current Foundation from the service config; otherwise a historical version is looked
 * up, and an unknown id ends in 404. Entities and the top level go through the base class Result,
 * which picks the response language and checks the Accept header. Search and auto-coding pick a
 * language themselves and query the injected index accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AnalyticsCore;
using ICDAPI.Models;
using ICDAPI.Searching;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using OCT.Base;
using OCT.InMemory;
using OCT.NewIndex;
using OCT.Versioning;
using Serilog;

namespace ICDAPI.Controllers
{
    public class FoundationController : ICDAPIController
    {
        /// <summary>
        /// Default properties searched when the caller gives no propertiesToBeSearched; this list
        /// is used as is and is not intersected with the version's properties, unlike a
        /// caller-given list.
        /// </summary>
        private static string[] searchProperties4Foundation = new string[] { "Title", "Synonym", "NarrowerTerm" };
        /// <summary>
        /// Hands out a search index and an auto-coding engine per version, release id and language.
        /// </summary>
        private NewIndexAccessor? _ixRep;
        /// <summary>
        /// Optional; when it is null, successful searches record no analytics.
        /// </summary>
        private IAnalyticsProcessor _analyticsProcessor;
        private IConfiguration _theConf;
        public FoundationController(ServiceConfig serviceConfig, ICDServiceSerializer serializer, APIVersion apiVersion, NewIndexAccessor ixRep,
            IConfiguration theConf, IAnalyticsProcessor analyticsProcessor = null) : base(serviceConfig, serializer, apiVersion)
        {
            _ixRep = ixRep;
            _analyticsProcessor = analyticsProcessor;
            _theConf = theConf;
        }

        // Gets the top level ICD-11 Foundation.
        [ProducesResponseType(200, Type = typeof(Swagger.TopLevelFoundation))]
        [ProducesResponseType(401)]
        [Produces("application/json", new string[] { "application/ld+json" })]
        [HttpGet("icd/entity", Name = "GetFoundation")]
        public IActionResult GetFoundation(string releaseId = null)
        {
            // Only null selects the current Foundation here; an empty releaseId is passed on to
            // GetHistoricalVersion, whereas the search and auto-code actions treat an empty value
            // as the current release.
            if (releaseId == null)
            {
                return this.Result(_serviceConfig.ICD11Foundation);
            }
            else
            {
                var theRelease = this._serviceConfig.GetHistoricalVersion(releaseId);
                if (theRelease != null)
                {
                    return this.Result(theRelease);
                }
                else
                {
                    return this.NotFound();
                }
            }
        }

        // Gets the ICD-11 Foundation entity with the given id.
        // The id is the stemId of the concept.
        [ProducesResponseType(200, Type = typeof(Swagger.FoundationEntity))]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        [Produces("application/json", new string[] { "application/ld+json" })]
        [HttpGet("icd/entity/{id}", Order = 2, Name = "GetFoundationEntity")]
        public IActionResult GetFoundationEntity(string id, string releaseId = null, string include = null)
        {
            IOntology theVersion;
            if (releaseId == null)
            {
                theVersion = this._serviceConfig.ICD11Foundation;
            }
            else
            {
                theVersion = this._serviceConfig.GetHistoricalVersion(releaseId);
                if (theVersion == null)
                {
                    return this.NotFound();
                }
            }
            var theConcept = theVersion.GetConcept("http://id.who.int/icd/entity/" + id);
            if (theConcept == null)
                return this.NotFound();
            // The "include" query parameter is not required, so return error only if added with wrong value
            if (string.IsNullOrEmpty(include))
                return this.Result(theConcept);

            // GetValidValues returns a pair: whether include was accepted, and the parsed values;
            // only when it was accepted is the concept rendered with those values, otherwise the
            // caller gets 400 listing the accepted values.
            var theConfig = PropertyValueValidityHelper.GetValidValues(include, PropertyValueValidityHelper.PropertyTypeEnumForValidity.IncludeProperty);
            if (theConfig.Item1 == true)
                return this.Result(theConcept, new ICDAPI.Models.EntityContentConfiguration { Include = theConfig.Item2 });
            return this.BadRequest("value of the include paramater is incorrect. Accepted values are " + string.Join(',', PropertyValueValidityHelper.ValidValuesForIncludeProperty));
        }

        // Gets the ICD-11 Foundation search results for the given {q}
        [ProducesResponseType(200, Type = typeof(ISearchResult))]
        [ProducesResponseType(401)]
        [Produces("application/json", new string[] { })]
        [HttpGet("icd/entity/search", Name = "SearchFoundation")]
        [HttpPost("icd/entity/search", Name = "SearchFoundation")]
        [ResponseCache(CacheProfileName = "SearchCaching")]
        public IActionResult SearchFoundation(
            string q,
            string subtreesFilter = null,
            string chapterFilter = null,
            bool useFlexisearch = false,
            bool flatResults = true,
            string propertiesToBeSearched = null,
            string releaseId = null,
            bool highlightingEnabled = true)
        {
            IOntology theVersion;
            if (string.IsNullOrEmpty(releaseId))
            {
                theVersion = _serviceConfig.ICD11Foundation;
            }
            else
            {
                var neededVersion = _serviceConfig.GetHistoricalVersion(releaseId);
                if (neededVersion == null)
                {
                    return this.NotFound();
                }
                theVersion = neededVersion;
            }
            // Split on commas and trimmed, so "a, b" becomes ["a","b"]; empty pieces are kept
            // here, unlike in AutoCode, and the values are not checked against the version.
            IEnumerable<string>? subtreeFilter = subtreesFilter == null ? null : subtreesFilter.Split(',').Select(s => s.Trim()).ToArray();
            IEnumerable<string> searchProperties;
            if (propertiesToBeSearched == null)
            {
                searchProperties = searchProperties4Foundation;
            }
            else
            {
                // A caller-given list is first checked against the accepted names, with 400 if
                // rejected, and then narrowed to properties the chosen version actually defines.
                var searchPropertiesConfig = PropertyValueValidityHelper.GetValidValues(propertiesToBeSearched,
                PropertyValueValidityHelper.PropertyTypeEnumForValidity.PropertiesToBeSearchedFoundation);
                if (searchPropertiesConfig.Item1 == true)
                {
                    searchProperties = searchPropertiesConfig.Item2;
                }
                else
                {
                    return this.BadRequest("value of the propertiesToBeSearched paramater is incorrect. Accepted values are " + string.Join(',', PropertyValueValidityHelper.ValidValuesForPropertiesToBeSearchedFoundation));
                }
                // Get the list of valid property names only..
                searchProperties = _serviceConfig.GetProperties(theVersion).Select(p => p.PropertyID).Intersect(searchProperties);
                // When no property survives, the response is still 200 with an error result rather
                // than 400, so clients must check its Error flag.
                if (!searchProperties.Any())
                {
                    var errorResult = new ErrorSearchResult();
                    errorResult.Error = true;
                    errorResult.ErrorMessage = "Incorrect property list for searching";
                    return this.Ok(errorResult);
                }
            }
            // Check which language can be used for the given list starting with the first one..
            var selectedLanguage = GetLanguageToBeUsed(theVersion.SupportedLanguages);
            if (selectedLanguage == null)
            {
                return this.NotFound("Not available in the requested language");
            }
            // releaseId is passed as given, possibly null or empty, together with the resolved
            // version; no index for that combination gives a bare 400.
            var ixForSearch = _ixRep.GetSingleIndex(theVersion, releaseId, selectedLanguage);
            if (ixForSearch == null)
                return new StatusCodeResult(400);

            // The wall-clock times around the search feed only the analytics duration.
            var queryTimeStart = DateTime.Now;
            // The search is fixed as non-exact, AND-combined, not limited to linearization members
            // and not order-keeping; useFlexisearch toggles both segmentation and word-break
            // handling together.
            var searchResult = ixForSearch.Search(q,
            exactSearch: false,
            propertiesToBeSearched: searchProperties,
            chapterFilter: chapterFilter,
            subtreeFilter: subtreeFilter,
            constrainToLinearizationMembers: false,
            useOrOperator: false,
           useFSsegmentation: useFlexisearch, useFSForWordBreak: useFlexisearch,
           flatResults: flatResults, highlightingEnabled: highlightingEnabled, keepMatchOrder: false);
            var queryTimeEnd = DateTime.Now;
            if (!searchResult.Error)
            {
                // A fresh id per successful search ties the returned result to its analytics
                // record.
                searchResult.UniqueSearchId = Guid.NewGuid();
                if(_analyticsProcessor != null)
                {
                    var analyticsObj = new ICDAPISearchAnalyticsServerSide();
                    analyticsObj.UniqueSearchId = searchResult.UniqueSearchId;
                    analyticsObj.CreationDateTime = DateTime.UtcNow;
                    analyticsObj.ClientIp = "";
                    analyticsObj.ContainerId = this._serviceConfig.ContainerId;
                    analyticsObj.ICDAPIClientId = HttpContext.User.Claims.Where(c => c.Type == "client_id").FirstOrDefault()?.Value;
                    // A null release id is logged as "beta"; an empty one is logged as empty.
                    analyticsObj.ICD11ReleaseId = releaseId != null ? releaseId : "beta";
                    analyticsObj.ICD11ReleaseDate = theVersion.Date;
                    analyticsObj.APIVersion = this.APIVersion.MajorVersion;
                    // Tabs are replaced with spaces only in the logged text; the search itself
                    // used q unchanged.
                    analyticsObj.SearchText = q.Replace("\t", " ");
                    analyticsObj.ChapterFiler = chapterFilter;
                    if (subtreeFilter != null)
                        analyticsObj.SubtreeFilter = string.Join(",", subtreeFilter);
                    analyticsObj.FlexiSearchUsed = useFlexisearch;
                    analyticsObj.LanguageCode = selectedLanguage.LanguageCode;
                    // For example, a search starting at 10:00:00.000 and ending at 10:00:00.250
                    // records 250.
                    analyticsObj.TimeTookInMs = (queryTimeEnd - queryTimeStart).TotalMilliseconds;
                    // Found is true when the result holds at least one destination entity.
                    analyticsObj.Found = searchResult.DestinationEntities.Any();
                    _analyticsProcessor.ProcessServersideAnalytics(analyticsObj);
                }
                // Serialized by hand as the ISearchResult interface type with the shared camelCase
                // options, so the members declared on that interface are written, instead of going
                // through the default Ok formatting.
                var resultStr = System.Text.Json.JsonSerializer.Serialize<ISearchResult>(searchResult, ICDAPIController._jsonSerOpt);
                return new ContentResult() { Content = resultStr, ContentType = "application/json", StatusCode = 200 };
            }
            else if (searchResult.ErrorMessage.StartsWith("BadRequest:"))
            {
                return this.BadRequest(searchResult.ErrorMessage.Substring(11));
            }
            else
            {
                return this.StatusCode(500, searchResult);
            }
        }

        // Gets the auto coding search result for the given {searchText}
        [ProducesResponseType(200, Type = typeof(AutoCodingSearchResult))]
        [ProducesResponseType(401)]
        [Produces("application/json", new string[] { })]
        [HttpGet("icd/entity/autocode", Name = "AutoCodeFoundation")]
        [ResponseCache(CacheProfileName = "SearchCaching")]
        public IActionResult AutoCode(string searchText, string releaseId = null, string subtreesFilter = null,
        double? matchThreshold = null)
        {
            // Only a null searchText is refused; an empty string goes on to matching.
            if (searchText == null)
            {
                return BadRequest("searchText parameter should contain a value");
            }
            IOntology theVersion;
            if (string.IsNullOrEmpty(releaseId))
            {
                theVersion = _serviceConfig.ICD11Foundation;
            }
            else
            {
                var neededVersion = _serviceConfig.GetHistoricalVersion(releaseId);
                if (neededVersion == null)
                {
                    return this.NotFound();
                }
                theVersion = neededVersion;
            }
            // Validate the subtree filter if provided
            IEnumerable<string>? subtreeFilter = null;
            if (subtreesFilter != null)
            {
                // Empty pieces are dropped but not trimmed, so "a,,b" gives ["a","b"] while "a, b"
                // keeps " b"; the whole list must pass IndexingHelper's check for this version or
                // the request gets 400.
                subtreeFilter = subtreesFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (!IndexingHelper.IsValidSubtreeFilter(subtreeFilter, theVersion))
                    return this.BadRequest("Invalid subtree filter");
            }

            // The language chosen from Accept-Language is passed on as is and may be null when
            // nothing matches; the engine is picked per version, release id and language.
            var result = _ixRep
            .GetAutoCoding(theVersion, releaseId, this.GetLanguageToBeUsed(theVersion.SupportedLanguages))
            .GetBestMatch(searchText,  subtreeFilter, false, 3, matchThreshold);
            // Unlike search, the match goes through Ok and so through the normal output formatter.
            return this.Ok(result);
        }
    }
}
