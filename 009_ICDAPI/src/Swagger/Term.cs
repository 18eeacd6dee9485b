/*
 * A language-tagged label with optional foundation and linearization references and a deprecated
 * flag.
 */
namespace ICDAPI.Swagger;

public class Term
{
    public LanguageSpecificText label { get; set; } = default!;
    public string? foundationReference { get; set; } = default!;
    public string? linearizationReference { get; set; } = default!;
    public bool deprecated { get; set; } = default!;
}
