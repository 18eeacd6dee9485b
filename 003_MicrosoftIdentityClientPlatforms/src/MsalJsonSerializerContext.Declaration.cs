using Microsoft.Identity.Client.Cache;
using Microsoft.Identity.Client.Instance.Discovery;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Identity.Client.Platforms.net6
{
#pragma warning disable CA1812
    [JsonSerializable(typeof(Identity.Client.Kerberos.KerberosSupplementalTicket))]

    [JsonSerializable(typeof(InstanceDiscoveryResponse))]
    [JsonSerializable(typeof(Region.LocalImdsErrorResponse))]
    [JsonSerializable(typeof(AdalResultWrapper))]

    [JsonSerializable(typeof(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>))]
    [JsonSerializable(typeof(Internal.ClientInfo))]
    [JsonSerializable(typeof(OAuth2.OAuth2ResponseBase))]
    [JsonSerializable(typeof(OAuth2.MsalTokenResponse))]
    [JsonSerializable(typeof(WsTrust.UserRealmDiscoveryResponse))]
    [JsonSerializable(typeof(Internal.DeviceCodeResponse))]
    [JsonSerializable(typeof(Instance.Validation.AdfsWebFingerResponse))]
    [JsonSerializable(typeof(Internal.JsonWebToken.JWTHeaderWithCertificate))]
    [JsonSerializable(typeof(Internal.JsonWebToken.JWTPayload))]
    [JsonSerializable(typeof(OAuth2.DeviceAuthHeader))]
    [JsonSerializable(typeof(OAuth2.DeviceAuthPayload))]
    [JsonSerializable(typeof(ManagedIdentity.ManagedIdentityResponse))]
    [JsonSerializable(typeof(ManagedIdentity.ManagedIdentityErrorResponse))]
    [JsonSerializable(typeof(Instance.Oidc.OidcMetadata))]
    [JsonSourceGenerationOptions]
    internal partial class MsalJsonSerializerContext : JsonSerializerContext
    {
#pragma warning restore CA1812
    }
}
