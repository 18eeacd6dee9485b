using Expressions;
using DorisRuleEngine.CodEditEngine;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using Doris = DorisRuleEngine.DeathCertificate.Doris;

namespace DorisRuleEngine.Engine;

/// <summary>
/// Provides CoDEdit rule checking functionality for death certificate conditions.
/// </summary>
public class CodEditRulesChecker
{
    private readonly EngineSupport                    _engineSupport;
    private          DeathCertificateDoris _certificate;
    private          HashSet<string>            _checkedAllConditions = new();

    private List<RuleTypeEnum>                  _ruleTypes =
                         new() { RuleTypeEnum.CodEdit };

    /// <summary>
    /// Initializes a new instance of the <see cref="CodEditRulesChecker"/> class.
    /// </summary>
    /// <param name="engineSupport">The engine support instance containing rules and sets.</param>
    /// <param name="certificate">The death certificate to check rules against.</param>
    public CodEditRulesChecker(EngineSupport                    engineSupport,
                               DeathCertificateDoris certificate)
    {
        _certificate   = certificate;
        _engineSupport = engineSupport;
    }

    /// <summary>
    /// Checks rules that have no Left or Right condition requirements (general rules)
    /// </summary>
    /// <returns>List of CodEdit reports for rules that apply to the certificate</returns>
    public List<CodEditReport> CheckRulesWithNoConditions()
    {
        var codEditReports = new List<CodEditReport>();

        foreach (var ruleType in _ruleTypes)
        {
            foreach (var rule in _engineSupport.Rules[ruleType])
            {
                // Only check rules that don't require Left or Right conditions
                if (rule.Left != null || rule.Right != null) continue;

                // The ontology year is passed to the expression check, so the same certificate may
                // pass or fail depending on the classification date.
                if (!Rule.RuleExpressionPass(_certificate, rule.RuleExpression,
                                             _engineSupport.Classification.Ontology.Date.Year))
                    continue;

                var ruleCallBack = new RuleCallBack
                {
                    AdditionalInstructionType    = rule.AdditionalInstructionType,
                    AdditionalInstructionMessage = rule.AdditionalInstructionMessage,
                    RuleId                       = rule.RuleId.ToString(),
                    RefGuide                     = rule.RefGuideReference
                };

                // General rules have no matching condition, so the message is built without any
                // code or term placeholders.
                codEditReports.Add(new CodEditReport(null, null, null, FormatMessage(ruleCallBack, false), ""));
            }
        }

        return codEditReports;
    }

