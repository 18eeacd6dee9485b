/*
 * Base controller that keeps the service config, the serializer and the API version and turns
 * ontology objects into responses. Result hands an object to GetNode, which dispatches on its
 * runtime type. GetNode picks a language from the request's Accept-Language header through
 * GetAcceptedLanguages and the GetLanguageToBeUsed overloads, then asks the serializer for a node.
 * Result maps the outcome to 400, 404, 412 or 200. Both request headers are read lazily and cached
 * in fields of the controller instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ICDAPI.Filters;
using ICDAPI.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using OCT.Base;
using OCT.PostCoordination;
using OCT.Versioning;
using ICDAPI.Searching;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;

namespace ICDAPI.Controllers
{
    /// <summary>
    /// The class-level cache profile and version check apply to every derived controller; an action
    /// may name its own profile, as search does.
    /// </summary>
    [ResponseCache(CacheProfileName = "DefaultCaching")]
    [CheckVersion]
    public class ICDAPIController : Controller
    {
        protected ServiceConfig _serviceConfig;
        protected ICDServiceSerializer _theServiceSerializer;
        private StringSegment _aceptLanguageheader;
        /// <summary>
        /// Built from the Accept-Language header on first read and cached in the field; a missing
        /// header gives a segment of length zero, which the parser turns into no entries.
        /// </summary>
        private StringSegment AcceptLanguageHeader 
        {
            get
            {
                if (this._aceptLanguageheader == null)
                {
                    this._aceptLanguageheader = new StringSegment(
                        HttpContext.Request.Headers[HeaderNames.AcceptLanguage]);
                }
                return this._aceptLanguageheader;
            }
        }

        private StringSegment _acceptHeader;
        /// <summary>
        /// Only its presence matters: Result checks HasValue and never reads the media types.
        /// </summary>
        private StringSegment AcceptHeader 
        {
        get
            {
                if (this._acceptHeader == null)
                {
                    this._acceptHeader = new StringSegment(
                        HttpContext.Request.Headers[HeaderNames.Accept]);
                }
                return this._acceptHeader;
            }
        }
        protected APIVersion APIVersion { get; set; }
        public ICDAPIController(ServiceConfig serviceConfig, ICDServiceSerializer serializer, APIVersion apiVersion)
        {
            _serviceConfig = serviceConfig;
            _theServiceSerializer = serializer;
            APIVersion = apiVersion;
        }

        /// <summary>
        /// The checks run in order, so a language failure wins over a missing Accept header. For
        /// example, Accept-Language "de" on a version supporting only en gives 404 "Not available
        /// in the requested language" even without Accept.
        /// </summary>
        public IActionResult Result(object obj, ContentConfiguration conf = null)
        {
            var theNode = GetNode(obj, conf);
            if (theNode.Item1 == NodeResultStatus.UnsupportedType)
                return this.BadRequest();
            if (theNode.Item1 == NodeResultStatus.LanguageVersionNotAvailable)
                return this.NotFound(theNode.Item2);
            if (theNode.Item1 == NodeResultStatus.UnexpectedCode)
                return this.NotFound(theNode.Item2);

            if (this.AcceptHeader.HasValue)
                return this.Ok(theNode.Item3);
            
            // Reached only after the node has been built, whenever the Accept header is absent.
            return this.StatusCode(412, "Please provide an Accept header. This api supports application/json, application/xml");
        }

        /// <summary>
        /// Returns (status, message, node), with a node only for OK. IConcept is tested before
        /// IMultiVersionConcept and IOntology before IMultiVersionOntology, so an object
        /// implementing both is treated as the single-version kind. conf is used only for single
        /// concepts and must then be an EntityContentConfiguration or null, since it is cast to
        /// that type.
        /// </summary>
        private (NodeResultStatus, string, SimpleNode?) GetNode(object obj, ContentConfiguration conf)
        {
            SimpleNode? theNode;
            Language currentLang;
            if (obj is IConcept concept)
            {
                currentLang = GetLanguageToBeUsed(concept.TheOntology);
                if (currentLang == null)
                {
                    return (NodeResultStatus.LanguageVersionNotAvailable, "Not available in the requested language", null);
                }
                theNode = _theServiceSerializer.GetNode(concept, currentLang, (EntityContentConfiguration?)conf);
            }
            else if (obj is IMultiVersionConcept mvconcept)
            {
                currentLang = GetLanguageToBeUsed(mvconcept.MultiVersionOntology);
                if (currentLang == null)
                {
                    return (NodeResultStatus.LanguageVersionNotAvailable, "Not available in the requested language", null);
                }
                theNode = _theServiceSerializer.GetNode(mvconcept, currentLang);
            }
            else if (obj is IOntology theVersion)
            {
                currentLang = GetLanguageToBeUsed(theVersion);
                if (currentLang == null)
                {
                    return (NodeResultStatus.LanguageVersionNotAvailable, "Not available in the requested language", null);
                }
                theNode = _theServiceSerializer.GetNode(theVersion, currentLang);
            }
            else if (obj is IMultiVersionOntology theMVVersion)
            {
                currentLang = GetLanguageToBeUsed(theMVVersion);
                if (currentLang == null)
                {
                    return (NodeResultStatus.LanguageVersionNotAvailable, "Not available in the requested language", null);
                }
                theNode = _theServiceSerializer.GetNode(theMVVersion, currentLang);
            }
            else if (obj is ValueTuple<PostcoordinationCodeSetResult, bool>)
            {
                // A post-coordination result arrives boxed as a (result, bool) value tuple; an
                // error in it becomes UnexpectedCode with its message, which Result reports as
                // 404.
                var tuple = ((PostcoordinationCodeSetResult, bool))obj;
                if (tuple.Item1.Error)
                {
                    return (NodeResultStatus.UnexpectedCode, tuple.Item1.ErrorMessage, null);
                }
                theNode = _theServiceSerializer.GetNode(tuple);
            }
            else
            {
                // Any other type, including null, yields UnsupportedType and so a 400.
                return (NodeResultStatus.UnsupportedType, null, null);
            }
            return (NodeResultStatus.OK, "", theNode);
        }

        public Language? GetLanguageToBeUsed(IEnumerable<Language> supportedLanguages)
        {
            // Tries header entries in written order; q weights are dropped by the parser, so they
            // do not affect priority. For each entry the full tag is tried, then, for
            // five-character tags, the two-letter prefix. With header "fr-CA,en" and supported
            // {fr, en}, if "fr-CA" gives no supported language, "fr" is tried and returned before
            // en is looked at. Any exception yields null, the same as no match.
            try
            {
                var acceptLanguageStringSegments = GetAcceptedLanguages(this.AcceptLanguageHeader);
                foreach (var lseg in acceptLanguageStringSegments)
                {
                    var lang = GetLanguage(lseg);
                    if (lang != null && supportedLanguages.Contains(lang))
                    {
                        return lang;
                    }
                    else if (lseg.Length == 5)
                    {
                        lang = GetLanguage(lseg.Subsegment(0, 2));
                        if (lang != null && supportedLanguages.Contains(lang))
                        {
                            return lang;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Same walk without a supported list: it returns the first entry, or its two-letter
        /// prefix, that Language.GetLanguage recognises.
        /// </summary>
        public Language? GetLanguageToBeUsed()
        {
            try
            {
                var acceptLanguageStringSegments = GetAcceptedLanguages(this.AcceptLanguageHeader);
                foreach (var lseg in acceptLanguageStringSegments)
                {
                    var lang = GetLanguage(lseg);
                    if (lang != null)
                    {
                        return lang;
                    }
                    else if (lseg.Length == 5)
                    {
                        lang = GetLanguage(lseg.Subsegment(0, 2));
                        if (lang != null)
                        {
                            return lang;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }

        public Language? GetLanguageToBeUsed(IOntology ont)
        {
            return GetLanguageToBeUsed(ont.SupportedLanguages);
        }

        public Language? GetLanguageToBeUsed(IMultiVersionOntology mvont)
        {
            return GetLanguageToBeUsed(mvont.Languages);
        }
        public static Language? GetLanguage(StringSegment lcode)
        {
            // Callers treat a null result as no match for that code.
            return Language.GetLanguage(lcode.ToString());
        }

        /// <summary>
        /// Splits the header on ',' and ';' and skips each '=' value, so "en-US,fr;q=0.8" yields
        /// "en-US" and "fr" and drops q=0.8. Segments are trimmed, so "fr, en-GB" yields "en-GB".
        /// </summary>
        public static IEnumerable<StringSegment> GetAcceptedLanguages(StringSegment acceptLanguage)
        {
            // offset marks the start of the current entry; each ',' or ';' closes one entry, and
            // the last entry is closed on reaching the final character.
            int offset = 0;
            for (int i = 0; i < acceptLanguage.Length; i++)
            {
                // Indexes Buffer from zero, so the segment is expected to start at the beginning
                // of its buffer, as the one built from the header does.
                if (acceptLanguage.Buffer[i] == ',' || acceptLanguage.Buffer[i] == ';' || acceptLanguage.Buffer[i] == '=')
                {
                    if (acceptLanguage.Buffer[i] == '=')
                    {
                        // The value after '=' is skipped up to the next ',' or ';', and the text
                        // before '=' is never yielded. For "en;q=0.5,fr" the '=' at index 4 skips
                        // to the ',' at index 8, and offset becomes 9. The loop's own increment
                        // then passes that comma without yielding an empty entry.
                        i++;
                        // Skip to either a ',' or ';'
                        while (i < acceptLanguage.Length && acceptLanguage.Buffer[i] != ',' && acceptLanguage.Buffer[i] != ';')
                        {
                            i++;
                        }
                    }
                    else
                    {
                        // Empty entries are yielded too, so ",en" yields an empty segment before
                        // "en".
                        yield return new StringSegment(acceptLanguage.Buffer, offset, i - offset).Trim();
                    }
                    offset = i + 1;
                }
                else if (i == acceptLanguage.Length - 1)
                {
                    // A header ending in a separator yields nothing more here, so "en," gives only
                    // "en".
                    yield return new StringSegment(acceptLanguage.Buffer, offset, i + 1 - offset).Trim();
                }
            }
        }
        /// <summary>
        /// Shared by all controllers; SearchFoundation uses it to write camelCase JSON.
        /// </summary>
        public static JsonSerializerOptions _jsonSerOpt = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
