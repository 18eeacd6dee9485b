/*
 * Turns a global operation and its result into a sentence stating whether that global condition is
 * satisfied.
 */
namespace DorisRuleEngine.Utils;


public static class ToStringExtensions
{
    public static string ToFriendlyString(this MainSteps.GlobalOperation me, bool result)
    {
        if (result)
            return "The global condition " + me.ToString() + "is satisfied.";
        return "The global condition " + me.ToString() + "is not satisfied";
    }

}
