/*
 * Holds shared Json.NET settings and a generic base class that gives types a JSON round trip.
 * ToJson serializes the instance itself, while the static FromJson parses into T.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace BriveLix.VersionChecker
{
    internal static class Converter
    {
        /// <summary>
        /// Skips metadata properties and leaves date-like strings as strings. Dates handled by the
        /// ISO converter are read as UTC when no zone is given.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }

    public class Jsons<T>
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, Converter.Settings);
        }

        public static T FromJson(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Converter.Settings);
        }
    }
}
