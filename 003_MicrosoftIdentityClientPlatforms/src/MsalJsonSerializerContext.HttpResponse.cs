/*
 * Supplies System.Text.Json contract metadata for four types: a string-to-string dictionary, the
 * HttpStatusCode enum, HttpResponse and MsalTokenResponse. Each public property builds its
 * JsonTypeInfo on first access and keeps it in a backing field. A converter registered in Options
 * for the type takes precedence over the built metadata. HttpResponse metadata reads the context's
 * dictionary, status code, string and headers metadata, so those sibling properties are reached
 * while its property list is built. HttpResponse and the dictionary also get direct writer
 * handlers that emit JSON without going through per-property metadata; MsalTokenResponse has none.
 */
using System;
using System.Text.Json;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

using Microsoft.Identity.Client.OAuth2;
using Microsoft.Identity.Client.Http;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Identity.Client.Cache;
using Microsoft.Identity.Client.WsTrust;
using Microsoft.Identity.Client.Instance.Discovery;
using Microsoft.Identity.Client.Instance.Validation;
using Microsoft.Identity.Client.Internal;
using Microsoft.Identity.Client.Instance.Oidc;
using Microsoft.Identity.Client.Internal.JsonWebToken;
using Microsoft.Identity.Client.ManagedIdentity;
using Microsoft.Identity.Client.Region;
using Microsoft.Identity.Client.Kerberos;

namespace Microsoft.Identity.Client.Platforms.net6
{
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type
        /// </summary>
        public JsonTypeInfo<System.Collections.Generic.IDictionary<System.String, System.String>> IDictionaryStringString
        {
            // On the first read this builds the metadata and stores it, so later reads return the
            // same instance.
            get
            {
                if (_IDictionaryStringString != null)
                    return _IDictionaryStringString;

                // The Count check skips the converter lookup when no converters are registered. A
                // matching converter makes the dictionary an opaque value handled entirely by that
                // converter.
                if (Options.Converters.Count > 0 &&
                    GetRuntimeProvidedCustomConverter(typeof(System.Collections.Generic.IDictionary<System.String, System.String>)) is JsonConverter runtimeProvidedConverter)
                {
                    _IDictionaryStringString = JsonMetadataServices.CreateValueInfo<System.Collections.Generic.IDictionary<System.String, System.String>>(Options, runtimeProvidedConverter!);
                }
                else
                {
                    // When reading, the interface type is filled through a new
                    // Dictionary<string,string>. Keys and values both use the context's String
                    // metadata, and NumberHandling 0 keeps the default number rules.
                    var objectInfo = new JsonCollectionInfoValues<System.Collections.Generic.IDictionary<System.String, System.String>>
                    {
                        ObjectCreator = () => new System.Collections.Generic.Dictionary<System.String, System.String>(),
                        KeyInfo = String,
                        ElementInfo = String,
                        NumberHandling = (JsonNumberHandling)0,
                        SerializeHandler = IDictionaryStringStringSerializeHandler
                    };

            _IDictionaryStringString = JsonMetadataServices.CreateIDictionaryInfo<System.Collections.Generic.IDictionary<System.String, System.String>, System.String, System.String>(Options, objectInfo);
        }

                return _IDictionaryStringString;
            }
        }

