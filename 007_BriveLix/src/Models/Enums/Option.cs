/*
 * Bit flags that combine, so CBP | ABI equals 2 + 8 = 10.
 */
using System;

namespace BriveLix.Models.Enums
{
    [Flags]
    public enum Option
    {
        None    = 0,
        AFIB    = 1,
        CBP     = 2,
        PWV     = 4,
        ABI     = 8
    }
}
