/*
 * Describes a condition that compares a field against a set of string values and reports the
 * result as text.
 */
using Newtonsoft.Json;

namespace DorisRuleEngine.MainSteps;

public class MultipleChoises : OtherCondition
{
    [JsonProperty("value")] public string[] Value { get; set; }

    [JsonProperty("compare")] public MCCompare Compare { get; set; }

    public override string ToString(bool result)
    {
        if (result)
            return "The condition " + Name + ", with type " + Type +
                   "is satisfied.";

        return "The condition " + Name + ", with type " + Type +
               "is not satisfied for some values of: " + string.Join(", ", Value) + " and condition" +
               Compare;
    }

    /// <summary>
    /// Unlike the single-argument form, the failure message lists the supplied values dc before the
    /// comparison and the configured Value set after it.
    /// </summary>
    public string ToString(bool result, List<string> dc)
    {
        if (result)
            return "The condition " + Name + ", with type " + Type +
                   "is satisfied";

        return "The condition " + Name + ", with type " + Type + "is not satisfied for some values of:" +
               string.Join(", ", dc) + " " + Compare + " " + string.Join(", ", Value);
    }
}