    /// <summary>
    /// Check the rules for CoDEdit
    /// </summary>
    /// <returns>See <see cref="List<CodEditReport>"/></returns>
    public List<CodEditReport> CheckRulesNew()
    {
        var codEditReports = new List<CodEditReport>();

        var conditionBasedOperations = new List<CauseUnaryOperation>
                                       {
                                           CauseUnaryOperation.AllP1,
                                           CauseUnaryOperation.AllP2,
                                           CauseUnaryOperation.AllP1P2
                                       };

        foreach (var ruleType in _ruleTypes)
        {
            foreach (var rule in _engineSupport.Rules[ruleType])
            {
                RuleCallBack ruleCallBack;
                List<Doris.Condition>? postCondition;

                if (!Rule.RuleExpressionPass(_certificate, rule.RuleExpression,
                                             _engineSupport.Classification.Ontology.Date.Year)) continue;

                ruleCallBack = new RuleCallBack
                               {
                                   AdditionalInstructionType    = rule.AdditionalInstructionType,
                                   AdditionalInstructionMessage = rule.AdditionalInstructionMessage,
                                   RuleId                       = rule.RuleId.ToString(),
                                   RefGuide = rule.RefGuideReference
                               };

                // Rules with no Left condition are passed over here, even after their expression
                // matched. CheckRulesWithNoConditions reports those rules.
                if (rule.Left == null) continue;

                // For the AllP1, AllP2 and AllP1P2 operations the rule fires only when every coded
                // condition in the chosen part matches. A single failing condition suppresses the
                // whole report.
                if (rule.AdditionalConditionCheckLeft != null && conditionBasedOperations.Contains(rule.AdditionalConditionCheckLeft.Value))
                {
                    var cons = new List<Doris.Condition>();
                    switch (rule.AdditionalConditionCheckLeft)
                    {
                        case CauseUnaryOperation.AllP1:
                            cons = _certificate.Part1.SelectMany(f => f.Conditions)
                                               .ToList();

                            break;

                        case CauseUnaryOperation.AllP2:
                            cons = _certificate.Part2.Conditions
                                               .Select(f => f)
                                               .ToList();

                            break;
                        case CauseUnaryOperation.AllP1P2:
                            cons = _certificate.Part1.Concat(new List<Field> { _certificate.Part2 })
                                               .SelectMany(f => f.Conditions)
                                               .ToList();

                            break;
                    }

                    // An empty part would make the all-pass check true by default, so it is
                    // skipped instead of producing a report.
                    if (cons.Count == 0)
                        continue;

                    var allConditionsPass = true;
                    foreach (var con in cons)
                    {
                        // Uncoded conditions are ignored rather than counted as failing. A part
                        // that holds only uncoded conditions therefore still produces a report,
                        // listing every condition in it.
                        if (con.Concept == null || con.PostcoordinationCode == null) continue;
                        if ((!rule.LeftSet.OptimizedContains(con))
                         || (!Rule.RuleDurationPass(rule.LeftDuration,
                                                    con))
                         || (!Rule.AdditionalConditionRulePass(_engineSupport,
                                                               _certificate, con, null!,
                                                               rule.AdditionalConditionLeft)))
                        {
                            allConditionsPass = false;

                            break;
                        }
                    }

                    if (!allConditionsPass)
                        continue;

                    // The report message lists every condition of the part, including uncoded ones
                    // skipped above, but no conditions are attached to the report itself.
                    codEditReports.Add(new CodEditReport(null, null, null, FormatMessage(ruleCallBack, cons, false),
                                                         ""));
                }

                else
                {
                    postCondition = new List<Doris.Condition>();
                    foreach (var field in _certificate.Part1.Concat(new List<Field> { _certificate.Part2 })
                                                      .Where(x => x != null && x.Conditions.Count > 0))
                    {
                        foreach (var condition in field.Conditions.Where(x => x.PostcoordinationCode != null))
                        {
                            // look for the correct left condition
                            if (condition.Concept == null || condition.PostcoordinationCode == null) continue;
                            // A plain All operation, or none at all, puts no position limit on the
                            // condition. Any other operation must hold for the condition's field
                            // or position before set membership is tested.
                            if (rule.AdditionalConditionCheckLeft != null &&
                                rule.AdditionalConditionCheckLeft != CauseUnaryOperation.All)
                                if (!CondIsSatisfied(field, condition,
                                                     rule.AdditionalConditionCheckLeft
                                                         .Value)) // we respect the rule.LeftSet if there is a field restriction
                                    continue;

                            // check if the conditions are in the set and the duration is correct
                            if (rule.LeftSet.OptimizedContains(condition)
                             && Rule.RuleDurationPass(rule.LeftDuration,
                                                      condition)
                             && Rule.AdditionalConditionRulePass(_engineSupport,
                                                                 _certificate, condition, null!,
                                                                 rule.AdditionalConditionLeft))
                            {
                                postCondition.Add(condition);
                            }
                        }
                    }

                    // One report collects every matching condition for the rule, rather than one
                    // report per condition.
                    if (postCondition.Count > 0)
                        codEditReports.Add(new CodEditReport(postCondition, null, null,
                                                             FormatMessage(ruleCallBack,
                                                                           postCondition, false), ""));
                }
            }
        }

        return codEditReports;
    }

