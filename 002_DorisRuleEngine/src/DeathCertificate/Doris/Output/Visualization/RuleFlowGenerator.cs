/*
 * Builds a Mermaid top-down flowchart of the satisfied rule steps, with one node per step and
 * arrows in report order labelled with the tentative code. The chain starts at a START node and
 * ends at an END node naming the selected code. GenerateStructure drives the work.
 * AddNodeFromReport emits each edge and, as a side effect, files the report's messages under its
 * step code and advances any repeat counter. Because that state fills as edges are built,
 * FormatStepCodeMessages runs last, adding one tooltip-bearing node definition per step code.
 */
using DorisRuleEngine.Utils;
using System.Net;
using System.Runtime.CompilerServices;

namespace DorisRuleEngine.DeathCertificate.Doris.Output.Visualization
{
    public class RuleFlowGenerator : IMermaidStructureGenerator
    {
        private string ICDAssign = "RE_R_MS_RuleFlow_Start";
        private string UCODSelected = "RE_R_MS_RuleFlow_UCOD";
        /// <summary>
        /// Messages grouped by step code in the order reports were added; nothing here clears them,
        /// so they last as long as the instance.
        /// </summary>
        private Dictionary<string, List<string>> StepCodeMessages = [];
        /// <summary>
        /// Holds only step codes whose edges need a number; the value is the next number to print.
        /// </summary>
        private Dictionary<string, int> StepCodeCounter = [];

        /// <summary>
        /// {0} is the step code, {1} the cursor style, {2} a single tooltip and {3} an indexed
        /// list; doubled braces emit literal braces for Mermaid's node-metadata syntax.
        /// </summary>
        private const string StepCodeMessage = @"{0}@{{ shape: rect, label: ""<div {1} title='{2}'>{0} {3}</div>""}}";

        public string FormatStepCodeMessages()
        {
            List<string> formatted = new List<string>();
            foreach (KeyValuePair<string, List<string>> pair in this.StepCodeMessages)
            {
                // With one message the whole node gets the HTML-encoded tooltip and a pointer
                // cursor; with several the title stays empty and the label gains a line break plus
                // one hoverable marker per message.
                formatted.Add(string.Format(StepCodeMessage, pair.Key, pair.Value.Count == 1 ? @"style=""cursor:pointer;""" : "", pair.Value.Count == 1 ? WebUtility.HtmlEncode(pair.Value[0]) : "", pair.Value.Count > 1 ? "</br>" + FormatStepCodeMessagesList(pair.Value) : ""));
            }
            return string.Join("\n", formatted);
        }

        public string FormatStepCodeMessagesList(List<string> messages)
        {
            List<string> formatted = new List<string>();
            for (int i = 0; i < messages.Count; i++)
            {
                // Markers are numbered from zero, e.g. three messages give "(0), (1), (2)", each
                // with its own encoded tooltip.
                formatted.Add($"<span style=\"cursor:pointer;\" title=\"{WebUtility.HtmlEncode(messages[i])}\">({i})</span>");
            }
            return string.Join(", ", formatted);
        }

        public string GenerateStructure(List<MarkdownReport> markdownReports, Func<string, string> func, bool initLang)
        {
            // With initLang the key gets a DORIS_ prefix before func resolves it.
            ICDAssign = func(initLang ? "DORIS_" + ICDAssign : ICDAssign);
            UCODSelected = func(initLang ? "DORIS_" + UCODSelected : UCODSelected);

            // A null Satisfied counts as false, so only reports explicitly satisfied are drawn.
            List<MarkdownReport> markdownReportsValid = markdownReports.Where(delegate (MarkdownReport r)
            {
                return r.Satisfied.GetValueOrDefault();
            }).ToList();

            foreach (MarkdownReport markdownReport in markdownReportsValid)
            {
                // A step code is numbered when at least two satisfied reports share both it and
                // NewTentative; once registered, every SP2 edge, say, gets a suffix, whatever its
                // code.
                if (!this.StepCodeCounter.ContainsKey(markdownReport.Stepcode) && markdownReportsValid.Where(delegate (MarkdownReport r)
                {
                    return r.Stepcode == markdownReport.Stepcode && r.NewTentative == markdownReport.NewTentative;
                }).Count() > 1)
                {
                    this.StepCodeCounter[markdownReport.Stepcode] = 0;
                }
            }

            string result = this.InitSequenceChart();

            // An empty filtered list yields only the header and the START node.
            if (markdownReportsValid.Count > 0)
            {
                result = result + "\nSTART " + this.AddDottedLineArrow("") + " " + markdownReportsValid[0].Stepcode;

                for (int i = 0; i < markdownReportsValid.Count; i++)
                {
                    // Each edge points to the following report's step, or to END for the last
                    // report.
                    MarkdownReport next = ((i + 1 < markdownReportsValid.Count) ? markdownReportsValid[i + 1] : null);
                    result = result + "\n" + this.AddNodeFromReport(markdownReportsValid[i], next);
                }

                result = result + "\n" + this.FormatStepCodeMessages();
            }

            return result;
        }

