using System;

namespace ZENRANIX_I.Enum
{
    /// <summary>
    /// Stores the device can clear. ClearData reads the value as a bit array: bit 0 casual,
    /// bit 1 diagnostic, bit 2 ambulatory (ABP), bit 3 memo.
    /// </summary>
    [Flags]
    public enum DataPartition
    {
        None = 0,
        Casual = 1,
        Diagnostic = 2,
        ABP = 4,
        Memo = 8,
        All = Casual | Diagnostic | ABP | Memo,
    }
}
