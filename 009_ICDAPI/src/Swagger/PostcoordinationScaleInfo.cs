/*
 * Describes one postcoordination axis: id, axis name, scale entities, and the required and
 * multiple-values settings held as strings.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger;

public class PostcoordinationScaleInfo
{
    [JsonPropertyName("@id")]
    public string id;
    public string axisName { get; set; } = default!;
    public string? requiredPostcoordination { get; set; } = default!;
    public string? allowMultipleValues { get; set; } = default!;
    public string[]? scaleEntity { get; set; } = default!;
}