        /// <summary>
        /// Writes JSON null for a null dictionary, otherwise one object with a string property per
        /// entry. For example, {"a":"1","b":"2"} becomes {"a":"1","b":"2"}, and an entry whose
        /// value is null is written as "b":null.
        /// </summary>
        private static void IDictionaryStringStringSerializeHandler(Utf8JsonWriter writer, System.Collections.Generic.IDictionary<System.String, System.String> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();

            // Property order follows the dictionary's enumeration order. Keys are written exactly
            // as stored, with no key naming policy from Options applied here.
            foreach (System.Collections.Generic.KeyValuePair<System.String, System.String> entry in value)
            {
                writer.WriteString(entry.Key, entry.Value);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type
        /// </summary>
        public JsonTypeInfo<System.Net.HttpStatusCode> HttpStatusCode
        {
            get
            {
                if (_HttpStatusCode != null)
                    return _HttpStatusCode;

                // A registered HttpStatusCode converter wins here, for example one that writes
                // enum names instead of numbers.
                if (Options.Converters.Count > 0 &&
                    GetRuntimeProvidedCustomConverter(typeof(System.Net.HttpStatusCode)) is JsonConverter runtimeProvidedConverter)
                {
                    _HttpStatusCode = JsonMetadataServices.CreateValueInfo<System.Net.HttpStatusCode>(Options, runtimeProvidedConverter!);
                }
                else
                {
                    // The options' default enum converter writes the numeric value, so
                    // HttpStatusCode.NotFound is written as 404 and read back from 404.
                    _HttpStatusCode = JsonMetadataServices.CreateValueInfo<System.Net.HttpStatusCode>(Options, JsonMetadataServices.GetEnumConverter<System.Net.HttpStatusCode>(Options));
                }

                return _HttpStatusCode;
            }
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type
        /// </summary>
        public JsonTypeInfo<Microsoft.Identity.Client.Http.HttpResponse> HttpResponse
        {
            get
            {
                if (_HttpResponse != null)
                    return _HttpResponse;

                // As with the other types, a converter registered for HttpResponse replaces all of
                // the object metadata below.
                if (Options.Converters.Count > 0 &&
                    GetRuntimeProvidedCustomConverter(typeof(Microsoft.Identity.Client.Http.HttpResponse)) is JsonConverter runtimeProvidedConverter)
                {
                    _HttpResponse = JsonMetadataServices.CreateValueInfo<Microsoft.Identity.Client.Http.HttpResponse>(Options, runtimeProvidedConverter!);
                }
                else
                {
                    // Reading creates the object through its parameterless constructor and then
                    // assigns properties through HttpResponsePropInit's setters. SerializeHandler
                    // lets writes use HttpResponseSerializeHandler directly.
                    var objectInfo = new JsonObjectInfoValues<Microsoft.Identity.Client.Http.HttpResponse>
                    {
                        ObjectCreator = () => new Microsoft.Identity.Client.Http.HttpResponse(),
                        ObjectWithParameterizedConstructorCreator = null,
                        PropertyMetadataInitializer = HttpResponsePropInit,
                        ConstructorParameterMetadataInitializer = null,
                        NumberHandling = (JsonNumberHandling)0,
                        SerializeHandler = HttpResponseSerializeHandler
                    };

            _HttpResponse = JsonMetadataServices.CreateObjectInfo<Microsoft.Identity.Client.Http.HttpResponse>(Options, objectInfo);
        }

                return _HttpResponse;
            }
        }

        /// <summary>
        /// Describes five HttpResponse properties in the order Headers, HeadersAsDictionary,
        /// StatusCode, UserAgent, Body. The cast to MsalJsonSerializerContext gives access to
        /// sibling metadata and throws InvalidCastException for any other context type.
        /// </summary>
        private static JsonPropertyInfo[] HttpResponsePropInit(JsonSerializerContext context)
        {
            var jsonContext = (MsalJsonSerializerContext)context;
            JsonSerializerOptions options = context.Options;

            // The array length must equal the number of descriptors filled below. Adding a
            // property means raising this count and adding a matching entry.
            var properties = new JsonPropertyInfo[5];


            // Headers can be both read and written, and its type metadata comes from the context's
            // HttpResponseHeaders property.
            var info0 = new JsonPropertyInfoValues<System.Net.Http.Headers.HttpResponseHeaders>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Http.HttpResponse),
                PropertyTypeInfo = jsonContext.HttpResponseHeaders,
                Converter = null,
                Getter = static (obj) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).Headers,
                Setter = static (obj, value) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).Headers = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Headers",
                JsonPropertyName = null
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);


