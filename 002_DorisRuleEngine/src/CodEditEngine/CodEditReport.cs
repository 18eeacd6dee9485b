/*
 * Holds one CodEdit result (a report message, the conditions it concerns, a recommended condition,
 * other choices and a reference guide) and converts it to and from a single semicolon-separated
 * line. Serialize writes five fields in a fixed order, and Deserialize reads them back by position
 * in that same order, so the two methods must change together. Conditions are written as
 * postcoordination code strings but read back only as text. A deserialized report therefore has
 * TextualCondition and TextualConditionRecommendation set, while Conditions and
 * ConditionRecommendation stay null.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output.Visualization;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Utils;
using OCT.Base;
using OCT.NewIndex;
using static DorisRuleEngine.Rules.Rule;

namespace DorisRuleEngine.CodEditEngine
{
    public class CodEditReport
    {
        /// <summary>
        /// Separates the five top-level fields of a serialized report and is passed to every
        /// field's serialization call.
        /// </summary>
        public const char Sep = ';';
        /// <summary>
        /// Separates entries inside the OtherChoices field, so each choice is serialized against
        /// both this character and Sep.
        /// </summary>
        public const char OtherChoicesSep = '|';
        public const char OtherMessagesSep = '|';
        /// <summary>
        /// When an entry has a PostcoordinationCode, that code takes precedence over
        /// TextualCondition in Serialize.
        /// </summary>
        public List<Condition>? Conditions { get; set; }
        /// <summary>
        /// This is the only condition form that Deserialize fills in.
        /// </summary>
        public string? TextualCondition { get; set; }
        public Condition? ConditionRecommendation { get; set; }
        public string? TextualConditionRecommendation { get; set; }
        public MessageStructure ReportMessage { get; set; } = new MessageStructure();
        public List<string> OtherChoices { get; set; } = new List<string>();
        public string RefGuide { get; set; } = "";

        /// <summary>
        /// Null arguments fall back to an empty list, a new MessageStructure and an empty string,
        /// so OtherChoices, ReportMessage and RefGuide are non-null after construction; both
        /// textual fields start null.
        /// </summary>
        public CodEditReport(List<Condition>? conditions = null, Condition? conditionRecommendation = null, List<string>? otherChoices = null, MessageStructure? reportMessage = null, string? refGuide = "")
        {
            this.Conditions = conditions;
            this.ConditionRecommendation = conditionRecommendation;
            this.OtherChoices = otherChoices ?? new List<string>();
            this.ReportMessage = reportMessage ?? new MessageStructure();
            this.RefGuide = refGuide ?? "";
        }
        public string Serialize()
        {
            // Collects code strings only from non-null conditions that have a PostcoordinationCode
            // and silently skips the rest.
            List<string> allConditions = new List<string>();
            if (Conditions != null)
            {
                foreach (Condition c in Conditions)
                {
                    if (c != null && c.PostcoordinationCode != null)
                    {
                        allConditions.Add(c.PostcoordinationCode.GetTheCodeString(false));
                    }
                }
            }
            // The fields are written in this order: message, condition, recommendation, other
            // choices, reference guide. The condition field joins the codes with a comma and a
            // space, falling back to TextualCondition and then to an empty string. The
            // recommendation field prefers its code over its text. Example: two coded conditions X
            // and Y, no recommendation and choices p and q produce the shape message;X,
            // Y;;p|q;guide, with each piece as SerializeString renders it.
            return this.ReportMessage.Serialize(new List<char> { Sep, OtherChoicesSep, ',' }) + Sep.ToString() +
                Utils.Utils.SerializeString((allConditions != null && allConditions.Count > 0 ? string.Join(", ", allConditions): this.TextualCondition) ?? "", new List<char> { CodEditReport.Sep }) + Sep.ToString() +
                Utils.Utils.SerializeString(this.ConditionRecommendation != null && this.ConditionRecommendation.PostcoordinationCode != null ? this.ConditionRecommendation.PostcoordinationCode.GetTheCodeString(false) : this.TextualConditionRecommendation != null ? this.TextualConditionRecommendation : "", new List<char> { CodEditReport.Sep }) + Sep.ToString() +
                String.Join(OtherChoicesSep.ToString(), this.OtherChoices.Select(oc => Utils.Utils.SerializeString(oc, new List<char> { CodEditReport.Sep, OtherChoicesSep }))) + Sep.ToString() +
                Utils.Utils.SerializeString(this.RefGuide ?? "", new List<char> { CodEditReport.Sep });
        }
        public static CodEditReport Deserialize(string report)
        {
            // The order of these names must match the field order written by Serialize.
            List<string> fieldNames = new List<string> { "ReportMessage", "Condition", "ConditionRecommendation", "OtherChoices", "RefGuide" };

            CodEditReport theReport = new CodEditReport();

            // Uses the CSV-style splitter on Sep, then assigns fields by position.
            List<string> theSplit = Utils.Utils.SplitCsvLine(report, CodEditReport.Sep);
            for (int i = 0; i < fieldNames.Count; ++i)
            {
                // Missing trailing fields become empty strings, so shorter lines still
                // deserialize.
                string value = theSplit.Count > i ? theSplit[i].Trim() : string.Empty;
                switch (fieldNames[i])
                {
                    case "ReportMessage":
                        theReport.ReportMessage = MessageStructure.Deserialize(value);
                        break;
                    case "Condition":
                        theReport.TextualCondition = Utils.Utils.DeserializeString(value);
                        break;
                    case "ConditionRecommendation":
                        theReport.TextualConditionRecommendation = Utils.Utils.DeserializeString(value);
                        break;
                    case "OtherChoices":
                        // Splits the raw field on the choices separator before unescaping each
                        // piece, mirroring how Serialize joined them.
                        theReport.OtherChoices = value.Split(OtherChoicesSep, options: StringSplitOptions.None).Select(Utils.Utils.DeserializeString).ToList();
                        break;
                    case "RefGuide":
                        theReport.RefGuide = Utils.Utils.DeserializeString(value);
                        break;
                }
            }
            return theReport;
        }
    }
}
