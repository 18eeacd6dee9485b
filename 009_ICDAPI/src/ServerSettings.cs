/*
 * Holds property-only classes shaped like ICD-11 and ICD-10 configuration data, a version-string
 * holder, and three route constraints. ICD11Version builds a source identifier from its release,
 * linearization and language settings when no explicit source is given. Each constraint reads one
 * route value as a string and accepts it only if it is a recognized language, a minor version
 * listed in the injected ServiceConfig, or one of two residual keywords.
 */
using System;
using Serilog;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;
using System.Net.Http;
using Hl7.Fhir.WebApi;
using Hl7.Fhir.Serialization;
using Hl7.Fhir.Model;
using Newtonsoft.Json;
using Microsoft.Extensions.Primitives;
using AnalyticsCore;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;
using System.Linq;
using Microsoft.OpenApi.Models;
using Microsoft.AspNetCore.Routing;
using System.Collections.Generic;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Security.Cryptography;
using System.Buffers.Text;
using Microsoft.Extensions.Configuration;

namespace ICDAPI
{
    public class APIVersion
    {
        
        private string _theVersionString;
        public string TheVersionString { 
            get { return _theVersionString; } 
            // Every assignment recomputes MajorVersion. A null value throws, and so does a tail
            // that is non-numeric or greater than 255.
            set { 
                _theVersionString = value;
                ReCalc();
            } 
        }
        
        private byte _majorVersion;
        public byte MajorVersion { get { return _majorVersion; } }

        private void ReCalc(){
            // The first character is dropped and the rest is parsed, so "v2" gives 2.
            _majorVersion = Convert.ToByte(_theVersionString.Substring(1));
        }
    
    }


    public class ConfigurationFileException : Exception
    {
        public ConfigurationFileException(string message) : base(message)
        {

        }
    }

    public class LinearizationConf
    {
        public string linearizationId { get; set; }
        public string browserUrl { get; set; }
    }

    public class ICD11Conf
    {
        public List<string> includedFoundationProperties { get; set; }
        public List<string> includedLinearizationProperties { get; set; }
        public List<string> diagnosticCriteriaAvailablityInLanguages { get; set; }
        public bool EnableCodingTool { get; set; }
        public List<ICD11Version> versions { get; set; }
    }

    public class ICD11Version
    {
        public string source { get; set; } 
        public bool isPrerelease { get; set; }
        public string customReleaseString { get; set; }
        public bool defaultVersion { get; set; }
        public string versionIdentifier { get; set; }
        public string fullVersion { get; set; }
        public bool dailyUpdates { get; set; }
        public List<LinearizationConf> linearizations { get; set; }
        public List<string> languages { get; set; }
        public string browserUrl { get; set; }
        public Dictionary<string, string> languageSpecificIndexVariants { get; set; }

        /// <summary>
        /// An explicit source wins. Otherwise take fullVersion X with no customReleaseString,
        /// isPrerelease false, linearization ids [MMS] and languages [fr]: these give
        /// cloud_X_release-mms_en-fr.
        /// </summary>
        public string TheSource
        {
            get
            {
                if (source != null) {
                    return source;
                } else {
                    return $"cloud_{fullVersion}_{GetReleaseString()}-{GetLinearizationsListString()}_{GetLanguagesListString()}";
                }
            }
        }

        public string GetLinearizationsListString()
        {
            // Ids are sorted by their original casing and lowercased only afterwards, so casing
            // can affect the order. A null list or null id throws.
            return String.Join("-", linearizations.OrderBy(l => l.linearizationId).Select(l => l.linearizationId.ToLower()));
        }

        public string GetLanguagesListString()
        {
            // "en" is always part of the result; for example [fr, de] gives "de-en-fr". Duplicates
            // are kept, and a null languages list throws.
            if (!languages.Contains("en")){
                return String.Join("-", languages.Append("en").OrderBy(l => l));
            } else 
            {
                return String.Join("-", languages.OrderBy(l => l));
            }

        }

        /// <summary>
        /// customReleaseString takes precedence over the isPrerelease flag.
        /// </summary>
        public string GetReleaseString()
        {
            if (customReleaseString != null){
                return customReleaseString;
            }
            if (!isPrerelease){
                return "release";
            }
            return "prerelease";
        }
    }

    public class LanguageSpecificInfo
    {
        public string language { get; set; }
        public string shortName { get; set; }
        public string longName { get; set; }
        public string source { get; set; }
    }

    public class ICD10Version {
        public string versionIdentifier { get; set; }
        public bool latest { get; set; }
        public string date { get; set; }
        public List<LanguageSpecificInfo> languageSpecificInfo { get; set; }
        public string browserUrl { get; set; }
    }
    public class ICD10Conf
    {
        public List<LanguageSpecificInfo> languageSpecificInfo { get; set; }
        public List<ICD10Version> versions { get; set; }
        
    }

    

    public class LanguageConstraint : IRouteConstraint
    {
        
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // The route value must be a string. The segment matches only when
            // OCT.Base.Language.GetLanguage returns a non-null language for it.
            return OCT.Base.Language.GetLanguage((string)values[routeKey]) != null;
        }
    }


    public class MinorVersionConstraint : IRouteConstraint
    {
        private ServiceConfig _sConf;

        public MinorVersionConstraint(ServiceConfig conf)
        {
            _sConf = conf;
        }

        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            string version = (string)values[routeKey];
            // Only minor versions listed in the ServiceConfig passed at construction are accepted,
            // so URLs carrying unlisted versions fail to route.
            return _sConf.MinorVersionsArray.Contains(version);
        }
    }


    public class ResidualConstraint : IRouteConstraint
    {
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            // Lowercasing first makes the match case-insensitive; for example "Other" and
            // "UNSPECIFIED" both pass.
            string strValue = ((string)values[routeKey]).ToLower();
            return strValue == "other" || strValue == "unspecified";
        }
    }
}