    /// <summary>
    /// Checks if a condition is satisfied based on the specified operation and field.
    /// </summary>
    /// <param name="f">The field to check the condition in.</param>
    /// <param name="c">The condition to check.</param>
    /// <param name="op">The unary operation to apply.</param>
    /// <returns>True if the condition is satisfied, false otherwise.</returns>
    public bool CondIsSatisfied(Field f, Doris.Condition c, CauseUnaryOperation op)
    {
        switch (op)
        {
            case CauseUnaryOperation.InP1:
                return _certificate.Part1.IsFieldInPart1(f);
            case CauseUnaryOperation.InP2:
                return _certificate.IsPart2Field(f);
            case CauseUnaryOperation.InP1P2:
                return _certificate.Part1.IsFieldInPart1(f) || _certificate.IsPart2Field(f);
            case CauseUnaryOperation.FirstFieldInPartI:
                return _certificate.Part1.InPart1IsFirstField(f);
            case CauseUnaryOperation.LastFieldInPartI:
                return _certificate.Part1.InPart1IsLastField(f);
            case CauseUnaryOperation.FirstConditionInTheField:
                return _certificate.Part1.InFirstConditionInTheField(c);
            case CauseUnaryOperation.LastConditionInTheField:
                return _certificate.Part1.InLastConditionInTheField(c);
            // These operations always return true here, so for them the rule depends only on the
            // set, duration and additional-condition checks.
            case CauseUnaryOperation.InLineC:
                return true;
            case CauseUnaryOperation.InLineD:
                return true;
            case CauseUnaryOperation.InLineA:
                return true;
            case CauseUnaryOperation.InLineB:
                return true;
            case CauseUnaryOperation.LastCondition:
                return true;
            case CauseUnaryOperation.OtherThanTheLastCondition:
                return true;
            case CauseUnaryOperation.FirstCondition:
                // This compares references, so an equal but distinct condition object does not
                // count as first. An empty field would throw here.
                return f.Conditions[0] == c;
            case CauseUnaryOperation.OtherThanTheFirstCondition:
                // IndexOf returns -1 when the condition is absent, which also gives false.
                return f.Conditions.IndexOf(c) > 0;
            case CauseUnaryOperation.ResidualCondition:
                return c.IsResidual();
            case CauseUnaryOperation.ResidualOther:
                return c.IsResidualOther();
            case CauseUnaryOperation.Unspecified:
                return c.IsResidualUnspecified();

            case CauseUnaryOperation.Causal:
                // A condition counts as causal only when it has a non-empty duration.
                return !c.Dur.IsEmpty();
            case CauseUnaryOperation.ExternalCause:
                return true;
            case CauseUnaryOperation.NotExternalCause:
                return true;
            case CauseUnaryOperation.NotCausal:
                return true;
            case CauseUnaryOperation.NoUnderlyingCauseOfDeath:
                return true;
            case CauseUnaryOperation.HaveUnderlyingCauseOfDeath:
                return true;

            // Unlisted operations return false, so a rule that uses one never matches through this
            // path.
            default:
                return false;
        }
    }

    /// <summary>
    /// Checks rules for specific conditions based on conditions in descriptions
    /// </summary>
    /// <returns>List of code edit reports</returns>
    public List<CodEditReport> CheckBackEndRulesForSpecificConditions()
    {
        var codEditReports = new List<CodEditReport>();

        // Check for injury/poisoning without external cause
        codEditReports.AddRange(CheckInjuryWithNoExternalCause());
        codEditReports.AddRange(CheckIntervalConsistency());
        return codEditReports;
    }

