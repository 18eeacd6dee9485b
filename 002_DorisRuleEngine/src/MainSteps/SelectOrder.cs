/*
 * Lists the selection orders All, Last, First and Priority.
 */
namespace DorisRuleEngine.MainSteps
{
    public enum SelectOrder
    {
        All,
        Last,
        First,
        Priority
    }
}
