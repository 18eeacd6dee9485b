/*
 * Fills in ICD-11 codes and entity titles for the conditions on a death certificate.
 * AddCodeUsingTextualFields walks part 1 line by line and then part 2, passing each line's
 * conditions to GetConditionsFromFieldWithAdditionalInformation. That method auto-codes text-only
 * conditions through the AutoCoding instance and turns existing codes or linearization URIs into
 * titles through the in-memory linearization. Results are stored as new lines in the certificate's
 * extra fields, and the input lines are not modified. Match outcomes are tallied in counters that
 * can be read at any time and zeroed with ResetStatistics.
 */
using OCT.ICD11;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.NewIndex;
using OCT.PostCoordination;
using DorisRuleEngine.DeathCertificate.Standard;
using OCT.Base;

namespace DorisRuleEngine.TextToCode;
/// <summary>
/// Condition with the auto-coding result attached: the match level, a message (a score or a
/// no-match note) and the title resolved from a code or URI. Both constructors only pass the source
/// condition on to the base copy.
/// </summary>
public class ExtendedCondition : DeathCertificate.Standard.Condition
{
    public string? AutoCodingMessage
    {
        get;
        set;
    }

    public MatchLevelEnum? MatchLevel
    {
        get;
        set;
    }

    public string? EntityTitle
    {
        get;
        set;
    }

    public ExtendedCondition(DeathCertificate.Doris.Condition condition) : base(condition)
    {

    }
    public ExtendedCondition(DeathCertificate.Standard.Condition condition) : base(condition)
    {
    }
}
public class TextToCodeConverter
{
    /// <summary>
    /// Both are set by the SingleIndex constructor and left null by the parameterless one; the
    /// linearization is the index's ontology cast to InMemoryLinearization.
    /// </summary>
    public AutoCoding? _autoCoder;
    public InMemoryLinearization? _mms;
    /// <summary>
    /// Match counters, changed here only through Interlocked so concurrent conversions on one
    /// instance do not lose increments. An accepted match bumps the total and either good or other,
    /// so the total equals good plus other, while a rejection counts only as no match.
    /// </summary>
    private int _noOfTextToCodePerformed;
    private int _noOfTextToCodePerformedWithGoodMatch;
    private int _noOfTextToCodePerformedWithNoMatch;
    private int _noOfTextToCodePerformedWithOtherMatch;

    public int NoOfTextToCodePerformed => _noOfTextToCodePerformed;
    public int NoOfTextToCodePerformedWithGoodMatch => _noOfTextToCodePerformedWithGoodMatch;
    public int NoOfTextToCodePerformedWithNoMatch => _noOfTextToCodePerformedWithNoMatch;
    public int NoOfTextToCodePerformedWithOtherMatch => _noOfTextToCodePerformedWithOtherMatch;

    public TextToCodeConverter(SingleIndex theIndex)
    {
        _autoCoder = new AutoCoding(theIndex);
        _mms = (InMemoryLinearization?)theIndex.TheOntology;
    }

    public TextToCodeConverter()
    {

    }
    /// <summary>
    /// Zeroes the four counters one at a time, so a conversion running at the same moment may land
    /// between two of the exchanges.
    /// </summary>
    public void ResetStatistics()
    {
        Interlocked.Exchange(ref _noOfTextToCodePerformed, 0);
        Interlocked.Exchange(ref _noOfTextToCodePerformedWithGoodMatch, 0);
        Interlocked.Exchange(ref _noOfTextToCodePerformedWithNoMatch, 0);
        Interlocked.Exchange(ref _noOfTextToCodePerformedWithOtherMatch, 0);
    }
    /// <summary>
    /// Add code into the DC standard. It starts by adding codes in part 1, from the first line to the
    /// last one. Then it adds codes in part 2.
    /// The processed lines are stored in the extra fields of the DC.
    /// </summary>
    /// <param name="dcs"></param>
    /// <param name="lang"></param>
    /// <param name="useFreePostcoordinationMatch"></param>
    public void AddCodeUsingTextualFields(DeathCertificateStandard dcs, Language lang, bool useFreePostcoordinationMatch)
    {
        // Each input line yields one processed line, even when it has no conditions, so positions
        // in ProcessedPart1 match those of Part1.
        var part1 = new List<Line>();
        foreach (var line in dcs.Part1)
        {
            var line2 = new Line();
            foreach (var ex in GetConditionsFromFieldWithAdditionalInformation(line.Conditions, lang, useFreePostcoordinationMatch))
            {
                line2.Conditions.Add(ex);
            }

            part1.Add(line2);
        }
        dcs.ExtraFields.Add("ProcessedPart1", part1);
        var part2 = new Line();
        // An empty part 2 is not sent to the converter, but an empty Line is still stored under
        // ProcessedPart2.
        if (dcs.Part2.Conditions.Any())
        {
            foreach (var ex in GetConditionsFromFieldWithAdditionalInformation(dcs.Part2.Conditions, lang, useFreePostcoordinationMatch))
            {
                part2.Conditions.Add(ex);
            }
        }

        dcs.ExtraFields.Add("ProcessedPart2", part2);
    }


