/*
 * Supplies System.Text.Json metadata and direct writers for LinksList, List<LinksList> and
 * DeviceCodeResponse inside MsalJsonSerializerContext, so these types can be read and written
 * without reflection. The two type-info properties build their JsonTypeInfo on first access and
 * cache it in a backing field. When Options holds a converter for the type, that converter is used
 * instead. Object metadata pairs a parameterless creator with a property initializer that gives
 * each member's JSON key, type info, getter and setter, plus a serialize handler that writes the
 * members straight to a Utf8JsonWriter. The list metadata uses the LinksList metadata as its
 * element info, and the list writer calls the LinksList writer once per entry.
 */
#nullable enable
#pragma warning disable CS0162 // Unreachable code detected (happens when serializing literal null)
#pragma warning disable CS0219 // Variable is assigned but never used (happens when serializing default values)
#pragma warning disable CS0618 // Type or member is obsolete (happens when serializing obsolete properties)
#pragma warning disable IDE0060 // Remove unused parameter (making it lazily-initialized would violate JsonSerializerContext contracts)
namespace Microsoft.Identity.Client.Platforms.net6
{
    internal partial class MsalJsonSerializerContext
    {
        /// <summary>
        /// Metadata for a single LinksList object, built once per context instance and then reused
        /// by every serializer call that goes through this context.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Validation.LinksList> LinksList
        {
            get
            {
                // A null field means the metadata has not been built yet. Nothing here clears it
                // once assigned, so every later get goes straight to the return.
                if (_LinksList == null)
                {
                    global::System.Text.Json.Serialization.JsonConverter? customConverter;
                    // Count > 0 skips the lookup when no converters are registered. If
                    // GetRuntimeProvidedCustomConverter finds a converter in Options for
                    // LinksList, that converter governs reading and writing, and neither
                    // LinksListPropInit nor LinksListSerializeHandler is wired in.
                    if (Options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(typeof(global::Microsoft.Identity.Client.Instance.Validation.LinksList))) != null)
                    {
                        _LinksList = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Microsoft.Identity.Client.Instance.Validation.LinksList>(Options, customConverter);
                    }
                    else
                    {
                        // Describes LinksList as a JSON object. The null constructor-parameter
                        // entries mean deserialization does not pass members to a constructor; it
                        // builds the object first and then assigns members through the setters.
                        global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Microsoft.Identity.Client.Instance.Validation.LinksList> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Microsoft.Identity.Client.Instance.Validation.LinksList>()
                        {
                            // Deserialization starts from an empty LinksList made by this
                            // parameterless constructor, then fills Rel and Href through the
                            // setters described in LinksListPropInit.
                            ObjectCreator = static () => new global::Microsoft.Identity.Client.Instance.Validation.LinksList(),
                            ObjectWithParameterizedConstructorCreator = null,
                            PropertyMetadataInitializer = LinksListPropInit,
                            ConstructorParameterMetadataInitializer = null,
                            NumberHandling = default,
                            SerializeHandler = LinksListSerializeHandler
                        };

                        _LinksList = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Microsoft.Identity.Client.Instance.Validation.LinksList>(Options, objectInfo);
                    }
                }

                return _LinksList;
            }
        }

