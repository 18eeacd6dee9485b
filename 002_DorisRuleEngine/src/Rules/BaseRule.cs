namespace DorisRuleEngine.Rules;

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
}

/// <summary>
/// These are the links one condition can require with another, and each positive link is paired
/// with its negation.
/// </summary>
public enum AdditionalConditionTypeEnum
{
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
    NotOnTheSameLineNearEachOther
}
/// <summary>
/// The "OrMissing" variants also pass when no duration was reported, while the plain forms do not.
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
    GreaterThanOrEqualToOrMissing
}
