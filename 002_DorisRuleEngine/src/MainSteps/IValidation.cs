/*
 * Declares a validation contract: a Validate method plus read-only IsValid and Message.
 */
namespace DorisRuleEngine.MainSteps
{
    public interface IValidation
    {
        bool IsValid { get; }

        void Validate();

        string Message { get; }
    }
}
