/*
 * Describes one named rule step read from JSON, grouping its description, special actions, global,
 * rule and other conditions, and the actions to run; the ToString overloads name the step in
 * result messages.
 */
using Newtonsoft.Json;
namespace DorisRuleEngine.MainSteps;

public class StepRule
{
    [JsonProperty("name")] public string Name { get; set; }

    /// <summary>
    /// The optional parts are left out of serialized output when null, and they keep their current
    /// value when the JSON holds null.
    /// </summary>
    [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
    public MultiStepRuleDescription Description { get; set; }

    [JsonProperty("specialActions", NullValueHandling = NullValueHandling.Ignore)]
    public SpecialAction[] SpecialActions { get; set; }

    [JsonProperty("globalConditions", NullValueHandling = NullValueHandling.Ignore)]
    public GlobalCondition[] GlobalConditions { get; set; }

    [JsonProperty("ruleConditions", NullValueHandling = NullValueHandling.Ignore)]
    public StepRuleCondition[] RuleConditions { get; set; }

    [JsonProperty("otherCondition", NullValueHandling = NullValueHandling.Ignore)]
    public OtherCondition[] OtherCondition { get; set; }

    [JsonProperty("actions")] public Action[] Actions { get; set; }

    public override string ToString() { return Name + "evaluation."; }

    public string ToString(bool satisfied)
    {
        if (satisfied)
            return Name + " evaluation is satisfied.";

        return Name + " evaluation is not satisfied.";
    }
}