            // With Setter null, HeadersAsDictionary is emitted when writing but never assigned
            // when reading, so a deserialized response keeps whatever its getter produces.
            var info1 = new JsonPropertyInfoValues<System.Collections.Generic.IDictionary<System.String, System.String>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Http.HttpResponse),
                PropertyTypeInfo = jsonContext.IDictionaryStringString,
                Converter = null,
                Getter = static (obj) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).HeadersAsDictionary,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HeadersAsDictionary",
                JsonPropertyName = null
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);


            // StatusCode uses the enum metadata above, so its JSON form depends on whether a
            // custom converter was registered.
            var info2 = new JsonPropertyInfoValues<System.Net.HttpStatusCode>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Http.HttpResponse),
                PropertyTypeInfo = jsonContext.HttpStatusCode,
                Converter = null,
                Getter = static (obj) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).StatusCode,
                Setter = static (obj, value) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).StatusCode = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StatusCode",
                JsonPropertyName = null
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);


            // UserAgent and Body both use the context's String metadata, with a getter and a
            // setter each.
            var info3 = new JsonPropertyInfoValues<System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Http.HttpResponse),
                PropertyTypeInfo = jsonContext.String,
                Converter = null,
                Getter = static (obj) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).UserAgent,
                Setter = static (obj, value) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).UserAgent = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserAgent",
                JsonPropertyName = null
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);


            var info4 = new JsonPropertyInfoValues<System.String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Http.HttpResponse),
                PropertyTypeInfo = jsonContext.String,
                Converter = null,
                Getter = static (obj) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).Body,
                Setter = static (obj, value) => ((Microsoft.Identity.Client.Http.HttpResponse)obj).Body = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Body",
                JsonPropertyName = null
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            return properties;
        }

        /// <summary>
        /// Writes the same five properties in the same order as HttpResponsePropInit, using the
        /// PropName_ names. A null response becomes JSON null rather than an empty object.
        /// </summary>
        private static void HttpResponseSerializeHandler(Utf8JsonWriter writer, Microsoft.Identity.Client.Http.HttpResponse? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();

            writer.WritePropertyName(PropName_Headers);
            // The header collection and its dictionary view are written by their own handlers,
            // each producing a nested value.
            HttpResponseHeadersSerializeHandler(writer, value.Headers);

            writer.WritePropertyName(PropName_HeadersAsDictionary);
            IDictionaryStringStringSerializeHandler(writer, value.HeadersAsDictionary);

            writer.WritePropertyName(PropName_StatusCode);
            // StatusCode goes through the Default context's HttpStatusCode metadata rather than
            // this instance's, so converters in this instance's Options do not affect this value.
            JsonSerializer.Serialize(writer, value.StatusCode, Default.HttpStatusCode);

            // WriteString with a null UserAgent or Body writes a JSON null for that property
            // instead of omitting it.
            writer.WriteString(PropName_UserAgent, value.UserAgent);

            writer.WriteString(PropName_Body, value.Body);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type
        /// </summary>
        public JsonTypeInfo<Microsoft.Identity.Client.OAuth2.MsalTokenResponse> MsalTokenResponse
        {
            get
            {
                if (_MsalTokenResponse != null)
                    return _MsalTokenResponse;

                // A registered MsalTokenResponse converter takes precedence, as for the other
                // types.
                if (Options.Converters.Count > 0 &&
                    GetRuntimeProvidedCustomConverter(typeof(Microsoft.Identity.Client.OAuth2.MsalTokenResponse)) is JsonConverter runtimeProvidedConverter)
                {
                    _MsalTokenResponse = JsonMetadataServices.CreateValueInfo<Microsoft.Identity.Client.OAuth2.MsalTokenResponse>(Options, runtimeProvidedConverter!);
                }
                else
                {
                    // With SerializeHandler null there is no direct writer, so both reading and
                    // writing rely on the property metadata from MsalTokenResponsePropInit and on
                    // the parameterless constructor.
                    var objectInfo = new JsonObjectInfoValues<Microsoft.Identity.Client.OAuth2.MsalTokenResponse>
                    {
                        ObjectCreator = () => new Microsoft.Identity.Client.OAuth2.MsalTokenResponse(),
                        ObjectWithParameterizedConstructorCreator = null,
                        PropertyMetadataInitializer = MsalTokenResponsePropInit,
                        ConstructorParameterMetadataInitializer = null,
                        NumberHandling = (JsonNumberHandling)0,
                        SerializeHandler = null
                    };

            _MsalTokenResponse = JsonMetadataServices.CreateObjectInfo<Microsoft.Identity.Client.OAuth2.MsalTokenResponse>(Options, objectInfo);
        }

                return _MsalTokenResponse;
            }
        }
    }
}
