/*
 * Describes a rule condition on one labelled field: a sequence of unary operations, with optional
 * matching against a set, an external file, another label, or the stem and postcoordination, plus
 * a selection order, steps and a duration. ToString reports the outcome from the list of matching
 * field numbers.
 */
using Newtonsoft.Json;
using Expressions;
using DorisRuleEngine.Rules;

namespace DorisRuleEngine.MainSteps;

public class UnaryRuleCondition : StepRuleCondition
{
    [JsonProperty("label")] public string Label { get; set; }

    [JsonProperty("operation")] public CauseUnaryOperation[] Operation { get; set; }

    [JsonProperty("matchSet", NullValueHandling = NullValueHandling.Ignore)]
    public string MatchSet { get; set; }

    /// <summary>
    /// Nullable, so an absent or null key leaves it null rather than at a default enum value.
    /// </summary>
    [JsonProperty("checkInExternalFile", NullValueHandling = NullValueHandling.Ignore)]
    public RuleTypeEnum? ExternalFileMatch
    {
        get;
        set;
    }

    [JsonProperty("matchInStemAndPostcoordination", NullValueHandling = NullValueHandling.Ignore)]
    public bool? MatchInStemAndPostcoordination
    {
        get;
        set;
    }

    [JsonProperty("matchLabel", NullValueHandling = NullValueHandling.Ignore)]
    public string MatchLabel { get; set; }

    [JsonProperty("select", NullValueHandling = NullValueHandling.Ignore)]
    public SelectOrder? Select { get; set; }

    [JsonProperty("steps", NullValueHandling = NullValueHandling.Ignore)]
    public List<string> Steps { get; set; }

    [JsonProperty("duration", NullValueHandling = NullValueHandling.Ignore)]
    public string Duration { get; set; }

    /// <summary>
    /// Each operation is turned to text and joined with ", " inside parentheses, so operations A
    /// and B give "(A, B)"; a null Operation array makes Select throw.
    /// </summary>
    public string ToString(List<int> fields)
    {
        if (fields.Count > 0)
        {
            return "The condition with match " + MatchSet + " and restrictions (" +
                   string.Join(", ", Operation.Select(x => x.ToString()))
                   + ") is satisfied by the fields: " + string.Join(", ", fields) + ".";
        }

        return "The condition with match " + MatchSet + " and restrictions (" +
               string.Join(", ", Operation.Select(x => x.ToString()))
               + ") is not satisfied.";
    }
}
