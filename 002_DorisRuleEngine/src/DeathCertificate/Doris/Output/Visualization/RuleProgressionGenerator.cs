/*
 * Renders the satisfied rule steps as a Mermaid sequence diagram. Each step code that occurs is a
 * participant, and each report adds a note with its messages and an arrow to the next report's
 * step. The last report points to a final UCOD participant carrying the selected code. SetActors
 * must run before the arrows: it fills Actors, whose order decides arrow style and the distance
 * handed to SplitStringLonger. Actors persists on the instance between calls.
 */
using DorisRuleEngine.Utils;
using System.Text;

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public class RuleProgressionGenerator : IMermaidStructureGenerator
    {
        /// <summary>
        /// Fixed participant order; participants declared in this order appear left to right.
        /// </summary>
        public List<string> Steps { get; } = new List<string> { "MCC", "SP1", "SP2", "SP3", "SP4", "SP5", "SP6", "SP7", "SP8", "M1", "M2", "M3", "M4", "UCOD" };
        public List<string> Actors { get; } = [];

        private string UCODSelected = "RE_R_MS_RuleFlow_UCOD";

        public string GenerateStructure(List<MarkdownReport> markdownReports, Func<string, string> func, bool initLang)
        {
            UCODSelected = func(initLang ? "DORIS_" + UCODSelected : UCODSelected);

            StringBuilder mermaidBuilder = new StringBuilder();

            mermaidBuilder.Append(InitSequenceChart());

            // Receives the unfiltered list, but SetActors checks Satisfied itself.
            mermaidBuilder.Append(SetActors(markdownReports));

            List<MarkdownReport> markdownReportsValid = [.. markdownReports.Where(delegate (MarkdownReport r)
            {
                return r.Satisfied.GetValueOrDefault();
            })];

            for (int i = 0; i < markdownReportsValid.Count; i++)
            {
                MarkdownReport next = ((i + 1 < markdownReportsValid.Count) ? markdownReportsValid[i + 1] : null);
                mermaidBuilder.Append(AddNodeFromReport(markdownReportsValid[i], next));
            }

            return mermaidBuilder.ToString();
        }

        public string InitSequenceChart()
        {
            return "sequenceDiagram\n";
        }

        public string SetActors(List<MarkdownReport> markdownReports)
        {
            StringBuilder result = new StringBuilder();

            foreach (var step in Steps)
            {
                // Only steps with a satisfied report become participants, in Steps order rather
                // than report order.
                if (markdownReports.Any(r => r.Stepcode == step && r.Satisfied.GetValueOrDefault()))
                {
                    result.AppendLine($"participant {step}");
                    Actors.Add(step);
                }
            }

            // UCOD is always appended last so the final arrow has a position; a satisfied UCOD
            // report lists it twice, and IndexOf finds the first.
            Actors.Add("UCOD");

            return result.ToString();
        }

        public string AddNodeFromReport(MarkdownReport report, MarkdownReport next)
        {
            StringBuilder mermaidBuilder = new StringBuilder();

            if (next != null)
            {
                mermaidBuilder.AppendLine($"Note over {report.Stepcode}: {Utils.Utils.SplitStringLonger(MermaidSanitizer.SanitizeMermaidText(report.GetAllMessages(), false), GetDistance(report, next))}");
                // A move to a later participant draws a solid arrow, and a repeat of the same step
                // or a move back draws a dashed one. A code missing from Actors has index -1 and
                // counts as earlier.
                if (Actors.IndexOf(report.Stepcode) < Actors.IndexOf(next.Stepcode))
                {
                    mermaidBuilder.AppendLine($"{report.Stepcode}->>{next.Stepcode}: {Utils.Utils.SplitStringLonger(PrintNewTentative(report), GetDistance(report, next))}");
                }
                else
                {
                    mermaidBuilder.AppendLine($"{report.Stepcode}-->>{next.Stepcode}: {Utils.Utils.SplitStringLonger(PrintNewTentative(report), GetDistance(report, next))}");
                }
            }
            else if (next == null)
            {
                // The last report adds its note, an arrow into UCOD and a note over UCOD with
                // {UCOD} replaced by NewTentative, or Tentative when that is empty.
                mermaidBuilder.AppendLine($"Note over {report.Stepcode}: {Utils.Utils.SplitStringLonger(MermaidSanitizer.SanitizeMermaidText(report.GetAllMessages(), false), GetDistance(report, next))}");
                mermaidBuilder.AppendLine($"{report.Stepcode}->>UCOD: {Utils.Utils.SplitStringLonger(PrintNewTentative(report), GetDistance(report, next))}");
                mermaidBuilder.AppendLine($"Note over UCOD: {Utils.Utils.SplitStringLonger(UCODSelected.Replace("{UCOD}", (report.NewTentative != "") ? report.NewTentative : report.Tentative), GetDistance(report, next))}");
            }

            return mermaidBuilder.ToString();
        }

        public string PrintNewTentative(MarkdownReport report)
        {
            string result = "";

            List<string> tspSteps = new List<string>();

            tspSteps.Add("SP1");
            tspSteps.Add("SP2");
            tspSteps.Add("SP3");
            tspSteps.Add("SP4");
            tspSteps.Add("SP5");

            List<string> tucSteps = new List<string>() { "SP6", "M1", "M2", "M3", "M4" };

            // SP1 to SP5 get TSP, SP6 and M1 to M4 get TUC, and anything else gets no prefix;
            // modification items follow in parentheses.
            if (tspSteps.Contains(report.Stepcode))
            {
                result = "TSP: " + (report.NewTentative != "" ? report.NewTentative : report.Tentative);
            }
            else if (tucSteps.Contains(report.Stepcode))
            {
                result = "TUC: " + (report.NewTentative != "" ? report.NewTentative : report.Tentative);
            }
            if (report.MultipleCodeModifications != null && report.MultipleCodeModifications.Count > 0)
            {
                return result + ((report.MultipleCodeModifications.Count > 0) ? (" (" + string.Join(", ", Enumerable.Select(report.MultipleCodeModifications, mcm => mcm.ToString())) + ")") : "");
            }

            return result;
        }

        public int GetDistance(MarkdownReport left, MarkdownReport right)
        {
            // Gives 25 per participant gap, e.g. with Actors MCC, SP1, SP3, UCOD, MCC to SP3 is
            // two gaps, 50. A null right, the same step or an unknown code gives 25.
            if (right != null && left.Stepcode != right.Stepcode && Actors.Contains(left.Stepcode) && Actors.Contains(right.Stepcode))
            {
                return Math.Abs(Actors.IndexOf(right.Stepcode) - Actors.IndexOf(left.Stepcode)) * 25;
            }
            return 25;
        }
    }
}
