using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DorisRuleEngine.Utils;


public static class MermaidSanitizer
{
    /// <summary>
    /// Makes free text fit inside a quoted Mermaid label. Null or empty input gives an empty
    /// string.
    /// </summary>
    public static string SanitizeMermaidText(string text, bool preserveLineBreaks = false)
    {
        if (string.IsNullOrEmpty(text))
            return string.Empty;

        // Line breaks are unified first so that \r\n becomes one break, not two. Each character
        // becomes a Mermaid entity code in a single pass, so no raw ; or # is left to end the
        // text and the codes added are not escaped again.
        var result = text;

        // Normalize line breaks
        result = result.Replace("\r\n", "\n").Replace("\r", "\n");

        // Write the HTML-special and Mermaid-sensitive characters as Mermaid entity codes
        result = Regex.Replace(result, "[&<>\"#;]", m => m.Value switch
        {
            "&" => "#38;",
            "<" => "#60;",
            ">" => "#62;",
            "\"" => "#34;",
            "#" => "#35;",
            _ => "#59;"
        });

        // Handle line breaks
        if (preserveLineBreaks)
            result = result.Replace("\n", "<br/>");
        else
            result = result.Replace("\n", " ");

        return result;
    }

    /// <summary>
    /// Builds an identifier: accents are dropped, other characters become underscores, runs of
    /// underscores collapse and the ends are trimmed. For example "Café-au lait" gives
    /// "Cafe_au_lait". A blank result uses fallback.
    /// </summary>
    public static string SanitizeMermaidId(string text, string fallback = "node")
    {
        if (string.IsNullOrWhiteSpace(text))
            return fallback;

        // Normalize accents and remove combining marks
        var normalized = text.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder();
        foreach (var ch in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                sb.Append(ch);
        }

        // Recompose and keep only letters, numbers, underscore
        var asciiCapable = sb.ToString().Normalize(NormalizationForm.FormC);
        // \p{L} still admits non-ASCII letters that have no decomposition, so the result is not
        // always ASCII.
        var safe = Regex.Replace(asciiCapable, @"[^\p{L}\p{Nd}_]", "_");
        safe = Regex.Replace(safe, @"_+", "_").Trim('_');

        // Avoid reserved names
        if (string.Equals(safe, "end", StringComparison.OrdinalIgnoreCase))
            safe = "EndNode";

        // Fallback if empty
        if (string.IsNullOrWhiteSpace(safe))
            safe = fallback;

        // ID cannot start with "o" or "x" in Mermaid
        if (safe.StartsWith("o") || safe.StartsWith("x"))
            safe = "n_" + safe;

        // The o/x check is case-sensitive and runs after the fallback step, so a fallback
        // beginning with lowercase o or x gets the n_ prefix too.
        return safe;
    }

    // Convenience for sequence participants
    public static string SequenceParticipant(string rawIdOrName)
    {
        var id = SanitizeMermaidId(rawIdOrName, "participant");
        var alias = SanitizeMermaidText(rawIdOrName);
        // The same raw value feeds both the id and the displayed alias, so the label keeps its
        // original spelling.
        return $"participant {id} as \"{alias}\"";
    }

    // Convenience for sequence notes and messages
    public static string SequenceNoteOver(string participantId, string rawText)
    {
        var pid = SanitizeMermaidId(participantId, "participant");
        var txt = SanitizeMermaidText(rawText, preserveLineBreaks: true);
        return $"Note over {pid}: {txt}";
    }

    public static string SequenceMessage(string fromId, string arrow, string toId, string rawMessage)
    {
        var from = SanitizeMermaidId(fromId, "from");
        var to = SanitizeMermaidId(toId, "to");
        var msg = SanitizeMermaidText(rawMessage, preserveLineBreaks: true);
        return $"{from}{arrow}{to}: {msg}";
    }

    // Convenience for flowchart nodes and edges
    public static string FlowchartNode(string rawId, string rawLabel)
    {
        var id = SanitizeMermaidId(rawId, "node");
        var label = SanitizeMermaidText(rawLabel, preserveLineBreaks: true);
        return $"{id}[\"{label}\"]";
    }

    /// <summary>
    /// A null or blank label gives an unlabelled edge. The arrow is inserted as given, without
    /// sanitizing.
    /// </summary>
    public static string FlowchartEdge(string fromId, string toId, string rawLabel = null, string arrow = "-->")
    {
        var from = SanitizeMermaidId(fromId, "from");
        var to = SanitizeMermaidId(toId, "to");

        if (string.IsNullOrWhiteSpace(rawLabel))
            return $"{from} {arrow} {to}";

        var lbl = SanitizeMermaidText(rawLabel, preserveLineBreaks: true);
        return $"{from} {arrow}|\"{lbl}\"| {to}";
    }

}
