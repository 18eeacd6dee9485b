/*
 * Maps a duration rule from JSON as two text fields, an optional check operator and two optional
 * flags. It also holds two Duration properties that JSON skips and that nothing here fills.
 */
namespace DorisRuleEngine.Rules;
using Expressions;
using Expressions.DurationNS;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DorisRuleEngine.Rules;

public class RuleDuration
{
    [JsonProperty("theDuration", NullValueHandling = NullValueHandling.Ignore)]
    public string TheDuration { get; set; }
    
    [JsonProperty("theDurationRightBoundary", NullValueHandling = NullValueHandling.Ignore)]
    public string TheDurationRightBoundary { get; set; }

    [JsonProperty("durationCheckOperator", NullValueHandling = NullValueHandling.Ignore)]
    public DurationCheckEnum? DurationCheckOperator { get; set; }
    

    [JsonProperty("inRelation", NullValueHandling = NullValueHandling.Ignore)]
    public bool? InRelation { get; set; }

    [JsonProperty("basedOnTheOnset", NullValueHandling = NullValueHandling.Ignore)]
    public bool? BasedOnTheOnset { get; set; }

    [JsonIgnore]
    public Duration Duration { get; set; }
    
    [JsonIgnore]
    public Duration DurationRightBoundary { get; set; }

    /// <summary>
    /// Counts as empty only when both duration strings are null or empty and the operator is null
    /// or NotSet. The two flags play no part, so a rule with only InRelation set is still empty.
    /// </summary>
    public bool IsEmpty() => ((TheDuration == null || TheDuration == "") && (TheDurationRightBoundary == null || TheDurationRightBoundary == "") && (DurationCheckOperator == DurationCheckEnum.NotSet || DurationCheckOperator == null)) ? true : false;
}
