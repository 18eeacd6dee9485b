namespace DorisLocalDb
{
    /// <summary>
    /// How far the open dataset has been processed. Preprocessed: codes found from the texts, or
    /// results made stale by an edit; partiallyProcessed: some certificates still lack results.
    /// </summary>
    public enum ProcessingStatusEnum
    {
        notProcessed,
        Preprocessed,
        beingProcessed,
        partiallyProcessed,
        Processed
    }
}
