using DorisRuleEngine.Rules;

namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Action a rule takes when its condition is met.
    /// </summary>
    public enum ActionOperation
    {
        Select,
        SubstituteCode,
        SubstituteCodePostcoordinateOld,
        AddSubstituteCodeAsPostcoordinate,
        AddCode,
        AddPostcoordination,
        SetFlag,
        SetWarning,
        SetError,
        IgnoreAllActive, // the code is ignored in the rest of the applied rules - at the end, it is deleted from the Active list (MIF and MIO failed)
        IgnoreActive,    // the code is ignored in the rest of the applied rules - at the end, it is deleted from the Active list (RP failed)
        GoToStep,
        ReturnToStep,
        RepeatSteps,
        DeleteSteps,
        DeleteAllSteps,
        /// <summary>
        /// Clears the previous code, original code and previous rule so a reactivated code is
        /// evaluated afresh.
        /// </summary>
        ResetUCOD, // it is used when the code is reactivated by any ruleset, to clear the previous code, the original code and the previous rule applied
        ResetPotUCOD, // resets the potential underlying cause of death
        /// <summary>
        /// Stores the sequence so a later ReturnToStep or SwithSequenceWithSaved can use it.
        /// </summary>
        SaveSequence, // To save a ReturnToStep
        RecodeToMaternal,
        RecodeToPerinatal,
        SelectExternalCause,
        CheckMannerOfDeath,
        PostCoordinateMainInjury,
        CodeToSequelae,
        CodeInjuryWithExternalCause,
        SwapInjuryWithExternalCause
    }

    /// <summary>
    /// Certificate-wide conditions checked instead of a relation between two codes.
    /// </summary>
    public enum GlobalOperation
    {
        SingleCodeInTheCertificate,
        SingleUsedLineInPart1,
        NoCodeInPart1,
        OneOfTheStepsWasApplied,
        AllStepsWasApplied,
        AllStepsWasNotApplied
    }

    /// <summary>
    /// Relation tested between two codes, covering causal links, line position on the certificate,
    /// identity and duration.
    /// </summary>
    public enum CauseBinaryOperation
    {
        Dueto,
        ReportedAsTheCauseOf,
        MoreGeneral,
        SupersetOf,
        IsObviouslyCausedBy,
        AsAnObviousCauseOf,
        /// <summary>
        /// Position variants differ in whether Part 1 only or Parts 1 and 2 count, and whether the
        /// same line is allowed.
        /// </summary>
        BeforeDiffLinesP1,
        BeforeSameOrDiffLinesP1P2,
        BeforeSameLine,
        BeforeDiffLinesOrSameLineP1P2,
        CausingCondition,
        Manifestation,
        SameID,
        DifferentFrom,
        DurationIsShorterOrEqual,
        DurationIsShorter,
        DurationIsEqual
    }
}
