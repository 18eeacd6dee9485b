/*
 * Enumerates three edit kinds: delete, insert, or keep text equal.
 */
namespace DiffMatchPatch
{
    public enum Operation
    {
        /// <summary>
        /// Declared first, so DELETE is value zero and the enum's default.
        /// </summary>
        DELETE,
        INSERT,
        EQUAL
    }
}
