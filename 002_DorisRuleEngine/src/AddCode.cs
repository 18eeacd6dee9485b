/*
 * Turns a JSON array of name/value entries into a map from each trimmed name to the classification
 * concept found for its trimmed value. It throws as soon as any value has no concept.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DorisRuleEngine;
using OCT.Base;

namespace DorisRuleEngine
{
    [Serializable]
    public class AddCode
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("SMOL")]
        public string SMOL { get; set; }

        public static Dictionary<string, IConcept> FromJson(string json, ClassificationHandler classification)
        {
            var codes = new List<string>();
            var acodes = new Dictionary<string, IConcept>();
            var parsedcodes = JsonConvert.DeserializeObject<AddCode[]>(json,  Converter.SettingsGlobal);
            foreach (var code in parsedcodes)
            {
                // A repeated name overwrites the earlier entry, so the last one in the array wins.
                acodes[code.Name.Trim()] = classification.GetConcept(code.Value.Trim(), codes);
                if (acodes[code.Name.Trim()] == null)
                {
                    throw new NullContributableIdException("Concept not found for some add codes uri: " + code.Name.Trim().Trim());
                }
            }
            return acodes;
        }
    }
}
