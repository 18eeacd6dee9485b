/*
 * Base for named, typed conditions serialized to JSON; subclasses override ToString(bool) to add
 * details to the failure text while keeping the same satisfied text.
 */
using Newtonsoft.Json;
namespace DorisRuleEngine.MainSteps;

[Serializable]
public abstract class OtherCondition
{
    [JsonProperty("name")] public string Name { get; set; }

    [JsonProperty("type")] public string Type { get; set; }

    public virtual string ToString(bool result)
    {
        if (result)
            return "The condition " + Name + ", with type " + Type +
                   "is satisfied.";
        return "The condition " + Name + ", with type " + Type +
               "is not satisfied.";
    }
}
