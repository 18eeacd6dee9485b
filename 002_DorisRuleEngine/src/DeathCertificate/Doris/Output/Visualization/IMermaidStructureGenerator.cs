/*
 * Declares a generator that builds a Mermaid structure string from markdown reports with a string
 * function, and a factory that selects a generator by type name.
 */
using System.Dynamic;
using System.Security.Policy;

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public interface IMermaidStructureGenerator
    {
        public string GenerateStructure(List<MarkdownReport> markdownReports, Func<string, string> func, bool initLang);
    }

    public interface IMermaidStructureGeneratorFactory
    {
        IMermaidStructureGenerator CreateGenerator(string type);
    }
}
