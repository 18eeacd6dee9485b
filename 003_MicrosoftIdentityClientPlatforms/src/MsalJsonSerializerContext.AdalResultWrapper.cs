/*
 * Supplies System.Text.Json type metadata so that the cache wrapper type, string sequences, 32-bit
 * integers, and lists of string-to-string-sequence pairs can be serialized and deserialized
 * without runtime reflection. Each public property builds its JsonTypeInfo on first access, stores
 * it in a backing field, and returns that same instance afterwards. Before building anything, it
 * checks whether a custom converter registered in Options handles the type. If one does, that
 * converter wins and no object or collection metadata is built. Otherwise, metadata for nested
 * types is pulled from the sibling properties (String, Boolean, Int32, IEnumerableString,
 * AdalResult), so the nested types get initialized along the way. Each fast-path serialize handler
 * writes JSON directly and calls the handlers of nested types, mirroring the same nesting.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

// Contains types encountered by Msal when using typeinfo overloads of json serialization methods
namespace Microsoft.Identity.Client.Platforms.net6
{
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Metadata for the cache wrapper object, built once and cached. Callers pass it to the
        /// typeinfo overloads of JsonSerializer so the wrapper round-trips through the property
        /// list and serialize handler defined below.
        /// </summary>
        public JsonTypeInfo<Microsoft.Identity.Client.Cache.AdalResultWrapper> AdalResultWrapper
        {
            get
            {
                // The cache check makes every later access return the same instance. Until the
                // first access completes, the backing field stays null, so nothing here runs
                // before Options is fully available.
                if (_AdalResultWrapper == null)
                {
                    // This step is skipped entirely when no converters are registered, which
                    // avoids the lookup cost in the common case.
                    if (Options.Converters.Count > 0)
                    {
                        System.Text.Json.Serialization.JsonConverter runtimeProvidedConverter = GetRuntimeProvidedCustomConverter(typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper));
                        // A registered converter takes over the whole type. The value info wraps
                        // that converter alone, so AdalResultWrapperPropInit and
                        // AdalResultWrapperSerializeHandler are never used for this context.
                        if (runtimeProvidedConverter != null)
                        {
                            _AdalResultWrapper = JsonMetadataServices.CreateValueInfo<Microsoft.Identity.Client.Cache.AdalResultWrapper>(Options, runtimeProvidedConverter);
                            return _AdalResultWrapper;
                        }
                    }

                    // The wrapper is created through its parameterless constructor, and its
                    // members are filled afterwards through the setters listed in
                    // AdalResultWrapperPropInit. Strict number handling means numeric members must
                    // appear as JSON numbers, not as quoted strings.
                    JsonObjectInfoValues<Microsoft.Identity.Client.Cache.AdalResultWrapper> objectInfo = new JsonObjectInfoValues<Microsoft.Identity.Client.Cache.AdalResultWrapper>()
                    {
                        ObjectCreator = () => new Microsoft.Identity.Client.Cache.AdalResultWrapper(),
                        ObjectWithParameterizedConstructorCreator = null,
                        PropertyMetadataInitializer = AdalResultWrapperPropInit,
                        ConstructorParameterMetadataInitializer = null,
                        NumberHandling = JsonNumberHandling.Strict,
                        SerializeHandler = AdalResultWrapperSerializeHandler
                    };

                    // The object info ties together the creator, the lazily run property
                    // initializer, and the fast serialize handler. The result is cached in the
                    // backing field before it is returned.
                    _AdalResultWrapper = JsonMetadataServices.CreateObjectInfo<Microsoft.Identity.Client.Cache.AdalResultWrapper>(Options, objectInfo);
                }

                return _AdalResultWrapper;
            }
        }

        /// <summary>
        /// Describes six members of the wrapper, in the order Result, RawClientInfo, RefreshToken,
        /// IsMultipleResourceRefreshToken, ResourceInResponse, UserAssertionHash. Only the four
        /// public entries carry a getter and a setter, so only those four can be read from or
        /// written into an instance through this metadata.
        /// </summary>
        private static JsonPropertyInfo[] AdalResultWrapperPropInit(JsonSerializerContext context)
        {
            // The cast is needed to reach the per-type metadata properties. It assumes the context
            // passed in is this class, which is the context that registered this initializer.
            MsalJsonSerializerContext typedContext = (MsalJsonSerializerContext)context;
            System.Text.Json.JsonSerializerOptions options = context.Options;

            // The array size must match the number of entries filled below. Adding a member means
            // raising this count and adding another index.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            // Result has its own object type, so its metadata comes from the AdalResult property
            // rather than from a primitive. Asking for it here may build that metadata on the
            // spot.
            JsonPropertyInfoValues<Microsoft.Identity.Client.Cache.AdalResult> info0 = new JsonPropertyInfoValues<Microsoft.Identity.Client.Cache.AdalResult>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.AdalResult,
                Converter = null,
                Getter = (obj) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).Result,
                Setter = (obj, value) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).Result = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Result",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // RawClientInfo is a plain string member with a public getter and setter. A missing
            // JSON value leaves whatever the constructor assigned.
            JsonPropertyInfoValues<String> info1 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = (obj) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).RawClientInfo,
                Setter = (obj, value) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).RawClientInfo = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RawClientInfo",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            // RefreshToken is stored as a plain string with no converter. Its JSON text is exactly
            // the stored value.
            JsonPropertyInfoValues<String> info2 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = (obj) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).RefreshToken,
                Setter = (obj, value) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).RefreshToken = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RefreshToken",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            // This entry is non-public and has no getter or setter. It is listed with its Boolean
            // type, but no value can be read from or written to the wrapper through it.
            JsonPropertyInfoValues<Boolean> info3 = new JsonPropertyInfoValues<Boolean>()
            {
                IsProperty = true,
                IsPublic = false,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.Boolean,
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsMultipleResourceRefreshToken",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            // Like the previous entry, this is a non-public string member with no accessors.
            // Serialization leaves it out, which matches AdalResultWrapperSerializeHandler writing
            // only four names.
            JsonPropertyInfoValues<String> info4 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = true,
                IsPublic = false,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResourceInResponse",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            // UserAssertionHash is the last public string member. It is also the last name written
            // by the fast serialize handler.
            JsonPropertyInfoValues<String> info5 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Microsoft.Identity.Client.Cache.AdalResultWrapper),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = (obj) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).UserAssertionHash,
                Setter = (obj, value) => ((Microsoft.Identity.Client.Cache.AdalResultWrapper)obj).UserAssertionHash = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UserAssertionHash",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

        /// <summary>
        /// Writes the wrapper directly with Utf8JsonWriter, in the same member order as the
        /// metadata. A wrapper becomes an object holding Result, RawClientInfo, RefreshToken, and
        /// UserAssertionHash.
        /// </summary>
        private static void AdalResultWrapperSerializeHandler(Utf8JsonWriter writer, Microsoft.Identity.Client.Cache.AdalResultWrapper value)
        {
            // A null wrapper is written as a JSON null literal instead of an object, so the
            // caller's surrounding JSON stays well-formed.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The Result name is written first, and then its value is handed to
            // AdalResultSerializeHandler. That handler must write exactly one JSON value, which
            // may be null, for the object to stay valid.
            writer.WritePropertyName(PropName_Result);
            AdalResultSerializeHandler(writer, value.Result);

            // With the string overload of WriteString, a null member is written as JSON null
            // rather than being skipped. For example, a null RefreshToken still produces its
            // property name with a null value.
            writer.WriteString(PropName_RawClientInfo, value.RawClientInfo);
            writer.WriteString(PropName_RefreshToken, value.RefreshToken);
            writer.WriteString(PropName_UserAssertionHash, value.UserAssertionHash);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Metadata for an abstract sequence of strings. It is used as the element type of the pair
        /// Value and, through that, of the pair list.
        /// </summary>
        public JsonTypeInfo<System.Collections.Generic.IEnumerable<String>> IEnumerableString
        {
            get
            {
                // Same lazy caching as the other properties. A custom converter registered for
                // this sequence type would replace the collection metadata below.
                if (_IEnumerableString == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        System.Text.Json.Serialization.JsonConverter runtimeProvidedConverter = GetRuntimeProvidedCustomConverter(typeof(System.Collections.Generic.IEnumerable<String>));
                        if (runtimeProvidedConverter != null)
                        {
                            _IEnumerableString = JsonMetadataServices.CreateValueInfo<System.Collections.Generic.IEnumerable<String>>(Options, runtimeProvidedConverter);
                            return _IEnumerableString;
                        }
                    }

                    // No creator is supplied because the declared type is an interface. Element
                    // metadata comes from the String property, so each item is handled as a plain
                    // JSON string.
                    JsonCollectionInfoValues<System.Collections.Generic.IEnumerable<String>> collectionInfo = new JsonCollectionInfoValues<System.Collections.Generic.IEnumerable<String>>()
                    {
                        ObjectCreator = null,
                        KeyInfo = null,
                        ElementInfo = String,
                        NumberHandling = JsonNumberHandling.Strict,
                        SerializeHandler = IEnumerableStringSerializeHandler
                    };

                    // The enumerable form of collection info is used because only IEnumerable is
                    // known about the value, not a concrete list type.
                    _IEnumerableString = JsonMetadataServices.CreateIEnumerableInfo<System.Collections.Generic.IEnumerable<String>, String>(Options, collectionInfo);
                }

                return _IEnumerableString;
            }
        }

        /// <summary>
        /// Streams the sequence as a JSON array, enumerating it exactly once. For example, a
        /// sequence of "a" and "b" becomes ["a","b"], and an empty sequence becomes [].
        /// </summary>
        private static void IEnumerableStringSerializeHandler(Utf8JsonWriter writer, System.Collections.Generic.IEnumerable<String> value)
        {
            // A null sequence becomes the JSON null literal rather than an empty array. This keeps
            // null and empty distinguishable when read back.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Items are written in enumeration order. A null item is written as JSON null inside
            // the array, as WriteStringValue does for a null string.
            foreach (String item in value)
            {
                writer.WriteStringValue(item);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Integer metadata needs no object description. It is either a registered custom converter
        /// or the built-in Int32 converter, and in this file it is used only by the _dummyPrimitive
        /// entry.
        /// </summary>
        public JsonTypeInfo<Int32> Int32
        {
            get
            {
                if (_Int32 == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        System.Text.Json.Serialization.JsonConverter runtimeProvidedConverter = GetRuntimeProvidedCustomConverter(typeof(Int32));
                        if (runtimeProvidedConverter != null)
                        {
                            _Int32 = JsonMetadataServices.CreateValueInfo<Int32>(Options, runtimeProvidedConverter);
                            return _Int32;
                        }
                    }

                    // With no custom converter registered, this falls back to the built-in Int32
                    // converter supplied by JsonMetadataServices.
                    _Int32 = JsonMetadataServices.CreateValueInfo<Int32>(Options, JsonMetadataServices.Int32Converter);
                }

                return _Int32;
            }
        }

        /// <summary>
        /// Metadata for a pair of a string key and a string sequence. The pair has read-only
        /// members, so it can only be created through its two-argument constructor.
        /// </summary>
        public JsonTypeInfo<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>> KeyValuePairStringIEnumerableString
        {
            get
            {
                if (_KeyValuePairStringIEnumerableString == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        System.Text.Json.Serialization.JsonConverter runtimeProvidedConverter = GetRuntimeProvidedCustomConverter(typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>));
                        if (runtimeProvidedConverter != null)
                        {
                            _KeyValuePairStringIEnumerableString = JsonMetadataServices.CreateValueInfo<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>(Options, runtimeProvidedConverter);
                            return _KeyValuePairStringIEnumerableString;
                        }
                    }

                    // ObjectCreator is null and a parameterized creator is given instead. During
                    // deserialization, the values matched to the parameters described in
                    // KeyValuePairStringIEnumerableStringCtorParamInit arrive in args by position:
                    // args[0] holds the key and args[1] holds the sequence.
                    JsonObjectInfoValues<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>> objectInfo = new JsonObjectInfoValues<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>()
                    {
                        ObjectCreator = null,
                        ObjectWithParameterizedConstructorCreator = args => new KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>((String)args[0], (System.Collections.Generic.IEnumerable<String>)args[1]),
                        PropertyMetadataInitializer = KeyValuePairStringIEnumerableStringPropInit,
                        ConstructorParameterMetadataInitializer = KeyValuePairStringIEnumerableStringCtorParamInit,
                        NumberHandling = JsonNumberHandling.Strict,
                        SerializeHandler = KeyValuePairStringIEnumerableStringSerializeHandler
                    };

                    // Building the object info may also build IEnumerableString metadata, since
                    // both the Value entry and the constructor parameter use that type.
                    _KeyValuePairStringIEnumerableString = JsonMetadataServices.CreateObjectInfo<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>(Options, objectInfo);
                }

                return _KeyValuePairStringIEnumerableString;
            }
        }

        /// <summary>
        /// Lists five entries. Key and Value are public with getters only, because the pair cannot
        /// be changed after construction. The remaining three are non-public entries with no
        /// accessors: key, value, and _dummyPrimitive.
        /// </summary>
        private static JsonPropertyInfo[] KeyValuePairStringIEnumerableStringPropInit(JsonSerializerContext context)
        {
            MsalJsonSerializerContext typedContext = (MsalJsonSerializerContext)context;
            System.Text.Json.JsonSerializerOptions options = context.Options;

            // The count of five matches the indices 0 to 4 filled below. A change to the entries
            // must keep the two in step.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            // Key has a getter but a null setter, so on reading it is filled only through the
            // constructor parameter named key.
            JsonPropertyInfoValues<String> info0 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = (obj) => ((KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>)obj).Key,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Key",
                JsonPropertyName = null
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            // Value reuses the string-sequence metadata for its element handling. Like Key, it has
            // no setter and is supplied through the constructor.
            JsonPropertyInfoValues<System.Collections.Generic.IEnumerable<String>> info1 = new JsonPropertyInfoValues<System.Collections.Generic.IEnumerable<String>>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>),
                PropertyTypeInfo = typedContext.IEnumerableString,
                Converter = null,
                Getter = (obj) => ((KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>)obj).Value,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Value",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

            // These lowercase entries are marked as non-properties with no getter or setter.
            // Nothing can be read or written through them, and the serialize handler does not emit
            // them.
            JsonPropertyInfoValues<String> info2 = new JsonPropertyInfoValues<String>()
            {
                IsProperty = false,
                IsPublic = false,
                IsVirtual = false,
                DeclaringType = typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "key",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

            JsonPropertyInfoValues<System.Collections.Generic.IEnumerable<String>> info3 = new JsonPropertyInfoValues<System.Collections.Generic.IEnumerable<String>>()
            {
                IsProperty = false,
                IsPublic = false,
                IsVirtual = false,
                DeclaringType = typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>),
                PropertyTypeInfo = typedContext.IEnumerableString,
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "value",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

            // An Int32 entry with no accessors. It exists only as metadata and is the reason the
            // Int32 property is reached from here.
            JsonPropertyInfoValues<Int32> info4 = new JsonPropertyInfoValues<Int32>()
            {
                IsProperty = false,
                IsPublic = false,
                IsVirtual = false,
                DeclaringType = typeof(KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>),
                PropertyTypeInfo = typedContext.Int32,
                Converter = null,
                Getter = null,
                Setter = null,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "_dummyPrimitive",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

            return properties;
        }

        /// <summary>
        /// Takes the pair by value and needs no null check, since a KeyValuePair cannot be null. It
        /// writes an object whose key string comes first, followed by the sequence as an array, for
        /// example key "scopes" with values "a" and "b".
        /// </summary>
        private static void KeyValuePairStringIEnumerableStringSerializeHandler(Utf8JsonWriter writer, KeyValuePair<String, System.Collections.Generic.IEnumerable<String>> value)
        {
            writer.WriteStartObject();

            writer.WriteString(PropName_Key, value.Key);
            // The Value name is written separately so that IEnumerableStringSerializeHandler can
            // write the array, or null, directly as its value.
            writer.WritePropertyName(PropName_Value);
            IEnumerableStringSerializeHandler(writer, value.Value);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the two constructor parameters. Their positions must match the argument order
        /// used by the parameterized creator, key at 0 and sequence at 1, or the values would be
        /// cast to the wrong types.
        /// </summary>
        private static JsonParameterInfoValues[] KeyValuePairStringIEnumerableStringCtorParamInit()
        {
            return new JsonParameterInfoValues[]
            {
                new JsonParameterInfoValues()
                {
                    // Incoming JSON members are matched to this parameter by the name key. Since
                    // HasDefaultValue is false, no default is declared for a missing member.
                    Name = "key",
                    ParameterType = typeof(String),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null
                },
                new JsonParameterInfoValues()
                {
                    Name = "value",
                    ParameterType = typeof(System.Collections.Generic.IEnumerable<String>),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null
                },
            };
        }

        /// <summary>
        /// Metadata for a concrete list of pairs. It is the outermost collection type here, built
        /// from the pair metadata for each element.
        /// </summary>
        public JsonTypeInfo<List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>> ListKeyValuePairStringIEnumerableString
        {
            get
            {
                if (_ListKeyValuePairStringIEnumerableString == null)
                {
                    if (Options.Converters.Count > 0)
                    {
                        System.Text.Json.Serialization.JsonConverter runtimeProvidedConverter = GetRuntimeProvidedCustomConverter(typeof(List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>));
                        if (runtimeProvidedConverter != null)
                        {
                            _ListKeyValuePairStringIEnumerableString = JsonMetadataServices.CreateValueInfo<List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>>(Options, runtimeProvidedConverter);
                            return _ListKeyValuePairStringIEnumerableString;
                        }
                    }

                    // A concrete List can be created empty and filled element by element, unlike
                    // the interface sequence above, so a creator is supplied. Each element goes
                    // through the pair metadata and its constructor-based creation.
                    JsonCollectionInfoValues<List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>> collectionInfo = new JsonCollectionInfoValues<List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>>()
                    {
                        ObjectCreator = () => new List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>(),
                        KeyInfo = null,
                        ElementInfo = KeyValuePairStringIEnumerableString,
                        NumberHandling = JsonNumberHandling.Strict,
                        SerializeHandler = ListKeyValuePairStringIEnumerableStringSerializeHandler
                    };

                    // The list form of collection info is used because the target is a concrete
                    // List, which supports adding items while reading. The result is cached like
                    // the other metadata.
                    _ListKeyValuePairStringIEnumerableString = JsonMetadataServices.CreateListInfo<List<KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>, KeyValuePair<String, System.Collections.Generic.IEnumerable<String>>>(Options, collectionInfo);
                }

                return _ListKeyValuePairStringIEnumerableString;
            }
        }
    }
}