    /// <summary>
    /// BER-CE-1: Check for injuries or poisoning without external cause
    /// </summary>
    private List<CodEditReport> CheckInjuryWithNoExternalCause()
    {
        var reports = new List<CodEditReport>();

        // Known IDs from sets.
        const int injuryAndPoisoningSetId = 555;
        const int externalCauseSetId      = 556;

        var injurySet      = Set.GetSetById(_engineSupport.SetsId, injuryAndPoisoningSetId);
        var externalCauseSet = Set.GetSetById(_engineSupport.SetsId, externalCauseSetId);

        var allFields = _certificate.Part1.Concat(new List<Field> { _certificate.Part2 });
        foreach (var cond in allFields.SelectMany(f => f.Conditions))
        {
            
            if (cond.Concept == null || cond.PostcoordinationCode == null) continue;
            // Only coded injury or poisoning conditions can trigger BER-CE-1.
            if (!injurySet.OptimizedContains(cond)) continue;

            
            var hasExternalCause = _certificate.Part1.Concat(new List<Field> { _certificate.Part2 })
                                              .SelectMany(f => f.Conditions)
                                              .Any(c => externalCauseSet.OptimizedContainsInStemOrPostcoordination(c, _engineSupport));

            if (!hasExternalCause)
            {
                var ruleCallBack = new RuleCallBack
                                   {
                                       AdditionalInstructionType    = RuleInstructionMessageType.Report,
                                       AdditionalInstructionMessage = "CoDEdit_Report_injury",
                                       RuleId                 = "BER-CE-1"
                                   };
                reports.Add(new CodEditReport(new List<Doris.Condition> { cond }, null, null,
                                              FormatMessage(ruleCallBack, cond, true), ""));
            }
        }

        return reports;
    }

    /// <summary>
    /// BER-CE-21/22: Check interval consistency
    /// </summary>
    private List<CodEditReport> CheckIntervalConsistency()
    {
        var reports = new List<CodEditReport>();

        // If administrative data is missing we can't perform the age check.
        if (_certificate?.AdministrativeData == null)
            return reports;

        // Age total seconds (if available).
        double? ageTotalSeconds = _certificate.AdministrativeData.Age == null ? null :
                                 _certificate.AdministrativeData.Age.IsEmpty() ? null :
                                 _certificate.AdministrativeData.Age.ToTotalSeconds();

        // All conditions in certificate (Part1 + Part2)
        var allFields = (_certificate.Part1 ?? Enumerable.Empty<Field>())
                      .Concat(_certificate.Part2 == null ? Array.Empty<Field>() : new[] { _certificate.Part2 })
                      .ToList();

        // Last condition in Part 1: take last field that has at least one condition and use its first condition's duration
        var lastPart1Field = _certificate.Part1 == null ? null :
                             _certificate.Part1.Where(f => f != null && f.Conditions.Count > 0).LastOrDefault();

        double? totalIntervalP1 = lastPart1Field?.Conditions == null ? null :
                                 lastPart1Field.Conditions.Select(c =>
                                                                      c?.Dur == null || c.Dur.IsEmpty() ? (double?)null :
                                                                      c.Dur.ToTotalSeconds())
                                              .DefaultIfEmpty(null)
                                              .First();

        // BER-CE-21: duration exceeds age
        var conditionsExceedingAge = new List<Doris.Condition>();

        // BER-CE-22: duration exceeds last Part1 interval (only for non-last Part1 conditions)
        var conditionsExceedingTotalInterval = new List<Doris.Condition>();

        foreach (var field in allFields.Where(f => f?.Conditions != null))
        {
            foreach (var condition in field.Conditions)
            {
                if (condition?.Dur == null || condition.Dur.IsEmpty()) continue;

                var durationSeconds = condition.Dur.ToTotalSeconds();

                // BER-CE-21: duration exceeds age
                if (ageTotalSeconds.HasValue && durationSeconds > ageTotalSeconds.Value) conditionsExceedingAge.Add(condition);
            }
        }

        // BER-CE-22: compare Part1 conditions against last Part1 duration (exclude the last field that contained that first condition)
        foreach (var field in _certificate.Part1.Where(f => f?.Conditions != null))
        {
            foreach (var condition in field.Conditions)
            {
                if (condition?.Dur == null || condition.Dur.IsEmpty()) continue;

                var durationSeconds = condition.Dur.ToTotalSeconds();

                // The field that supplied the reference interval is skipped whole, so its other
                // conditions are never compared against its own first condition.
                if (!totalIntervalP1.HasValue || field == lastPart1Field)
                    continue;
                // For example, a line (a) duration of 2 years against a last-line duration of 1
                // year is reported. Equal durations are not reported.
                if (durationSeconds > totalIntervalP1.Value) conditionsExceedingTotalInterval.Add(condition);
            }
        }

        // All offending conditions go into one report per rule, with their codes and terms joined
        // by ", ".
        if (conditionsExceedingAge.Count > 0)
        {
            var ruleCallBack = new RuleCallBack
                               {
                                   AdditionalInstructionType = RuleInstructionMessageType.Report,
                                   AdditionalInstructionMessage
                                       = "The reported duration of the condition - {0} - exceeds the age of the deceased. Please verify the interval and age information for plausibility.",
                                   RuleId = "BER-CE-21"
                               };
            reports.Add(new CodEditReport(conditionsExceedingAge, null, null,
                                          FormatMessage(ruleCallBack, conditionsExceedingAge, true), ""));
        }

        if (conditionsExceedingTotalInterval.Count > 0)
        {
            var ruleCallBack = new RuleCallBack
                               {
                                   AdditionalInstructionType = RuleInstructionMessageType.Report,
                                   AdditionalInstructionMessage
                                       = "The reported duration of the condition – {0} – exceeds the duration of the last condition in Part I. Please verify the intervals for plausibility.",
                                   RuleId = "BER-CE-22"
                               };
            reports.Add(new CodEditReport(conditionsExceedingTotalInterval, null, null,
                                          FormatMessage(ruleCallBack, conditionsExceedingTotalInterval, true), ""));
        }

        return reports;
    }

