namespace DorisRuleEngine.MainSteps;

/// <summary>
/// These are the single-cause tests a rule step can apply, covering position on the certificate,
/// UCOD status, duration, age and subcode.
/// </summary>
public enum CauseUnaryOperation
{
    AllOfP1, AllOfP2, AllOfP1P2, IsFirstField, IsLastField, 
    IsFirstConditionInTheField, IsLastConditionInTheField, 
    OneOfP1, IsPotentialUCOD, IsNotPotentialUCOD, 
    IsUCOD, IsNotUCOD, OneOfP2, OneOfP1P2, FirstColumn, NotFirstColumn,
    SameUCInOneOfTheSteps, NotSameUCInOneOfTheSteps, IsResidual, 
    IsOtherSpecified, IsUnspecified, HasDurationSet, WithinDuration, 
    AfterDuration, AgeInRange, AgeOutOfRange, HasSubCode
}
