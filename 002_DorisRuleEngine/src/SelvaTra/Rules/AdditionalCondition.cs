/*
 * Holds one extra rule condition for Json.NET serialization: a condition type plus an optional
 * value set and relation flag.
 */
namespace SelvaTra.Rules;

using Expressions;
using DorisRuleEngine.Rules;
using Newtonsoft.Json;

public class AdditionalCondition
{
    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public AdditionalConditionTypeEnum Type { get; set; }

    /// <summary>
    /// When null, this and inRelation are left out of the JSON when serializing.
    /// </summary>
    [JsonProperty("valueSet", NullValueHandling = NullValueHandling.Ignore)]
    public int? ValueSet { get; set; }

    [JsonProperty("inRelation", NullValueHandling = NullValueHandling.Ignore)]
    public bool? InRelation { get; set; }
}