        public string InitSequenceChart()
        {
            return "graph TD;\nSTART([" + this.ICDAssign + "])";
        }

        public string AddNodeFromReport(MarkdownReport report, MarkdownReport next)
        {
            this.AddToStepCodeMessages(report.Stepcode, report.GetAllMessages());

            string counterSuffix = "";

            // The suffix uses the value before the increment, so two numbered SP2 edges read "
            // (0)" and " (1)".
            if (this.StepCodeCounter.ContainsKey(report.Stepcode))
            {
                Dictionary<string, int> stepCodeCounter = this.StepCodeCounter;
                string stepcode = report.Stepcode;
                int value = stepCodeCounter[stepcode];
                stepCodeCounter[stepcode] = value + 1;
                counterSuffix = " (" + value.ToString() + ")";
            }

            if (next == null)
            {
                // The END text replaces {UCOD} with NewTentative, falling back to Tentative when
                // that is empty.
                return $"{report.Stepcode}[\"{report.Stepcode}\"] {this.AddSolidLineArrow(DorisRuleEngine.Utils.Utils.SplitStringLonger(this.PrintNewTentative(report, counterSuffix), 20))} END([{this.UCODSelected.Replace("{UCOD}", (report.NewTentative != "") ? report.NewTentative : report.Tentative)}])";
            }

            return $"{report.Stepcode}[\"{report.Stepcode}\"] {this.AddSolidLineArrow(DorisRuleEngine.Utils.Utils.SplitStringLonger(this.PrintNewTentative(report, counterSuffix), 20))} {next.Stepcode}";
        }

        public string AddDottedLineArrow(string message)
        {
            // A null or empty label gives a bare arrow; otherwise the label is quoted inside the
            // arrow.
            if (message == null || message == "")
            {
                return "-.->";
            }
            return "-. \"" + message + "\" .->";
        }

        public string AddSolidLineArrow(string message)
        {
            if (message == null || message == "")
            {
                return "-->";
            }
            return "-- \"" + message + "\" -->";
        }

        public string PrintNewTentative(MarkdownReport report, string stepCC)
        {
            string result = "";

            List<string> tspSteps = new List<string>();

            tspSteps.Add("SP1");
            tspSteps.Add("SP2");
            tspSteps.Add("SP3");
            tspSteps.Add("SP4");
            tspSteps.Add("SP5");

            List<string> tucSteps = new List<string>() { "SP6", "M1", "M2", "M3", "M4" };

            // SP1 to SP5 get TSP and SP6 or M1 to M4 get TUC; other codes leave the text empty,
            // though modifications are still appended. E.g. SP3 with suffix " (1)", an empty
            // NewTentative and Tentative X10 gives "TSP (1): X10".
            if (tspSteps.Contains(report.Stepcode))
            {
                result = "TSP" + stepCC + ": " + (report.NewTentative != "" ? report.NewTentative : report.Tentative);
            }
            else if (tucSteps.Contains(report.Stepcode))
            {
                result = "TUC" + stepCC + ": " + (report.NewTentative != "" ? report.NewTentative : report.Tentative);
            }

            if (report.MultipleCodeModifications != null && report.MultipleCodeModifications.Count > 0)
            {
                return result + ((report.MultipleCodeModifications.Count > 0) ? (" (" + string.Join(", ", Enumerable.Select(report.MultipleCodeModifications, mcm => mcm.ToString())) + ")") : "");
            }

            return result;
        }

        private void AddToStepCodeMessages(string key, string value)
        {
            // The first message for a key creates its list and later ones extend it in report
            // order.
            if (!this.StepCodeMessages.ContainsKey(key))
            {
                this.StepCodeMessages[key] = new List<string> { value };
                return;
            }
            this.StepCodeMessages[key].Add(value);
        }
    }
}
