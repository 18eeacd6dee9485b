/*
 * Tells System.Text.Json how each serializable property of MsalTokenResponse maps to JSON, as one
 * part of the MsalJsonSerializerContext metadata. MsalTokenResponsePropInit takes the context,
 * reads its options and the typed JsonTypeInfo objects the context exposes for string, long,
 * nullable long, string arrays, dictionaries and the nested TokenSource and HttpResponse types. It
 * then builds one JsonPropertyInfo per property through JsonMetadataServices.CreatePropertyInfo.
 * Each entry pairs a property with its JSON name, a static getter and setter, and optional number
 * handling, so reading and writing need no reflection. The returned array covers the token fields,
 * the error fields declared on OAuth2ResponseBase, and an extension-data dictionary that catches
 * unmatched JSON members.
 */
using Microsoft.Identity.Client.Cache;
using Microsoft.Identity.Client.Instance.Discovery;
using Microsoft.Identity.Client.Instance.Validation;
using Microsoft.Identity.Client.Kerberos;
using Microsoft.Identity.Client.ManagedIdentity;
using Microsoft.Identity.Client.OAuth2;
using Microsoft.Identity.Client.Region;
using Microsoft.Identity.Client.Instance.Oidc;
using System;
using System.Text.Json.Serialization;
using Microsoft.Identity.Client.Internal;
using Microsoft.Identity.Client.WsTrust;
using Microsoft.Identity.Client.Internal.JsonWebToken;
using System.Collections.Generic;
using System.Text.Json.Serialization.Metadata;
using System.Text.Json;
using Microsoft.Identity.Client.Http;

