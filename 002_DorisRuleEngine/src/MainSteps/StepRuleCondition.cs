/*
 * Common base type for the unary and binary rule conditions that a StepRule lists.
 */
namespace DorisRuleEngine.MainSteps;

[Serializable]
public abstract class StepRuleCondition
{
}
