/*
 * Gives System.Text.Json compile-time serialization metadata for the MSAL wire and cache types
 * listed in the JsonSerializable attributes, so they can be read and written without reflection.
 * Each type's JsonTypeInfo is built on first access to its property and kept in an instance field;
 * nested types are built through the same context so that they all share its Options. A type first
 * looks for a converter in Options that handles it and otherwise falls back to generated metadata.
 * The Custom context adds lenient reading options and one extra converter on top of this.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Microsoft.Identity.Client.Cache;
using Microsoft.Identity.Client.Instance.Discovery;
using Microsoft.Identity.Client.Instance.Oidc;
using Microsoft.Identity.Client.Instance.Validation;
using Microsoft.Identity.Client.Internal;
using Microsoft.Identity.Client.Internal.JsonWebToken;
using Microsoft.Identity.Client.Kerberos;
using Microsoft.Identity.Client.ManagedIdentity;
using Microsoft.Identity.Client.OAuth2;
using Microsoft.Identity.Client.Region;
using Microsoft.Identity.Client.WsTrust;

#nullable disable

namespace Microsoft.Identity.Client.Platforms.net6
{
    [JsonSerializable(typeof(KerberosSupplementalTicket))]
    [JsonSerializable(typeof(InstanceDiscoveryResponse))]
    [JsonSerializable(typeof(LocalImdsErrorResponse))]
    [JsonSerializable(typeof(AdalResultWrapper))]
    [JsonSerializable(typeof(List<KeyValuePair<string, IEnumerable<string>>>))]
    [JsonSerializable(typeof(ClientInfo))]
    [JsonSerializable(typeof(OAuth2ResponseBase))]
    [JsonSerializable(typeof(MsalTokenResponse))]
    [JsonSerializable(typeof(UserRealmDiscoveryResponse))]
    [JsonSerializable(typeof(DeviceCodeResponse))]
    [JsonSerializable(typeof(AdfsWebFingerResponse))]
    [JsonSerializable(typeof(JWTHeaderWithCertificate))]
    [JsonSerializable(typeof(JWTPayload))]
    [JsonSerializable(typeof(DeviceAuthHeader))]
    [JsonSerializable(typeof(DeviceAuthPayload))]
    [JsonSerializable(typeof(ManagedIdentityResponse))]
    [JsonSerializable(typeof(ManagedIdentityErrorResponse))]
    [JsonSerializable(typeof(OidcMetadata))]
    [JsonSourceGenerationOptions]
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Holds the context that Custom builds on first access; it stays null until then.
        /// </summary>
        private static MsalJsonSerializerContext s_customContext;
        private static MsalJsonSerializerContext s_defaultContext;

        public static MsalJsonSerializerContext Custom
        {
            get
            {
                // No lock guards this check, so two threads that reach it at the same moment may
                // each build a context and receive different instances; later calls get whichever
                // one was stored last.
                if (s_customContext == null)
                {
                    // AllowReadingFromString lets a quoted number such as "3600" fill a numeric
                    // property as 3600, and AllowTrailingCommas accepts input like {"a":1,}.
                    // Registering JsonStringConverter makes Options.Converters non-empty, so every
                    // type-info getter on this context checks for a matching custom converter
                    // before it uses generated metadata.
                    var options = new JsonSerializerOptions()
                    {
                        NumberHandling = JsonNumberHandling.AllowReadingFromString,
                        AllowTrailingCommas = true,
                        Converters = { 
                            new JsonStringConverter() 
                        }
                    };
                    // The options are passed to the base JsonSerializerContext, which exposes them
                    // as Options; every JsonTypeInfo this instance builds reads its settings from
                    // them.
                    s_customContext = new MsalJsonSerializerContext(options);
                }

                return s_customContext;
            }
        }

        /// <summary>
        /// Cached string metadata, also used as the element and property type info for string-typed
        /// members elsewhere in this class; null means it has not been built yet.
        /// </summary>
        private JsonTypeInfo<string> _String;

        public JsonTypeInfo<string> String
        {
            get
            {
                if (_String == null)
                {
                    // GetRuntimeProvidedCustomConverter looks through Options.Converters for one
                    // that can convert string. The Count check skips that lookup when no
                    // converters are registered, as on a context built without extra converters.
                    if (Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(string)) is { } customConverter)
                    {
                        // A converter found in Options takes precedence, so on a context whose
                        // converters handle string, every string property in the types below is
                        // written through that converter.
                        _String = JsonMetadataServices.CreateValueInfo<string>(Options, customConverter);
                    }
                    else
                    {
                        // Without a matching custom converter, the built-in string converter
                        // provides plain JSON string handling.
                        _String = JsonMetadataServices.CreateValueInfo<string>(Options, JsonMetadataServices.StringConverter);
                    }
                }

                return _String;
            }
        }

        /// <summary>
        /// Cached metadata for the KerberosKeyTypes enum, which KerberosSupplementalTicketPropInit
        /// uses for the KeyType property.
        /// </summary>
        private JsonTypeInfo<KerberosKeyTypes> _KerberosKeyTypes;

        public JsonTypeInfo<KerberosKeyTypes> KerberosKeyTypes
        {
            get
            {
                if (_KerberosKeyTypes == null)
                {
                    if (Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(KerberosKeyTypes)) is { } customConverter)
                    {
                        _KerberosKeyTypes = JsonMetadataServices.CreateValueInfo<KerberosKeyTypes>(Options, customConverter);
                    }
                    else
                    {
                        // With no custom converter, the enum uses the library's built-in enum
                        // converter for these Options, which by default writes the underlying
                        // numeric value instead of the member name.
                        _KerberosKeyTypes = JsonMetadataServices.CreateValueInfo<KerberosKeyTypes>(Options, JsonMetadataServices.GetEnumConverter<KerberosKeyTypes>(Options));
                    }
                }

                return _KerberosKeyTypes;
            }
        }

        /// <summary>
        /// Cached object metadata for KerberosSupplementalTicket, one of the registered root types.
        /// </summary>
        private JsonTypeInfo<global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket> _KerberosSupplementalTicket;

        public JsonTypeInfo<global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket> KerberosSupplementalTicket
        {
            get
            {
                if (_KerberosSupplementalTicket == null)
                {
                    if (Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)) is { } customConverter)
                    {
                        _KerberosSupplementalTicket = JsonMetadataServices.CreateValueInfo<global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket>(Options, customConverter);
                    }
                    else
                    {
                        // ObjectCreator calls the parameterless constructor, and properties are
                        // then filled through the setters defined in
                        // KerberosSupplementalTicketPropInit. SerializeHandler writes an instance
                        // directly to a Utf8JsonWriter, while PropertyMetadataInitializer supplies
                        // the per-property metadata the library needs for reading.
                        JsonObjectInfoValues<global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket> objectInfo = new()
                        {
                            ObjectCreator = () => new global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket(),
                            PropertyMetadataInitializer = KerberosSupplementalTicketPropInit,
                            SerializeHandler = KerberosSupplementalTicketSerializeHandler
                        };
                        // The result is stored in the field, so later calls return the same
                        // metadata object unless two first calls race.
                        _KerberosSupplementalTicket = JsonMetadataServices.CreateObjectInfo<global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket>(Options, objectInfo);
                    }
                }

                return _KerberosSupplementalTicket;
            }
        }

        /// <summary>
        /// Builds the seven property descriptors for KerberosSupplementalTicket. It casts the
        /// context back to this class so that it can reach String and KerberosKeyTypes on the same
        /// instance, which keeps property metadata tied to the options of the context that
        /// requested it. Each entry pairs the CLR property name with the JSON name used on the
        /// wire. Reading {"sn":"x"}, for example, sets ServicePrincipalName to "x".
        /// </summary>
        private static JsonPropertyInfo[] KerberosSupplementalTicketPropInit(JsonSerializerContext context)
        {
            var typeInfo = (MsalJsonSerializerContext)context;
            JsonSerializerOptions options = context.Options;

            // The size must equal the number of entries filled below. The indexes follow the same
            // property order as KerberosSupplementalTicketSerializeHandler, although matching on
            // read goes by JSON name rather than by position.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[7];

            // Getter and Setter are static lambdas that cast the boxed object, so no closure is
            // allocated per property. DeclaringType ties the property to the ticket type for the
            // library's validation.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ClientKey,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ClientKey = value,
                PropertyName = "ClientKey",
                JsonPropertyName = "clientKey"
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // KeyType is the only non-string member; its PropertyTypeInfo comes from the
            // KerberosKeyTypes getter, so any enum converter found in this context's Options
            // applies here too.
            var info1 = new JsonPropertyInfoValues<KerberosKeyTypes>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.KerberosKeyTypes,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).KeyType,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).KeyType = value,
                PropertyName = "KeyType",
                JsonPropertyName = "keyType"
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            // The CLR name KerberosMessageBuffer maps to the shorter JSON name "messageBuffer";
            // input that uses the CLR name is not matched by this entry.
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).KerberosMessageBuffer,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).KerberosMessageBuffer = value,
                PropertyName = "KerberosMessageBuffer",
                JsonPropertyName = "messageBuffer"
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            // ErrorMessage is exchanged under the JSON name "error".
            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ErrorMessage,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ErrorMessage = value,
                PropertyName = "ErrorMessage",
                JsonPropertyName = "error"
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).Realm,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).Realm = value,
                PropertyName = "Realm",
                JsonPropertyName = "realm"
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            // ServicePrincipalName maps to "sn" and, in the next entry, ClientName maps to "cn";
            // these short names must match what the other side of the exchange writes and reads.
            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ServicePrincipalName,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ServicePrincipalName = value,
                PropertyName = "ServicePrincipalName",
                JsonPropertyName = "sn"
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket),
                PropertyTypeInfo = typeInfo.String,
                Getter = static obj => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ClientName,
                Setter = static (obj, value) => ((global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket)obj).ClientName = value,
                PropertyName = "ClientName",
                JsonPropertyName = "cn"
            };

            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            // The returned array is handed to the library, which builds the object's property list
            // from it.
            return properties;
        }


        /// <summary>
        /// Writes a ticket as a JSON object without going through property metadata. A null ticket
        /// becomes the JSON literal null. Otherwise all seven properties are always written in a
        /// fixed order, and a null string property is written as "name": null rather than left out.
        /// </summary>
        private static void KerberosSupplementalTicketSerializeHandler(Utf8JsonWriter writer, global::Microsoft.Identity.Client.Kerberos.KerberosSupplementalTicket value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The property names come from pre-encoded name constants, which keeps the written
            // names identical to the JsonPropertyName values in
            // KerberosSupplementalTicketPropInit.
            writer.WriteStartObject();
            writer.WriteString(PropName_clientKey, value.ClientKey);
            // The enum value is written as a separate property name followed by a nested Serialize
            // call, because Utf8JsonWriter has no direct overload for an arbitrary enum.
            writer.WritePropertyName(PropName_keyType);
            // This call uses the Default context's KerberosKeyTypes metadata, not the metadata of
            // the context whose ticket info invoked the handler, so converters registered on
            // Custom do not take part in writing this value.
            JsonSerializer.Serialize(writer, value.KeyType, Default.KerberosKeyTypes);
            writer.WriteString(PropName_messageBuffer, value.KerberosMessageBuffer);
            writer.WriteString(PropName_error, value.ErrorMessage);
            writer.WriteString(PropName_realm, value.Realm);
            writer.WriteString(PropName_sn, value.ServicePrincipalName);
            writer.WriteString(PropName_cn, value.ClientName);
            // Closes the object that WriteStartObject opened above; the two calls must stay paired
            // or the writer ends up with an unbalanced object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Cache fields for the metadata of further types named in their declarations, including
        /// nested members of the registered roots and framework types such as X509Certificate2,
        /// HttpResponseHeaders and Lazy&lt;long&gt;.
        /// </summary>
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Discovery.InstanceDiscoveryMetadataEntry> _InstanceDiscoveryMetadataEntry;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Discovery.InstanceDiscoveryMetadataEntry[]> _InstanceDiscoveryMetadataEntryArray;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Discovery.InstanceDiscoveryResponse> _InstanceDiscoveryResponse;
        private JsonTypeInfo<global::System.Collections.Generic.List<string>> _ListString;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Region.LocalImdsErrorResponse> _LocalImdsErrorResponse;
        private JsonTypeInfo<global::System.DateTimeOffset> _DateTimeOffset;
        private JsonTypeInfo<global::System.DateTimeOffset?> _NullableDateTimeOffset;
        private JsonTypeInfo<global::System.Uri> _Uri;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Cache.AdalUserInfo> _AdalUserInfo;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Cache.AdalResult> _AdalResult;
        private JsonTypeInfo<bool> _Boolean;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Cache.AdalResultWrapper> _AdalResultWrapper;
        private JsonTypeInfo<global::System.Collections.Generic.IEnumerable<string>> _IEnumerableString;
        private JsonTypeInfo<int> _Int32;
        private JsonTypeInfo<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IEnumerable<string>>> _KeyValuePairStringIEnumerableString;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IEnumerable<string>>>> _ListKeyValuePairStringIEnumerableString;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Internal.ClientInfo> _ClientInfo;
        private JsonTypeInfo<global::Microsoft.Identity.Client.OAuth2.OAuth2ResponseBase> _OAuth2ResponseBase;
        private JsonTypeInfo<global::System.Text.Json.JsonElement> _JsonElement;
        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::System.Text.Json.JsonElement>> _DictionaryStringJsonElement;
        private JsonTypeInfo<long> _Int64;
        private JsonTypeInfo<long?> _NullableInt64;
        private JsonTypeInfo<TokenSource> _TokenSource;
        private JsonTypeInfo<global::System.Net.Http.Headers.HttpResponseHeaders> _HttpResponseHeaders;
        private JsonTypeInfo<global::System.Collections.Generic.IDictionary<string, string>> _IDictionaryStringString;
        private JsonTypeInfo<global::System.Net.HttpStatusCode> _HttpStatusCode;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Http.HttpResponse> _HttpResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.OAuth2.MsalTokenResponse> _MsalTokenResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.WsTrust.UserRealmDiscoveryResponse> _UserRealmDiscoveryResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Internal.DeviceCodeResponse> _DeviceCodeResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Validation.LinksList> _LinksList;
        private JsonTypeInfo<global::System.Collections.Generic.List<global::Microsoft.Identity.Client.Instance.Validation.LinksList>> _ListLinksList;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Validation.AdfsWebFingerResponse> _AdfsWebFingerResponse;
        private JsonTypeInfo<global::System.Security.Cryptography.Oid> _Oid;
        private JsonTypeInfo<byte[]> _ByteArray;
        private JsonTypeInfo<global::System.Security.Cryptography.X509Certificates.X509Extension> _X509Extension;
        private JsonTypeInfo<global::System.Security.Cryptography.X509Certificates.X509ExtensionCollection> _X509ExtensionCollection;
        private JsonTypeInfo<global::System.Security.Cryptography.X509Certificates.X500DistinguishedName> _X500DistinguishedName;
        private JsonTypeInfo<global::System.DateTime> _DateTime;
        private JsonTypeInfo<global::System.Security.Cryptography.KeySizes> _KeySizes;
        private JsonTypeInfo<global::System.Security.Cryptography.KeySizes[]> _KeySizesArray;
        private JsonTypeInfo<global::System.Security.Cryptography.AsymmetricAlgorithm> _AsymmetricAlgorithm;
        private JsonTypeInfo<global::System.Security.Cryptography.AsnEncodedData> _AsnEncodedData;
        private JsonTypeInfo<global::System.Security.Cryptography.X509Certificates.PublicKey> _PublicKey;
        private JsonTypeInfo<global::System.IntPtr> _IntPtr;
        private JsonTypeInfo<global::System.Security.Cryptography.X509Certificates.X509Certificate2> _X509Certificate2;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Internal.JsonWebToken.JWTHeaderWithCertificate> _JWTHeaderWithCertificate;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Internal.JsonWebToken.JWTPayload> _JWTPayload;
        private JsonTypeInfo<global::System.Collections.Generic.IList<string>> _IListString;
        private JsonTypeInfo<global::Microsoft.Identity.Client.OAuth2.DeviceAuthHeader> _DeviceAuthHeader;
        private JsonTypeInfo<global::System.Lazy<long>> _LazyInt64;
        private JsonTypeInfo<global::Microsoft.Identity.Client.OAuth2.DeviceAuthPayload> _DeviceAuthPayload;
        private JsonTypeInfo<global::Microsoft.Identity.Client.ManagedIdentity.ManagedIdentityResponse> _ManagedIdentityResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.ManagedIdentity.ManagedIdentityErrorResponse> _ManagedIdentityErrorResponse;
        private JsonTypeInfo<global::Microsoft.Identity.Client.Instance.Oidc.OidcMetadata> _OidcMetadata;
        /// <summary>
        /// Cached metadata for string arrays; StringArray fills it on first access.
        /// </summary>
        private JsonTypeInfo<string[]> _StringArray;

        /// <summary>
        /// Builds string[] metadata whose element type info is this context's String, so element
        /// handling follows the same converter choice as single string properties.
        /// </summary>
        public JsonTypeInfo<string[]> StringArray
        {
            get
            {
                if (_StringArray == null)
                {
                    // As with the other getters, a converter in Options that claims string[]
                    // replaces the generated array handling entirely, including
                    // StringArraySerializeHandler.
                    if (Options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(typeof(string[])) is { } customConverter)
                    {
                        _StringArray = JsonMetadataServices.CreateValueInfo<string[]>(Options, customConverter);
                    }
                    else
                    {
                        JsonCollectionInfoValues<string[]> collectionInfo = new()
                        {
                            ElementInfo = String,
                            SerializeHandler = StringArraySerializeHandler
                        };
                        // CreateArrayInfo takes the element type as its type argument and the
                        // array type through collectionInfo. Reading uses ElementInfo for each
                        // item, and writing can use the handler below.
                        _StringArray = JsonMetadataServices.CreateArrayInfo<string>(Options, collectionInfo);
                    }
                }

                return _StringArray;
            }
        }

        /// <summary>
        /// Writes a string array element by element. A null array becomes the JSON literal null,
        /// and an empty array becomes []. The loop passes each element straight to
        /// WriteStringValue, so ["a", null] is written as ["a",null].
        /// </summary>
        private static void StringArraySerializeHandler(Utf8JsonWriter writer, string[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The start and end array calls must stay paired around the loop so that the writer's
            // nesting depth is balanced when the handler returns.
            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                writer.WriteStringValue(value[i]);
            }

            writer.WriteEndArray();
        }
    }
}
