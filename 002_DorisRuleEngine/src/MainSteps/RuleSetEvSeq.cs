namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Shape of the code sequence a rule set evaluates.
    /// </summary>
    public enum RuleSetEvSeq
    {
        // sequence of single codes starting with the UCOD
        SingleSeq,
        // sequence of pairs of codes (one main code and one post-coordinatedor attribute code)
        SingleSeqOfPairs,
        // sequence of multiple codes - not pairs needed
        MultipleSeq,
        // sequence of pairs of multiple code bunchs - ordered L->R by pair of code _ Revision: not used
        MultipleSeqOfPairs

    }
}
