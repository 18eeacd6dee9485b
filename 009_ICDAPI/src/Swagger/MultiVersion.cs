/*
 * Defines the JSON shape of a release listing: context, id, title, latest release, and every
 * release as a string.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger;

public class MultiVersion
{
    [JsonPropertyName("@context")]
    public string? context = default!;

    [JsonPropertyName("@id")]
    public string id;
    public LanguageSpecificText title { get; set; } = default!;
    public string latestRelease { get; set; } = default!;
    public string[] release { get; set; } = default!;
}
