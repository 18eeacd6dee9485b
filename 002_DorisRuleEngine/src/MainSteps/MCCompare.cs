
/*
 * Lists three comparison modes: OneOf, All and Equivalent.
 */
namespace DorisRuleEngine.MainSteps
{
    public enum MCCompare
    {
        OneOf,
        All,
        Equivalent
    }
}
