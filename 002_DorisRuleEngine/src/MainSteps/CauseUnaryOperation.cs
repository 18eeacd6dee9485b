/*
 * Lists the named unary tests on causes used by the rule engine, grouped by the code that
 * evaluates them; the two inline comments mark the second and third groups.
 */
namespace DorisRuleEngine.MainSteps;

public enum CauseUnaryOperation
{
    /// <summary>
    /// No member has an explicit value, so each one's number is its position from zero, and
    /// inserting or reordering members renumbers all that follow. Look-alike names in different
    /// groups, such as AllOfP1 and AllP1, are separate values.
    /// </summary>
    AllOfP1, AllOfP2, AllOfP1P2, IsFirstField, IsLastField, 
    IsFirstConditionInTheField, IsLastConditionInTheField, 
    OneOfP1, IsPotentialUCOD, IsNotPotentialUCOD, 
    IsUCOD, IsNotUCOD, OneOfP2, OneOfP1P2, FirstColumn, NotFirstColumn,
    SameUCInOneOfTheSteps, NotSameUCInOneOfTheSteps, IsResidual, 
    IsOtherSpecified, IsUnspecified, HasDurationSet, WithinDuration, 
    AfterDuration, AgeInRange, AgeOutOfRange, HasSubCode,
    // Tests evaluated by the step reasoner (Engine/DCReasoner.cs).
    True, APartOfATimeLine, APartOfTheCertificate, BeginSequence, EndSequence, BeginLine, EndLine,
    UnderlyingCause, NotUnderlyingCause, PotentialUnderlyingCause, NotPotentialUnderlyingCause,
    IsPostProc, IsNotPostProc, IsFirstCondition, IsNotFirstCondition,
    IsResidualC, IsResidualOtherC, IsResidualUnspecifiedC,
    HasDuration, DurationIsShorterOrEqual, DurationIsLonger, AgeIsInRange, AgeIsNotInRange,
    HasSubstituteCode, AWithoutB, BOnly, AXorB,
    // Checks of the CodEdit rules (Engine/CodEditRulesChecker.cs, SelvaTra/Utils/CsvConverter.cs).
    None, NonMissing, All, AllP1, AllP2, AllP1P2, InP1, InP2, InP1P2,
    FirstFieldInPartI, LastFieldInPartI, FirstConditionInTheField, LastConditionInTheField,
    InLineA, InLineB, InLineC, InLineD,
    FirstCondition, OtherThanTheFirstCondition, LastCondition, OtherThanTheLastCondition,
    ResidualCondition, ResidualOther, Unspecified,
    Causal, NotCausal, ExternalCause, NotExternalCause,
    NoUnderlyingCauseOfDeath, HaveUnderlyingCauseOfDeath
}
