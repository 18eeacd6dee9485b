/*
 * Delegates structure generation by asking the factory for a generator of the given type on each
 * call, so unknown types throw from the factory. When no text transform is supplied, it
 * substitutes an identity function.
 */
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public class MermaidStructureHandler
    {
        private readonly IMermaidStructureGeneratorFactory _factory;

        public MermaidStructureHandler(IMermaidStructureGeneratorFactory factory)
        {
            _factory = factory;
        }

        public string GenerateStructure(string type, List<MarkdownReport> input, Func<string, string>? func, bool initLang = false)
        {
            var generator = _factory.CreateGenerator(type);
            return generator.GenerateStructure(input, func ?? (text => text), initLang);
        }
    }
}
