namespace ZENRANIX_I.Decode
{
    /// <summary>
    /// Arrhythmia mark of a record: none, atrial fibrillation or PAD.
    /// </summary>
    public enum ArrhythmiaEnum
    {
        noArr,
        AFIB,
        PAD
    }
}
