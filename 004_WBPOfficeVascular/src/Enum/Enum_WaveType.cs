namespace WBP_Office_Vascular.Enum
{
    /// <summary>Waveform kind at [5] of a dataRead reply; values chosen (the code fixes none).</summary>
    public enum Enum_WaveType : byte
    {
        /// <summary>One channel of central pressure samples.</summary>
        SingleCBP = 1,
        /// <summary>Two interleaved channels (arm, leg) in tenths.</summary>
        ABI = 2,
    }
}
