/*
 * Helpers used by the rule engine for text handling and report messages. The CSV helpers quote and
 * unquote fields, split a line while honouring quotes, and guess a file's delimiter.
 * FormatReportMessage fills placeholders in a rule message by chaining the ConvertString methods
 * in a fixed order: {$UCOD}, {$SEQ}, {$SAVEDSEQ}, the {$SUB,…} family and field labels. Each of
 * these steps renders conditions either as textual descriptions or as codes, depending on
 * DCReasoner.ShowTextualDescription. The rest parse numbers and booleans, map language tags, wrap
 * long text, load a cached language resource, detect repeated rule changes and pull supplementary
 * codes from a condition string.
 */
using JiebaNet.Segmenter.Common;
using OCT.Base;
using System.Text;
using System.Text.RegularExpressions;

namespace DorisRuleEngine.Utils;


public static class Utils
{
    public static string? Logger { get; set; }

    /// <summary>
    /// Serialize a string considering the latter could contain the separator
    /// In such a case, the string is enclosed in Double quote and after every additional double quote is added
    /// </summary>
    /// <param name="input"></param>
    /// <param name="separators"></param>
    /// <returns></returns>
    public static string SerializeString(string input, List<char> separators)
    {
        if (string.IsNullOrEmpty(input)) return "";
        // Quoting applies when the text holds any separator or a double quote, and inner quotes
        // are doubled first. Example with ',' as separator: a,"b" becomes "a,""b""". Empty or null
        // input returns "" before the separator list is read.
        if (input.IndexOfAny(separators.ToArray()) >= 0 || input.Contains('\"'))
        {
            input = input.Replace("\"", "\"\"");
            return $"\"{input}\"";
        }
        return input;
    }

