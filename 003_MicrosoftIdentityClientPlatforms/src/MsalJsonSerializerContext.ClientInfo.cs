/*
 * Supplies System.Text.Json type metadata and direct JSON writers for ClientInfo,
 * OAuth2ResponseBase, string-keyed JsonElement dictionaries, long and long? values, TokenSource
 * and HttpResponseHeaders, as one part of the partial MsalJsonSerializerContext class. Each public
 * JsonTypeInfo property builds its metadata on first read and keeps it in a backing field. Before
 * building, it lets a converter registered in the context's Options take over the type. Object and
 * collection metadata point at private static serialize handlers, which write straight to a
 * Utf8JsonWriter with precomputed property names. They also point at property initializers that
 * map CLR properties to JSON names such as uid or error_description for reading. Handlers call one
 * another for nested values, so HttpResponseHeaders and lists of header pairs both go through the
 * same pair handler.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Net.Http.Headers;
using System.Collections.Generic;
using Microsoft.Identity.Client.Internal;
using Microsoft.Identity.Client.OAuth2;

namespace Microsoft.Identity.Client.Platforms.net6
{
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Writes a list of name/values pairs as a JSON array, or the JSON null literal when the
        /// list itself is null. Each element is handed to
        /// KeyValuePairStringIEnumerableStringSerializeHandler in list order. A list of two pairs
        /// therefore produces an array with exactly two elements, and an empty list produces [].
        /// </summary>
        private static void ListKeyValuePairStringIEnumerableStringSerializeHandler(
            Utf8JsonWriter writer, List<KeyValuePair<string, IEnumerable<string>>> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                KeyValuePairStringIEnumerableStringSerializeHandler(writer, value[i]);
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Builds ClientInfo metadata on the first read and stores it in _ClientInfo, so later
        /// reads return that same instance without repeating the work.
        /// </summary>
        public JsonTypeInfo<ClientInfo> ClientInfo
        {
            get
            {
                if (_ClientInfo == null)
                {
                    // The converter lookup is skipped when Options holds no converters. When a
                    // registered converter reports it can handle ClientInfo, the type is treated
                    // as a plain value, and ClientInfoPropInit and ClientInfoSerializeHandler are
                    // not used for it.
                    if (Options.Converters.Count > 0)
                    {
                        JsonConverter? converter;
                        if ((converter = GetRuntimeProvidedCustomConverter(typeof(ClientInfo))) != null)
                        {
                            _ClientInfo = JsonMetadataServices.CreateValueInfo<ClientInfo>(Options, converter);
                            return _ClientInfo;
                        }
                    }

                    // For reading, instances come from the parameterless constructor and are
                    // filled through the setters described in ClientInfoPropInit. For writing,
                    // ClientInfoSerializeHandler can produce the JSON directly.
                    JsonObjectInfoValues<ClientInfo> objectInfo = new JsonObjectInfoValues<ClientInfo>
                    {
                        ObjectCreator = () => new ClientInfo(),
                        ObjectWithParameterizedConstructorCreator = null,
                        PropertyMetadataInitializer = ClientInfoPropInit,
                        ConstructorParameterMetadataInitializer = null,
                        NumberHandling = default,
                        SerializeHandler = ClientInfoSerializeHandler,
                    };

                    _ClientInfo = JsonMetadataServices.CreateObjectInfo<ClientInfo>(Options, objectInfo);
                }
                return _ClientInfo;
            }
        }
        /// <summary>
        /// Describes the two ClientInfo properties to the serializer, each linking a CLR property
        /// to its JSON name and to this context's String metadata. Reading {"uid":"a","utid":"b"}
        /// therefore sets UniqueObjectIdentifier to "a" and UniqueTenantIdentifier to "b".
        /// </summary>
        private static JsonPropertyInfo[] ClientInfoPropInit(JsonSerializerContext context)
        {
            var typedContext = (MsalJsonSerializerContext)context;
            var temp_propInfo = new JsonPropertyInfo[2];
            JsonSerializerOptions options = context.Options;

            // The null-forgiving value! in the setters only silences nullable warnings. A JSON
            // null still stores null in the property.
            JsonPropertyInfoValues<string> temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ClientInfo),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((ClientInfo)obj).UniqueObjectIdentifier,
                Setter = static (obj, value) => ((ClientInfo)obj).UniqueObjectIdentifier = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "UniqueObjectIdentifier",
                JsonPropertyName = "uid",
            };

            temp_propInfo[0] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);

            temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ClientInfo),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((ClientInfo)obj).UniqueTenantIdentifier,
                Setter = static (obj, value) => ((ClientInfo)obj).UniqueTenantIdentifier = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "UniqueTenantIdentifier",
                JsonPropertyName = "utid",
            };

            temp_propInfo[1] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);
            
            return temp_propInfo;
        }

        /// <summary>
        /// Writes a ClientInfo as an object with exactly the uid and utid members, in that order,
        /// or the JSON null literal for a null instance. A null property is written as "uid":null
        /// rather than left out, because WriteString writes the null literal for a null string.
        /// </summary>
        private static void ClientInfoSerializeHandler(Utf8JsonWriter writer, ClientInfo? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_uid, value.UniqueObjectIdentifier);
            writer.WriteString(PropName_utid, value.UniqueTenantIdentifier);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Applies the same first-read caching and registered-converter precedence as ClientInfo to
        /// OAuth2ResponseBase, storing the result in _OAuth2ResponseBase.
        /// </summary>
        public JsonTypeInfo<OAuth2ResponseBase> OAuth2ResponseBase
        {
            get
            {
                if (_OAuth2ResponseBase == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        JsonConverter? converter;
                        if ((converter = GetRuntimeProvidedCustomConverter(typeof(OAuth2ResponseBase))) != null)
                        {
                            _OAuth2ResponseBase = JsonMetadataServices.CreateValueInfo<OAuth2ResponseBase>(Options, converter);
                            return _OAuth2ResponseBase;
                        }
                    }

                    JsonObjectInfoValues<OAuth2ResponseBase> objectInfo = new JsonObjectInfoValues<OAuth2ResponseBase>
                    {
                        ObjectCreator = () => new OAuth2ResponseBase(),
                        ObjectWithParameterizedConstructorCreator = null,
                        PropertyMetadataInitializer = OAuth2ResponseBasePropInit,
                        ConstructorParameterMetadataInitializer = null,
                        NumberHandling = default,
                        SerializeHandler = OAuth2ResponseBaseSerializeHandler,
                    };

                    _OAuth2ResponseBase = JsonMetadataServices.CreateObjectInfo<OAuth2ResponseBase>(Options, objectInfo);
                }
                return _OAuth2ResponseBase;
            }
        }
        /// <summary>
        /// Builds six property descriptors for the error fields error, suberror, error_description,
        /// error_codes, correlation_id and claims. Five are strings using String metadata.
        /// ErrorCodes alone is a string array, so it needs the separately typed temp_propertyInfo2,
        /// because JsonPropertyInfoValues is generic in the property type.
        /// </summary>
        private static JsonPropertyInfo[] OAuth2ResponseBasePropInit(JsonSerializerContext context)
        {
            var typedContext = (MsalJsonSerializerContext)context;
            var temp_propInfo = new JsonPropertyInfo[6];
            JsonSerializerOptions options = context.Options;

            JsonPropertyInfoValues<string> temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).Error,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).Error = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Error",
                JsonPropertyName = "error",
            };

            temp_propInfo[0] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);

            temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).SubError,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).SubError = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "SubError",
                JsonPropertyName = "suberror",
            };

            temp_propInfo[1] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);

            temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).ErrorDescription,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).ErrorDescription = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ErrorDescription",
                JsonPropertyName = "error_description",
            };

            temp_propInfo[2] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);

            // ErrorCodes uses StringArray metadata, so a JSON array such as ["a","b"] is read
            // element by element into a two-item string[].
            JsonPropertyInfoValues<string[]> temp_propertyInfo2 = new JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.StringArray,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).ErrorCodes,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).ErrorCodes = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ErrorCodes",
                JsonPropertyName = "error_codes",
            };

            temp_propInfo[3] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo2);

            temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).CorrelationId,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).CorrelationId = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CorrelationId",
                JsonPropertyName ="correlation_id",
            };

            temp_propInfo[4] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);

            temp_propertyInfo = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).Claims,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).Claims = value!,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Claims",
                JsonPropertyName = "claims",
            };

            temp_propInfo[5] = JsonMetadataServices.CreatePropertyInfo(options, temp_propertyInfo);
            return temp_propInfo;
        }

        /// <summary>
        /// Writes the six fields in the fixed order error, suberror, error_description,
        /// error_codes, correlation_id, claims, or the JSON null literal for a null instance. Null
        /// strings become JSON null rather than being skipped.
        /// </summary>
        private static void OAuth2ResponseBaseSerializeHandler(Utf8JsonWriter writer, OAuth2ResponseBase? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_error, value.Error);
            writer.WriteString(PropName_suberror, value.SubError);
            writer.WriteString(PropName_error_description, value.ErrorDescription);
            // Utf8JsonWriter has no single call that writes a name together with an array value.
            // The name is written first, and StringArraySerializeHandler then writes the value
            // into the same object.
            writer.WritePropertyName(PropName_error_codes);
            StringArraySerializeHandler(writer, value.ErrorCodes);
            writer.WriteString(PropName_correlation_id, value.CorrelationId);
            writer.WriteString(PropName_claims, value.Claims);

            writer.WriteEndObject();
        }

        /// <summary>
        /// JsonElement values are passed through as raw JSON. A converter registered in Options for
        /// JsonElement is used if one exists; otherwise the library's built-in JsonElementConverter
        /// is used. The result is kept in _JsonElement after the first read.
        /// </summary>
        public JsonTypeInfo<JsonElement> JsonElement => _JsonElement ??= (JsonTypeInfo<JsonElement>)(_JsonElement = Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(JsonElement)) is { } jsonElementConverter ? JsonMetadataServices.CreateValueInfo<JsonElement>(Options, jsonElementConverter) : JsonMetadataServices.CreateValueInfo<JsonElement>(Options, JsonMetadataServices.JsonElementConverter));

        /// <summary>
        /// Follows the same pattern as ClientInfo: it builds once, caches in
        /// _DictionaryStringJsonElement, and a registered converter for the dictionary type
        /// replaces the metadata below.
        /// </summary>
        public JsonTypeInfo<Dictionary<string, JsonElement>> DictionaryStringJsonElement
        {
            get
            {
                if (_DictionaryStringJsonElement == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        JsonConverter? converter;
                        if ((converter = GetRuntimeProvidedCustomConverter(typeof(Dictionary<string, JsonElement>))) != null)
                        {
                            _DictionaryStringJsonElement = JsonMetadataServices.CreateValueInfo<Dictionary<string, JsonElement>>(Options, converter);
                            return _DictionaryStringJsonElement;
                        }
                    }

                    // Keys use this context's String metadata and values use its JsonElement
                    // metadata. Reading this getter forces both of those properties to be built
                    // first if they are not yet cached.
                    var temp_collectionInfo = new JsonCollectionInfoValues<Dictionary<string, JsonElement>>
                    {
                        ObjectCreator = static () => new Dictionary<string, JsonElement>(),
                        KeyInfo = String,
                        ElementInfo = JsonElement,
                        NumberHandling = default,
                        SerializeHandler = DictionaryStringJsonElementSerializeHandler,
                    };

                    _DictionaryStringJsonElement = JsonMetadataServices.CreateDictionaryInfo<Dictionary<string, JsonElement>, string, JsonElement>(Options, temp_collectionInfo);
                }
                return _DictionaryStringJsonElement;
            }
        }
        /// <summary>
        /// Writes each entry as one member of a single JSON object, in the dictionary's enumeration
        /// order. For example, an entry with key "a" holding the element 1 becomes "a":1. A null
        /// dictionary gives the JSON null literal.
        /// </summary>
        private static void DictionaryStringJsonElementSerializeHandler(Utf8JsonWriter writer, Dictionary<string, JsonElement>? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            foreach (KeyValuePair<string, JsonElement> entry in value)
            {
                writer.WritePropertyName(entry.Key);
                // Because the handler is static it has no calling context, so values go through
                // Default.JsonElement, which is the metadata of the Default context instance.
                JsonSerializer.Serialize(writer, entry.Value, Default.JsonElement);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Long metadata uses a converter registered for long if one exists, and otherwise the
        /// built-in Int64Converter. It is cached in _Int64.
        /// </summary>
        public JsonTypeInfo<long> Int64 => _Int64 ??= (JsonTypeInfo<long>)(_Int64 = Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(long)) is { } int64Converter ? JsonMetadataServices.CreateValueInfo<long>(Options, int64Converter) : JsonMetadataServices.CreateValueInfo<long>(Options, JsonMetadataServices.Int64Converter));

        /// <summary>
        /// Nullable long wraps whatever converter the Int64 property holds. A converter registered
        /// for long therefore also applies to long? unless a separate long? converter is
        /// registered.
        /// </summary>
        public JsonTypeInfo<long?> NullableInt64 => _NullableInt64 ??= (JsonTypeInfo<long?>)(_NullableInt64 = Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(long?)) is { } nullableInt64Converter ? JsonMetadataServices.CreateValueInfo<long?>(Options, nullableInt64Converter) : JsonMetadataServices.CreateValueInfo<long?>(Options, JsonMetadataServices.GetNullableConverter<long>(Int64)));

        /// <summary>
        /// TokenSource uses the library's enum converter built from Options. Any converter in
        /// Options.Converters that is returned by the lookup for TokenSource replaces it.
        /// </summary>
        public JsonTypeInfo<TokenSource> TokenSource => _TokenSource ??= (JsonTypeInfo<TokenSource>)(_TokenSource = Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(TokenSource)) is { } tokenSourceConverter ? JsonMetadataServices.CreateValueInfo<TokenSource>(Options, tokenSourceConverter) : JsonMetadataServices.CreateValueInfo<TokenSource>(Options, JsonMetadataServices.GetEnumConverter<TokenSource>(Options)));

        /// <summary>
        /// HttpResponseHeaders is described as a sequence of name/values pairs rather than as an
        /// object with properties. The metadata is built once and cached in _HttpResponseHeaders.
        /// </summary>
        public JsonTypeInfo<HttpResponseHeaders> HttpResponseHeaders
        {
            get
            {
                if (_HttpResponseHeaders == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        JsonConverter? converter;
                        if ((converter = GetRuntimeProvidedCustomConverter(typeof(HttpResponseHeaders))) != null)
                        {
                            _HttpResponseHeaders = JsonMetadataServices.CreateValueInfo<HttpResponseHeaders>(Options, converter);
                            return _HttpResponseHeaders;
                        }
                    }

                    // ObjectCreator is null, so the serializer has no way to construct an
                    // HttpResponseHeaders when reading into this type. KeyInfo is left empty
                    // because this is plain enumerable metadata rather than dictionary metadata.
                    // Each element is described by KeyValuePairStringIEnumerableString.
                    var temp_collectionInfo = new JsonCollectionInfoValues<HttpResponseHeaders>
                    {
                        ObjectCreator = null,
                        KeyInfo = (JsonTypeInfo)null!,
                        ElementInfo = KeyValuePairStringIEnumerableString,
                        NumberHandling = default,
                        SerializeHandler = HttpResponseHeadersSerializeHandler,
                    };

                    _HttpResponseHeaders = JsonMetadataServices.CreateIEnumerableInfo<HttpResponseHeaders, KeyValuePair<string, IEnumerable<string>>>(Options, temp_collectionInfo);
                }
                return _HttpResponseHeaders;
            }
        }
        /// <summary>
        /// Writes every header as one element of a single JSON array, or the JSON null literal when
        /// the headers object is null. It uses the same pair handler as the list handler above, so
        /// a list copied from these headers serializes to the same array shape.
        /// </summary>
        private static void HttpResponseHeadersSerializeHandler(Utf8JsonWriter writer, HttpResponseHeaders? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // The cast selects the HttpHeaders enumeration, which yields each header name together
            // with all of its values as one pair.
            foreach (KeyValuePair<string, IEnumerable<string>> item in (HttpHeaders)value)
            {
                KeyValuePairStringIEnumerableStringSerializeHandler(writer, item);
            }

            writer.WriteEndArray();
        }
    }
}
