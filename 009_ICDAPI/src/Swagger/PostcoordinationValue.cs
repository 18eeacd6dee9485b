/*
 * Groups the PostcoordinationSet values for one named axis.
 */
using System.Text.Json.Serialization;

namespace ICDAPI.Swagger;

public class PostcoordinationValue
{
    [JsonPropertyName("axisName")] public string AxisName { get; set; } = default!;
    [JsonPropertyName("values")] public List<PostcoordinationSet> Values { get; set; }
}
