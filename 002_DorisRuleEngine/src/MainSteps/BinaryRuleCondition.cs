/*
 * Describes a rule condition that relates two labelled operands through one binary operation, read
 * from JSON, and turns its outcome into text from the list of matching field numbers.
 */
using Newtonsoft.Json;
using Expressions;
using DorisRuleEngine.Rules;

namespace DorisRuleEngine.MainSteps;

public class BinaryRuleCondition : StepRuleCondition
{
    [JsonProperty("labelOp1")] public string LabelOp1 { get; set; }

    [JsonProperty("labelOp2")] public string LabelOp2 { get; set; }

    [JsonProperty("operation")] public CauseBinaryOperation Operation { get; set; }

    [JsonProperty("matchLabel1")] public string MatchLabel1 { get; set; }

    [JsonProperty("matchLabel2")] public string MatchLabel2 { get; set; }

    [JsonProperty("checkPairInExternalFile", NullValueHandling = NullValueHandling.Ignore)]
    public RuleTypeEnum? PairMatch { get; set; }

    [JsonProperty("select", NullValueHandling = NullValueHandling.Ignore)]
    public SelectOrder Select { get; set; }

    /// <summary>
    /// A non-empty list gives the satisfied message, so [3, 7] gives "...satisfied by the fields:
    /// 3, 7."; an empty list gives the not-satisfied text, and a null list throws on Count.
    /// </summary>
    public string ToString(List<int> fields)
    {
        if (fields.Count > 0)
        {
            return "The condition with restrictions " + Operation + " is satisfied by the fields: " +
                   string.Join(", ", fields) + ".";
        }

        return "The condition with restrictions " + Operation + " is not satisfied.";
    }
}
