namespace WBP_Office.Enum
{
    /// <summary>
    /// Condition byte of a record; the codes are those of the O3 records (Message.ReCodeCondition).
    /// 0 is a plain measurement.
    /// </summary>
    public enum Condition : byte
    {
        /// <summary>
        /// 血壓與CBP量測
        /// </summary>
        BPAndCBP = 1,
        /// <summary>
        /// 電池電量耗盡
        /// </summary>
        EmptyBattery = 2,
    }
}
