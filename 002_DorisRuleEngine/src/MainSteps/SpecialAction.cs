namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Extra action run outside the normal rule actions.
    /// </summary>
    public enum SpecialAction
    {
        // To switch the direction of the sequence according to the precedent ruleset
        SwithSequenceWithSaved,
        // To keep the current sequence for a later ruleset
        SaveSequence
    }
}