        /// <summary>
        /// Metadata for List&lt;LinksList&gt;, cached the same way as LinksList. A converter in
        /// Options registered for the list type takes precedence in the same manner.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>> ListLinksList
        {
            get
            {
                if (_ListLinksList == null)
                {
                    global::System.Text.Json.Serialization.JsonConverter? customConverter;
                    if (Options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(typeof(global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>))) != null)
                    {
                        _ListLinksList = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>>(Options, customConverter);
                    }
                    else
                    {
                        global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>> info = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>>()
                        {
                            // Deserialization starts from a new empty list and appends each
                            // element as it is parsed.
                            ObjectCreator = static () => new global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>(),
                            KeyInfo = null,
                            ElementInfo = this.LinksList,
                            NumberHandling = default,
                            SerializeHandler = ListLinksListSerializeHandler
                        };

                        // CreateListInfo takes both the collection type and its element type.
                        // Elements are read through ElementInfo, and writing uses
                        // ListLinksListSerializeHandler.
                        _ListLinksList = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>, global::Microsoft.Identity.Client.Instance.Validation.LinksList>(Options, info);
                    }
                }

                return _ListLinksList;
            }
        }


        /// <summary>
        /// Builds the 13 property descriptions used to read and write DeviceCodeResponse. Slots 0
        /// to 6 describe members declared on DeviceCodeResponse itself. Slots 7 to 12 describe
        /// members reached through OAuth2ResponseBase, whose getters and setters cast the object to
        /// that base type. The context argument is cast to MsalJsonSerializerContext so every slot
        /// can reuse this instance's shared String, Int64 and StringArray type infos.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DeviceCodeResponsePropInit(global::System.Text.Json.Serialization.JsonSerializerContext context)
        {
            var instance = (MsalJsonSerializerContext)context;
            var options = context.Options;

            // The size must equal the number of slots filled below. Adding a member means growing
            // this size, filling a new slot and adding a matching write in
            // DeviceCodeResponseSerializeHandler, which does not consult this array.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[13];

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        // PropertyName is the .NET member name and JsonPropertyName is the key
                        // used in JSON, so UserCode is read from and written as user_code.
                        // Converter null lets the shared string type info handle the value.
                        // IgnoreCondition default means this member carries no skip rule of its
                        // own.
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).UserCode,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).UserCode = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "UserCode",
                        JsonPropertyName = "user_code"
                    }
                );

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).DeviceCode,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).DeviceCode = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "DeviceCode",
                        JsonPropertyName = "device_code"
                    }
                );

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).VerificationUrl,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).VerificationUrl = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "VerificationUrl",
                        JsonPropertyName = "verification_url"
                    }
                );

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).VerificationUri,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).VerificationUri = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "VerificationUri",
                        JsonPropertyName = "verification_uri"
                    }
                );

            // ExpiresIn is a long, so it uses the shared Int64 type info rather than String.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int64>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int64>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.Int64,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).ExpiresIn,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).ExpiresIn = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
                        PropertyName = "ExpiresIn",
                        JsonPropertyName = "expires_in"
                    }
                );

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Int64>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Int64>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.Int64,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).Interval,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).Interval = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
                        PropertyName = "Interval",
                        JsonPropertyName = "interval"
                    }
                );

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Internal.DeviceCodeResponse),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).Message,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Internal.DeviceCodeResponse)obj).Message = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "Message",
                        JsonPropertyName = "message"
                    }
                );

            // Error is the first of the six members described through OAuth2ResponseBase. Its
            // getter and setter use statement bodies but do the same cast-and-access as the
            // expression-bodied ones above.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) =>
                          {
                              return ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).Error;
                          },
                        Setter = static (obj, value) =>
                        {
                            ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).Error = value!;
                        },
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "Error",
                        JsonPropertyName = "error"
                    }
                );

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).SubError,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).SubError = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "SubError",
                        JsonPropertyName = "suberror"
                    }
                );

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).ErrorDescription,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).ErrorDescription = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "ErrorDescription",
                        JsonPropertyName = "error_description"
                    }
                );

            // ErrorCodes is a string array, so it uses the StringArray type info and is read from
            // the JSON array under error_codes.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String[]>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String[]>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.StringArray,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).ErrorCodes,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).ErrorCodes = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "ErrorCodes",
                        JsonPropertyName = "error_codes"
                    }
                );

            properties[11] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).CorrelationId,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).CorrelationId = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "CorrelationId",
                        JsonPropertyName = "correlation_id"
                    }
                );

            // Claims is handled as a plain string value under the key claims, using the same
            // String type info as the other text members.
            properties[12] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).Claims,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase)obj).Claims = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "Claims",
                        JsonPropertyName = "claims"
                    }
                );

            return properties;
        }

        /// <summary>
        /// Writes a DeviceCodeResponse directly to the writer, emitting all 13 members in the same
        /// order as the metadata slots. Nothing here checks members for null, so a null string
        /// member is written as JSON null rather than left out. A null response becomes the literal
        /// null instead of an object.
        /// </summary>
        private static void DeviceCodeResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Microsoft.Identity.Client.Internal.DeviceCodeResponse? value)
        {
            if (value == null)
            {
                // Writing null and returning before WriteStartObject keeps the writer from opening
                // an object that would never be closed.
                writer.WriteNullValue();
                return;
            }

            // Example: UserCode "ABC", ExpiresIn 900, Interval 5 and all error members null give
            // {"user_code":"ABC", then the two verification keys, "expires_in":900,"interval":5,
            // "message", and so on up to "claims":null}.
            writer.WriteStartObject();
            // Each key written here must match the JsonPropertyName of the same member in
            // DeviceCodeResponsePropInit. Otherwise the written JSON will not read back into that
            // member.
            writer.WriteString(PropName_user_code, value.UserCode);
            writer.WriteString(PropName_device_code, value.DeviceCode);
            writer.WriteString(PropName_verification_url, value.VerificationUrl);
            writer.WriteString(PropName_verification_uri, value.VerificationUri);
            // WriteNumber always emits a JSON number for the two long values, even though reading
            // also accepts numeric strings.
            writer.WriteNumber(PropName_expires_in, value.ExpiresIn);
            writer.WriteNumber(PropName_interval, value.Interval);
            writer.WriteString(PropName_message, value.Message);
            writer.WriteString(PropName_error, value.Error);
            writer.WriteString(PropName_suberror, value.SubError);
            writer.WriteString(PropName_error_description, value.ErrorDescription);
            // The key is written on its own because StringArraySerializeHandler receives only the
            // writer and the array, not a key. Writing the key first makes the array, or null,
            // that it writes next belong to error_codes.
            writer.WritePropertyName(PropName_error_codes);

            StringArraySerializeHandler(writer, value.ErrorCodes);

            writer.WriteString(PropName_correlation_id, value.CorrelationId);
            writer.WriteString(PropName_claims, value.Claims);
            // Closing the object returns the writer to the depth it had before this value, so the
            // caller can go on with the next property or array element.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Builds the two property descriptions for LinksList: Rel under the key rel and Href under
        /// href. Both are strings sharing this instance's String type info.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LinksListPropInit(global::System.Text.Json.Serialization.JsonSerializerContext context)
        {
            var instance = (MsalJsonSerializerContext)context;
            var options = context.Options;

            // The size 2 matches the two slots filled below; adding a member means growing it
            // along with a new slot and a new write in LinksListSerializeHandler.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Instance.Validation.LinksList),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Instance.Validation.LinksList)obj).Rel,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Instance.Validation.LinksList)obj).Rel = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "Rel",
                        JsonPropertyName = "rel"
                    }
                );

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(
                    options,
                    new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
                    {
                        IsProperty = true,
                        IsPublic = true,
                        IsVirtual = false,
                        DeclaringType = typeof(global::Microsoft.Identity.Client.Instance.Validation.LinksList),
                        PropertyTypeInfo = instance.String,
                        Converter = null,
                        Getter = static (obj) => ((global::Microsoft.Identity.Client.Instance.Validation.LinksList)obj).Href,
                        Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Instance.Validation.LinksList)obj).Href = value!,
                        IgnoreCondition = default,
                        HasJsonInclude = false,
                        IsExtensionData = false,
                        NumberHandling = default,
                        PropertyName = "Href",
                        JsonPropertyName = "href"
                    }
                );

            return properties;
        }

        /// <summary>
        /// Writes one LinksList as an object with rel then href. For Rel "a" and Href null the
        /// output is {"rel":"a","href":null}, because null strings are written as JSON null.
        /// </summary>
        private static void LinksListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Microsoft.Identity.Client.Instance.Validation.LinksList? value)
        {
            // A null LinksList is written as null, so a null entry inside a list appears as null
            // in the array instead of an object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_rel, value.Rel);
            writer.WriteString(PropName_href, value.Href);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the list as a JSON array by calling LinksListSerializeHandler on each element in
        /// index order. An empty list gives [] and a null list gives null. For example, two entries
        /// give [{"rel":...,"href":...},{"rel":...,"href":...}].
        /// </summary>
        private static void ListLinksListSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // The loop reads Count and the indexer on each pass, so the list must not be changed
            // while it is being written.
            for (int i = 0; i < value.Count; i++)
            {
                LinksListSerializeHandler(writer, value[i]);
            }

            // Closing the array is required before the writer can take another value at the
            // caller's level.
            writer.WriteEndArray();
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS0618
#pragma warning restore IDE0060
#nullable disable
