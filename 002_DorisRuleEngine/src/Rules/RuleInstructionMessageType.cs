/*
 * Lists the three rule message types: Report, Flag and Reject.
 */
using DorisRuleEngine.MainSteps;

namespace DorisRuleEngine.Rules
{
    public enum RuleInstructionMessageType
    {
        Report,
        Flag,
        Reject
    }
}