    private Doris.MessageStructure FormatMessage(RuleCallBack ruleCallBack, bool isBER = false)
    {
        return new Doris.MessageStructure((int)ruleCallBack.AdditionalInstructionType.Value,
                                          _engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage),
                                          (isBER ? "" : "FER-CE-") + ruleCallBack.RuleId);
    }

    /// <summary>
    /// Formats a message structure with code and term from a condition.
    /// </summary>
    /// <param name="ruleCallBack">The rule callback containing message information.</param>
    /// <param name="c">The condition to extract code and term from.</param>
    /// <param name="isBER">Whether this is a BER rule (affects rule ID prefix).</param>
    /// <returns>A formatted message structure.</returns>
    private Doris.MessageStructure FormatMessage(RuleCallBack ruleCallBack, Doris.Condition c, bool isBER = false)
    {
        try
        {
            var messageText = _engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage);
            // A template that writes placeholders as "{#0}" is rewritten to "{0}" before
            // formatting. Without this, string.Format would reject it, and SafeFormat would then
            // fall back to replacing only the exact "{0}" and "{1}" tokens.
            if (messageText.Contains("{#")) messageText = messageText.Replace("{#", "{");
            var code        = c.PostcoordinationCode?.GetTheCodeString() ?? string.Empty;
            var term        = c.Concept?.GetPreferredTerm(_engineSupport.Language) ?? string.Empty;
            var formatted   = SafeFormat(messageText, code, term);

            return new Doris.MessageStructure((int)ruleCallBack.AdditionalInstructionType.Value, formatted,
                                              (isBER ? "" : "FER-CE-") + ruleCallBack.RuleId);
        }
        catch (FormatException)
        {
            // Fall back to the raw message (no placeholders) if text formatting fails.
            return new Doris.MessageStructure((int)ruleCallBack.AdditionalInstructionType.Value,
                                              _engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage),
                                              (isBER ? "" : "FER-CE-") + ruleCallBack.RuleId);
        }
    }

    /// <summary>
    /// Formats a message structure with comma-separated codes and terms from multiple conditions.
    /// </summary>
    /// <param name="ruleCallBack">The rule callback containing message information.</param>
    /// <param name="conditions">List of conditions to extract codes and terms from.</param>
    /// <param name="isBER">Whether this is a BER rule (affects rule ID prefix).</param>
    /// <returns>A formatted message structure with comma-separated values.</returns>
    private Doris.MessageStructure FormatMessage(RuleCallBack        ruleCallBack,
                                                 List<Doris.Condition> conditions,
                                                 bool                isBER = false)
    {
        var messageText = _engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage);
        if (messageText.Contains("{#")) messageText = messageText.Replace("{#", "{");
        // Codes and terms are joined in the same order, so the n-th code lines up with the n-th
        // term. An uncoded condition adds an empty entry.
        var codes      = string.Join(", ", conditions.Select(c => c.PostcoordinationCode?.GetTheCodeString() ?? string.Empty));
        var terms      = string.Join(", ", conditions.Select(c => c.Concept?.GetPreferredTerm(_engineSupport.Language) ?? string.Empty));
        var formatted  = SafeFormat(messageText, codes, terms);

        return new Doris.MessageStructure((int)ruleCallBack.AdditionalInstructionType.Value, formatted,
                                          (isBER ? "" : "FER-CE-") + ruleCallBack.RuleId);
    }

    /// <summary>
    /// Formats a string safely, returning original if formatting fails.
    /// </summary>
    /// <param name="fmt">The format string.</param>
    /// <param name="args">The format arguments.</param>
    /// <returns>Formatted string or original if formatting fails.</returns>
    private static string SafeFormat(string fmt, params string[] args)
    {
        if (fmt == null) return string.Empty;
        try
        {
            // The first argument is the code string and the second the term string. For example,
            // "{1} ({0})" with a condition coded "XY1" named "Fall" gives "Fall (XY1)".
            return string.Format(fmt, args);
        }
        catch (FormatException)
        {
            // If the format string contains stray braces that are not intended as placeholders, fall back to manual replacement.
            var result = fmt;
            // Only the literal tokens "{0}", "{1}" and so on are replaced, so a template with
            // stray braces still gets its values filled in. Format specifiers such as "{0:N}" stay
            // as written.
            for (var i = 0; i < args.Length; i++) result = result.Replace("{" + i + "}", args[i] ?? string.Empty);

            return result;
        }
    }

    /// <summary>
    /// Checks if all conditions in Part 1 satisfy the specified rule's check set.
    /// </summary>
    /// <param name="ruleCallBack">The rule callback containing the check set.</param>
    /// <returns>True if all Part 1 conditions pass the check set; otherwise, false.</returns>
    private bool CheckAllP1(RuleCallBack ruleCallBack)
    {
        if (ruleCallBack.CheckSet                                           != null
         && _certificate.Part1.All(f => f.Conditions.All(c =>
                                                             ruleCallBack.CheckSet.OptimizedContains(c)))) return true;

        return false;
    }

    /// <summary>
    /// Checks if all conditions in Part 2 satisfy the specified rule's check set.
    /// </summary>
    /// <param name="ruleCallBack">The rule callback containing the check set.</param>
    /// <returns>True if all Part 2 conditions pass the check set; otherwise, false.</returns>
    private bool CheckAllP2(RuleCallBack ruleCallBack)
    {
        // A null CheckSet always gives false. An empty Part II gives true.
        if (ruleCallBack.CheckSet                                                 != null
         && _certificate.Part2.Conditions.All(c => ruleCallBack.CheckSet.OptimizedContains(c))) return true;

        return false;
    }

    /// <summary>
    /// Checks if all conditions in both Part 1 and Part 2 satisfy the specified rule's check set.
    /// </summary>
    /// <param name="ruleCallBack">The rule callback containing the check set.</param>
    /// <returns>True if all Part 1 and Part 2 conditions pass the check set; otherwise, false.</returns>
    private bool CheckAllP1P2(RuleCallBack ruleCallBack)
    {
        // Both parts must pass. An empty certificate passes when a CheckSet is present.
        if (ruleCallBack.CheckSet != null
         && _certificate.Part1.All(f => f.Conditions.All(c =>
                                                             ruleCallBack.CheckSet.OptimizedContains(c)))
         && _certificate.Part2.Conditions.All(c => ruleCallBack.CheckSet.OptimizedContains(c))) return true;

        return false;
    }
}
