/*
 * Describes how MarkdownReport rows are written to and read from CSV with CsvHelper.
 * MarkdownReportMap fixes each property to a column position and attaches converters.
 * ListToStringConverter turns a list-valued column into one separator-joined cell and back again.
 * Each list column takes its own separator constant from MarkdownReport.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine.DeathCertificate.Doris.Output;

/// <summary>
/// Columns are bound by Index rather than by the order of these calls, so the indexes 0 to 11 alone
/// define the file layout. Changing an index moves that column, and existing files then read back
/// into the wrong properties.
/// </summary>
public class MarkdownReportMap : ClassMap<MarkdownReport>
{
    public MarkdownReportMap()
    {
        Map(m => m.Stepcode).Index(0);
        Map(m => m.Satisfied).Index(1);
        Map(m => m.Tentative).Index(2);
        Map(m => m.NewTentative).Index(3);
        Map(m => m.Candidates).Index(4).TypeConverter(new ListToStringConverter(MarkdownReport.CandidatesSep));
        Map(m => m.MultipleCodeModifications).Index(5).TypeConverter(new MultipleCodeModificationConverter(MarkdownReport.MultipleCodeModificationSep));
        Map(m => m.Sequence).Index(6).TypeConverter(new ListToStringConverter(MarkdownReport.SequenceSep));
        Map(m => m.CodeMessage).Index(7);
        Map(m => m.Message).Index(8);
        Map(m => m.RefGuide).Index(9);
        Map(m => m.OtherChoices).Index(10).TypeConverter(new ListToStringConverter(MarkdownReport.OtherChoicesSep));
        Map(m => m.OtherMessages).Index(11).TypeConverter(new MessageStructureListConverter(MarkdownReport.OtherMessagesSep));
    }
}

public class ListToStringConverter : DefaultTypeConverter
{
    private readonly char _separator;

    public ListToStringConverter(char separator)
    {
        _separator = separator;
    }

    public override string ConvertToString(object? value, IWriterRow row, MemberMapData memberMapData)
    {
        if (value is List<string> list)
        {
            // An empty list and a list holding one empty string both write an empty cell. With a
            // ';' separator, ["A","B"] writes "A;B".
            return list.Count > 0 ? string.Join(_separator, list) : string.Empty;
        }

        // Fallback for other types
        try
        {
            return base.ConvertToString(value, row, memberMapData);
        }
        catch (Exception)
        {
            return string.Empty; // Default fallback
        }
    }

    public override object? ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
    {
        try
        {
            // Null or empty text reads back as an empty list. An element that itself contained the
            // separator comes back split into several elements.
            return !string.IsNullOrEmpty(text) ? text.Split(_separator).ToList() : new List<string>();
        }
        catch (Exception)
        {
            return new List<string>(); // Default fallback
        }
    }
}
