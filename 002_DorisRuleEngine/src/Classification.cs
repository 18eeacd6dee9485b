/*
 * Lists the three classifications the rule engine handles: ICD10, ICD11 and SMoL.
 */
using System.Reflection.Emit;
using DorisRuleEngine.Rules;
using DorisConfig;

namespace DorisRuleEngine
{
    public enum Classification
    {
        ICD10,
        ICD11,
        SMoL
    }

}
