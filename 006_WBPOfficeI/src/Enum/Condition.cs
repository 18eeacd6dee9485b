namespace WBP_Office_I.Enum
{
    /// <summary>
    /// Condition stored with a measurement; EmptyBattery carries the device's low-battery code
    /// (Error.LowBattery, ASCII 'B').
    /// </summary>
    public enum Condition
    {
        EmptyBattery = 0x42
    }
}
