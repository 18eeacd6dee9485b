/*
 * Describes one rule action as read from JSON: its operation, a selection order, an optional
 * value, a rule id and match labels. ToString turns the action and the conditions it applies to
 * into a readable line of report text. GetPriority maps each operation to a fixed integer rank.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using OCT.Base;

namespace DorisRuleEngine.MainSteps
{
    public class Action
    {
        [JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
        public string? Label { get; set; }

        [JsonProperty("operation")]
        public ActionOperation Operation { get; set; }

        [JsonProperty("select")]
        public SelectOrder Select { get; set; }

        [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
        public string? Value { get; set; }

        [JsonProperty("ruleId", NullValueHandling = NullValueHandling.Ignore)]
        public string? RuleId { get; set; }

        [JsonProperty("matchLabel")]
        public string? MatchLabel { get; set; }

        [JsonProperty("matchLabelAdditional")]
        public string? MatchLabelAdditional { get; set; }

        /// <summary>
        /// Return a description of the action depending on the operation and the status of the rule certificate
        /// </summary>
        public string ToString(List<Condition> conditions, IConcept addCode, Classification cls)
        {
            // Operations with no text (warnings, errors, resets) return an empty string, and so
            // does any operation not listed here, through the final return.
            switch (Operation)
            {
                case ActionOperation.AddCode:
                    // A null addCode gives only the prefix, with no code appended.
                    return "Add new code to certificate: " + (addCode == null ? "" : addCode.ConceptID);
                case ActionOperation.Select:
                    // Only the exact Value "UCOD" gives the "tentative" wording; any other value,
                    // including null, gives "potential". Each condition is shown through
                    // GetReadableId with cls.
                    if (Value == "UCOD")
                        return "Select tentative underlying cause: " + String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)));
                    else
                        return "Select potential underlying cause: " + String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)));
                case ActionOperation.SetWarning:
                    return "";
                case ActionOperation.SetError:
                    return "";
                case ActionOperation.IgnoreAllActive:
                    return "Delete codes from certificate: " + String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)));
                case ActionOperation.IgnoreActive:
                    // First uses conditions[0] and Last uses the final element, and an empty list
                    // leaves only the prefix. For example, with conditions [A, B, C], Last names
                    // C. Any other order lists every condition, through GetFullCode rather than
                    // the readable id.
                    if (Select == SelectOrder.First)
                        return "Delete code from certificate: " + (conditions.Count > 0 ? conditions[0].Concept.GetReadableId(cls) : "");
                    else if (Select == SelectOrder.Last)
                        return "Delete code from certificate: " + (conditions.Count > 0 ? conditions[conditions.Count - 1].Concept.GetReadableId(cls) : "");
                    else
                        return "Delete codes from certificate: " + String.Join(", ", conditions.Select(x => x.GetFullCode()));
                case ActionOperation.ReturnToStep:
                    // A null Value adds nothing to the text, because C# string concatenation
                    // treats null as empty.
                    return "Recompute from: " + Value; 
                case ActionOperation.ResetUCOD:
                    return "";
                case ActionOperation.ResetPotUCOD:
                    return "";
            }

            return "";
        }

        /// <summary>
        /// Return a priority
        /// </summary>
        public int GetPriority()
        {
            // AddCode and ReturnToStep rank 1, both resets rank 3, and the remaining listed
            // operations rank 0. An operation not listed also gets 3.
            switch (Operation)
            {
                case ActionOperation.AddCode:
                    return 1;
                case ActionOperation.Select:
                    return 0;
                case ActionOperation.SetWarning:
                    return 0;
                case ActionOperation.SetError:
                    return 0;
                case ActionOperation.IgnoreAllActive:
                    return 0;
                case ActionOperation.IgnoreActive:
                    return 0;
                case ActionOperation.ReturnToStep:
                    return 1;
                case ActionOperation.ResetUCOD:
                    return 3;
                case ActionOperation.ResetPotUCOD:
                    return 3;
            }

            return 3;
        }
    }
}
