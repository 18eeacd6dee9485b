
/*
 * Enumerates the operation kinds: none, substitution, add and remove.
 */
namespace DorisRuleEngine.DeathCertificate.Doris
{
    public enum OperationType
    {
        None,
        Substitution,
        Add,
        Remove
    }
}
