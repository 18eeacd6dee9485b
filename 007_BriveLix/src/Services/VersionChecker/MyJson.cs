/*
 * Shared Newtonsoft.Json settings and helpers. Converter.Settings ignores $-metadata properties
 * and leaves date-like strings as strings while reading. Its ISO converter assumes UTC for
 * DateTime values without an offset. Jsons<T> serializes itself and deserializes T with these
 * settings, and ParseStringConverter reads bools stored as text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;

namespace BriveLix.Services.VersionChecker
{
    internal static class Converter
    {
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
        /// <summary>
        /// Serializes the runtime instance, so properties of the derived class are written,
        /// indented.
        /// </summary>
        public string ToJson() { return JsonConvert.SerializeObject(this, Formatting.Indented, Converter.Settings); }
        /// <summary>
        /// JSON形式から対象のインスタンスへとデシリアライズ。
        /// </summary>
        public static T FromJson(string json) { return JsonConvert.DeserializeObject<T>(json, Converter.Settings); }
    }

    /// <summary>
    /// Reads a bool that the XML-to-JSON step left as a string ("true"/"false"); writes it back
    /// as such a string.
    /// </summary>
    internal class ParseStringConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(bool) || t == typeof(bool?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType == JsonToken.Boolean) return (bool)reader.Value;
            // Text is parsed with bool.TryParse, which ignores case, so "True" reads as true; any
            // other token or text throws.
            if (bool.TryParse(serializer.Deserialize<string>(reader), out bool value)) return value;
            throw new JsonSerializationException("Cannot unmarshal type bool");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // A null value is written as JSON null, not as a string.
            if (untypedValue == null) { serializer.Serialize(writer, null); return; }
            serializer.Serialize(writer, ((bool)untypedValue) ? "true" : "false");
        }
    }
}
