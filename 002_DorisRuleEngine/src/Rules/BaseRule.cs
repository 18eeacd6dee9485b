/*
 * Declares the enumerations that classify rules: the kind of rule, the extra positional or causal
 * condition a rule may require, and the operator for a duration check. DurationCheckEnum carries
 * two names for most of its operators, so both spellings map to one value.
 */
namespace DorisRuleEngine.Rules;

/// <summary>
/// Values run from 0 in declaration order, so RejectedSequences is 0 and Stem is 36. The trailing
/// comma is allowed and adds no member.
/// </summary>
public enum RuleTypeEnum
{
    RejectedSequences,
    ObviousCause,
    ObviousCauseMaybe,
    LinkagesWithMentionOf, 
    LinkagesWhenReportedAsTheCauseOf,
    IllDefinedConditions,
    ConditionsUnlikelyToCauseDeath,
    ReactionToTreatmentCausedByTreatment,
    NotToBeUsedForTheUnderlyingCauseOfDeath,
    NotToBeUsedForTheUnderlyingCauseOfDeathIfSpecificConditionsApply,
    Specificity,
    LinkagesWithMentionOfM2,
    LinkagesWhenReportedAsTheCauseOfM2,
    LinkagesWhenReportedAsTheOriginatedAntecedentCauseOf,
    Sequelae,
    InjuryOrPoisoningAreReportedWithoutAnExternalCause,
    MaternalConditionsAffectingTheFetusOrNewborn,
    NotToBeUsedForTheUnderlyingCauseOfDeathInjury,
    MultipleCauseCoding,
    BackendRule,
    M4Instructions,
    M4TUCInstructions,
    CodEdit,
    InitialCheck,
    PostModificationBin,
    PostModificationUn,
    PostModificationDic,
    PostModificationDicV2,
    LinearizationBin,
    LinearizationUn,
    LinearizationDic,
    UnAlways,
    HUnrelatedRuleBin,
    LMucWithIssueBin,
    UncertainRelations,
    Child_Of,
    Stem,
}

public enum AdditionalConditionTypeEnum
{
    /// <summary>
    /// NotSet is 0 and so is the default for an unassigned field. None, in the position-test group,
    /// is a separate value, 15.
    /// </summary>
    NotSet,
    DueTo,
    CausedBy,
    WithMentionOf,
    NotDueTo,
    NotCausedBy,
    WithoutMentionOf,
    OnTheSameLine,
    NotOnTheSameLine,
    OnTheSameLineNearEachOther,
    NotOnTheSameLineNearEachOther,
    DueToAsSequence,
    CausedByAsSequence,
    NotDueToAsSequence,
    NotCausedByAsSequence,
    // The position tests evaluated by Rule.AdditionalConditionRulePass.
    None,
    InSameCertificate,
    InSameCertificateMultiline,
    InSameCertificateCurrentLine,
    InSameCertificateCurrentLineMultiline,
    InSameCertificateNextLine,
    InSameCertificateNextLineMultiline,
    InSameCertificateNextLine_Not,
    InSameCertificateNextLineMultiline_Not,
    InSameCertificateFirstLinesOr,
    InSameCertificateFirstLinesOr_Not,
    InSameCertificateCurrentLineOr,
    InSameCertificateCurrentLineOr_Not,
    BeforeInSameCertificateCurrentLine,
    BeforeInSameCertificateCurrentLine_Not
}
/// <summary>
/// Each value from NotSet (0) to OnlyIf (18) is distinct. The short names below are assigned
/// existing values and add none; for example, Less equals LessThan, which is 1.
/// </summary>
public enum DurationCheckEnum
{
    NotSet,
    LessThan,
    GreaterThan,
    EqualTo,
    InBetween,
    NotInBetween,
    LessThanOrMissing,
    GreaterThanOrMissing,
    EqualToOrMissing,
    InBetweenOrMissing,
    NotInBetweenOrMissing,
    LessThanOrEqualTo,
    GreaterThanOrEqualTo,
    LessThanOrEqualToOrMissing,
    GreaterThanOrEqualToOrMissing,
    IsMissing,
    InBetweenOrEqual,
    NotInBetweenOrEqual,
    OnlyIf,
    // Rule.RuleDurationPass names the operators read from the rule files in short form ("OrNull"
    // for "OrMissing"); these are the same values under those names.
    Less = LessThan,
    LessEqual = LessThanOrEqualTo,
    LessOrNull = LessThanOrMissing,
    LessEqualOrNull = LessThanOrEqualToOrMissing,
    Greater = GreaterThan,
    GreaterEqual = GreaterThanOrEqualTo,
    GreaterOrNull = GreaterThanOrMissing,
    GreaterEqualOrNull = GreaterThanOrEqualToOrMissing,
    Equal = EqualTo,
    EqualOrNull = EqualToOrMissing,
    Between = InBetween,
    BetweenOrNull = InBetweenOrMissing,
    Out = NotInBetween,
    OutOrNull = NotInBetweenOrMissing,
    /// <summary>
    /// IfNot names IsMissing, which is 15. Because an alias and its full name share a value,
    /// Enum.Parse on either gives the same result, and a switch may not list both as cases.
    /// ToString on such a value may return either name.
    /// </summary>
    IfNot = IsMissing
}
