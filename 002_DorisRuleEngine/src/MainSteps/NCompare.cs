/*
 * Lists the comparison operators Less, Greater, Equal, LessEq and GreaterEq.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using static System.Collections.Specialized.BitVector32;

namespace DorisRuleEngine.MainSteps
{
    public enum NCompare
    {
        Less,
        Greater,
        Equal,
        LessEq,
        GreaterEq
    }
}
