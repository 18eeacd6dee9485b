/*
 * Holds the global operations to apply, optionally limited to named steps and rules; null JSON
 * values for these lists leave them unset.
 */
using Newtonsoft.Json;

namespace DorisRuleEngine.MainSteps;

public class GlobalCondition
{
    [JsonProperty("globalOperations")] public GlobalOperation[] GlobalOperations { get; set; }

    [JsonProperty("steps", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Steps { get; set; }

    [JsonProperty("rules", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Rules { get; set; }
}
