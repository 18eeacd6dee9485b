/*
 * Maps a generator name to a new generator instance: RuleFlow and RuleProgression each get a fresh
 * object on every call. Any other name, compared case-sensitively, throws an ArgumentException.
 */
using System;
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public class MermaidStructureGeneratorFactory : IMermaidStructureGeneratorFactory
    {
        public IMermaidStructureGenerator CreateGenerator(string type)
        {
            switch (type)
            {
                case "RuleFlow":
                    return new RuleFlowGenerator();
                case "RuleProgression":
                    return new RuleProgressionGenerator();
                default:
                    throw new ArgumentException($"Unknown generator type: {type}");
            }
        }
    }
}
