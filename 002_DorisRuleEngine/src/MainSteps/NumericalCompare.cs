/*
 * Describes a condition that compares an integer field against a fixed Value and reports the
 * result. The static comparer does the test, and the ToString overloads phrase the outcome, with
 * or without the tested field value.
 */
using Newtonsoft.Json;

namespace DorisRuleEngine.MainSteps;

public class NumericalCompare : OtherCondition
{
    [JsonProperty("value")] public int Value { get; set; }

    [JsonProperty("compare")] public NCompare Compare { get; set; }

    /// <summary>
    /// Returns whether fieldVal stands in the given relation to toCompare; for example 3, Greater,
    /// 5 breaks out of the switch and returns false, and an enum value with no case throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static bool CompareDeathCertificate(int fieldVal, NCompare compare, int toCompare)
    {
        switch (compare)
        {
            case NCompare.Less:
                if (fieldVal < toCompare)
                    return true;
                break;
            case NCompare.Greater:
                if (fieldVal > toCompare)
                    return true;
                break;
            case NCompare.LessEq:
                if (fieldVal <= toCompare)
                    return true;
                break;
            case NCompare.GreaterEq:
                if (fieldVal >= toCompare)
                    return true;
                break;
            case NCompare.Equal:
                if (fieldVal == toCompare)
                    return true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(compare), compare, null);
        }

        return false;
    }

    public override string ToString(bool result)
    {
        if (result)
            return "The condition " + Name + ", with type " + Type +
                   "is satisfied.";

        return "The condition " + Name + ", with type " + Type + "is not satisfied for the condition of " +
               Compare + " in " + Value;
    }

    /// <summary>
    /// Takes the tested field value so the failure text reads as the full comparison; for example
    /// dc 3 with Compare Greater and Value 5 gives "...not satisfied for 3 Greater 5".
    /// </summary>
    public string ToString(bool result, int dc)
    {
        if (result)
            return "The condition " + Name + ", with type " + Type +
                   "is satisfied";

        return "The condition " + Name + ", with type " + Type + "is not satisfied for " +
               dc + " " + Compare + " " + Value;
    }
}
