namespace DorisLocalDb
{
    /// <summary>
    /// Where the dataset of the desktop stands: none open, a .dorisdb being opened, a file being
    /// imported into a new dataset, or a dataset open.
    /// </summary>
    public enum OpeningStatusEnum
    {
        notOpened,
        beingOpened,
        beingImported,
        doneOpening
    }
}
