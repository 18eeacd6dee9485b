/*
 * Holds one rule step's report row and converts it to and from a single line of thirteen
 * ';'-separated columns, with list columns using their own inner separators. DeserializeList reads
 * several such lines split on newlines. MergeReports then collapses runs of same-step reports that
 * end in a proposed new tentative code into one report, using MergeReportsRange. GetAllMessages
 * gathers the main message and the OtherMessages texts into one string.
 */
using DorisRuleEngine.Engine;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.DeathCertificate.Doris.Output
{
    public class MarkdownReport
    {
        /// <summary>
        /// Sep divides the columns, and every inner separator differs from it. Candidates and
        /// MultipleCodeModifications share ',', while OtherChoices, OtherMessages and Sequence
        /// share '|'.
        /// </summary>
        public const char Sep = ';';
        public const char CandidatesSep = ',';
        public const char MultipleCodeModificationSep = ',';
        public const char OtherChoicesSep = '|';
        public const char OtherMessagesSep = '|';
        public const char SequenceSep = '|';

        public string Stepcode { get; set; } = "";
        public bool? Satisfied { get; set; }
        public string Tentative { get; set; } = "";

        public string NewTentative { get; set; } = "";
        public List<string> Candidates { get; set; } = new List<string>();
        public List<MultipleCodeModification> MultipleCodeModifications { get; set; } = new List<MultipleCodeModification>();
        public List<string> Sequence { get; set; } = new List<string>();
        public int? CodeMessage { get; set; }
        public string Message { get; set; } = "";
        /// <summary>
        /// BER stays the default whenever the constructor receives a null or empty ruleId.
        /// </summary>
        public string RuleId { get; set; } = "BER";
        public string RefGuide { get; set; } = "";
        public List<string> OtherChoices { get; set; } = new List<string>();
        public List<MessageStructure> OtherMessages { get; set; } = new List<MessageStructure>();


        /// <summary>
        /// Null list arguments are replaced by new empty lists, so every list property is non-null
        /// after construction.
        /// </summary>
        public MarkdownReport(string stepcode = "", bool? satisfied = null, string tentative = "", string newTentative = "",
            List<string> candidates = null, List<MultipleCodeModification> multipleCodeModifications = null, List<string> sequence = null,
            int? codeMessage = null, string message = "", string refGuide = "", List<string> otherChoices = null, List<MessageStructure>? otherMessages = null, string ruleId = "")
        {
            Candidates = candidates ?? new List<string>();
            MultipleCodeModifications = multipleCodeModifications ?? new List<MultipleCodeModification>();
            Sequence = sequence ?? new List<string>();
            OtherChoices = otherChoices ?? new List<string>();
            OtherMessages = otherMessages ?? new List<MessageStructure>();
            Stepcode = stepcode;
            Satisfied = satisfied;
            Tentative = tentative;
            NewTentative = newTentative;
            CodeMessage = codeMessage;
            Message = message;
            RefGuide = refGuide;
            if (!string.IsNullOrEmpty(ruleId)) RuleId = ruleId;
        }

        /// <summary>
        /// Free-text fields are escaped against ';' and their list separator, so they survive the
        /// split by Deserialize. Stepcode and RuleId are written unescaped and must not contain
        /// ';'.
        /// </summary>
        public string Serialize()
        {
            // Join Candidates with comma-space
            string candidatesString = string.Join(CandidatesSep.ToString(), Candidates.Select(c => Utils.Utils.SerializeString(c, new List<char> { Sep, CandidatesSep })));
            // Each item is written through its own Serialize(true) with no extra escaping, unlike
            // the string lists around it.
            string multipleCodeModifications = string.Join(MultipleCodeModificationSep.ToString(), MultipleCodeModifications.Select(cm => cm.Serialize(true)));
            // Join Sequence with pipe
            string sequenceString = string.Join(SequenceSep.ToString(), Sequence.Select(s => Utils.Utils.SerializeString(s, new List<char> { Sep, SequenceSep })));
            // Convert Satisfied to string, handling null for optional fields
            string satisfiedString = Satisfied.HasValue ? Satisfied.ToString() : "";
            // A null Satisfied or CodeMessage is written as an empty column; otherwise Satisfied
            // is written as True or False.
            string codeMessageString = CodeMessage.HasValue ? CodeMessage.ToString() : "";
            string otherChoicesstring = string.Join(OtherChoicesSep.ToString(), OtherChoices.Select(oc => Utils.Utils.SerializeString(oc, new List<char> { Sep, OtherChoicesSep })));
            string otherMessagesstring = MessageStructure.SerializeList(OtherMessages, OtherMessagesSep, new List<char> { Sep, OtherMessagesSep });
            // Build CSV string
            return $"{Stepcode}{Sep}{satisfiedString}{Sep}{Utils.Utils.SerializeString(Tentative, new List<char> { Sep })}{Sep}" +
                    $"{Utils.Utils.SerializeString(NewTentative, new List<char> { Sep })}{Sep}{candidatesString}{Sep}{multipleCodeModifications}{Sep}{sequenceString}{Sep}{codeMessageString}{Sep}" +
                    $"{Utils.Utils.SerializeString(Message, new List<char> { Sep })}{Sep}{Utils.Utils.SerializeString(RefGuide, new List<char> { Sep })}{Sep}{otherChoicesstring}{Sep}{otherMessagesstring}{Sep}{RuleId}";
        }

        /// <summary>
        /// Splits the line with SplitCsvLine on ';' and walks the fixed column list, whose order
        /// must match the order Serialize writes. Columns missing from a short line are read as
        /// empty strings, and extra columns are ignored.
        /// </summary>
        public static MarkdownReport Deserialize(string report)
        {
            List<string> columns = new()
            {
                "Stepcode", "Satisfied", "Tentative", "NewTentative", "Candidates", "MultipleCodeModifications", "Sequence", "CodeMessage", "Message", "RefGuide", "OtherChoices", "OtherMessages", "RuleId"
            };

            MarkdownReport markdownReport = new MarkdownReport();
            List<string> splittedReport = Utils.Utils.SplitCsvLine(report, Sep);

            for (int j = 0; j < columns.Count; j++)
            {
                string colValue = splittedReport.Count > j ? splittedReport[j].Trim() : string.Empty;

                switch (columns[j])
                {
                    case "Stepcode":
                        markdownReport.Stepcode = Utils.Utils.DeserializeString(colValue);
                        break;
                    case "Satisfied":
                        // Only a case-insensitive true gives true, so an empty column, which is
                        // how Serialize writes null, reads back as false rather than null.
                        markdownReport.Satisfied = Utils.Utils.DeserializeString(colValue).ToLower() == "true";
                        break;
                    case "Tentative":
                        markdownReport.Tentative = Utils.Utils.DeserializeString(colValue);
                        break;
                    case "NewTentative":
                        markdownReport.NewTentative = Utils.Utils.DeserializeString(colValue);
                        break;
                    case "Candidates":
                        // Candidates is a comma-separated list
                        markdownReport.Candidates = Utils.Utils.SplitCsvLine(colValue, CandidatesSep).Select(Utils.Utils.DeserializeString).ToList();
                        break;
                    case "MultipleCodeModifications":
                        // MultipleCauseCoding is a pipe-separated list of objects in MultipleCodeModification format
                        if (!string.IsNullOrEmpty(colValue))
                        {
                            // Only a non-empty column is split on ',' and deserialized; otherwise
                            // the empty list from the constructor stays.
                            markdownReport.MultipleCodeModifications = colValue.Split(MultipleCodeModificationSep).Select(MultipleCodeModification.Deserialize).ToList();
                        }
                        break;

                    // Splitting an empty string returns one empty piece, so an empty Sequence or
                    // OtherChoices column still yields a one-item list.
                    case "Sequence":
                        // Sequence is a pipe-separated list
                        markdownReport.Sequence = colValue.Split(SequenceSep).Select(s => Utils.Utils.DeserializeString(s)).ToList();
                        break;
                    case "CodeMessage":
                        // Any text that is not an integer, including an empty column, becomes
                        // null.
                        markdownReport.CodeMessage = int.TryParse(colValue, out int num) ? num : null;
                        break;
                    case "Message":
                        markdownReport.Message = Utils.Utils.DeserializeString(colValue);
                        break;
                    case "RefGuide":
                        markdownReport.RefGuide = Utils.Utils.DeserializeString(colValue);
                        break;
                    case "OtherChoices":
                        markdownReport.OtherChoices = colValue.Split(OtherChoicesSep).Select(Utils.Utils.DeserializeString).ToList();
                        break;
                    case "OtherMessages":
                        if (!string.IsNullOrEmpty(colValue))
                        {
                            // An empty column keeps the empty list created by the constructor.
                            markdownReport.OtherMessages = MessageStructure.DeserializeList(colValue);
                        }
                        break;
                    case "RuleId":
                        markdownReport.RuleId = Utils.Utils.DeserializeString(colValue);
                        break;
                }
            }

            return markdownReport;
        }

        /// <summary>
        /// Merges only runs of SP6, M1 or M2 reports with the same Stepcode, where every report in
        /// the run lacks a NewTentative and the run is followed by a same-step report that has one;
        /// that report closes the run. Example: M1 (no new tentative), M1 (no new tentative), M1
        /// (new tentative X), M2 becomes one M1 with NewTentative X, followed by M2.
        /// </summary>
        public static List<MarkdownReport> MergeReports(List<MarkdownReport> markdownReports)
        {
            List<string> catchLastSteps = new List<string>() { "SP6", "M1", "M2" };
            
            List<MarkdownReport> reducedMarkdownReports = new List<MarkdownReport>();

            for (int i = 0; i < markdownReports.Count; i++)
            {
                // Merge reports from the same step together when the last one has no tentative code in the next field (which is filled by the current rule)
                if (i + 1 < markdownReports.Count && catchLastSteps.Contains(markdownReports[i].Stepcode) && markdownReports[i].Stepcode == markdownReports[i + 1].Stepcode && string.IsNullOrEmpty(markdownReports[i].NewTentative))
                {
                    int start = i;  // Define the start of the range of reports to merge.
                    int end = i;

                    // Find all consecutive reports with the same Stepcode.
                    // The loop continues while the Stepcode remains the same.
                    while (end + 1 < markdownReports.Count && markdownReports[end + 1].Stepcode == markdownReports[end].Stepcode && string.IsNullOrEmpty(markdownReports[end + 1].NewTentative))
                    {
                        end++;  // Move to the next report.
                    }
                    // If no report with a NewTentative closes the run, only the current report is
                    // added. The loop then resumes at the next index, so the rest of the run is
                    // checked again and added one by one.
                    if (end + 1 < markdownReports.Count && markdownReports[end + 1].Stepcode == markdownReports[end].Stepcode && !string.IsNullOrEmpty(markdownReports[end + 1].NewTentative))
                    {
                        end = end + 1;    // the stepcode the following step and its tentative newTentative must be present
                        MarkdownReport mergedMarkdownReports = MergeReportsRange(markdownReports, start, end);

                        // Add the merged report to the newlist.
                        reducedMarkdownReports.Add(mergedMarkdownReports);
                        
                        // Skip to the last merged index
                        i = end;  
                        // i will be incremented by the loop later.
                    }
                    else
                    {
                        // If no other reports with the same Stepcode, add the current report as is
                        reducedMarkdownReports.Add(markdownReports[i]);
                    }
                }
                else
                {
                    // If no other reports with the same Stepcode, add the current report as is
                    reducedMarkdownReports.Add(markdownReports[i]);
                }
            }
            // in Markdown N indicates that the death certificate must be rejected
            int count = markdownReports.Select(mr => mr.Satisfied.HasValue && mr.Satisfied.Value).Count();
            // The lookup runs whenever the input list is non-empty, because Select maps every
            // report and Count counts them all. The last M3 report in the input gets Satisfied set
            // to false. Since M3 is never merged, that same object is in the returned list. When
            // no M3 exists, IndexOf receives null and returns -1.
            int lastIndex = count>0? markdownReports.IndexOf(markdownReports.LastOrDefault(mr => mr.Stepcode == "M3")) : -1;
            if(lastIndex != -1)
                markdownReports[lastIndex].Satisfied = false;
            return reducedMarkdownReports;
        }

        /// <summary>
        /// Takes Stepcode, Satisfied, Tentative and the other single-value fields from the first
        /// report, and NewTentative and Candidates from the last. It then folds in each later
        /// report in order. The Candidates and Sequence lists are shared with the source reports
        /// rather than copied.
        /// </summary>
        private static MarkdownReport MergeReportsRange(List<MarkdownReport> reports, int start, int end)
        {
            MarkdownReport mergedMarkdownReports = new MarkdownReport()
            {
                Stepcode = reports[start].Stepcode,
                Satisfied = reports[start].Satisfied,
                Tentative = reports[start].Tentative,
                NewTentative = reports[end].NewTentative,
                Candidates = reports[end].Candidates,
                MultipleCodeModifications = reports[start].MultipleCodeModifications,
                Sequence = reports[start].Sequence,
                CodeMessage = reports[start].CodeMessage,
                Message = reports[start].Message,
                RefGuide = reports[start].RefGuide,
                OtherChoices = reports[start].OtherChoices,
                OtherMessages = reports[start].OtherMessages,
                RuleId = reports[start].RuleId
            };

            for (int j = start + 1; j <= end; j++)
            {
                // Merge other fields
                mergedMarkdownReports.MultipleCodeModifications = mergedMarkdownReports.MultipleCodeModifications.Concat(reports[j].MultipleCodeModifications).ToList();
                // A missing code counts as 0, so the result is the largest code seen, and it
                // becomes 0 rather than null when all codes in the range are missing.
                mergedMarkdownReports.CodeMessage = Math.Max(mergedMarkdownReports.CodeMessage ?? 0, reports[j].CodeMessage ?? 0);
                // Messages are joined with one space even when one of them is empty, which can
                // leave extra spaces.
                mergedMarkdownReports.Message = mergedMarkdownReports.Message + " " + reports[j].Message;
                // A space is inserted only when both guides are non-blank; otherwise the two are
                // concatenated directly.
                mergedMarkdownReports.RefGuide = string.IsNullOrWhiteSpace(mergedMarkdownReports.RefGuide) || string.IsNullOrWhiteSpace(reports[j].RefGuide) ? mergedMarkdownReports.RefGuide + reports[j].RefGuide : mergedMarkdownReports.RefGuide + " " + reports[j].RefGuide;
                mergedMarkdownReports.OtherChoices = mergedMarkdownReports.OtherChoices.Concat(reports[j].OtherChoices).Where(oc => !string.IsNullOrWhiteSpace(oc)).ToList();
                mergedMarkdownReports.OtherMessages = mergedMarkdownReports.OtherMessages.Concat(reports[j].OtherMessages).ToList();
                // Example: rule ids R1, empty and R3 give R1, then R1 again after trimming, then
                // R1 R3.
                mergedMarkdownReports.RuleId = (mergedMarkdownReports.RuleId + " " + reports[j].RuleId).Trim();
            }
            return mergedMarkdownReports;
        }

        public static List<MarkdownReport> DeserializeList(string report)
        {
            // The whole text is trimmed before splitting, so a trailing newline is removed and
            // does not produce an extra row.
            return Utils.Utils.SplitCsvLine(report.Trim(), '\n').Select(r => Deserialize(r)).ToList();
        }

        public string GetAllMessages()
        {
            List<string> messages = new List<string>();

            // An empty Message is skipped, but each OtherMessages entry is added even when its
            // text is empty.
            if (Message != "")
            {
                messages.Add(Message);
            }

            // Add all OtherMessages
            messages.AddRange(OtherMessages.Select(om => om.Message));

            // Join all messages with a space
            return string.Join(" ", messages);
        }
    }
}
