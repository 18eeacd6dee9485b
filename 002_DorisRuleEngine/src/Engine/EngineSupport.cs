/*
 * Bundles the classification, rule set, sets, rules, add codes, age-related data and path mappings
 * passed to the constructor, together with a language and a language resource. GetText turns
 * resource names into text for that language by adding a "DORIS_" prefix and trimming underscores
 * from what comes back.
 */
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Models;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using Expressions;
using OCT.Base;

namespace DorisRuleEngine.Engine
{
    public class EngineSupport
    {
        public ClassificationHandler Classification { get; }
        public StepInstructions[] RuleSet { get; set; }
        public Dictionary<string, Set> Sets { get; set; }
        /// <summary>
        /// Filled independently of Sets, so the constructor does not check that the two
        /// dictionaries agree.
        /// </summary>
        public Dictionary<int, Set> SetsId { get; set; }
        public Dictionary<RuleTypeEnum, List<Rule>> Rules { get; set; }
        public Dictionary<string, OCT.Base.IConcept> AddCodes { get; set; }
        public Dictionary<OCT.Base.IConcept, AgeRelated> AgeRelated { get; set; }
        public Dictionary<string, string> PathMappings { get; set; }
        public Language Language { get; set; }
        public ILanguageResource LanguageResource { get; set; }

        /// <summary>
        /// Added in front of every name before it is looked up in LanguageResource.
        /// </summary>
        private readonly string languageResourcesStarting = "DORIS_";

        public EngineSupport(ClassificationHandler classification, StepInstructions[] ruleSet, Dictionary<string, Set> sets, Dictionary<int, Set> setsId, Dictionary<RuleTypeEnum, List<Rule>> rules, Dictionary<string, IConcept> addCodes, Dictionary<IConcept, AgeRelated> ageRelated, Dictionary<string, string> pathMappings, Language lang, ILanguageResource languageResource)
        {
            Classification = classification;
            SetsId = setsId;
            Rules = rules;
            AddCodes = addCodes;
            AgeRelated = ageRelated;
            PathMappings = pathMappings;
            RuleSet = ruleSet;
            Sets = sets;
            Language = lang;
            LanguageResource = languageResource;
        }

        /// <summary>
        /// An empty name returns "" without any lookup. A name containing "\n" is split into lines,
        /// blank lines are dropped, and each line is looked up separately with "\n" after each
        /// result; "A\n\nB" gives text(DORIS_A) + "\n" + text(DORIS_B) + "\n".
        /// </summary>
        public string GetText(string resourceName)
        {
            if (resourceName == "")
                return "";
            if (resourceName.Contains("\n"))
            {
                var keywords = resourceName.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                string ret = "";
                foreach (var keyword in keywords)
                {
                    ret += RemoveUnderscores(LanguageResource.GetText(languageResourcesStarting + keyword, Language)) + "\n";
                }
                return ret;
            }
            return RemoveUnderscores(LanguageResource.GetText(languageResourcesStarting + resourceName, Language));
        }

        /// <summary>
        /// Null or empty input comes back unchanged.
        /// </summary>
        private static string RemoveUnderscores(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            if (input.StartsWith("_"))
                input = input.Substring(1);

            if (input.EndsWith("_"))
                input = input.Substring(0, input.Length - 1);

            // Runs after the underscore trimming, so "_DORIS_X_" becomes "DORIS_X" and then "X".
            if (input.StartsWith("DORIS_"))
                input = input.Substring("DORIS_".Length);

            return input;
        }
    }
}