    public static string DeserializeString(string input)
    {
        if (string.IsNullOrEmpty(input)) return "";
        // Unquoting happens only when both the first and last characters are quotes; then each
        // doubled quote collapses to one, which undoes SerializeString.
        if (input.StartsWith('"') && input.EndsWith('"'))
        {
            input = input.Substring(1, input.Length - 2);
            input = input.Replace("\"\"", "\"");
        }
        return input;
    }
    /// <summary>
    /// Splits on the separator except inside quotes. The quotes that open or close a field stay in
    /// its text, while a doubled quote inside a quoted field becomes a single quote. Example with
    /// ',': "a,b",c gives "a,b" with its quotes kept, then c. An empty input gives one empty field.
    /// </summary>
    public static List<string> SplitCsvLine(this string input, char separator)
    {
        var fields = new List<string>();
        var currentField = new StringBuilder();
        bool readingQuotedField = false;

        for (int i = 0; i < input.Length; i++)
        {
            var currentChar = input[i];

            if (currentChar == '\"')
            {
                if (readingQuotedField && i + 1 < input.Length && input[i + 1] == '\"')
                {
                    currentField.Append('\"');
                    i++;
                }
                else
                {
                    readingQuotedField = !readingQuotedField;
                    currentField.Append(currentChar);
                }
            }
            else if (currentChar == separator && !readingQuotedField)
            {
                fields.Add(currentField.ToString());
                currentField.Clear();
            }
            else
            {
                currentField.Append(currentChar);
            }
        }

        // The last field is added after the loop, so a trailing separator yields a final empty
        // field.
        fields.Add(currentField.ToString());
        return fields;
    }
    /// <summary>
    /// The resource is cached as languageResources.txt in the folder. The download from uri happens
    /// only when that file is missing; an existing file is used as is.
    /// </summary>
    public static async Task<ILanguageResource> LoadLanguageResource(string folderPath, string uri)
    {
        var fileName = Path.Combine(folderPath, "languageResources.txt");
        var fileInfo = new FileInfo(fileName);
        if (!fileInfo.Exists)
        {
            using var httpClient = new HttpClient();
            // A URI that is not absolute throws before any request is made.
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri? uriResult))
            {
                throw new InvalidOperationException("URI is invalid.");
            }
            var content = await httpClient.GetByteArrayAsync(uri);
            File.WriteAllBytes(fileName, content);
        }

        return new LanguageResourceNS.LanguageResource(fileName);
    }
    /// <summary>
    /// Walks back from the newest entry while entries have a non-null first item and the same step
    /// instruction as the new change. It reports a loop if one of those entries has the same first
    /// and third items as the change. The walk stops at the first entry with a null first item or a
    /// different instruction, so matches older than that are not seen.
    /// </summary>
    public static bool IsLooping(List<(DeathCertificate.Doris.Condition?, MainSteps.StepInstructions, DeathCertificate.Doris.Condition)> changeStack, (DeathCertificate.Doris.Condition?, MainSteps.StepInstructions, DeathCertificate.Doris.Condition) change)
    { 
        int n = changeStack.Count - 1;
        while (n >= 0 && changeStack.Count > 0 && changeStack[n].Item1 != null && changeStack[n].Item2 == change.Item2)
        {
            if(changeStack[n].Item1 == change.Item1 && changeStack[n].Item3 == change.Item3 )
                return true;
            n--;
        }

        return false;
    }
    /// <summary>
    /// The start argument is the search pattern used in the temp folder. On the first file that
    /// fails to delete, false is returned and the remaining files are left in place.
    /// </summary>
    public static bool DeleteFilesTemp(string start)
    {
        var files = Directory.GetFiles(Path.GetTempPath(), start);
        foreach (var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Reads only the first line, then rewinds the stream and drops buffered data so the caller
    /// reads from the start again. Candidates are tried in the order comma, semicolon, tab, pipe,
    /// and the first one present wins, so a;b,c yields a comma. A line with none of them, or an
    /// empty stream, also yields a comma.
    /// </summary>
    public static string DetectDelimiter(StreamReader reader)
    {
        var possibleDelimiters = new List<string> { ",", ";", "\t", "|" };
        var firstLine = reader.ReadLine();

        // Reset the stream position
        reader.BaseStream.Position = 0;
        reader.DiscardBufferedData();

        foreach (var delim in possibleDelimiters)
        {
            if (firstLine != null && firstLine.Contains(delim))
            {
                return delim; // Return the detected delimiter
            }
        }

        return possibleDelimiters[0]; // Default delimiter if not found
    }

    /// <summary>
    /// This function converts the content of a statement to show its content according to precise
    /// markdown that are defined. For instance SUB{1} will be replaced by the code found in the rule that corresponds
    /// to the label identified 1
    /// </summary>
    /// <param name="engineSupport"></param>
    /// <param name="ucComputed"></param>
    /// <param name="ucod"></param>
    /// <param name="seq"></param>
    /// <param name="savedSeq"></param>
    /// <param name="message"></param>
    /// <param name="fieldsLabel"></param>
    /// <param name="ucodOld"></param>
    /// <param name="isMarkDown"></param>
    /// <returns></returns>
    public static string FormatReportMessage(this Engine.EngineSupport engineSupport, DeathCertificate.Doris.UCComputed ucComputed, DeathCertificate.Doris.Condition? ucod,List<DeathCertificate.Doris.Field> seq, List<DeathCertificate.Doris.Field> savedSeq, string message,
        Dictionary<DeathCertificate.Doris.Field, Dictionary<DeathCertificate.Doris.Condition, HashSet<string>>>? fieldsLabel = null, DeathCertificate.Doris.Condition? ucodOld = null, bool isMarkDown = false)
    {

        string newMessage = message;


        // If ucod is null and the message contains {$SEQ} or {$SAVEDSEQ}, the whole message
        // becomes empty at that step and the later steps work on an empty string. Substitution
        // labels are read from the message as it stands after the sequence steps.
        newMessage = ConvertStringCode(newMessage, ucod, "{$UCOD}", engineSupport);
        newMessage = ConvertStringSequence(newMessage, seq, ucod, "{$SEQ}", engineSupport);
        newMessage = ConvertStringSavedSequence(newMessage, savedSeq, ucod, "{$SAVEDSEQ}", engineSupport);
        newMessage = ConvertStringCodeSubstitution(newMessage, ucComputed, newMessage, fieldsLabel, engineSupport);

        newMessage = ConvertStringCode(newMessage, ucodOld, "{$OLD_UCOD}", engineSupport);

        if (fieldsLabel != null)
            newMessage = ConvertStringDescriptionFileds(newMessage, fieldsLabel, engineSupport);

        return newMessage;
    }

    public static List<string> ExtractLabelsFromSubstitutionString(string input, string start)
    {

        // Matches {$START,LABEL}, where LABEL is either a run without braces or a brace group kept
        // balanced through .NET balancing groups; group 1 holds the label. Example with SUB:
        // {$SUB,1} gives 1, and {$SUB,{a{b}}} gives {a{b}}. The start text is inserted as a regex,
        // so an alternation like (?:SUB|SUBM|SUBTC) works.
        string pattern = @"\{\${0},(\{(?:[^\{\}]|(?<open>\{)|(?<-open>\}))+(?(open)(?!))\}|[^\{\}]+)\}";
        pattern = pattern.Replace("{0}", start);

        // Perform the matching
        MatchCollection matches = Regex.Matches(input, pattern);

        List<string> values = new();
        foreach (Match match in matches)
        {
            if (match.Success)
            {
                values.Add(match.Groups[1].Value);
            }
        }
        return values;
    }

    public static string ConvertStringCodeSubstitution(string inDescription, DeathCertificate.Doris.UCComputed uCComputed, string message,
        Dictionary<DeathCertificate.Doris.Field, Dictionary<DeathCertificate.Doris.Condition, HashSet<string>>>? fieldsLabel, Engine.EngineSupport engineSupport)
    {

        // The merged list drives the loop, and the three per-prefix lists decide which outputs are
        // built for each label.
        List<string> mergedLabels = Utils.ExtractLabelsFromSubstitutionString(message, "(?:SUB|SUBM|SUBTC)");
        List<string> subLabels = Utils.ExtractLabelsFromSubstitutionString(message, "SUB");
        List<string> subsTLabels = Utils.ExtractLabelsFromSubstitutionString(message, "SUBM");
        List<string> subsTCLabels = Utils.ExtractLabelsFromSubstitutionString(message, "SUBTC");

        foreach (var label in mergedLabels)
        {
            List<string> code = new();
            List<string> codeTC = new();
            List<string> codeT = new();
            if (fieldsLabel != null)
            foreach (var kv in fieldsLabel.Values)
            {
                foreach (var kv2 in kv)
                {
                    if (kv2.Value.Contains(label))
                    {
                        // For each condition tagged with the label, modifications are scanned
                        // newest first, and the break keeps only the latest one targeting that
                        // condition.
                        foreach (var trans in uCComputed.MultipleCodeModifications.AsEnumerable().Reverse())
                        {
                            if (trans.Target.Condition == kv2.Key)
                            {
                                if (subLabels.Contains(label))
                                    code.Add(trans.Serialize());
                                if (subsTLabels.Contains(label))
                                    codeT.Add(trans.Serialize(true));
                                if (subsTCLabels.Contains(label) && trans.Target != null && trans.Target.Code != "")
                                    codeTC.Add(trans.Target.Code);
                                break;
                            }

                        }
                    }
                }
            }
            // Each placeholder form is replaced by its comma-joined results; with no field labels
            // the lists stay empty and the placeholders become empty strings.
            if (subsTLabels.Contains(label))
                inDescription = inDescription.Replace("{$" + ("SUBM" + "," + label + "}"), String.Join(',', codeT));
            if (subsTCLabels.Contains(label))
                inDescription = inDescription.Replace("{$" + ("SUBTC" + "," + label + "}"), String.Join(',', codeTC));
            if (subLabels.Contains(label))
                inDescription = inDescription.Replace("{$" + ("SUB" + "," + label + "}"), String.Join(',', code));
        }

        return inDescription;
    }
    public static string ConvertStringCode(string inDescription, DeathCertificate.Doris.Condition? cond, string code, Engine.EngineSupport engineSupport)
    {
        // A null condition renders as NA; otherwise the text form follows
        // DCReasoner.ShowTextualDescription.
        if (cond == null)
            return inDescription.Replace(code, "NA");
        return inDescription.Replace(code,
            Engine.DCReasoner.ShowTextualDescription ? cond.ToStringDescription(engineSupport.Language) : cond.ToString(engineSupport.Language).Trim(' '));
    }
    public static string ConvertStringRefGuide(string inDescription, string code, string refGuideDefault, string refGuide, Engine.EngineSupport engineSupport)
    {
        // The specific guide wins over the default, and with both empty the placeholder is
        // removed.
        if (refGuideDefault.IsEmpty() && refGuide.IsEmpty())
            return inDescription.Replace(code, "");
        if (refGuide.IsEmpty())
            return inDescription.Replace(code, refGuideDefault);
        return inDescription.Replace(code, refGuide);
    }

    /// <summary>
    /// Builds a chain from the first condition of each field, in order, up to and including the
    /// field whose first condition shares cond's Concept, joined with " due to ". Example: fields
    /// holding X, Y and Z, with cond sharing Y's concept, give "X due to Y". Fields with no
    /// conditions add nothing, and if no field matches, the placeholder becomes NA.
    /// </summary>
    public static string ConvertStringSequence(string inDescription, List<DeathCertificate.Doris.Field> sequence, DeathCertificate.Doris.Condition? cond, string code, Engine.EngineSupport engineSupport)
    {
        if (inDescription == null || inDescription == "" || !inDescription.Contains(code))
            return inDescription;

        // A null cond empties the whole message, not just the placeholder.
        if (inDescription.Contains(code) && cond == null)
            return "";

        List<string> strs = new();
        for (int i = 0; i < sequence.Count(); i++)
        {
            if (sequence[i].Conditions.Count > 0)
            {
                if (Engine.DCReasoner.ShowTextualDescription)
                    strs.Add(sequence[i].Conditions[0].ToStringDescription(engineSupport.Language).Trim(' '));
                else
                    strs.Add(sequence[i].Conditions[0].ToString(engineSupport.Language).Trim(' '));
            }
            if (sequence[i].Conditions.Count > 0 && sequence[i].Conditions[0].Concept == cond.Concept)
            {
                return inDescription.Replace(code, String.Join(" due to ", strs));
            }

        }
        return inDescription.Replace(code, "NA");
    }

    /// <summary>
    /// Specific function for handling Rule information structure
    /// </summary>
    /// <param name="inDescription"></param>
    /// <param name="sequence"></param>
    /// <param name="cond"></param>
    /// <param name="code"></param>
    /// <param name="engineSupport"></param>
    /// <returns></returns>
    public static string ConvertStringSavedSequence(string inDescription, List<DeathCertificate.Doris.Field> sequence, DeathCertificate.Doris.Condition? cond, string code, Engine.EngineSupport engineSupport)
    {
        // Same chain building as ConvertStringSequence, applied to the saved sequence and its own
        // placeholder.
        if (inDescription == null || inDescription == "" || !inDescription.Contains(code))
            return inDescription;

        if (inDescription.Contains(code) && cond == null)
            return "";

        List<string> strs = new();
        for (int i = 0; i < sequence.Count(); i++)
        {
            if (sequence[i].Conditions.Count > 0)
            {
                if (Engine.DCReasoner.ShowTextualDescription)
                    strs.Add(sequence[i].Conditions[0].ToStringDescription(engineSupport.Language).Trim(' '));
                else
                    strs.Add(sequence[i].Conditions[0].ToString(engineSupport.Language).Trim(' '));
            }
            if (sequence[i].Conditions.Count > 0 && sequence[i].Conditions[0].Concept == cond.Concept)
            {
                return inDescription.Replace(code, String.Join(" due to ", strs));
            }

        }

        return inDescription.Replace(code, "NA");
    }

    public static string ConvertStringAdditionalMessages(string inDescription, List<DeathCertificate.Doris.MessageStructure> messages, string label)
    {
        if (!inDescription.Contains(label))
            return inDescription;

        // The messages are joined by MessageStructure.SerializeList, with '|' as the separator
        // between items and ';' and '|' passed as the characters to guard.
        var str = DeathCertificate.Doris.MessageStructure.SerializeList(messages, '|', [';', '|']);

        return inDescription.Replace(label, str);
    }
    
    public static string ConvertStringDescriptionFileds(string inDescription,Dictionary<DeathCertificate.Doris.Field, Dictionary<DeathCertificate.Doris.Condition, HashSet<string>>> fieldsLabel, Engine.EngineSupport engineSupport)
    {
        string str = inDescription;
        // Invert the field label map to get, for each label, the corresponding conditions
        Dictionary<string, List<DeathCertificate.Doris.Condition>> dicRev = new();
        foreach (var kv1 in fieldsLabel.Values)
        {
            foreach (var kv2 in kv1)
            {
                foreach (var s in kv2.Value)
                {

                    // A condition tagged with the same label in several fields is added once per
                    // field, so it can appear more than once in the joined text.
                    if (!dicRev.ContainsKey(s) || dicRev[s] == null)
                    {
                        dicRev[s] = new() { kv2.Key };
                    }
                    else
                    {

                        dicRev[s].Add(kv2.Key);

                    }
                }
            }
        }
        foreach (var kv in dicRev)
        {
            // Labels are replaced only while the message contains a '#' somewhere, and the text is
            // trimmed after each replacement.
            if (str.Contains("#"))
            {
                if (Engine.DCReasoner.ShowTextualDescription)
                    str = str.Replace(kv.Key, String.Join(", ", kv.Value.Select(x => x.ToStringDescription(engineSupport.Language)))).Trim(' ');
                else
                    str = str.Replace(kv.Key, String.Join(", ", kv.Value.Select(x => x.ToString(engineSupport.Language)))).Trim(' ');
            }
        }

        return str;
    }

    /// <summary>
    /// Converts a string to an integer
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static int? ParseInt(this string text)
    {
        // Whitespace around the number is ignored, and empty, null or non-numeric text gives null
        // rather than 0.
        if (text == null || text.Trim() == "")
            return null;

        if (int.TryParse(text.Trim(), out var newId))
            return newId;
        return null;
    }

    /// <summary>
    /// Converts a string to a boolean
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool? ParseBool(this string text)
    {
        // Same rule as ParseInt: null for empty or unparsable text, otherwise the parsed value.
        if (text == null || text.Trim() == "")
            return null;

        if (bool.TryParse(text.Trim(), out bool val))
            return val;
        return null;
    }

    /// <summary>
    /// a helper to convert the lang string into the ones usable in the library
    /// </summary>
    /// <param name="lang"></param>
    /// <returns></returns>
    public static string GetLang(this string lang)
    {

        // Example: "fr" becomes "en-fr", "ar" becomes "ar-en" and "en" stays as it is; a null
        // input falls to the default and gives "en-".
        return lang switch
        {
            "ar" => "ar-en",
            "en" => "en",
            _ => "en-" + lang,//default
        };
    }

    /// <summary>
    /// Format a long text so that it is cut into several chunks
    /// </summary>
    /// <param name="value"></param>
    /// <param name="length"></param>
    /// <returns></returns>
    public static string SplitStringLonger(string value, int? length)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;
        List<string> list = new List<string>();
        StringBuilder stringBuilder = new StringBuilder();
        string[] words = value.Split(' ');
        foreach (string word in words)
        {
            // Greedy wrap: a word starts a new chunk when adding it plus a space would pass the
            // limit, which is 20 when length is null. Example with 7: "aaa bbb ccc" gives
            // aaa<br/>bbb<br/>ccc. A word longer than the limit still gets a chunk of its own.
            if (stringBuilder.Length > 0 && stringBuilder.Length + word.Length + 1 > length.GetValueOrDefault(20))
            {
                list.Add(stringBuilder.ToString().Trim());
                stringBuilder.Clear();
            }
            stringBuilder.Append(word + " ");
        }

        if (stringBuilder.Length > 0)
            list.Add(stringBuilder.ToString().Trim());

        return string.Join("<br/>", list);
    }
    
    /// <summary>
    /// Corresponding other X codes or leading to changes requiring default rule that lie in the figuer 2 part of the DC and that are not used as base
    /// </summary>
    public static List<string> GetAllXCodesFromCondition(string condition)
    {
        if (string.IsNullOrWhiteSpace(condition))
            return new List<string>();
        // Only the text before the first '/' is read, and only what follows the first '&' in it.
        // Example: "A&B & C/D" gives B and C; with no '&', the result is empty.
        var pluginStart = condition.IndexOf('/');
        var basePart = pluginStart >= 0 ? condition.Substring(0, pluginStart) : condition;
        basePart = basePart.Trim();
        if (basePart.Length == 0)
            return new List<string>();
        var andIndex = basePart.IndexOf('&');
        if (andIndex < 0)
            return new List<string>();
        var supplementaryPart = basePart.Substring(andIndex + 1);
        if (string.IsNullOrWhiteSpace(supplementaryPart))
            return new List<string>();
        var codes = new List<string>();
        foreach (var rawToken in supplementaryPart.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var token = rawToken.Trim();
            if (token.Length > 0)
                codes.Add(token);
        }
        return codes;
    }


}
