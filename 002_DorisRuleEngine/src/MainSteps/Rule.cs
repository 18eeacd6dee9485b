/*
 * Builds report text for a rule from JSON templates. Each of the four forms (overview, short,
 * full, markdown) holds a satisfied and a not-satisfied string. AddToReport chooses one string per
 * form, replaces placeholders through a fixed chain of Utils converters, and appends the result to
 * the matching report field on the UCComputed object. Markdown text is also treated as
 * semicolon-separated rows: its ninth column is passed through text lookup, and a list of
 * additional instruction messages is put in place of {$MAM}. GetShort and GetFull return the raw
 * template with two placeholders removed. RuleSetHelper validates a whole array of rule sets.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;

using JiebaNet.Segmenter.Common;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine.MainSteps
{
    /// <summary>
    /// Describe a description document
    /// </summary>
    [Serializable]
    public class MultiStepRuleDescription
    {
        [JsonProperty("overview", NullValueHandling = NullValueHandling.Ignore)]
        public StepRuleDescription? Overview { get; set; }

        [JsonProperty("short", NullValueHandling = NullValueHandling.Ignore)]
        public StepRuleDescription? Short { get; set; }

        [JsonProperty("full", NullValueHandling = NullValueHandling.Ignore)]
        public StepRuleDescription? Full { get; set; }

        [JsonProperty("markdown", NullValueHandling = NullValueHandling.Ignore)]
        public StepRuleDescription? Markdown { get; set; }

        /// <summary>
        /// Add a rule description
        /// </summary>
        public void AddToReport(EngineSupport engineSupport, UCComputed ucComputed, Condition? ucod, List<Field> seq, List<Field> savedSeq, Dictionary<Field, Dictionary<Condition, HashSet<string>>>? fieldsLabel = null, Boolean generatedByRule = true, Condition? temporaryCondition = null)
        {
            // The satisfied or not-satisfied text is chosen by generatedByRule; the cause from
            // before the rule's actions fills {$OLD_UCOD}.
            bool satisfied = generatedByRule;
            // When this is null, the {$OLD_UCOD} step is skipped and the placeholder stays in the
            // text.
            Condition? ucodOld = temporaryCondition;
            // Nothing is appended to any report when there is no computed result to write into.
            if (ucComputed == null)
                return;
            
            string? desc;
            // Add overview
            if (this.Overview != null)
            {
                // The overview template is used as written, while Short and Full pass through
                // engineSupport.GetText first.
                if (satisfied)
                    desc = this.Overview.Satisfied != null ? this.Overview.Satisfied : "";
                else
                    desc = this.Overview.NotSatisfied != null ? this.Overview.NotSatisfied : "";
                // Each converter works on the previous result, in this order: UCOD, SEQ, SAVEDSEQ,
                // REFGUIDE (given empty extra arguments), then code substitution. The optional
                // OLD_UCOD and field-label steps come last.
                desc = Utils.Utils.ConvertStringCode(desc, ucod, "{$UCOD}", engineSupport);
                desc = Utils.Utils.ConvertStringSequence(desc, seq, ucod, "{$SEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringSavedSequence(desc, savedSeq, ucod, "{$SAVEDSEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringRefGuide(desc, "{$REFGUIDE}", "", "", engineSupport);
                desc = Utils.Utils.ConvertStringCodeSubstitution(desc, ucComputed, desc, fieldsLabel, engineSupport);
                if (ucodOld != null)
                    desc = Utils.Utils.ConvertStringCode(desc, ucodOld, "{$OLD_UCOD}", engineSupport);
                if (fieldsLabel != null)
                    desc = Utils.Utils.ConvertStringDescriptionFileds(desc, fieldsLabel, engineSupport);
                // A space is added only when the existing report ends with a period. "A." plus "B"
                // gives "A. B", while "A" plus "B" gives "AB". A null report takes desc alone.
                ucComputed.ReportOverview += (ucComputed.ReportOverview != null && ucComputed.ReportOverview.EndsWith('.') ? " " : "") + desc;
            }
            // Add Short
            if (this.Short != null)
            {
                // The chosen Short template is first resolved through GetText, then run through
                // the same substitution chain as the overview.
                if (satisfied)
                    desc = this.Short.Satisfied != null ? engineSupport.GetText(this.Short.Satisfied) : "";
                else
                    desc = this.Short.NotSatisfied != null ? engineSupport.GetText(this.Short.NotSatisfied) : "";
                desc = Utils.Utils.ConvertStringCode(desc, ucod, "{$UCOD}", engineSupport);
                desc = Utils.Utils.ConvertStringSequence(desc, seq, ucod, "{$SEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringSavedSequence(desc, savedSeq, ucod, "{$SAVEDSEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringRefGuide(desc, "{$REFGUIDE}", "", "", engineSupport);
                desc = Utils.Utils.ConvertStringCodeSubstitution(desc, ucComputed, desc, fieldsLabel, engineSupport);
                if (ucodOld != null)
                    desc = Utils.Utils.ConvertStringCode(desc, ucodOld, "{$OLD_UCOD}", engineSupport);
                if (fieldsLabel != null)
                    desc = Utils.Utils.ConvertStringDescriptionFileds(desc, fieldsLabel, engineSupport);
                ucComputed.ReportShort += (ucComputed.ReportShort != null && ucComputed.ReportShort.EndsWith('.') ? " " : "") + desc;
            }
            // Add Full
            if (this.Full != null)
            {
                // Full works like Short: the template is looked up through GetText, then
                // substituted and appended with the same period rule.
                if (satisfied)
                    desc = this.Full.Satisfied!=null? engineSupport.GetText(this.Full.Satisfied) : "";
                else
                    desc = this.Full.NotSatisfied!=null? engineSupport.GetText(this.Full.NotSatisfied) : "";
                desc = Utils.Utils.ConvertStringCode(desc, ucod, "{$UCOD}", engineSupport);
                desc = Utils.Utils.ConvertStringSequence(desc, seq, ucod, "{$SEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringSavedSequence(desc, savedSeq, ucod, "{$SAVEDSEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringRefGuide(desc, "{$REFGUIDE}", "", "", engineSupport);
                desc = Utils.Utils.ConvertStringCodeSubstitution(desc, ucComputed, desc, fieldsLabel, engineSupport);
                if (ucodOld != null)
                    desc = Utils.Utils.ConvertStringCode(desc, ucodOld, "{$OLD_UCOD}", engineSupport);
                if (fieldsLabel != null)
                    desc = Utils.Utils.ConvertStringDescriptionFileds(desc, fieldsLabel, engineSupport);
                ucComputed.ReportFull += (ucComputed.ReportFull != null && ucComputed.ReportFull.EndsWith('.') ? " " : "") + desc;
            }
            // Add Markdown
            if (this.Markdown != null)
            {
                // The markdown template is taken raw. Only its ninth column is looked up, by the
                // CSV step below.
                if (satisfied)
                    desc = this.Markdown.Satisfied != null ? this.Markdown.Satisfied : "";
                else
                    desc = this.Markdown.NotSatisfied != null ? this.Markdown.NotSatisfied : "";

                // Round trip: split into rows on newlines, with empty lines dropped, and into
                // fields on ';'. Field index 8 is mapped through GetText, then the text is
                // rejoined with the same separators. "a;b\n\nc" comes back as "a;b\nc". Rows with
                // fewer than nine fields keep their text.
                var matrix = ParseCsv(desc);
                ProcessColumn(matrix, engineSupport.GetText, 8);
                desc = String.Join("\n", matrix.Select(row => string.Join(";", row)));

                desc = Utils.Utils.ConvertStringCode(desc, ucod, "{$UCOD}", engineSupport);
                desc = Utils.Utils.ConvertStringSequence(desc, seq, ucod, "{$SEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringSavedSequence(desc, savedSeq, ucod, "{$SAVEDSEQ}", engineSupport);
                desc = Utils.Utils.ConvertStringRefGuide(desc, "{$REFGUIDE}", "", "", engineSupport);
                desc = Utils.Utils.ConvertStringCodeSubstitution(desc, ucComputed, desc, fieldsLabel, engineSupport);
                if (ucodOld != null)
                    desc = Utils.Utils.ConvertStringCode(desc, ucodOld, "{$OLD_UCOD}", engineSupport);
                if (fieldsLabel != null)
                    desc = Utils.Utils.ConvertStringDescriptionFileds(desc, fieldsLabel, engineSupport);
                // Collects the pending additional instruction messages. Each one is looked up,
                // formatted with the same context, null-coalesced to "" and trimmed, then tagged
                // with the integer value of its type.
                List<MessageStructure> messages = new List<MessageStructure>();
                foreach (var item in ucComputed.TempAdditionalInstructionMessage)
                {
                    // Entries without a type are skipped. Types other than Report, Flag and Reject
                    // are built but never added.
                    if (item.AdditionalInstructionType !=null && item.AdditionalInstructionType.IsNotNull())
                    {
                        MessageStructure message = new MessageStructure();
                        message.Message = (Utils.Utils.FormatReportMessage(engineSupport, ucComputed, ucod, seq, savedSeq, engineSupport.GetText(item.AdditionalInstructionMessage), fieldsLabel, ucodOld, false) ?? "").Trim();
                        switch (item.AdditionalInstructionType)
                        {
                            case Rules.RuleInstructionMessageType.Report:
                                message.Code = (int)Rules.RuleInstructionMessageType.Report;
                                messages.Add(message);
                                break;
                            case Rules.RuleInstructionMessageType.Flag:
                                message.Code = (int)Rules.RuleInstructionMessageType.Flag;
                                messages.Add(message);
                                break;
                            case Rules.RuleInstructionMessageType.Reject:
                                message.Code = (int)Rules.RuleInstructionMessageType.Reject;
                                messages.Add(message);
                                break;
                        }
                    }
                }
                // The collected messages are inserted where {$MAM} appears, after every other
                // substitution has run.
                desc = Utils.Utils.ConvertStringAdditionalMessages(desc, messages,"{$MAM}");

                // Markdown is extended with AddNextLine rather than plain concatenation. The piece
                // passed in still gets a leading space when the current markdown ends with a
                // period.
                ucComputed.ReportMarkdown = ucComputed.ReportMarkdown.AddNextLine((ucComputed.ReportMarkdown != null && ucComputed.ReportMarkdown.EndsWith('.') ? " " : "") + desc);
            }
        }
        /// <summary>
        /// Returns the untranslated Short template with {$UCOD} and {$SEQ} removed; any other
        /// placeholder is left in. A missing form or a missing string gives "".
        /// </summary>
        public string GetShort(Boolean satisfied = true)
        {
            if (this.Short != null)
            {
                if (satisfied)
                    return this.Short.Satisfied == null ? "" : this.Short.Satisfied.Replace("{$UCOD}", "").Replace("{$SEQ}", "");
                else
                    return this.Short.NotSatisfied == null ? "" : this.Short.NotSatisfied.Replace("{$UCOD}", "").Replace("{$SEQ}", "");
            }
            return "";
        }
        /// <summary>
        /// Same as GetShort, but for the Full form.
        /// </summary>
        public string GetFull(Boolean satisfied = true)
        {
            if (this.Full != null)
            {
                if (satisfied)
                    return this.Full.Satisfied == null ? "" : this.Full.Satisfied.Replace("{$UCOD}", "").Replace("{$SEQ}", "");
                else
                    return this.Full.NotSatisfied == null ? "" : this.Full.NotSatisfied.Replace("{$UCOD}", "").Replace("{$SEQ}", "");
            }
            return "";
        }


        /// <summary>
        /// Splitting is plain: there is no quoting, so any ';' inside a field starts a new field.
        /// Each row keeps as many fields as its separators produce.
        /// </summary>
        public static List<List<string>> ParseCsv(string csvData)
        {
            // Création d'une liste pour stocker les éléments CSV
            var elements = new List<List<string>>();

            // Découpage des données CSV par ligne
            var lines = csvData.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                // Découpage de chaque ligne par le point-virgule (;)
                var items = line.Split(new[] { ';' });

                // Ajout des éléments à la liste
                elements.Add(new List<string>(items));
            }

            return elements;
        }

        /// <summary>
        /// Changes the rows in place. col is zero-based, and rows with col or fewer fields are left
        /// alone.
        /// </summary>
        public static void ProcessColumn(List<List<string>> data, Func<string, string> func, int col)
        {
            foreach (var row in data)
            {
                if (row.Count > col) // S'assurer que la colonne cible existe
                {
                    row[col] = func(row[col]);
                }
            }
        }
    }

    /// <summary>
    /// One template pair, read from the JSON keys "satisfied" and "not-satisfied"; either may be
    /// absent.
    /// </summary>
    [Serializable]
    public class StepRuleDescription
    {
        [JsonProperty("satisfied", NullValueHandling = NullValueHandling.Ignore)]
        public string? Satisfied { get; set; }

        [JsonProperty("not-satisfied", NullValueHandling = NullValueHandling.Ignore)]
        public string? NotSatisfied { get; set; }
    }

    public static class RuleSetHelper
    {
        /// <summary>
        /// Validates each rule set in array order. The first ValidationException thrown stops the
        /// loop and reaches the caller.
        /// </summary>
        public static void Validate(this StepInstructions[] ruleSetList)
        {
            foreach (var ruleSet in ruleSetList)
            {
                ruleSet.Validate();
            }
        }
    }
}