    /// <summary>
    /// This function returns code from a text field and additional information about the coding process such
    /// as the match-level
    /// </summary>
    /// <param name="conditions"></param>
    /// <param name="lang"></param>
    /// <param name="useFreePostcoordinationMatch"></param>
    /// <returns></returns>
    private List<ExtendedCondition> GetConditionsFromFieldWithAdditionalInformation(List<DeathCertificate.Standard.Condition> conditions, Language lang, bool useFreePostcoordinationMatch)
    {
        // Holds one ExtendedCondition per input condition, in input order, and may drop uncoded
        // ones at the end. Example: a text-only condition followed by one that carries a code
        // leaves only the second entry, because an input already carries a code.
        var list = new List<ExtendedCondition>(conditions.Count);
        var anyInputCoded = false;
        for (var i = 0; i < conditions.Count; i++)
        {
            var c = conditions[i];

            // The slot is filled first so that list[i] can be overwritten with the finished copy
            // at the end of the iteration.
            list.Add(new ExtendedCondition(c));

            ExtendedCondition copy = new ExtendedCondition(c);
            //treat the case where the a code has to be retrieved from text
            if (
                !string.IsNullOrWhiteSpace(c.Text) &&
                string.IsNullOrWhiteSpace(c.Code) &&
                string.IsNullOrWhiteSpace(c.LinearizationURI) &&
                string.IsNullOrWhiteSpace(c.FoundationURI))
            {
                // Auto-coding runs only when the condition has text and has no code, no
                // linearization URI and no foundation URI.
                var res = _autoCoder.GetBestMatch(c.Text, null, useFreePostcoordinationMatch);
                // A match is accepted only with a level other than NoMatch and a score strictly
                // above 0.5; a score of exactly 0.5 is handled as no match.
                if (res.MatchLevel != MatchLevelEnum.NoMatch && res.MatchScore > 0.5)
                {
                    Interlocked.Increment(ref _noOfTextToCodePerformed);
                    copy.Code = res.TheCode;
                    // The linearization URI goes through the ICD11Helper conversion before being
                    // stored, while the foundation URI is stored as returned.
                    copy.LinearizationURI = ICD11Helper.LinURIWithReleaseIdToLinURIWithoutReleaseId(res.LinearizationURI);
                    copy.FoundationURI = res.FoundationURI;
                    copy.MatchLevel = res.MatchLevel;
                    if (res.MatchLevel == MatchLevelEnum.GoodMatch)
                        Interlocked.Increment(ref _noOfTextToCodePerformedWithGoodMatch);
                    else
                        Interlocked.Increment(ref _noOfTextToCodePerformedWithOtherMatch);
                    copy.AutoCodingMessage = $"score:{res.MatchScore}";
                    // The interval is copied from the input only when a match is accepted.
                    copy.Interval = conditions[i].Interval;
                }
                else
                {
                    // The copy keeps its empty code and URIs, so the title step below finds
                    // nothing to resolve for it.
                    copy.MatchLevel = MatchLevelEnum.NoMatch;
                    Interlocked.Increment(ref _noOfTextToCodePerformedWithNoMatch);
                    copy.AutoCodingMessage = $"No proper match found for the textual entry";
                }
            }


            //treat the case where the text must be filled for post coordinated code
            if (!string.IsNullOrWhiteSpace(c.Code))
            {
                // A code or linearization URI in the input marks the field as coded, which later
                // removes the entries that had neither. When the code parses as a postcoordination
                // code set, the copy gets its label as title and its code and URIs are blanked, so
                // only the title is carried forward. A code that fails to parse stays as given.
                anyInputCoded = true;
                if (PostcoordinationCodeSet.CreateFromCode(_mms, c.Code, true) is { Error: false } pcResult)
                {
                    copy.EntityTitle = pcResult.PCCS.GetLabel(lang, true, false);
                    copy.Code = "";
                    copy.LinearizationURI = "";
                    copy.FoundationURI = "";
                }

            }
            else if (!string.IsNullOrWhiteSpace(c.LinearizationURI))
            {
                anyInputCoded = true;
                if (PostcoordinationCodeSet.CreateFromLinUri(_mms, c.LinearizationURI, true) is { Error: false } pcResult)
                {
                    copy.EntityTitle = pcResult.PCCS.GetLabel(lang, true, false);
                    copy.Code = "";
                    copy.LinearizationURI = "";
                    copy.FoundationURI = "";
                }
            }
            else if (!string.IsNullOrWhiteSpace(copy.Code))
            {
                // This branch and the next handle a code or URI produced by the auto-coding above:
                // the title is added, but the code and URIs are kept.
                if (PostcoordinationCodeSet.CreateFromCode(_mms, copy.Code, true) is { Error: false } pcResult)
                {
                    copy.EntityTitle = pcResult.PCCS.GetLabel(lang, true, false);
                }
            }
            else if (!string.IsNullOrWhiteSpace(copy.LinearizationURI))
            {
                if (PostcoordinationCodeSet.CreateFromLinUri(_mms, copy.LinearizationURI, true) is { Error: false } pcResult)
                {
                    copy.EntityTitle = pcResult.PCCS.GetLabel(lang, true, false);
                }
            }

            list[i] = copy;
        }

        // Removal is checked against the input conditions, so text-only entries are dropped even
        // when auto-coding found a code for them.
        if (anyInputCoded)
        {
            List<int> indices = new();
            for (int j = 0; j < conditions.Count; j++)
            {
                var c = conditions[j];
                if (string.IsNullOrWhiteSpace(c.Code) && string.IsNullOrWhiteSpace(c.LinearizationURI))
                {
                    indices.Add(j);
                }
            }
            // Positions are removed from the highest down so that earlier removals do not shift
            // the positions still to remove.
            for (int j = indices.Count - 1; j >= 0; j--)
            {
                list.RemoveAt(indices[j]);
            }
        }

        return list;
    }
}
