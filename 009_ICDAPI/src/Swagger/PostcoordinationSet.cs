/*
 * Describes a postcoordinated code and its stem, each with a code, linearization and foundation
 * URIs and a label, plus its values grouped by axis. Each PostcoordinationValue holds further
 * PostcoordinationSet items, so the shape nests recursively.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger;

public class PostcoordinationSet
{
    /// <summary>
    /// Explicit JSON names give camelCase output whatever naming policy the serializer uses.
    /// </summary>
    [JsonPropertyName("code")]
    public string Code {get;set;} = default!;
    [JsonPropertyName("linearizationUri")]
    public string LinearizationUri {get;set;} = default!;
    [JsonPropertyName("foundationUri")]
    public string FoundationUri {get;set;} = default!;
    [JsonPropertyName("label")]
    public string Label {get;set;} = default!;
    [JsonPropertyName("stemCode")]
    public string StemCode {get;set;} = default!;
    [JsonPropertyName("stemLinearizationUri")]
    public string StemLinearizationUri {get;set;} = default!;
    [JsonPropertyName("stemFoundationUri")]
    public string StemFoundationUri {get;set;} = default!;
    [JsonPropertyName("stemLabel")]
    public string StemLabel {get;set;} = default!;
    [JsonPropertyName("postcoordinationValues")]
    public List<PostcoordinationValue> PostcoordinationValues {get;set;} = default!;
}
