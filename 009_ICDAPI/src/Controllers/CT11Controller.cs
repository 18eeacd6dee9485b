/*
 * Serves the HTML coding tool and browser pages, but only while the coding tool is enabled in
 * configuration; every action returns 404 when it is off. The bare routes pick a default release,
 * linearization and language from the service configuration and redirect to the full routes. The
 * full routes resolve the linearization, or the foundation, for the requested release, check that
 * the language is supported there, and render the "ct" or "browse" view with a
 * CodingToolViewModel. They return 404 whenever one of those lookups fails, and all actions read
 * the one ServiceConfig injected into the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using ICDAPI.Models;
using OCT.Base;
using OCT.InMemory;

namespace ICDAPI.Controllers
{
    /// <summary>
    /// Excluded from API explorer output, so these page routes do not appear in generated API
    /// descriptions.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    public class CT11Controller : Controller
    {
        /// <summary>
        /// Source of the feature flag, default version, linearizations and ontology configuration;
        /// set only by the constructor.
        /// </summary>
        ServiceConfig _serviceConfig;

        public CT11Controller(ServiceConfig serviceConfig)
        {
            _serviceConfig = serviceConfig;
        }



        /// <summary>
        /// Redirects to CT with defaults: "mms" if it is configured, otherwise the first configured
        /// linearization key; the default release's identifier; and "en" if that release lists it,
        /// otherwise its first language. Keys.First() and languages.First() throw when those
        /// collections are empty.
        /// </summary>
        [HttpGet("ct")]
        [HttpGet("ct11")]
        public IActionResult DefaultCT11()
        {
            if(!_serviceConfig.ICD11Conf.EnableCodingTool)
            {
                return NotFound();
            }

            string linearizationName = "mms";
            if(_serviceConfig.Icd11Linearizations.ContainsKey("mms")==false)
            {
                //pick one if mms doesn't exist.
                linearizationName = _serviceConfig.Icd11Linearizations.Keys.First();
            }

            string releaseId = _serviceConfig.DefaultICD11Version.versionIdentifier;
            string language = "en";
            if(_serviceConfig.DefaultICD11Version.languages.Contains("en")==false)
            {
                language = _serviceConfig.DefaultICD11Version.languages.First();
            }

            // The anonymous object's property names must match CT's parameter names so routing can
            // fill the releaseId, linearizationname and language segments.
            return RedirectToAction("CT", new {releaseId=releaseId, linearizationname=linearizationName, language=language});


        }



        /// <summary>
        /// Matches only when the release segment passes the minorversion constraint and the
        /// language segment passes the language constraint; otherwise the route does not apply.
        /// </summary>
        [HttpGet("ct11/{releaseId:minorversion}/{linearizationname}/{language:language}")]
        [HttpGet("ct/{releaseId:minorversion}/{linearizationname}/{language:language}")]
        public IActionResult CT(string releaseId, string linearizationname, string language)
        {
            if(!_serviceConfig.ICD11Conf.EnableCodingTool)
            {
                return NotFound();
            }

            // Lower-cased before the lookup and before it goes into the view model, so the view
            // always receives the lower-case name.
            linearizationname = linearizationname.ToLower();


            var miLinearizationMV = _serviceConfig.GetMultiVersionICD11Linearization(linearizationname);

            if(miLinearizationMV == null)
            {
                return NotFound();
            }

            // GetVersion's result is cast to InMemoryLinearization; a release that the
            // linearization does not hold gives null and then a 404.
            var theLinearization = (InMemoryLinearization?)miLinearizationMV.GetVersion(releaseId);

            if(theLinearization == null)
            {
                return NotFound();
            }

            //Check language
            var thelanguage = Language.GetLanguage(language);

            //check to make sure the language is supported
            if(theLinearization.SupportedLanguages.Contains(thelanguage) == false)
            {
                return NotFound();
            }

            string apiBaseUrl =  $"{(Request.IsHttps ? "https" : "http")}://{Request.Host}";

           
            CodingToolViewModel ctm = new CodingToolViewModel();
            ctm.LinearizationName = linearizationname;
            ctm.ReleaseId = releaseId;
            ctm.TheLanguage =  thelanguage;
            ctm.ApiBaseUrl = apiBaseUrl;
            // The view gets the linearization's supported and prerelease languages unfiltered,
            // unlike Browse, which narrows them by the release's configured languages.
            ctm.SupportedLanguages = theLinearization.SupportedLanguages;
            ctm.PrereleaseLanguages = theLinearization.PrereleaseLanguages;

            return View("ct", ctm);

        }

  
        /// <summary>
        /// Same defaults as DefaultCT11 but redirects to Browse; the same First() calls throw on
        /// empty collections.
        /// </summary>
        [HttpGet("browse")]
        [HttpGet("browse11")]
        public IActionResult DefaultBrowse11()
        {
            if(!_serviceConfig.ICD11Conf.EnableCodingTool)
            {
                return NotFound();
            }

            string releaseId = _serviceConfig.DefaultICD11Version.versionIdentifier;
            string linearizationName = "mms";
            if(_serviceConfig.Icd11Linearizations.ContainsKey("mms")==false)
            {
                //pick one if mms doesn't exist.
                linearizationName = _serviceConfig.Icd11Linearizations.Keys.First();
            }
            string language = "en";
            if(_serviceConfig.DefaultICD11Version.languages.Contains("en")==false)
            {
                language = _serviceConfig.DefaultICD11Version.languages.First();
            }

            return RedirectToAction("Browse", new {releaseId = releaseId, linearizationname=linearizationName, language=language});

        }



        /// <summary>
        /// Like CT, but the literal lower-cased name "foundation" takes a separate branch that
        /// never consults the linearization lookup.
        /// </summary>
        [HttpGet("browse/{releaseId:minorversion}/{linearizationname}/{language:language}")]
        [HttpGet("browse11/{releaseId:minorversion}/{linearizationname}/{language:language}")]
        public IActionResult Browse(string releaseId, string linearizationname, string language)
        {
            if(!_serviceConfig.ICD11Conf.EnableCodingTool)
            {
                return NotFound();
            }

            linearizationname = linearizationname.ToLower();

            //Check language
            var thelanguage = Language.GetLanguage(language);

            string apiBaseUrl =  $"{(Request.IsHttps ? "https" : "http")}://{Request.Host}";


            IEnumerable<Language> supportedLanguages;

            // Uses the current foundation when releaseId equals the default version and asks
            // GetHistoricalVersion otherwise; an unknown historical release gives 404.
            if(linearizationname == "foundation")
            {
                string releaseToUse = _serviceConfig.DefaultICD11Version.versionIdentifier;
                var ontology = _serviceConfig.ICD11Foundation;
                if(releaseId != releaseToUse)
                {
                    ontology = _serviceConfig.GetHistoricalVersion(releaseId);
                    if(ontology  == null)
                    {
                        return NotFound();
                    }
                }

                supportedLanguages = ontology.SupportedLanguages;

                //Limit to the languages configured for this release when available.
                try
                {
                    // Here the configured list replaces the ontology's languages outright rather
                    // than intersecting with them. If the OntConfiguration lookup throws, for
                    // example because the ontology has no entry, the ontology's own languages stay
                    // in effect.
                    supportedLanguages = _serviceConfig.OntConfiguration[ontology].languages.Select(l=>Language.GetLanguage(l));
                }
                catch{ /*too early to worry about language availability*/}

                //check to make sure the language is supported
                if(supportedLanguages.Contains(thelanguage) == false)
                {
                    return NotFound();
                }

                // PrereleaseLanguages is left unset in the foundation view model.
                return View("browse", new CodingToolViewModel
                {
                    LinearizationName = linearizationname,
                    ReleaseId = releaseId,
                    TheLanguage = thelanguage,
                    ApiBaseUrl = apiBaseUrl,
                    SupportedLanguages = supportedLanguages
                });

                
            }


            var miLinearizationMV = _serviceConfig.GetMultiVersionICD11Linearization(linearizationname);

            if(miLinearizationMV == null)
            {
                return NotFound();
            }

            InMemoryLinearization? theLinearization = (InMemoryLinearization?)miLinearizationMV.GetVersion(releaseId);

            if(theLinearization == null)
            {
                return NotFound();
            }

            supportedLanguages = theLinearization.SupportedLanguages;
            //Limit to the languages configured for this release when available.
            try
            {
                // For linearizations the list is filtered: a language is kept only if its
                // LanguageCode appears in the configured languages of the linearization's
                // ontology, so supported en, fr, es with configured en, es leaves en, es. ToList
                // forces the lookup to run inside the try, so a missing configuration entry falls
                // back to the full supported list.
                supportedLanguages = theLinearization.SupportedLanguages.Where(l=>_serviceConfig.OntConfiguration[theLinearization.TheOntology].languages.Contains(l.LanguageCode)).ToList();
            }
            catch{ /*too early to worry about language availability*/}

            //check to make sure the language is supported
            if(supportedLanguages.Contains(thelanguage) == false)
            {
                return NotFound();
            }

            
            return View("browse", new CodingToolViewModel
                {
                    LinearizationName = linearizationname,
                    ReleaseId = releaseId,
                    TheLanguage = thelanguage,
                    ApiBaseUrl = apiBaseUrl,
                    SupportedLanguages = supportedLanguages,
                    PrereleaseLanguages = theLinearization.PrereleaseLanguages
                });
        }



    }
}
