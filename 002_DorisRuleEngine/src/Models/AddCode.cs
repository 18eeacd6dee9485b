/*
 * Builds a dictionary from a JSON array of entries, mapping each trimmed name to the concept
 * looked up for its trimmed value. An entry with a rule expression is first evaluated against a
 * fresh death certificate and the ontology's year. A failed lookup still gets a null entry and is
 * logged to a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Expressions;
using DorisRuleEngine.Engine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using OCT;
using OCT.Base;
using Condition = DorisRuleEngine.DeathCertificate.Doris.Condition;

namespace DorisRuleEngine.Models
{
    [Serializable]
    public class AddCode
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("ruleExpression")]
        public string RuleExpression { get; set; }
        [JsonProperty("SMOL")]
        public string SMOL {  get; set; }
        public static Dictionary<string, IConcept> FromJson(string json, EngineSupport engineSupport)
        {
            var s = new System.Text.StringBuilder();
            var missingValues = new List<string>();
            var addCodes = JsonConvert.DeserializeObject<AddCode[]>(json, DorisRuleEngine.Utils.Converter.SettingsGlobal);
            var m = new Dictionary<string, OCT.Base.IConcept>();

            foreach (var x in addCodes)
            {
                // A null or empty expression keeps the entry. Otherwise a false evaluation skips
                // it entirely, so it neither appears in the result nor is logged.
                if (x.RuleExpression is not null && x.RuleExpression != "")
                {
                    DorisRuleEngine.Utils.DorisExpressionEvaluator evaluator = new DorisRuleEngine.Utils.DorisExpressionEvaluator(new DeathCertificateDoris(), x.RuleExpression, engineSupport.Classification.Ontology.Date.Year);
                    if (!evaluator.Evaluate())
                        continue;
                }
                // Names are trimmed before use, so two entries that differ only in surrounding
                // spaces share one key and the later one wins.
                m[x.Name.Trim()] = engineSupport.Classification.GetConcept(engineSupport, x.Value.Trim(), missingValues);
                if (m[x.Name.Trim()] == null)
                {
                    s.Append($"Concepts not found for code to file: (Name: {x.Name}, id: {x.Value})" + "\n");
                    File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), s.ToString());
                    s.Clear();
                }

            }
            return m;
        }
        public AddCode()
        {
            
        }
    }
}