namespace Microsoft.Identity.Client.Platforms.net6
{
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
        /// <summary>
        /// Returns the full property list for MsalTokenResponse in a fixed order, one slot per
        /// property. Inherited members are listed here alongside the type's own, so any property
        /// added to MsalTokenResponse or OAuth2ResponseBase that must round-trip through JSON needs
        /// a new entry and a larger array. Otherwise the serializer will not see it, and its JSON
        /// member falls into ExtensionData on read and is not written on output.
        /// </summary>
        private static JsonPropertyInfo[] MsalTokenResponsePropInit(JsonSerializerContext context)
        {
            // The cast needs the concrete context because the typed JsonTypeInfo accessors used
            // below, such as String and Int64, live on MsalJsonSerializerContext. Passing any
            // other JsonSerializerContext throws InvalidCastException here, before any property is
            // built.
            var typedContext = (MsalJsonSerializerContext)context;
            // Despite its name, this variable holds the JsonSerializerOptions of the context, not
            // a type info. CreatePropertyInfo takes the options as its first argument so each
            // property picks up settings such as the naming policy and default ignore condition.
            var jsonTypeInfo = context.Options;
            // The length must equal the number of slots filled below, indices 0 to 24. A smaller
            // array throws IndexOutOfRangeException on the last assignment. A larger one leaves
            // null slots in the returned array.
            var properties = new JsonPropertyInfo[25];

            // Slot 0 is the extension-data property. With IsExtensionData true, reading puts every
            // JSON member that matches none of the other 24 names into this dictionary as a raw
            // JsonElement, and writing emits those members again at the object level. For example,
            // an unmapped member "ext_foo": 1 in a token response lands here under the key
            // "ext_foo". JsonPropertyName is null because this property never appears under its
            // own name.
            var info0 = new JsonPropertyInfoValues<Dictionary<string, JsonElement>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.DictionaryStringJsonElement,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).ExtensionData,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).ExtensionData = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = true,
                NumberHandling = null,
                PropertyName = "ExtensionData",
                JsonPropertyName = null,
            };

            // Converter, IgnoreCondition and NumberHandling set to null in these values mean the
            // property uses the converter of its PropertyTypeInfo and the defaults from the
            // options.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info0);

            // For mapped properties, JsonPropertyName gives the exact JSON member name, here the
            // snake_case "token_type". It is used instead of the CLR name and of any naming policy
            // in the options.
            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).TokenType,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).TokenType = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TokenType",
                JsonPropertyName = "token_type",
            };

            properties[1] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info1);

            // The getters and setters are static lambdas that only cast the boxed object and touch
            // one property. They capture nothing, so no closure is allocated, and the cast
            // requires the object passed in to be an MsalTokenResponse.
            var info2 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).AccessToken,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).AccessToken = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AccessToken",
                JsonPropertyName = "access_token",
            };

            properties[2] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info2);

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).RefreshToken,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).RefreshToken = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RefreshToken",
                JsonPropertyName = "refresh_token",
            };

            properties[3] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info3);

            // The scope value is kept as a single string exactly as it appears in JSON. Any
            // splitting into individual scopes is not done by this metadata.
            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).Scope,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).Scope = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Scope",
                JsonPropertyName = "scope",
            };

            properties[4] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info4);

            // client_info is read and written as a plain string, with no decoding applied at this
            // level.
            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).ClientInfo,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).ClientInfo = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ClientInfo",
                JsonPropertyName = "client_info",
            };

            properties[5] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info5);

            // id_token is likewise treated as an opaque string here. The serializer does not parse
            // or validate its contents.
            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).IdToken,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).IdToken = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IdToken",
                JsonPropertyName = "id_token",
            };

            properties[6] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info6);

            // AllowReadingFromString lets expires_in be read from a JSON number or a JSON string
            // holding digits. Both 3600 and "3600" set ExpiresIn to 3600, while "abc" fails
            // deserialization. Writing still emits a number because AllowReadingFromString affects
            // only reading. Because the type is a non-nullable long, a JSON null here is an error.
            // An absent member leaves the value the object was created with.
            var info7 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.Int64,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).ExpiresIn,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).ExpiresIn = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                PropertyName = "ExpiresIn",
                JsonPropertyName = "expires_in",
            };

            properties[7] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info7);

            // ext_expires_in uses the same number handling as expires_in, so a quoted value such
            // as "7200" reads as 7200.
            var info8 = new JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.Int64,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).ExtendedExpiresIn,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).ExtendedExpiresIn = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                PropertyName = "ExtendedExpiresIn",
                JsonPropertyName = "ext_expires_in",
            };

            properties[8] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info8);

            // RefreshIn is a nullable long backed by the NullableInt64 type info. A JSON null, or
            // a missing member, leaves it null instead of failing. A number or a numeric string
            // such as "1800" yields 1800.
            var info9 = new JsonPropertyInfoValues<long?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.NullableInt64,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).RefreshIn,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).RefreshIn = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = JsonNumberHandling.AllowReadingFromString,
                PropertyName = "RefreshIn",
                JsonPropertyName = "refresh_in",
            };

            properties[9] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info9);

            // The JSON name "foci" differs from the CLR name FamilyId, so any rename must keep
            // this mapping or existing JSON will stop binding to the property.
            var info10 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).FamilyId,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).FamilyId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "FamilyId",
                JsonPropertyName = "foci",
            };

            properties[10] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info10);

            // spa_code maps to SpaAuthCode. As with the other renamed fields, only the JSON name
            // links the wire member to the property.
            var info11 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).SpaAuthCode,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).SpaAuthCode = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SpaAuthCode",
                JsonPropertyName = "spa_code",
            };

            properties[11] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info11);

            // The JSON member "authority" fills AuthorityUrl as a raw string. No URI parsing
            // happens during deserialization.
            var info12 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).AuthorityUrl,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).AuthorityUrl = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AuthorityUrl",
                JsonPropertyName = "authority",
            };

            properties[12] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info12);

            // From this slot through slot 18, JsonPropertyName is null. The JSON name is then
            // derived from PropertyName ("TenantId" here), passed through any PropertyNamingPolicy
            // set in the options. Changing the CLR name therefore changes the JSON name these
            // properties read and write.
            var info13 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).TenantId,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).TenantId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TenantId",
                JsonPropertyName = null,
            };

            properties[13] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info13);

            // Upn follows the same rule and uses the CLR property name, as adjusted by the
            // options, for its JSON name.
            var info14 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).Upn,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).Upn = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Upn",
                JsonPropertyName = null,
            };

            properties[14] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info14);

            // AccountUserId is also named after its CLR property, adjusted by any naming policy in
            // the options.
            var info15 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).AccountUserId,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).AccountUserId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AccountUserId",
                JsonPropertyName = null,
            };

            properties[15] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info15);

            // WamAccountId, like the slots around it, relies on PropertyName for its JSON member
            // name.
            var info16 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).WamAccountId,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).WamAccountId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WamAccountId",
                JsonPropertyName = null,
            };

            properties[16] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info16);

            // TokenSource is serialized through the context's TokenSource type info, so its JSON
            // shape is whatever that type info and its converter produce.
            var info17 = new JsonPropertyInfoValues<TokenSource>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.TokenSource,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).TokenSource,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).TokenSource = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TokenSource",
                JsonPropertyName = null,
            };

            properties[17] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info17);

            // HttpResponse is a nested object handled by the context's HttpResponse type info. Its
            // own properties are described by that metadata, not here. A null value reads and
            // writes as JSON null through that type info.
            var info18 = new JsonPropertyInfoValues<HttpResponse>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(MsalTokenResponse),
                PropertyTypeInfo = typedContext.HttpResponse,
                Converter = null,
                Getter = static (obj) => ((MsalTokenResponse)obj).HttpResponse,
                Setter = static (obj, value) => ((MsalTokenResponse)obj).HttpResponse = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HttpResponse",
                JsonPropertyName = null,
            };

            properties[18] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info18);

            // From slot 19 on, DeclaringType is OAuth2ResponseBase and the accessors cast to it.
            // These entries still run against MsalTokenResponse instances, so that cast must
            // succeed for every object this array is used with. The error fields use their
            // protocol names, here "error".
            var info19 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).Error,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).Error = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = "error",
            };

            properties[19] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info19);

            // suberror is mapped with no underscore, so it must match the JSON exactly as spelled.
            var info20 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).SubError,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).SubError = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SubError",
                JsonPropertyName = "suberror",
            };

            properties[20] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info20);

            // error_description maps to ErrorDescription as a plain string.
            var info21 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).ErrorDescription,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).ErrorDescription = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ErrorDescription",
                JsonPropertyName = "error_description",
            };

            properties[21] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info21);

            // error_codes is read as a string array through StringArray. A JSON array of strings
            // such as ["50076","50079"] binds directly, and a JSON null leaves ErrorCodes null.
            var info22 = new JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.StringArray,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).ErrorCodes,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).ErrorCodes = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ErrorCodes",
                JsonPropertyName = "error_codes",
            };

            properties[22] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info22);

            // correlation_id is kept as a string, with no Guid parsing at this level.
            var info23 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).CorrelationId,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).CorrelationId = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CorrelationId",
                JsonPropertyName = "correlation_id",
            };

            properties[23] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info23);

            // claims is the last entry and maps to Claims as a raw string. Its index, 24, is the
            // highest index the 25-element array allows.
            var info24 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(OAuth2ResponseBase),
                PropertyTypeInfo = typedContext.String,
                Converter = null,
                Getter = static (obj) => ((OAuth2ResponseBase)obj).Claims,
                Setter = static (obj, value) => ((OAuth2ResponseBase)obj).Claims = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Claims",
                JsonPropertyName = "claims",
            };

            // This is the final slot. Any further property needs both a new index here and a
            // matching increase in the array length.
            properties[24] = JsonMetadataServices.CreatePropertyInfo(jsonTypeInfo, info24);

            // The array order is the order the serializer sees the properties, which sets their
            // default output order when writing. ExtensionData members are written after the named
            // members regardless of their slot.
            return properties;
        }
    }
}
