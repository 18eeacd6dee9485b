/*
 * A rule set read from a JSON array: its name, step, evaluation type, behaviour flags,
 * descriptions written before and after, and its rules. FromJson and ToJson convert whole arrays
 * of sets using Converter.SettingsRS. Validate hands the set to RuleSetValidation, which throws at
 * the first invalid rule.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;

using JiebaNet.Segmenter.Common;

using Newtonsoft.Json;

namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Class that defines a rule that lives in a rule set in JSON
    /// </summary>
    public class StepInstructions
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("step")]
        public String Step { get; set; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public MultiStepRuleDescription? Description { get; set; }

        [JsonProperty("descriptionPost", NullValueHandling = NullValueHandling.Ignore)]
        public MultiStepRuleDescription? DescriptionPost { get; set; }

        [JsonProperty("type")]
        public RuleSetEvSeq SeqType { get; set; }

        [JsonProperty("breakAfterSatisfied")]
        public bool Break { get; set; }

        [JsonProperty("cleanPotentialFieldsOnRuleSet", NullValueHandling = NullValueHandling.Ignore)]
        public bool CleanPotential { get; set; }

        [JsonProperty("setPotUCODLastElementIfNoneBefore", NullValueHandling = NullValueHandling.Ignore)]
        public bool SetPotUCODLastElementIfNoneBefore { get; set; }

        [JsonProperty("setUCODLongestSequenceFromPotUCOD", NullValueHandling = NullValueHandling.Ignore)]
        public bool SetUCODLongestSequenceFromPotUCOD { get; set; }

        [JsonProperty("saveSequence")]
        public bool SaveSequence { get; set; }

        [JsonProperty("specialInstruction", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? SpecialInstruction { get; set; }

        /// <summary>
        /// Must be non-null before validation, because RuleSetValidation iterates this array
        /// directly.
        /// </summary>
        [JsonProperty("rules")]
        public StepRule[] Rules { get; set; }

        /// <summary>
        /// Expects a top-level JSON array of rule sets, not a single object.
        /// </summary>
        public static StepInstructions[] FromJson(string json) => JsonConvert.DeserializeObject<StepInstructions[]>(json, Converter.SettingsRS);

        public static string ToJson(StepInstructions[] ruleset) => JsonConvert.SerializeObject(ruleset, Converter.SettingsRS);

        public bool IsValid => true;

        /// <summary>
        /// Uses the throwing path: a bad rule raises a ValidationException instead of returning
        /// false.
        /// </summary>
        public void Validate() 
        {
            RuleSetValidation ruleSetValidation = new RuleSetValidation(this);
            ruleSetValidation.Validate();
        }
    }
}
