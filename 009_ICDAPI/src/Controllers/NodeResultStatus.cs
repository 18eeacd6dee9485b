/*
 * Outcome codes for a node result; OK comes first, so it is the enum's default value.
 */
namespace ICDAPI.Controllers
{
    internal enum NodeResultStatus
    {
        OK,
        LanguageVersionNotAvailable,
        UnexpectedCode,
        UnsupportedType
    }
}
