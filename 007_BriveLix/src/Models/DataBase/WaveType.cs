/*
 * Three wave kinds, valued 0, 1 and 2 by declaration order.
 */
using SQLite;
using BriveLix.Models.Enums;

namespace BriveLix.Models.DataBase
{
    public enum WaveType
    {
        CBP,
        CalCBP,
        ABI,
    }
}
