/*
 * Works out the underlying cause (UC) of a death certificate by running a queue of rule steps.
 * ExecuteReasoner builds ReasonerSupport and runs the ICD-11 pre-checks. It then repeatedly takes
 * the head of EvalRuleset, sends it by SeqType to one of four checkers, stores the step's UC
 * concept in StepTUC and dequeues it. Each checker calls EvaluateRuleConditions per rule, which
 * tests global, other, unary and binary conditions through a label map built per call and then
 * performs the rule's actions. Unary checks read EvalRuleset[0] as the current step, so they only
 * make sense inside that loop; afterwards come maternal post-steps, postcoordination merging and a
 * UC update.
 */
using System.Runtime.ExceptionServices;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.Engine;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Models;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions;
using Expressions.DurationNS;
using Newtonsoft.Json;
using OCT;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using Action = DorisRuleEngine.MainSteps.Action;
using Condition = DorisRuleEngine.DeathCertificate.Doris.Condition;

namespace DorisRuleEngine.Engine;

/// <summary>
/// Reasoner for the rules, works on the in memory ontology
/// </summary>
public class DCReasoner
{
    /// <summary>
    /// Supplies the ruleset, the classification handler, localized texts, named sets, path mappings
    /// and age data that every evaluation below reads.
    /// </summary>
    private readonly EngineSupport _engineSupport;
    /// <summary>
    /// Created anew by each ExecuteReasoner call from the queued steps. It holds EvalRuleset,
    /// StepApplied, RuleApplied, StepTUC, UCChange and the shared RuleLogger. It stays null until
    /// ExecuteReasoner assigns it, so GetLogger and every checker depend on that call coming first.
    /// </summary>
    private ReasonerSupport _reasonerSupport;
    /// <summary>
    /// Mutated in place throughout. UCComputed, Part1Sequences, UCComputedSequences, SavedSequences
    /// and Comments are all written here, so the caller sees every result on the same object it
    /// passed in.
    /// </summary>
    private DeathCertificateDoris _certificate;
    /// <summary>
    /// Handed to PerformActions.PerformAction for every action; within this class it has no other
    /// effect on evaluation.
    /// </summary>
    private readonly bool _fullyAutomatic;
    
    /// <summary>
    /// Static and settable, so one value is shared by every reasoner instance in the process.
    /// </summary>
    public static string Lang { get; set; } = "en";
    /// <summary>
    /// Always false, because it returns a static readonly field that is initialised to false.
    /// </summary>
    public static bool ShowTextualDescription => _showTextualDescription;

    /// <summary>
    /// When true, a failing condition does not end a rule early: every remaining condition is still
    /// evaluated and logged before the rule is rejected. The initial true is replaced by the
    /// constructor argument, whose default is false.
    /// </summary>
    private readonly bool _debugLevel = true;
    private static readonly bool _showTextualDescription = false;

    /// <summary>
    /// Create a new DCReasoner instance for a given certificate and ontology ruleset.
    /// </summary>
    /// <param name="engineSupport"></param>
    /// <param name="certificate">Death Certificate to be checked for errors</param>
    /// <param name="fullyAutomatic">Interactive mode, does not change UC</param>
    /// <param name="debugLevel"></param>
    public DCReasoner(
        EngineSupport engineSupport,
        DeathCertificateDoris certificate,
        bool fullyAutomatic = true,
        bool debugLevel = false
    )
    {
        // Stores its arguments without any checks; null inputs only surface once ExecuteReasoner
        // runs.
        _certificate = certificate;
        _engineSupport = engineSupport;
        _debugLevel = debugLevel;
        _fullyAutomatic = fullyAutomatic;
    }

    /// <summary>
    /// Execute the rules found on the ruleset for
    /// the certificate given to the class
    /// </summary>
    /// <exception cref="ArgumentNullException">Certificate null or ruleset is not defined</exception>
    /// <exception cref="NullReferenceException">Condition binary operation not found!</exception>
    /// <exception cref="DorisInternalErrorException">Reached the limit of step evaluations</exception>
    public void ExecuteReasoner()
    {
        // Counts loop passes. Each pass removes exactly one step, so the count can only pass the
        // limit below if steps are added to EvalRuleset while the loop runs.
        int computationalErrorCounter = 0;

        // Only rules whose SpecialInstruction is null or false are queued. ToList builds a new
        // list, so dequeuing steps never shrinks _engineSupport.RuleSet, which GetStepConcept
        // later walks in its full order.
        _reasonerSupport = new ReasonerSupport(_engineSupport.RuleSet
            .Where(r => r.SpecialInstruction is null or false).ToList());
        // Built before validation so that the same instance serves both the pregnancy check here
        // and the maternal post-step check after the loop.
        MaternalDeathEngine maternaDeathEngine = new MaternalDeathEngine(_certificate, _engineSupport, _reasonerSupport);

        // Throws ArgumentNullException when the certificate or the ruleset is null, before any
        // certificate field is read below.
        InputValidate();

        // The pregnancy warning and the perinatal pre-steps run only under the ICD-11
        // classification, and before any queued step.
        if (_engineSupport.Classification.GetClassification == Classification.ICD11)
        {
            if (maternaDeathEngine.IsPregnancyMentioned())
            {
                // The warning text and the rule id are appended as new lines, so warnings and rule
                // ids already on the computed UC stay in place.
                String message = _engineSupport.GetText("RE_W_P_PregnancyMentioned");

                _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(message);
                _certificate.UCComputed.RuleId = _certificate.UCComputed.RuleId.AddNextLine("BER-DRS-2");
                // Building or serializing the markdown report may throw. The exception is
                // swallowed so that reasoning continues, and the warning and rule id above are
                // already recorded either way.
                try
                {
                    MarkdownReport report = new MarkdownReport("MCC", true, "", "", null, null, null, 1, message, "",
                        null, null, "BER-DRS-2");
                    _certificate.UCComputed.ReportMarkdown =
                        _certificate.UCComputed.ReportMarkdown.AddNextLine(report.Serialize());
                }
                catch (Exception)
                {
                    // do nothing, error in handling the markdown
                }
            }

            // When PerinatalDeath.IsAgeWithin1Y holds, the perinatal pre-steps run with the same
            // certificate and ReasonerSupport that the step loop uses afterwards.
            if (PerinatalDeath.IsAgeWithin1Y(_certificate))
            {
                PerinatalDeath.CheckRulePerinatalPreSteps(_engineSupport, _reasonerSupport, _certificate);
            }
        }

        // Multiple cause coding is taken from Part 1 and Part 2 after the pre-steps and before any
        // queued step runs.
        _certificate.UCComputed.MultipleCauseCoding =
            MultipleCauseCoding.GetMultipleCauseCoding(_certificate.Part1, _certificate.Part2);

        // Both reports get a trailing newline, so that text appended by the steps starts on its
        // own line. The property pattern is false when UCComputed or the report is null or empty,
        // and those are left untouched.
        if (_certificate is { UCComputed.ReportShort.Length: > 0 } &&
            !_certificate.UCComputed.ReportShort.EndsWith("\n"))
        {
            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort + "\n";
        }

        if (_certificate is { UCComputed.ReportFull.Length: > 0 } && !_certificate.UCComputed.ReportFull.EndsWith("\n"))
        {
            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull + "\n";
        }

        // Works as a queue. The head, EvalRuleset[0], is the step being evaluated, and this loop
        // removes it only at the end of the pass, because unary conditions read it as the current
        // step for their loop check.
        while (_reasonerSupport.EvalRuleset.Count > 0)
        {
            // The exception is raised on the 502nd pass. With a queue that never grows, a ruleset
            // of 40 steps finishes in 40 passes and never reaches it.
            computationalErrorCounter++;
            // exit on the while loop for safety, in case there is a update error on the certificate
            if (computationalErrorCounter > 501)
            {
                throw new DorisInternalErrorException(_engineSupport.GetText("RE_E_ComputationalError"));
            }

            // Clears any earlier marks of this step and its rules, so that StepApplied and
            // RuleApplied reflect only the run about to start. Global conditions about applied
            // steps read StepApplied.
            _reasonerSupport.StepApplied.Remove(_reasonerSupport.EvalRuleset[0]);
            foreach (var rule in _reasonerSupport.EvalRuleset[0].Rules)
            {
                _reasonerSupport.RuleApplied.Remove(rule);
            }

            // Picks the evaluation shape: the whole of Part 1, adjacent pairs of Part 1 lines,
            // every computed sequence, or adjacent pairs inside every sequence. A SeqType outside
            // these four runs no rules, but the step still gets a StepTUC entry and is dequeued.
            switch (_reasonerSupport.EvalRuleset[0].SeqType)
            {
                case RuleSetEvSeq.SingleSeq:
                    CheckRulesWithSingleSequence(_reasonerSupport.EvalRuleset[0]);
                    break;
                case RuleSetEvSeq.SingleSeqOfPairs:
                    CheckRulesWithSingleSequenceOfPairs(_reasonerSupport.EvalRuleset[0]);
                    break;
                case RuleSetEvSeq.MultipleSeq:
                    CheckRulesWithMultipleSequences(_reasonerSupport.EvalRuleset[0]);
                    break;
                case RuleSetEvSeq.MultipleSeqOfPairs:
                    CheckRulesWithMultipleSequencesOfPairs(_reasonerSupport.EvalRuleset[0]);
                    break;
            }

            // StepTUC keeps, per step name, the UC concept as it stands after the step, or null
            // when there is no UC. GetStepConcept reads it for IsPostProc conditions. A step that
            // runs twice overwrites its entry.
            if (_certificate.UCComputed.UC != null)
            {
                _reasonerSupport.StepTUC[_reasonerSupport.EvalRuleset[0].Step] = _certificate.UCComputed.UC.Concept;
            }
            else
            {
                _reasonerSupport.StepTUC[_reasonerSupport.EvalRuleset[0].Step] = null;
            }

            // Dequeued after recording, even when a checker returned early because an action asked
            // to break.
            _reasonerSupport.EvalRuleset.RemoveAt(0);
        }

        // Maternal post-steps run once, after the whole queue, and only under ICD-11.
        if (_engineSupport.Classification.GetClassification == Classification.ICD11)
        {
            maternaDeathEngine.CheckRuleMaternalPostSteps();
        }

        // Repeated stems in the UC's postcoordination code are merged. On any problem the same
        // condition object comes back unchanged.
        if (_certificate.HasUCConceptComputed())
        {
            _certificate.UCComputed.UC = ProcessPostcoordinationCondition(_certificate.UCComputed.UC);
        }

        // Checked again because the previous step may have replaced the UC condition with a newly
        // built one.
        if (_certificate.HasUCConceptComputed())
            _certificate.UpdateUC(_engineSupport.Classification.GetClassification, _engineSupport);
    }

    /// <summary>
    /// Returns cond itself when the code is blank, already merged or cannot be rebuilt. Otherwise
    /// it returns a new Condition built from the merged code set. Every exception, including a
    /// failed cast of the ontology or a null cond, is caught and also yields cond.
    /// </summary>
    public Condition ProcessPostcoordinationCondition(Condition cond)
    {
        try
        {
            string codeString = cond.GetFullCode();
            string newCodeString = ProcessPostcoordinationCodes(codeString);
            // ProcessPostcoordinationCodes returns null for a blank code or for one it would not
            // change. Between them, the two tests catch every no-change case.
            if (newCodeString == null || codeString == newCodeString) return cond;
            // The code set is rebuilt from the merged code, and the ontology must be usable as an
            // ILinearization for the cast to hold.
            var t = PostcoordinationCodeSet.CreateFromCode((ILinearization)_engineSupport.Classification.Ontology, newCodeString, true);
            // A set Error flag means the merged string did not build a valid code set against the
            // ontology, and the original condition is kept.
            if (t.Error == false) return new Condition(t.PCCS);
            return cond;
        }
        catch (Exception)
        {
            return cond;
        }
    }

    /// <summary>
    /// Merges segments that share a stem code. The input is split on '/', and each segment is split
    /// on '&amp;' into a stem and axis values, all trimmed. The axis values of a repeated stem
    /// collect under its first occurrence, without duplicates or empties. Example: "A1 / B2 &amp;
    /// C3 / A1 &amp; D4" becomes "A1 &amp; D4 / B2 &amp; C3". Returns null when the input is blank
    /// or the result equals the input.
    /// </summary>
    public string? ProcessPostcoordinationCodes(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return null;

        // The output is rejoined with " / " and " & ", so input spaced differently yields a
        // non-null result even with no repeated stem. Example: "A1/B2" returns "A1 / B2".
        var segments = input.Split('/')
            .Select(p => p.Trim())
            .ToList();

        // Keyed by stem code. The index is the position of the stem's first segment and fixes its
        // place in the output. The tuple is a value type, but values is a List reference, so the
        // Add below reaches the stored list.
        var axisMap = new Dictionary<string, (int index, List<string> values)>();

        for (int i = 0; i < segments.Count; i++)
        {
            var parts = segments[i].Split('&')
                .Select(p => p.Trim())
                .ToList();

            // parts[0] is the stem. Split always returns at least one element, so an empty segment
            // gives an empty stem key rather than an exception.
            string codeKey = parts[0];
            var rest = parts.Skip(1).ToList();

            if (!axisMap.ContainsKey(codeKey))
            {
                axisMap[codeKey] = (i, new List<string>());
            }

            foreach (var p in rest)
            {
                // Empty axis values, such as those left by a trailing '&', are dropped, as are
                // values already collected for the stem. Comparison is exact and case-sensitive.
                if (!string.IsNullOrEmpty(p) &&
                    !axisMap[codeKey].values.Contains(p))
                {
                    axisMap[codeKey].values.Add(p);
                }
            }
        }

        // códigos repetidos entre si devem ocorrer juntados com as suas axis brackets na posição do primeiro código
        var emittedIndexes = new HashSet<int>();
        var reconstructed = new List<string>();

        // Ordering by first-occurrence index keeps the stems in the order they first appeared,
        // each emitted once with every axis value gathered for it.
        foreach (var entry in axisMap.Values.OrderBy(v => v.index))
        {
            emittedIndexes.Add(entry.index);
            var originalParts = segments[entry.index].Split('&');
            string codeKey = originalParts[0].Trim();

            if (entry.values.Count > 0)
            {
                reconstructed.Add(codeKey + " & " + string.Join(" & ", entry.values));
            }
            else
            {
                reconstructed.Add(codeKey);
            }
        }

        // Append segments that were not part of repeated patterns
        for (int i = 0; i < segments.Count; i++)
        {
            var originalParts = segments[i].Split('&');
            string codeKey = originalParts[0].Trim();

            if (!axisMap.ContainsKey(codeKey) && !emittedIndexes.Contains(i))
            {
                reconstructed.Add(segments[i]);
            }
        }

        string result = string.Join(" / ", reconstructed);
        // Null tells the caller that the string did not change.
        return result != input ? result : null;
    }

    /// <summary>
    /// Validate that the certificate and the ruleset are defined
    /// </summary>
    /// <exception cref="ArgumentNullException">Certificate null or ruleset is not defined</exception>
    public void InputValidate()
    {
        if (_certificate == null || _engineSupport.RuleSet == null)
        {
            throw new ArgumentNullException("Death certificate or ruleset not defined");
        }
    }

    /// <summary>
    /// Returns the logger for all steps and rules evaluations.
    /// </summary>
    public List<RuleLogger> GetLogger()
    {
        // Valid only after ExecuteReasoner, the only place _reasonerSupport is assigned; called
        // earlier, this access throws NullReferenceException.
        return _reasonerSupport.RuleLogger;
    }

    /// <summary>
    /// Runs each rule of the step, in order, against the whole of Part 1, or against SavedSequences
    /// for rules marked SaveSequence. Satisfied rules are marked in RuleApplied and the step in
    /// StepApplied. Each evaluated rule gets a log entry, and all of them join the shared log after
    /// the loop. The loop ends early when an action requests a break, or after the first satisfied
    /// rule when the step has Break set.
    /// </summary>
    private void CheckRulesWithSingleSequence(StepInstructions ruleSet)
    {
        List<RuleLogger> ruleLogger = new();
        bool breakAction = false;
        // CleanPotential clears the potential-UCOD flags before any rule runs, so flags set by
        // earlier steps do not carry into this one.
        if (ruleSet.CleanPotential)
        {
            _certificate.ResetPotentialUCOD();
        }

        foreach (var rule in ruleSet.Rules)
        {
            RuleLogger ruleLog = new("", new List<OperationLogger>());
            // The default target is the certificate's own Part 1 list. A SaveSequence entry
            // anywhere in the rule's special actions switches the target to the saved sequence
            // instead.
            List<Field> actualSeq = _certificate.Part1;
            if (rule.SpecialActions != null)
            {
                foreach (var specialAction in rule.SpecialActions)
                {
                    if (specialAction == SpecialAction.SaveSequence)
                    {
                        actualSeq = _certificate.SavedSequences;
                    }
                }
            }

            bool evalRule =
                EvaluateRuleConditions(actualSeq, _certificate.UCComputed, null, rule, ruleLog, out breakAction);

            if (evalRule)
            {
                _reasonerSupport.RuleApplied.Add(rule);
                _reasonerSupport.StepApplied.Add(ruleSet);
            }

            // The entry is added before its fields are filled. It is a reference, so the
            // assignments below still show in the list.
            ruleLogger.Add(ruleLog);

            ruleLog.Message = rule.ToString(evalRule);
            ruleLog.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
            ruleLog.DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
            ruleLog.RuleSequenceName = ruleSet.Name;
            ruleLog.Name = rule.Name;
            ruleLog.Satisfied = evalRule;
            // Single-sequence runs always log their entries as sequence 0.
            ruleLog.Sequence = 0;
            // On a break, the candidate is the computed UC code when one exists. Otherwise, if an
            // action left a candidate on this entry, it is replaced by the last logged entry whose
            // candidate is non-empty. Every branch ends the rule loop, and the step descriptions
            // and logs are still written below.
            if (breakAction)
            {
                if (_certificate.GetUCComputed(_engineSupport.Classification.GetClassification) != "")
                {
                    ruleLog.Candidate = _certificate.GetUCComputed(_engineSupport.Classification.GetClassification);
                    ruleLog.CandidateConcept = _certificate.GetUCConceptComputed();
                    break;
                }
                else if (ruleLog.Candidate != "")
                {
                    var r = ruleLogger.Any(rl => rl.Candidate != "" && rl.Candidate != null)
                        ? ruleLogger.Last(rl => rl.Candidate != "" && rl.Candidate != null)
                        : null;
                    if (r is null)
                        break;
                    ruleLog.Candidate = r.Candidate;
                    ruleLog.CandidateConcept = r.CandidateConcept;
                    break;
                }

                break;
            }
            else if (evalRule)
            {
                // A satisfied rule that did not break records the UC as its actions left it as the
                // candidate.
                ruleLog.Candidate = _certificate.GetUCComputed(_engineSupport.Classification.GetClassification);
                ruleLog.CandidateConcept = _certificate.GetUCConceptComputed();
            }
            else
            {
                ruleLog.Candidate = "";
            }

            // With Break set, the first satisfied rule ends the step, and later rules are neither
            // evaluated nor logged.
            if (evalRule && ruleSet.Break)
            {
                break;
            }
        }

        // Step descriptions are reported once, after the rules, against the UC as it stands at
        // that point.
        if (ruleSet.Description != null)
        {
            ruleSet.Description.AddToReport(_engineSupport, _certificate.UCComputed, _certificate.UCComputed.UC,
                _certificate.Part1, _certificate.SavedSequences, null, generatedByRule: true);
        }

        if (ruleSet.DescriptionPost != null)
        {
            ruleSet.DescriptionPost.AddToReport(_engineSupport, _certificate.UCComputed, _certificate.UCComputed.UC,
                _certificate.Part1, _certificate.SavedSequences, null, generatedByRule: true);
        }

        // Appended last, so the shared log holds this step's entries in rule order, after those of
        // earlier steps.
        _reasonerSupport.RuleLogger.AddRange(ruleLogger);
    }

    /// <summary>
    /// Slides a window of two adjacent lines over the plausible Part 1 lines and runs every rule on
    /// each window. Example: four lines give the windows (0,1), (1,2) and (2,3); fewer than two
    /// lines give none. Each rule keeps one log entry across all windows, holding the window
    /// indexes where it held and its candidates. A break requested by an action returns at once,
    /// skipping the log append and the step descriptions.
    /// </summary>
    private void CheckRulesWithSingleSequenceOfPairs(StepInstructions ruleSet)
    {
        bool breakAction = false;

        if (ruleSet.CleanPotential)
        {
            _certificate.ResetPotentialUCOD();
        }

        var currentList = _certificate.Part1.GetSequencePlausible();
        // One log entry per rule, keyed by the rule, so ToDictionary throws ArgumentException if
        // Rules holds the same rule twice.
        var ruleLogger = ruleSet.Rules.ToDictionary(k => k, v => new RuleLogger("", new List<OperationLogger>()));
        for (var ic = 0; ic < currentList.Count - 1; ic++)
        {
            List<Field> currentListlist = currentList.GetRange(ic, 2);

            foreach (var rule in ruleSet.Rules)
            {
                List<Field> actualSeq = currentListlist;
                if (rule.SpecialActions != null)
                {
                    foreach (var specialAction in rule.SpecialActions)
                    {
                        if (specialAction == SpecialAction.SaveSequence)
                        {
                            actualSeq = _certificate.SavedSequences;
                        }
                    }
                }

                bool evalRule =
                    EvaluateRuleConditions(actualSeq, _certificate.UCComputed, null, rule, ruleLogger[rule],
                        out breakAction);

                if (breakAction)
                {
                    return;
                }

                ruleLogger[rule].Message = rule.ToString(evalRule);
                ruleLogger[rule].DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                ruleLogger[rule].DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                ruleLogger[rule].RuleSequenceName = ruleSet.Name;
                ruleLogger[rule].Name = rule.Name;
                ruleLogger[rule].Sequence = 0;

                // Satisfied is only ever set to true here, so a rule that held on any window stays
                // satisfied even if it fails on later ones.
                if (evalRule)
                {
                    ruleLogger[rule].Satisfied = evalRule;
                    ruleLogger[rule].SequencePairEval.Add(ic);
                    // The first hit sets the candidate and later hits append to it. Example: hits
                    // on windows 0 and 2 give "X, Y", where X and Y are the UC codes computed
                    // after each hit.
                    if (ruleLogger[rule].Candidate == "" || ruleLogger[rule].Candidate == null)
                    {
                        ruleLogger[rule].Candidate =
                            _certificate.GetUCComputed(_engineSupport.Classification.GetClassification);
                    }
                    else
                    {
                        ruleLogger[rule].Candidate +=
                            ", " + _certificate.GetUCComputed(_engineSupport.Classification.GetClassification);
                    }

                    ruleLogger[rule].CandidateConcept = _certificate.GetUCConceptComputed();
                }

                // Break only ends the rule loop for the current window; the next window is still
                // evaluated.
                if (evalRule && ruleSet.Break)
                {
                    break;
                }
            }

            // Scanning stops after the first window whose first line holds a potential UCOD and
            // whose second does not, and the later windows are not evaluated.
            if (currentListlist[0].IsFieldPotentialUCOD() && !currentListlist[1].IsFieldPotentialUCOD())
            {
                break;
            }
        }

        // Entries for rules never reached, as when no window exists, are still appended with their
        // empty initial values.
        _reasonerSupport.RuleLogger.AddRange(ruleLogger.Values.ToList());
        if (ruleSet.Description != null)
        {
            ruleSet.Description.AddToReport(_engineSupport, _certificate.UCComputed, _certificate.UCComputed.UC,
                _certificate.SavedSequences, currentList, null, generatedByRule: true);
        }

        if (ruleSet.DescriptionPost != null)
        {
            ruleSet.DescriptionPost.AddToReport(_engineSupport, _certificate.UCComputed, _certificate.UCComputed.UC,
                _certificate.SavedSequences, currentList, null, generatedByRule: true);
        }
    }

    /// <summary>
    /// Splits Part 1 into sequences, evaluates the step's rules on each sequence with its own
    /// UCComputed, then adopts the result of one chosen sequence. On each sequence the first
    /// satisfied rule ends evaluation, whatever the step's Break flag. The chosen sequence is the
    /// one that reaches furthest to a potential UCOD, and its UC, logs and index become the
    /// certificate's. An action requesting a break returns at once, before any sequence is chosen.
    /// </summary>
    private void CheckRulesWithMultipleSequences(StepInstructions ruleSet)
    {
        // Sequences are rebuilt on every call. MapSequenceCond fills Part1SequencesMapping, which
        // is used below to translate sequence conditions back to the certificate's own conditions.
        _certificate.Part1Sequences = _certificate.ComputeSequences(_certificate.Part1, true);
        _certificate.MapSequenceCond();
        _certificate.UCComputedSequences = new List<UCComputed>();
        // One UCComputed per sequence, each built from the certificate's current one, so setting
        // UC on one sequence's object does not change another's.
        _certificate.Part1Sequences.ForEach(seq => { _certificate.UCComputedSequences.Add(new UCComputed(_certificate.UCComputed)); });
        bool breakAction = false;

        if (_certificate.Part1Sequences.Count != _certificate.UCComputedSequences.Count)
        {
            throw new Exception("Error on computing sequences in rulesPre");
        }

        for (var i = 0; i < _certificate.Part1Sequences.Count; i++)
        {
            _certificate.UCComputedSequences[i].RuleLogger.Clear();
            foreach (var rule in ruleSet.Rules)
            {
                RuleLogger ruleLog = new("", new List<OperationLogger>());
                List<Field> actualSeq = _certificate.Part1Sequences[i];
                if (rule.SpecialActions != null)
                {
                    foreach (var specialAction in rule.SpecialActions)
                    {
                        if (specialAction == SpecialAction.SaveSequence)
                        {
                            actualSeq = _certificate.SavedSequences;
                        }
                    }
                }

                // Unlike the single-sequence checkers, the sequence-to-certificate mapping is
                // passed through to the actions.
                bool evalRule =
                    EvaluateRuleConditions(actualSeq, _certificate.UCComputedSequences[i],
                        _certificate.Part1SequencesMapping,
                        rule, ruleLog, out breakAction);
                if (breakAction)
                {
                    return;
                }

                _certificate.UCComputedSequences[i].RuleLogger.Add(ruleLog);

                ruleLog.Message = rule.ToString(evalRule);
                // EvaluateRuleConditions sets DescriptionShort when a rule succeeds, so each
                // description here is filled only while it is still empty.
                if (ruleLog.DescriptionShort == "")
                    ruleLog.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                if (ruleLog.DescriptionLong == "")
                    ruleLog.DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                ruleLog.RuleSequenceName = ruleSet.Name;
                ruleLog.Name = rule.Name;
                ruleLog.Satisfied = evalRule;
                ruleLog.Sequence = i;
                // A satisfied rule's candidate is the concept id of this sequence's UC, read
                // without a null check, so a rule that holds here needs that sequence's UC to be
                // set.
                if (evalRule)
                {
                    ruleLog.Candidate = _certificate.UCComputedSequences[i].UC.Concept.ConceptID;
                    ruleLog.CandidateConcept = _certificate.UCComputedSequences[i].UC.Concept;
                    ruleLog.Title = "";
                }
                else
                {
                    ruleLog.Candidate = "";
                    ruleLog.CandidateConcept = null;
                    ruleLog.Title = "";
                }

                // The first satisfied rule ends this sequence's evaluation, and the next sequence
                // starts again from the first rule.
                if (evalRule)
                {
                    break;
                }
            }
        }

        // Discover the longest sequence with possible potential ucod
        int longestIndex = 0;
        // Scores each sequence up to its last line holding a potential UCOD: a hit at position j
        // counts as j + 1 lines. The highest score wins, and because the comparison is strict,
        // ties keep the earlier sequence. Example: [a, b*, c] scores 2 and [d, e, f*, g] scores 3,
        // so sequence 1 wins.
        int longestPartSize = 0;
        for (var i = 0; i < _certificate.Part1Sequences.Count; i++)
        {
            bool hasPotentialUcod = false;
            for (var j = 0; j < _certificate.Part1Sequences[i].Count; j++)
            {
                if (_certificate.Part1Sequences[i][j].IsFieldPotentialUCOD())
                {
                    hasPotentialUcod = true;
                    if (j + 1 > longestPartSize)
                    {
                        longestPartSize = j + 1;
                        longestIndex = i;
                    }
                }
            }

            // With SetPotUCODLastElementIfNoneBefore, a sequence with no potential UCOD counts at
            // its full length, but only if that beats the best score so far. In this checker no
            // flag is set on its last line.
            if (ruleSet.SetPotUCODLastElementIfNoneBefore && !hasPotentialUcod && _certificate.Part1Sequences[i].Count > 0 &&
                _certificate.Part1Sequences[i].Count > longestPartSize)
            {
                longestIndex = i;
                longestPartSize = _certificate.Part1Sequences[i].Count;
            }

            // The scan stops once the best score reaches the length of the first sequence. In the
            // example above, 3 ≥ 3 ends it right after sequence 1.
            if (longestPartSize >= _certificate.Part1Sequences[0].Count)
            {
                break;
            }
        }

        // Sets the UCOD of the chosen sequence's UCComputed to the certificate condition behind
        // the first potential UCOD on its last counted line, or behind that line's first condition
        // when none is flagged. The mapping indexer throws KeyNotFoundException if that condition
        // is not in Part1SequencesMapping.
        if (ruleSet.SetUCODLongestSequenceFromPotUCOD && longestPartSize > 0)
        {
            var ele = _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions.FirstOrDefault(x => x.IsPotentialUCOD);
            var index = ele != null
                ? _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions.IndexOf(ele)
                : 0;
            _certificate.UCComputedSequences[longestIndex].SetUCOD(
                _certificate.Part1SequencesMapping[
                    _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions[index]]);
        }

        // got the longest sequence with potential ucod
        List<Condition> datasource = new List<Condition>();
        bool flagIfIsPotUCOD = false;
        foreach (var field in _certificate.Part1Sequences[longestIndex])
        {
            if (flagIfIsPotUCOD)
            {
                break;
            }

            foreach (var perField in field.Conditions)
            {
                if (perField.IsPotentialUCOD)
                {
                    flagIfIsPotUCOD = true;
                    datasource.Add(perField);
                    break;
                }

                datasource.Add(perField);
            }
        }

        // The reports use the chosen sequence and its UC. Like the assignments that follow, they
        // index Part1Sequences[longestIndex], so at least one sequence must exist.
        if (ruleSet.Description != null)
        {
            ruleSet.Description.AddToReport(_engineSupport, _certificate.UCComputed,
                _certificate.UCComputedSequences[longestIndex].UC,
                _certificate.SavedSequences, _certificate.Part1Sequences[longestIndex], null, true, null);
        }

        if (ruleSet.DescriptionPost != null)
        {
            ruleSet.DescriptionPost.AddToReport(_engineSupport, _certificate.UCComputed,
                _certificate.UCComputedSequences[longestIndex].UC,
                _certificate.SavedSequences, _certificate.Part1Sequences[longestIndex], null, true, null);
        }

        // The cause is replaced below, not rewritten: it may be a condition of Part 1, whose code
        // must stay.
        // Where possible the certificate's own condition is used rather than the sequence copy, so
        // later steps can compare it by reference against Part 1 conditions.
        if (_certificate.Part1SequencesMapping.ContainsKey(_certificate.UCComputedSequences[longestIndex].UC))
        {
            _certificate.UCComputed.UC =
                _certificate.Part1SequencesMapping[_certificate.UCComputedSequences[longestIndex].UC];
        }
        else
        {
            _certificate.UCComputed.UC = _certificate.UCComputedSequences[longestIndex].UC;
        }

        // Only the chosen sequence's logs are kept, added to both the certificate's UC log and the
        // shared log; the logs of the other sequences are dropped.
        _certificate.UCComputed.RuleLogger.AddRange(_certificate.UCComputedSequences[longestIndex].RuleLogger);
        _reasonerSupport.RuleLogger.AddRange(_certificate.UCComputedSequences[longestIndex].RuleLogger);

        // Comments is overwritten, not appended, with the chosen sequence index, for example "Seq:
        // 1".
        _certificate.Comments = "Seq: " + longestIndex;
    }

    /// <summary>
    /// Combines the two previous shapes. For each computed sequence, a window of two adjacent lines
    /// slides over it, and every rule runs on each window, logging into one entry per rule per
    /// sequence. Unlike the plain multiple-sequence checker, the step's Break flag decides whether
    /// a satisfied rule ends a window, the fallback marks the last line as potential UCOD, and
    /// SaveSequence can store the chosen prefix for later steps.
    /// </summary>
    private void CheckRulesWithMultipleSequencesOfPairs(StepInstructions ruleSet)
    {
        _certificate.Part1Sequences = _certificate.ComputeSequences(_certificate.Part1, true);
        _certificate.MapSequenceCond();
        _certificate.UCComputedSequences = new List<UCComputed>();
        _certificate.Part1Sequences.ForEach(seq => { _certificate.UCComputedSequences.Add(new UCComputed(_certificate.UCComputed)); });
        bool breakAction = false;

        if (_certificate.Part1Sequences.Count != _certificate.UCComputedSequences.Count)
        {
            throw new Exception("Error on computing sequences in rulesPre");
        }

        for (var i = 0; i < _certificate.Part1Sequences.Count; i++)
        {
            _certificate.UCComputedSequences[i].RuleLogger.Clear();
            // A fresh per-rule log dictionary for each sequence, so window hits are collected per
            // sequence. It throws if a rule appears twice in Rules.
            var ruleLog = ruleSet.Rules.ToDictionary(k => k,v => new RuleLogger("", new List<OperationLogger>())); 
            // Windows over one sequence: three lines give (0,1) and (1,2), while a single line
            // gives none and leaves only the empty entries.
            for (var j = 0; j < _certificate.Part1Sequences[i].Count - 1; j++)
            {
                List<Field> currentL = _certificate.Part1Sequences[i].GetRange(j, 2);
                foreach (var rule in ruleSet.Rules)
                {
                    List<Field> actualSeq = currentL;
                    if (rule.SpecialActions != null)
                    {
                        foreach (var specialAction in rule.SpecialActions)
                        {
                            if (specialAction == SpecialAction.SaveSequence)
                            {
                                actualSeq = _certificate.SavedSequences;
                            }
                        }
                    }

                    bool evalRule = EvaluateRuleConditions(actualSeq, _certificate.UCComputedSequences[i],
                        _certificate.Part1SequencesMapping, rule, ruleLog[rule], out breakAction);
                    if (breakAction)
                    {
                        return;
                    }

                    ruleLog[rule].Message = rule.ToString(evalRule);
                    ruleLog[rule].DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                    ruleLog[rule].DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                    ruleLog[rule].RuleSequenceName = ruleSet.Name;
                    ruleLog[rule].Name = rule.Name;
                    ruleLog[rule].Sequence = i;
                    if (evalRule)
                    {
                        ruleLog[rule].SequencePairEval.Add(j);
                        ruleLog[rule].Satisfied = evalRule;
                        // Only the first hit sets the candidate, and later hits do not append to
                        // it as the single pairs checker does. CandidateConcept follows the latest
                        // hit.
                        if (ruleLog[rule].Candidate == "" || ruleLog[rule].Candidate == null)
                        {
                            // The UC and its concept are null-checked here, and an empty candidate
                            // is stored when either is missing.
                            if (_certificate.UCComputedSequences[i].UC != null &&
                                _certificate.UCComputedSequences[i].UC.Concept != null)
                            {
                                ruleLog[rule].Candidate = _certificate.UCComputedSequences[i].UC.Concept.ConceptID;
                            }
                            else
                            {
                                ruleLog[rule].Candidate = "";
                            }
                        }

                        ruleLog[rule].CandidateConcept = _certificate.UCComputedSequences[i].UC != null
                            ? _certificate.UCComputedSequences[i].UC.Concept
                            : null;
                        ruleLog[rule].Title = "";
                    }

                    // The & on two bools evaluates both sides and gives the same result as &&:
                    // when Break is set, a satisfied rule ends the rule loop for this window.
                    if (ruleSet.Break & evalRule)
                    {
                        break;
                    }
                }

                // The same stop rule as in the single pairs checker, applied to each sequence on
                // its own.
                if (currentL[0].IsFieldPotentialUCOD() && !currentL[1].IsFieldPotentialUCOD())
                {
                    break;
                }
            }
            // The entries are attached to the sequence's own UCComputed after all its windows,
            // including entries for rules that never held.
            _certificate.UCComputedSequences[i].RuleLogger.AddRange(ruleLog.Values.ToList());
        }

        int longestIndex = 0;
        int longestPartSize = 0;
        for (var i = 0; i < _certificate.Part1Sequences.Count; i++)
        {
            bool hasPotentialUcod = false;
            for (var j = 0; j < _certificate.Part1Sequences[i].Count; j++)
            {
                if (_certificate.Part1Sequences[i][j].IsFieldPotentialUCOD())
                {
                    hasPotentialUcod = true;
                    if (j + 1 > longestPartSize)
                    {
                        longestPartSize = j + 1;
                        longestIndex = i;
                    }
                }
            }

            // Here the fallback also sets IsPotentialUCOD on every condition of the last line of a
            // sequence that had none, whether or not that sequence ends up chosen. Sequences after
            // an early stop are neither scored nor flagged.
            if (ruleSet.SetPotUCODLastElementIfNoneBefore && !hasPotentialUcod && _certificate.Part1Sequences[i].Count > 0)
            {
                _certificate.Part1Sequences[i][_certificate.Part1Sequences[i].Count - 1].Conditions.ForEach(c => c.IsPotentialUCOD = true);
                if (_certificate.Part1Sequences[i].Count > longestPartSize)
                {
                    longestIndex = i;
                    longestPartSize = _certificate.Part1Sequences[i].Count;
                }
            }

            // Same early stop as before: once the best score reaches the first sequence's length,
            // the remaining sequences are skipped.
            if (longestPartSize >= _certificate.Part1Sequences[0].Count)
            {
                break;
            }
        }

        // The same UCOD selection as in the plain multiple-sequence checker, with a guard that
        // skips it when there are no sequences.
        if (ruleSet.SetUCODLongestSequenceFromPotUCOD && longestPartSize > 0 && _certificate.Part1Sequences.Count > 0)
        {
            var ele = _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions.FirstOrDefault(x => x.IsPotentialUCOD);
            var index = ele != null
                ? _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions.IndexOf(ele)
                : 0;
            _certificate.UCComputedSequences[longestIndex].SetUCOD(
                _certificate.Part1SequencesMapping[
                    _certificate.Part1Sequences[longestIndex][longestPartSize - 1].Conditions[index]]);
        }

        if (ruleSet.SaveSequence)
        {
            _certificate.SavedSequences = new List<Field>();
            for (int i = 0; i < longestPartSize; i++)
            {
                Field newField = new Field(_certificate.Part1Sequences[longestIndex][i]);
                newField.Conditions = newField.Conditions
                    .Select(f => _certificate.Part1SequencesMapping != null && _certificate.Part1SequencesMapping.ContainsKey(f)
                        ? _certificate.Part1SequencesMapping[f]
                        : f).ToList();
                _certificate.SavedSequences.Add(newField);
            }
        }

        List<Condition> datasource = new List<Condition>();
        bool flagIfIsPotUCOD = false;
        foreach (var field in _certificate.Part1Sequences[longestIndex])
        {
            if (flagIfIsPotUCOD)
            {
                break;
            }

            foreach (var perField in field.Conditions)
            {
                if (perField.IsPotentialUCOD)
                {
                    flagIfIsPotUCOD = true;
                    datasource.Add(perField);
                    break;
                }

                datasource.Add(perField);
            }
        }

        if (ruleSet.Description != null)
        {
            ruleSet.Description.AddToReport(_engineSupport, _certificate.UCComputed,
                _certificate.UCComputedSequences[longestIndex].UC,
                _certificate.SavedSequences, _certificate.Part1Sequences[longestIndex], null, true, null);
        }

        if (ruleSet.DescriptionPost != null)
        {
            ruleSet.DescriptionPost.AddToReport(_engineSupport, _certificate.UCComputed,
                _certificate.UCComputedSequences[longestIndex].UC,
                _certificate.SavedSequences, _certificate.Part1Sequences[longestIndex], null, true, null);
        }

        _certificate.UCComputed.UC = _certificate.UCComputedSequences[longestIndex].UC;

        // Replaces the direct assignment just above with the certificate's own condition when the
        // mapping has one. The null test comes first because Dictionary.ContainsKey throws on a
        // null key.
        if (_certificate.UCComputedSequences[longestIndex].UC != null &&
            _certificate.Part1SequencesMapping.ContainsKey(_certificate.UCComputedSequences[longestIndex].UC))
        {
            _certificate.UCComputed.UC =
                _certificate.Part1SequencesMapping[_certificate.UCComputedSequences[longestIndex].UC];
        }
        else
        {
            _certificate.UCComputed.UC = _certificate.UCComputedSequences[longestIndex].UC;
        }

        _certificate.UCComputed.RuleLogger.AddRange(_certificate.UCComputedSequences[longestIndex].RuleLogger);
        _reasonerSupport.RuleLogger.AddRange(_certificate.UCComputedSequences[longestIndex].RuleLogger);

        _certificate.Comments = "Seq: " + longestIndex;
    }

    /// <summary>
    /// Decides whether one rule holds on the given lines and, if it does, runs its actions. Global
    /// and other conditions come first, then each unary or binary condition in order. All of them
    /// share fieldsLabel, which maps each line (the sequence plus Part 2) to a label set per
    /// condition: one condition marks conditions, and a later one filters on those marks.
    /// Substitute codes and instruction callbacks gathered during the tests stay in the Temp lists
    /// until the rule passes. breakAction comes from the actions.
    /// </summary>
    private bool EvaluateRuleConditions(
        List<Field> sequence,
        UCComputed UCComputedSequence,
        Dictionary<Condition, Condition>? sequenceMapping,
        StepRule rule,
        RuleLogger ruleLogger,
        out bool breakAction)
    {
        // The Temp lists are reset at every call, so codes gathered by a failed attempt are
        // dropped at the next call and never reach SubCodes.
        UCComputedSequence.TempSubCodes = new List<SubstituteCode>();
        UCComputedSequence.TempAdditionalInstructionMessage = new List<RuleCallBack>();

        // A Condition built from the UC as it stands before any action runs. It is handed to the
        // reports and actions as the temporary condition.
        Condition tempCondition = new Condition(UCComputedSequence.UC);

        bool evalRule = true;
        breakAction = false;

        // &= evaluates both calls even when the first fails, so both add their operation logs.
        evalRule &= EvaluateGlobalConditions(rule, sequence, _certificate.Part2, ruleLogger.Operations);
        evalRule &= EvaluateOtherConditions(rule, ruleLogger.Operations);
        // Part 2 is always appended, so labels can be set on Part 2 conditions whatever the
        // sequence. ToDictionary throws if a field appears twice, or if one field holds the same
        // condition twice.
        var allFields = sequence.Concat(new List<Field>() { _certificate.Part2 }).ToList();
        Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel = allFields
            .ToDictionary(p1 => p1, p1 => p1.Conditions
                .ToDictionary(c => c, c => new HashSet<string>()));

        // Outside debug mode, a failed global or other condition ends the rule at once with a
        // failure report. In debug mode evaluation goes on, so every condition is logged.
        if (evalRule == false && (!_debugLevel))
        {
            if (rule.Description != null)
            {
                rule.Description.AddToReport(_engineSupport, UCComputedSequence, UCComputedSequence.UC, sequence,
                    _certificate.SavedSequences, fieldsLabel, false, tempCondition);
            }

            return false;
        }

        // RuleConditions may be null, in which case only the global and other conditions decide
        // the rule.
        if (rule.RuleConditions != null)
            foreach (var ruleCond in rule.RuleConditions)
            {
                if (ruleCond is UnaryRuleCondition unCond)
                {
                    evalRule &= EvaluateUnaryRuleCondition(_certificate, sequence, UCComputedSequence, unCond, fieldsLabel);
                    // The log text lists the indexes, within the sequence, of lines now carrying
                    // this condition's label; labels set in Part 2 are not listed.
                    var unaryOperationLogger = new OperationLogger(
                        unCond.ToString(sequence.Where(x => fieldsLabel[x].Any(c => c.Value.Contains(unCond.Label)))
                            .Select(x => sequence.IndexOf(x)).ToList()), 2);

                    ruleLogger.Operations.Add(unaryOperationLogger);
                }
                else if (ruleCond is BinaryRuleCondition binCond)
                {
                    evalRule &= EvaluateBinaryRuleCondition(sequence, UCComputedSequence, binCond, fieldsLabel);
                    var binaryOperationLogger = new OperationLogger(
                        binCond.ToString(
                            sequence.Where(x => (fieldsLabel[x].Any(c => c.Value.Contains(binCond.LabelOp1)) ||
                                                 fieldsLabel[x].Any(c => c.Value.Contains(binCond.LabelOp2))))
                                .Select(x => sequence.IndexOf(x)).ToList()), 2);
                    ruleLogger.Operations.Add(binaryOperationLogger);
                }

                // The same early exit after each condition: once the result is false outside debug
                // mode, later conditions are skipped.
                if (evalRule == false && (!_debugLevel))
                {
                    if (rule.Description != null)
                    {
                        rule.Description.AddToReport(_engineSupport, UCComputedSequence, UCComputedSequence.UC,
                            sequence, _certificate.SavedSequences, fieldsLabel, false, tempCondition);
                    }

                    return false;
                }
            }


        // Reached in debug mode after every condition was logged; the rule still fails.
        if (evalRule == false)
        {
            if (rule.Description != null)
            {
                rule.Description.AddToReport(_engineSupport, UCComputedSequence, UCComputedSequence.UC, sequence,
                    _certificate.SavedSequences, fieldsLabel, false, tempCondition);
            }
            return false;
        }

        // Only now, with every condition passed, do the gathered substitute codes join SubCodes.
        UCComputedSequence.SubCodes.AddRange(UCComputedSequence.TempSubCodes);

        // Actions run in order, and rule.Actions must not be null here. When an action sets
        // breakAction, the remaining actions are skipped, but the instruction messages, the report
        // and DescriptionShort are still written and true is returned.
        foreach (var ruleAct in rule.Actions)
        {
            PerformActions.PerformAction(_engineSupport, _reasonerSupport, ruleAct, _certificate, sequence, UCComputedSequence, sequenceMapping, fieldsLabel, tempCondition, _fullyAutomatic , ruleLogger, out breakAction);
            if (breakAction)
            {
                if (UCComputedSequence.TempAdditionalInstructionMessage != null &&
                    UCComputedSequence.TempAdditionalInstructionMessage.Count > 0)
                {
                    foreach (var ruleCallBack in UCComputedSequence.TempAdditionalInstructionMessage)
                    {
                        PerformActions.AddAdditionalInstructionMessage(UCComputedSequence, _engineSupport, _reasonerSupport, _certificate, sequence, fieldsLabel, tempCondition, ruleCallBack);
                    }
                }

                if (rule.Description != null)
                {
                    rule.Description.AddToReport(_engineSupport, UCComputedSequence, UCComputedSequence.UC, sequence,
                        _certificate.SavedSequences, fieldsLabel,
                        generatedByRule: true, temporaryCondition: tempCondition);
                }

                ruleLogger.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";

                UCComputedSequence.TempSubCodes = new List<SubstituteCode>();
                UCComputedSequence.TempAdditionalInstructionMessage = new List<RuleCallBack>();
                return true;
            }
        }

        // Callbacks carrying an instruction type, gathered during the condition tests, become
        // messages only after all actions have run.
        if (UCComputedSequence.TempAdditionalInstructionMessage != null &&
            UCComputedSequence.TempAdditionalInstructionMessage.Count > 0)
        {
            foreach (var ruleCallBack in UCComputedSequence.TempAdditionalInstructionMessage)
            {
                PerformActions.AddAdditionalInstructionMessage(UCComputedSequence, _engineSupport, _reasonerSupport, _certificate, sequence, fieldsLabel, tempCondition, ruleCallBack);
            }
        }

        if (rule.Description != null)
        {
            rule.Description.AddToReport(_engineSupport, UCComputedSequence, UCComputedSequence.UC, sequence,
                _certificate.SavedSequences, fieldsLabel,
                generatedByRule: true, temporaryCondition: tempCondition);
        }

        // DescriptionShort is set on success, which is why the multiple-sequence checker keeps a
        // non-empty value instead of overwriting it.
        ruleLogger.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";

        UCComputedSequence.TempSubCodes = new List<SubstituteCode>();
        UCComputedSequence.TempAdditionalInstructionMessage = new List<RuleCallBack>();
        return true;
    }

    /// <summary>
    /// Labels every condition that satisfies a unary rule condition and returns true if at least
    /// one does. Sequence conditions are tested first, then Part 2 conditions. Each passes through
    /// the set filter, the label filter and the external file check, then through every listed
    /// operation, all of which must hold. Matches that IsLooping flags are ignored. Afterwards the
    /// A/B operations can cancel the labels, and Select can narrow them to one condition.
    /// </summary>
    private bool EvaluateUnaryRuleCondition(DeathCertificateDoris cert, List<Field> sequence, UCComputed UCComputedSequence, UnaryRuleCondition ruleCond,
        Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel)
    {
        bool evalRule = false;
        // Lines without conditions are skipped; with an empty sequence only Part 2 can match.
        foreach (var field in sequence.Where(x => x.Conditions.Count > 0))
        {
            foreach (var cond in field.Conditions)
            {
                // CheckConditionByMatchSet returns true when the condition lies outside the named
                // set, so such conditions are skipped. For sequence conditions, AWithoutB and
                // AXorB turn on the set test's checkIfAllPass flag.
                if (ruleCond.MatchSet != null &&
                    CheckConditionByMatchSet(ruleCond, cond,
                        ruleCond.Operation.Contains(CauseUnaryOperation.AWithoutB)
                        || ruleCond.Operation.Contains(CauseUnaryOperation.AXorB)))
                {
                    continue;
                }

                // With a MatchLabel, only conditions that an earlier condition of the same rule
                // already labelled with it are considered.
                if (ruleCond.MatchLabel is { } && ruleCond.MatchLabel != "" &&
                    fieldsLabel[field][cond].Contains(ruleCond.MatchLabel) == false)
                {
                    continue;
                }

                RuleCallBack? ruleCallBack = null;
                // Without an ExternalFileMatch this always passes, with no callback. A callback's
                // substitute code is added before the operations are tested, so HasSubstituteCode
                // below can see a code added for this very condition.
                if (CheckInExternalFile(ruleCond, cond, out ruleCallBack))
                {
                    if (ruleCallBack != null)
                    {
                        // A non-empty OutputFormatting builds the code through
                        // CodeToProcessor.ProcessTokens from the callback's Left, Right and
                        // CodeTo. Otherwise CodeTo is used as is, and with neither, no code is
                        // added.
                        if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                        {
                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(cond, null,
                                CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left, ruleCallBack.Right,
                                    ruleCallBack.CodeTo, ruleCallBack.OutputFormatting), ruleCond.ExternalFileMatch));
                        }
                        else if (ruleCallBack.CodeTo != null)
                        {
                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(cond, null, ruleCallBack.CodeTo,
                                ruleCond.ExternalFileMatch));
                        }

                        // Callbacks carrying an AdditionalInstructionType are kept, to become
                        // messages once the rule passes.
                        if (ruleCallBack.AdditionalInstructionType != null)
                        {
                            UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                        }
                    }

                    // The operations are ANDed, and the loop stops at the first failure. For
                    // sequence conditions, True and BOnly always fail, while AWithoutB and AXorB
                    // leave the result unchanged. Position checks such as BeginSequence and
                    // EndLine are made within the sequence passed in, not the whole certificate.
                    var conditionPass = true;

                    foreach (var op in ruleCond.Operation)
                    {
                        switch (op)
                        {
                            case CauseUnaryOperation.APartOfATimeLine:
                                conditionPass &= DeathCertificateDorisExtension.IsFieldInPart1(sequence, field);
                                break;
                            case CauseUnaryOperation.True:
                                conditionPass = false;
                                break;
                            case CauseUnaryOperation.APartOfTheCertificate:
                                conditionPass &= DeathCertificateDorisExtension.IsFieldInPart1(sequence, field)
                                                 || _certificate.IsPart2Field(field);
                                break;
                            case CauseUnaryOperation.BeginSequence:
                                conditionPass &= DeathCertificateDorisExtension.InPart1IsFirstField(sequence, field);
                                break;
                            case CauseUnaryOperation.EndSequence:
                                conditionPass &= DeathCertificateDorisExtension.InPart1IsLastField(sequence, field);
                                break;
                            case CauseUnaryOperation.BeginLine:
                                conditionPass &= DeathCertificateDorisExtension.InFirstConditionInTheField(sequence, cond);
                                break;
                            case CauseUnaryOperation.EndLine:
                                conditionPass &= DeathCertificateDorisExtension.InLastConditionInTheField(sequence, cond);
                                break;
                            // UC comparisons use the UC of the UCComputed being evaluated, which
                            // for multiple sequences is that sequence's own object, not the
                            // certificate's.
                            case CauseUnaryOperation.UnderlyingCause:
                                conditionPass &= UCComputedSequence.UC == cond;
                                break;
                            case CauseUnaryOperation.NotUnderlyingCause:
                                conditionPass &= UCComputedSequence.UC != cond;
                                break;
                            case CauseUnaryOperation.PotentialUnderlyingCause:
                                conditionPass &= cond.IsPotentialUCOD;
                                break;
                            case CauseUnaryOperation.NotPotentialUnderlyingCause:
                                conditionPass &= !cond.IsPotentialUCOD;
                                break;
                            // IsPostProc holds when the condition's concept equals the UC concept
                            // recorded for any listed step, as resolved by GetStepConcept. Without
                            // a Steps list it fails, and IsNotPostProc holds.
                            case CauseUnaryOperation.IsPostProc:
                                conditionPass &= ruleCond.Steps is { } && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s));
                                break;
                            case CauseUnaryOperation.IsNotPostProc:
                                conditionPass &= !(ruleCond.Steps is { } && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s)));
                                break;
                            case CauseUnaryOperation.IsFirstCondition:
                                conditionPass &= field.Conditions[0] == cond;
                                break;
                            case CauseUnaryOperation.IsNotFirstCondition:
                                conditionPass &= field.Conditions.IndexOf(cond) > 0;
                                break;
                            case CauseUnaryOperation.IsResidualC:
                                conditionPass &= cond.IsResidual();
                                break;
                            case CauseUnaryOperation.IsResidualOtherC:
                                conditionPass &= cond.IsResidualOther();
                                break;
                            case CauseUnaryOperation.IsResidualUnspecifiedC:
                                conditionPass &= cond.IsResidualUnspecified();
                                break;
                            case CauseUnaryOperation.HasDuration:
                                conditionPass &= !cond.Dur.IsEmpty();
                                break;
                            // Both duration checks compare the condition's duration with the
                            // rule's Duration, while HasDuration only requires a non-empty one.
                            case CauseUnaryOperation.DurationIsShorterOrEqual:
                                conditionPass &= cond.Dur.BeforeOrEqualDuration(new Duration(ruleCond.Duration));
                                break;
                            case CauseUnaryOperation.DurationIsLonger:
                                conditionPass &= cond.Dur.AfterDuration(new Duration(ruleCond.Duration));
                                break;
                            // Age checks test the certificate's administrative age against the age
                            // data in _engineSupport.AgeRelated for this condition.
                            case CauseUnaryOperation.AgeIsInRange:
                                conditionPass &= AgeRelated.IsConditionIntervalInRange(_engineSupport.AgeRelated, cert.AdministrativeData.Age, cond);
                                break;
                            case CauseUnaryOperation.AgeIsNotInRange:
                                conditionPass &= AgeRelated.IsConditionIntervalNotInRange(_engineSupport.AgeRelated, cert.AdministrativeData.Age, cond);
                                break;
                            case CauseUnaryOperation.HasSubstituteCode:
                                // Looks only in TempSubCodes, so only codes gathered earlier
                                // within this same rule count, not codes already committed to
                                // SubCodes.
                                conditionPass &= UCComputedSequence.TempSubCodes.Any(sc =>
                                    sc.Target == cond && sc.SubCode != null);
                                break;
                            case CauseUnaryOperation.AWithoutB:
                                conditionPass = conditionPass;
                                break;
                            case CauseUnaryOperation.BOnly:
                                conditionPass = false;
                                break;
                            case CauseUnaryOperation.AXorB:
                                conditionPass = conditionPass;
                                break;
                        }

                        if (!conditionPass)
                        {
                            break;
                        }
                    }

                    // The triple is the UC before this rule's actions, the step in progress and
                    // the candidate condition. EvalRuleset[0] must be the current step, so this
                    // method only works inside ExecuteReasoner's loop and would throw on an empty
                    // queue.
                    var newPotCondition = new ValueTuple<Condition, StepInstructions, Condition>(
                        UCComputedSequence.UC, _reasonerSupport.EvalRuleset[0], cond);

                    // A passing match that Utils.IsLooping flags against the UCChange history is
                    // dropped: it neither labels the condition nor counts toward the result.
                    if (conditionPass && Utils.Utils.IsLooping(_reasonerSupport.UCChange, newPotCondition))
                    {
                        continue;
                    }

                    // |= makes the unary condition true as soon as any one condition matches;
                    // every match is labelled, not just the first.
                    evalRule |= conditionPass;
                    if (conditionPass)
                    {
                        fieldsLabel[field][cond].Add(ruleCond.Label);
                    }
                }
            }
        }

        // Part 2 conditions go through the same filters. fieldsLabel always has a Part 2 entry,
        // because EvaluateRuleConditions adds it.
        foreach (var cond in _certificate.Part2.Conditions)
        {
            if (ruleCond.MatchSet != null)
            {
                // For Part 2, BOnly and AXorB turn on the set test's checkIfAllPass flag instead.
                if (CheckConditionByMatchSet(ruleCond, cond, ruleCond.Operation.Contains(CauseUnaryOperation.BOnly) ||
                                                             ruleCond.Operation.Contains(CauseUnaryOperation
                                                                 .AXorB)))
                {
                    continue;
                }
            }

            if (ruleCond.MatchLabel is { } && ruleCond.MatchLabel != "" &&
                fieldsLabel[_certificate.Part2][cond].Contains(ruleCond.MatchLabel) == false)
            {
                continue;
            }

            RuleCallBack? ruleCallBack = null;
            if (CheckInExternalFile(ruleCond, cond, out ruleCallBack))
            {
                if (ruleCallBack != null)
                {
                    if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                    {
                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(cond, null,
                            CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left, ruleCallBack.Right,
                                ruleCallBack.CodeTo, ruleCallBack.OutputFormatting), ruleCond.ExternalFileMatch));
                    }
                    else if (ruleCallBack.CodeTo != null)
                    {
                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(cond, null, ruleCallBack.CodeTo,
                            ruleCond.ExternalFileMatch));
                    }

                    if (ruleCallBack.AdditionalInstructionType != null)
                    {
                        UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                    }
                }

                bool conditionPass = true;

                // For Part 2 conditions, APartOfATimeLine, BeginSequence, EndSequence and
                // AWithoutB always fail, while True, APartOfTheCertificate, BOnly and AXorB leave
                // the result unchanged. Line-position checks treat Part 2 as one single line.
                foreach (CauseUnaryOperation op in ruleCond.Operation)
                {
                    switch (op)
                    {
                        case CauseUnaryOperation.APartOfATimeLine:
                            conditionPass = false;
                            break;
                        case CauseUnaryOperation.True:
                            conditionPass = conditionPass;
                            break;
                        case CauseUnaryOperation.APartOfTheCertificate:
                            conditionPass = conditionPass;
                            break;
                        case CauseUnaryOperation.BeginSequence:
                            conditionPass = false;
                            break;
                        case CauseUnaryOperation.EndSequence:
                            conditionPass = false;
                            break;
                        case CauseUnaryOperation.BeginLine:
                            conditionPass &= DeathCertificateDorisExtension.InFirstConditionInTheField(new List<Field>() { _certificate.Part2 }, cond);
                            break;
                        case CauseUnaryOperation.EndLine:
                            conditionPass &= DeathCertificateDorisExtension.InLastConditionInTheField(new List<Field>() { _certificate.Part2 }, cond);
                            break;
                        case CauseUnaryOperation.UnderlyingCause:
                            conditionPass &= UCComputedSequence.UC == cond;
                            break;
                        case CauseUnaryOperation.NotUnderlyingCause:
                            conditionPass &= UCComputedSequence.UC != cond;
                            break;
                        case CauseUnaryOperation.PotentialUnderlyingCause:
                            conditionPass &= cond.IsPotentialUCOD;
                            break;
                        case CauseUnaryOperation.NotPotentialUnderlyingCause:
                            conditionPass &= !cond.IsPotentialUCOD;
                            break;
                        case CauseUnaryOperation.IsPostProc:
                            conditionPass &= ruleCond.Steps is { } && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s));
                            break;
                        case CauseUnaryOperation.IsNotPostProc:
                            conditionPass &= !(ruleCond.Steps is { } && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s)));
                            break;
                        case CauseUnaryOperation.IsFirstCondition:
                            conditionPass &= _certificate.Part2.Conditions[0] == cond;
                            break;
                        case CauseUnaryOperation.IsNotFirstCondition:
                            conditionPass &= _certificate.Part2.Conditions.IndexOf(cond) > 0;
                            break;
                        case CauseUnaryOperation.IsResidualC:
                            conditionPass &= cond.IsResidual();
                            break;
                        case CauseUnaryOperation.IsResidualOtherC:
                            conditionPass &= cond.IsResidualOther();
                            break;
                        case CauseUnaryOperation.IsResidualUnspecifiedC:
                            conditionPass &= cond.IsResidualUnspecified();
                            break;
                        case CauseUnaryOperation.HasDuration:
                            conditionPass &= !cond.Dur.IsEmpty();
                            break;
                        case CauseUnaryOperation.DurationIsShorterOrEqual:
                            conditionPass &= cond.Dur.BeforeOrEqualDuration(new Duration(ruleCond.Duration));
                            break;
                        case CauseUnaryOperation.DurationIsLonger:
                            conditionPass &= cond.Dur.AfterDuration(new Duration(ruleCond.Duration));
                            break;
                        case CauseUnaryOperation.AgeIsInRange:
                            conditionPass &= AgeRelated.IsConditionIntervalInRange(_engineSupport.AgeRelated, cert.AdministrativeData.Age, cond);
                            break;
                        case CauseUnaryOperation.AgeIsNotInRange:
                            conditionPass &= AgeRelated.IsConditionIntervalNotInRange(_engineSupport.AgeRelated, cert.AdministrativeData.Age, cond);
                            break;
                        case CauseUnaryOperation.HasSubstituteCode:
                            conditionPass &= UCComputedSequence.TempSubCodes.Any(sc =>
                                sc.Target == cond && sc.SubCode != null);
                            break;
                        case CauseUnaryOperation.AWithoutB:
                            conditionPass = false;
                            break;
                        case CauseUnaryOperation.BOnly:
                            conditionPass = conditionPass;
                            break;
                        case CauseUnaryOperation.AXorB:
                            conditionPass = conditionPass;
                            break;
                    }

                    if (!conditionPass)
                    {
                        break;
                    }
                }

                var newPotCondition = new ValueTuple<Condition, StepInstructions, Condition>(UCComputedSequence.UC,
                    _reasonerSupport.EvalRuleset[0], cond);

                if (conditionPass && Utils.Utils.IsLooping(_reasonerSupport.UCChange, newPotCondition))
                {
                    continue;
                }

                evalRule |= conditionPass;
                if (conditionPass)
                {
                    fieldsLabel[_certificate.Part2][cond].Add(ruleCond.Label);
                }
            }
        }

        // The A/B operations act on the labels as a whole once all conditions are tested.
        // AWithoutB needs every sequence condition labelled, BOnly every Part 2 condition, and
        // AXorB both; otherwise the affected labels are removed and the result becomes false.
        // Example: with three sequence conditions of which two matched, AWithoutB clears both
        // labels and fails. All is true on an empty list, so an empty sequence or Part 2 passes
        // its check.
        foreach (var op in ruleCond.Operation)
        {
            if (op == CauseUnaryOperation.AWithoutB)
            {
                var allSequenceLabelled = sequence.All(f => f.Conditions.All(c => fieldsLabel[f][c].Contains(ruleCond.Label)));
                if (!allSequenceLabelled)
                {
                    sequence.ForEach(f => f.Conditions.ForEach(c => fieldsLabel[f][c].Remove(ruleCond.Label)));
                    evalRule = false;
                }
            }

            if (op == CauseUnaryOperation.BOnly)
            {
                var allPart2Labelled = (_certificate.Part2.Conditions.All(c => fieldsLabel[_certificate.Part2][c].Contains(ruleCond.Label)));
                if (!allPart2Labelled)
                {
                    _certificate.Part2.Conditions.ForEach(c => fieldsLabel[_certificate.Part2][c].Remove(ruleCond.Label));
                    evalRule = false;
                }
            }

            if (op == CauseUnaryOperation.AXorB)
            {
                var allSequenceLabelled = sequence.All(f => f.Conditions.All(c => fieldsLabel[f][c].Contains(ruleCond.Label)));
                if (allSequenceLabelled)
                {
                    var allPart2Labelled = (_certificate.Part2.Conditions.All(c => fieldsLabel[_certificate.Part2][c].Contains(ruleCond.Label)));
                    if (allPart2Labelled)
                    {
                        continue;
                    }
                }

                sequence.ForEach(f => f.Conditions.ForEach(c => fieldsLabel[f][c].Remove(ruleCond.Label)));
                _certificate.Part2.Conditions.ForEach(c => fieldsLabel[_certificate.Part2][c].Remove(ruleCond.Label));
                evalRule = false;
            }
        }

        // Select narrows the labelled conditions down to one. First keeps the first labelled
        // condition of the first labelled field. Last keeps the last labelled condition of the
        // last labelled field.
        // Priority keeps the last labelled condition in the sequence, or the first labelled one in
        // Part 2 when the sequence has none. The field order is the order of fieldsLabel, which is
        // the sequence followed by Part 2.
        if (ruleCond.Select is { } && ruleCond.Select != SelectOrder.All)
        {
            // Narrowing removes labels only. The returned result stays as computed above, and
            // later conditions filtering on this label see just the kept condition.
            List<Field> selected =
                fieldsLabel.Select(x => x).Where(x => x.Value.Any(c => c.Value.Contains(ruleCond.Label))).Select(x => x.Key).ToList();
            Condition specialC = null!;
            // specialC, used by Priority, is searched from the last sequence line backwards, and
            // within a line the first labelled condition wins. Part 2 is searched only when no
            // sequence line carries the label.
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (var condC in sequence[i].Conditions)
                {
                    if (specialC == null && fieldsLabel[sequence[i]][condC].Contains(ruleCond.Label))
                    {
                        specialC = condC;
                        break;
                    }
                }

                if (specialC != null)
                    break;
            }

            foreach (var condC in _certificate.Part2.Conditions)
            {
                if (specialC == null && fieldsLabel[_certificate.Part2][condC].Contains(ruleCond.Label))
                {
                    specialC = condC;
                    break;
                }
            }

            if (selected.Count >= 1)
            {
                if (ruleCond.Select == SelectOrder.First)
                {
                    var i = 0;
                    var keep = selected.First().Conditions.First(c => fieldsLabel[selected.First()][c].Contains(ruleCond.Label));
                    selected.First().Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected.First()][c].Remove(ruleCond.Label));
                    for (i = 1; i < selected.Count; i++)
                    {
                        selected[i].Conditions.ForEach(c => fieldsLabel[selected[i]][c].Remove(ruleCond.Label));
                    }
                }
                else if (ruleCond.Select == SelectOrder.Last)
                {
                    var i = 0;
                    var keep = selected[^1].Conditions.Last(c => fieldsLabel[selected[^1]][c].Contains(ruleCond.Label));
                    selected[^1].Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected[^1]][c].Remove(ruleCond.Label));
                    for (i = selected.Count - 2; i >= 0; i--)
                    {
                        selected[i].Conditions.ForEach(c => fieldsLabel[selected[i]][c].Remove(ruleCond.Label));
                    }
                }
                else if (ruleCond.Select == SelectOrder.Priority)
                {
                    if (specialC is null)
                    {
                        throw new DorisInternalErrorException();
                    }

                    selected.ForEach(f => f.Conditions.ForEach(c =>
                    {
                        if (c != specialC)
                        {
                            fieldsLabel[f][c].Remove(ruleCond.Label);
                        }
                    }));
                }
            }
        }

        return evalRule;
    }

    /// <summary>
    /// Returns true when the condition is not in the rule's named set, which callers treat as a
    /// reason to skip it. Returns false when it is in the set or when no set is named. With
    /// MatchInStemAndPostcoordination set, the set's stem-or-postcoordination test is used with
    /// checkIfAllPass passed through; otherwise its plain OptimizedContains is used.
    /// </summary>
    private bool CheckConditionByMatchSet(UnaryRuleCondition ruleCond, Condition cond, bool checkIfAllPass = false)
    {
        if (ruleCond.MatchSet != null)
        {
            if (ruleCond.MatchInStemAndPostcoordination is { } && ruleCond.MatchInStemAndPostcoordination.Value)
            {
                if (!(Set.GetSetByName(_engineSupport.SetsId, ruleCond.MatchSet)
                    .OptimizedContainsInStemOrPostcoordination(cond, _engineSupport, checkIfAllPass)))
                    return true;
            }
            else if (!(Set.GetSetByName(_engineSupport.SetsId, ruleCond.MatchSet)
                .OptimizedContains(cond)))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Finds pairs made of one condition labelled MatchLabel1 and one labelled MatchLabel2 that
    /// stand in the relation the operation names, and labels them LabelOp1 and LabelOp2. Each
    /// accepted pair must also pass CheckPairInExternalFile, whose callback can add a substitute
    /// code and an instruction message much as for unary conditions. Returns true if any pair was
    /// found; Select can then narrow each label to one condition.
    /// </summary>
    private bool EvaluateBinaryRuleCondition(List<Field> sequence, UCComputed UCComputedSequence,
        BinaryRuleCondition cond, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel)
    {
        bool evalCond = false;
        // f1 holds only the non-empty sequence lines, so adjacency skips blank lines: lines a,
        // (empty), c make a and c adjacent. f2 adds Part 2 when it has conditions.
        List<Field> f1 = sequence.Where(x => x.Conditions.Count > 0).ToList();
        var t = sequence.Concat(new List<Field>() { _certificate.Part2 });
        var f2 = t.Where(x => x.Conditions.Count > 0).ToList();

        RuleCallBack? ruleCallBack = null;

        CauseBinaryOperation binOp = cond.Operation;

        switch (binOp)
        {
            // Dueto pairs MatchLabel1 on one line with MatchLabel2 on the next non-empty sequence
            // line; Part 2 is never involved.
            case CauseBinaryOperation.Dueto:
                // Check for adjacent sequences
                for (var i = 0; i < f1.Count - 1; i++)
                {
                    for (var j = 0; j < f1[i].Conditions.Count; j++)
                    {
                        if (fieldsLabel[f1[i]][f1[i].Conditions[j]].Contains(cond.MatchLabel1))
                        {
                            for (var k = 0; k < f1[i + 1].Conditions.Count; k++)
                            {
                                if (fieldsLabel[f1[i + 1]][f1[i + 1].Conditions[k]].Contains(cond.MatchLabel2) &&
                                    CheckPairInExternalFile(cond, f1[i].Conditions[j], f1[i + 1].Conditions[k],
                                        out ruleCallBack))
                                {
                                    fieldsLabel[f1[i]][f1[i].Conditions[j]].Add(cond.LabelOp1);
                                    fieldsLabel[f1[i + 1]][f1[i + 1].Conditions[k]].Add(cond.LabelOp2);
                                    if (ruleCallBack != null)
                                    {
                                        if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                        {
                                            // In every case, the first condition given to the
                                            // substitute code and to the external check is the
                                            // MatchLabel1 condition, and the second is the
                                            // MatchLabel2 one.
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[j],
                                                f1[i + 1].Conditions[k],
                                                CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                    ruleCallBack.Right, ruleCallBack.CodeTo,
                                                    ruleCallBack.OutputFormatting), cond.PairMatch));
                                        }
                                        else if (ruleCallBack.CodeTo != null)
                                        {
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[j],
                                                f1[i + 1].Conditions[k], ruleCallBack.CodeTo, cond.PairMatch));
                                        }

                                        if (ruleCallBack.AdditionalInstructionType != null)
                                        {
                                            UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                        }
                                    }

                                    evalCond = true;
                                }
                            }
                        }
                    }
                }

                break;
            // ReportedAsTheCauseOf mirrors Dueto: MatchLabel2 sits on the earlier line and
            // MatchLabel1 on the next. The MatchLabel1 condition is still passed first to the
            // external check and still gets LabelOp1.
            case CauseBinaryOperation.ReportedAsTheCauseOf:
                for (var i = 0; i < f1.Count - 1; i++)
                {
                    for (var j = 0; j < f1[i].Conditions.Count; j++)
                    {
                        if (fieldsLabel[f1[i]][f1[i].Conditions[j]].Contains(cond.MatchLabel2))
                        {
                            for (var k = 0; k < f1[i + 1].Conditions.Count; k++)
                            {
                                if (fieldsLabel[f1[i + 1]][f1[i + 1].Conditions[k]].Contains(cond.MatchLabel1) &&
                                    CheckPairInExternalFile(cond, f1[i + 1].Conditions[k], f1[i].Conditions[j],
                                        out ruleCallBack))
                                {
                                    fieldsLabel[f1[i]][f1[i].Conditions[j]].Add(cond.LabelOp2);
                                    fieldsLabel[f1[i + 1]][f1[i + 1].Conditions[k]].Add(cond.LabelOp1);
                                    if (ruleCallBack != null)
                                    {
                                        if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                        {
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i + 1].Conditions[k],
                                                f1[i].Conditions[j],
                                                CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                    ruleCallBack.Right, ruleCallBack.CodeTo,
                                                    ruleCallBack.OutputFormatting), cond.PairMatch));
                                        }
                                        else if (ruleCallBack.CodeTo != null)
                                        {
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i + 1].Conditions[k],
                                                f1[i].Conditions[j], ruleCallBack.CodeTo, cond.PairMatch));
                                        }

                                        if (ruleCallBack.AdditionalInstructionType != null)
                                        {
                                            UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                        }
                                    }

                                    evalCond = true;
                                }
                            }
                        }
                    }
                }

                break;
            // MoreGeneral tries every ordered pair of lines in f2, in both directions and
            // including the same line. IsMoreGeneral decides, rejecting a condition paired with
            // itself or with the same concept id.
            case CauseBinaryOperation.MoreGeneral:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        IsMoreGeneral(f2[i].Conditions[k1], f2[j].Conditions[k2]) &&
                                        CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                            out ruleCallBack))
                                    {
                                        fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                        fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                        if (ruleCallBack != null)
                                        {
                                            if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                        ruleCallBack.Right, ruleCallBack.CodeTo,
                                                        ruleCallBack.OutputFormatting), cond.PairMatch));
                                            }
                                            else if (ruleCallBack.CodeTo != null)
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                            }

                                            if (ruleCallBack.AdditionalInstructionType != null)
                                            {
                                                UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                            }
                                        }

                                        evalCond = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // SupersetOf scans the same pairs, and IsSupersetOf rejects a condition paired with
            // itself.
            case CauseBinaryOperation.SupersetOf:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        IsSupersetOf(f2[i].Conditions[k1], f2[j].Conditions[k2]) &&
                                        CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                            out ruleCallBack))
                                    {
                                        fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                        fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                        if (ruleCallBack != null)
                                        {
                                            if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                        ruleCallBack.Right, ruleCallBack.CodeTo,
                                                        ruleCallBack.OutputFormatting), cond.PairMatch));
                                            }
                                            else if (ruleCallBack.CodeTo != null)
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                            }

                                            if (ruleCallBack.AdditionalInstructionType != null)
                                            {
                                                UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                            }
                                        }

                                        evalCond = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // Starting j at i puts the MatchLabel1 condition on the same line as the MatchLabel2
            // one or on an earlier line, and the guard skips pairing a condition with itself. On a
            // shared line, the MatchLabel2 condition may come before or after.
            case CauseBinaryOperation.IsObviouslyCausedBy:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = i; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (i != j || k1 != k2)
                                    {
                                        if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                                out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // AsAnObviousCauseOf swaps the roles: MatchLabel2 sits on the same line as MatchLabel1
            // or an earlier one. The MatchLabel1 condition is still passed first and gets
            // LabelOp1.
            case CauseBinaryOperation.AsAnObviousCauseOf:

                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = i; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel2))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (i != j || k1 != k2)
                                    {
                                        if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel1) &&
                                            CheckPairInExternalFile(cond, f2[j].Conditions[k2], f2[i].Conditions[k1],
                                                out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp2);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp1);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[j].Conditions[k2],
                                                        f2[i].Conditions[k1],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[j].Conditions[k2],
                                                        f2[i].Conditions[k1], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // BeforeDiffLinesP1 needs MatchLabel1 on a strictly earlier sequence line than
            // MatchLabel2, so same-line pairs and Part 2 are excluded.
            case CauseBinaryOperation.BeforeDiffLinesP1:
                for (var i = 0; i < f1.Count; i++)
                {
                    for (var j = i + 1; j < f1.Count; j++)
                    {
                        for (var k1 = 0; k1 < f1[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f1[i]][f1[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f1[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f1[j]][f1[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        CheckPairInExternalFile(cond, f1[i].Conditions[k1], f1[j].Conditions[k2],
                                            out ruleCallBack))
                                    {
                                        fieldsLabel[f1[i]][f1[i].Conditions[k1]].Add(cond.LabelOp1);
                                        fieldsLabel[f1[j]][f1[j].Conditions[k2]].Add(cond.LabelOp2);
                                        if (ruleCallBack != null)
                                        {
                                            if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[k1],
                                                    f1[j].Conditions[k2],
                                                    CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                        ruleCallBack.Right, ruleCallBack.CodeTo,
                                                        ruleCallBack.OutputFormatting), cond.PairMatch));
                                            }
                                            else if (ruleCallBack.CodeTo != null)
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[k1],
                                                    f1[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                            }

                                            if (ruleCallBack.AdditionalInstructionType != null)
                                            {
                                                UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                            }
                                        }

                                        evalCond = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // Same or later line across Part 1 and Part 2, with self-pairs excluded. Part 2 comes
            // last in f2, so a Part 2 condition can only be the second member, unless both are in
            // Part 2.
            case CauseBinaryOperation.BeforeSameOrDiffLinesP1P2:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = i; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (i != j || k1 != k2)
                                    {
                                        if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                                out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // BeforeSameLine needs both conditions on one sequence line, with MatchLabel1 strictly
            // before MatchLabel2 in that line's condition order.
            case CauseBinaryOperation.BeforeSameLine:
                for (var i = 0; i < f1.Count; i++)
                {
                    for (var j = 0; j < f1[i].Conditions.Count; j++)
                    {
                        if (fieldsLabel[f1[i]][f1[i].Conditions[j]].Contains(cond.MatchLabel1))
                        {
                            for (var k = j + 1; k < f1[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[f1[i]][f1[i].Conditions[k]].Contains(cond.MatchLabel2) &&
                                    CheckPairInExternalFile(cond, f1[i].Conditions[j], f1[i].Conditions[k],
                                        out ruleCallBack))
                                {
                                    fieldsLabel[f1[i]][f1[i].Conditions[j]].Add(cond.LabelOp1);
                                    fieldsLabel[f1[i]][f1[i].Conditions[k]].Add(cond.LabelOp2);
                                    if (ruleCallBack != null)
                                    {
                                        if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                        {
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[j],
                                                f1[i].Conditions[k],
                                                CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                    ruleCallBack.Right, ruleCallBack.CodeTo,
                                                    ruleCallBack.OutputFormatting), cond.PairMatch));
                                        }
                                        else if (ruleCallBack.CodeTo != null)
                                        {
                                            UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f1[i].Conditions[j],
                                                f1[i].Conditions[k], ruleCallBack.CodeTo, cond.PairMatch));
                                        }

                                        if (ruleCallBack.AdditionalInstructionType != null)
                                        {
                                            UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                        }
                                    }

                                    evalCond = true;
                                }
                            }
                        }
                    }
                }

                break;
            // Uses exactly the same pair search as BeforeSameOrDiffLinesP1P2.
            case CauseBinaryOperation.BeforeDiffLinesOrSameLineP1P2:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = i; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (i != j || k1 != k2)
                                    {
                                        if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                                out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // CausingCondition only matches under the ICD-11 handler; otherwise no pair passes.
            // Both concepts are cast to InMemoryLinearizationConcept, which throws
            // InvalidCastException for other concept types. The MatchLabel1 concept must be, or
            // lie under, an allowed causing-condition value of the MatchLabel2 concept.
            case CauseBinaryOperation.CausingCondition:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {

                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        _engineSupport.Classification is ICD11Handler)
                                    {
                                        if (i != j || k1 != k2)
                                        {
                                            if (IsCausingConditionOf((InMemoryLinearizationConcept)f2[i].Conditions[k1].Concept,
                                                    (InMemoryLinearizationConcept)f2[j].Conditions[k2].Concept) &&
                                                CheckPairInExternalFile(cond, f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], out ruleCallBack))
                                            {
                                                fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                                fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                                if (cond.PairMatch is { } && ruleCallBack != null)
                                                {
                                                    if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                    {
                                                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                            f2[j].Conditions[k2],
                                                            CodeToProcessor.ProcessTokens(_engineSupport,
                                                                ruleCallBack.Left, ruleCallBack.Right,
                                                                ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                            cond.PairMatch));
                                                    }
                                                    else if (ruleCallBack.CodeTo != null)
                                                    {
                                                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(
                                                            f2[i].Conditions[k1],
                                                            f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                    }

                                                    if (ruleCallBack.AdditionalInstructionType != null)
                                                    {
                                                        UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                    }
                                                }

                                                evalCond = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // Manifestation works like CausingCondition but tests the manifestation axis of the
            // MatchLabel2 concept.
            case CauseBinaryOperation.Manifestation:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {

                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        _engineSupport.Classification is ICD11Handler)
                                    {
                                        if (i != j || k1 != k2)
                                        {
                                            if (IsManifestationOf((InMemoryLinearizationConcept)f2[i].Conditions[k1].Concept,
                                                    (InMemoryLinearizationConcept)f2[j].Conditions[k2].Concept) &&
                                                CheckPairInExternalFile(cond, f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], out ruleCallBack))
                                            {
                                                fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                                fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                                if (cond.PairMatch is { } && ruleCallBack != null)
                                                {
                                                    if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                    {
                                                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                            f2[j].Conditions[k2],
                                                            CodeToProcessor.ProcessTokens(_engineSupport,
                                                                ruleCallBack.Left, ruleCallBack.Right,
                                                                ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                            cond.PairMatch));
                                                    }
                                                    else if (ruleCallBack.CodeTo != null)
                                                    {
                                                        UCComputedSequence.TempSubCodes.Add(new SubstituteCode(
                                                            f2[i].Conditions[k1],
                                                            f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                    }

                                                    if (ruleCallBack.AdditionalInstructionType != null)
                                                    {
                                                        UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                    }
                                                }

                                                evalCond = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // SameID compares concept ids and has no self-pair guard, so a single condition
            // carrying both labels matches itself.
            case CauseBinaryOperation.SameID:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        f2[i].Conditions[k1].Concept.ConceptID ==
                                        f2[j].Conditions[k2].Concept.ConceptID &&
                                        CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                            out ruleCallBack))
                                    {
                                        fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                        fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                        if (ruleCallBack != null)
                                        {
                                            if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                        ruleCallBack.Right, ruleCallBack.CodeTo,
                                                        ruleCallBack.OutputFormatting), cond.PairMatch));
                                            }
                                            else if (ruleCallBack.CodeTo != null)
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                            }

                                            if (ruleCallBack.AdditionalInstructionType != null)
                                            {
                                                UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                            }
                                        }

                                        evalCond = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // DifferentFrom only needs two condition objects that differ by the != operator; they
            // may still share a concept.
            case CauseBinaryOperation.DifferentFrom:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {

                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2) &&
                                        f2[i].Conditions[k1] != f2[j].Conditions[k2] &&
                                        CheckPairInExternalFile(cond, f2[i].Conditions[k1], f2[j].Conditions[k2],
                                            out ruleCallBack))
                                    {
                                        fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                        fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                        if (ruleCallBack != null)
                                        {
                                            if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    CodeToProcessor.ProcessTokens(_engineSupport, ruleCallBack.Left,
                                                        ruleCallBack.Right, ruleCallBack.CodeTo,
                                                        ruleCallBack.OutputFormatting), cond.PairMatch));
                                            }
                                            else if (ruleCallBack.CodeTo != null)
                                            {
                                                UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                            }

                                            if (ruleCallBack.AdditionalInstructionType != null)
                                            {
                                                UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                            }
                                        }

                                        evalCond = true;
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // All three duration cases compare the MatchLabel1 condition's duration with the
            // MatchLabel2 one's through Duration.Compare. A result of 9 is accepted alongside each
            // case's own results: 0 here, -1 for shorter, and 0 or below for shorter-or-equal.
            case CauseBinaryOperation.DurationIsEqual:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2))
                                    {
                                        if ((Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) == 0 ||
                                             Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) == 9) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            case CauseBinaryOperation.DurationIsShorter:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2))
                                    {
                                        if ((Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) == -1 ||
                                             Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) == 9) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            case CauseBinaryOperation.DurationIsShorterOrEqual:
                for (var i = 0; i < f2.Count; i++)
                {
                    for (var j = 0; j < f2.Count; j++)
                    {
                        for (var k1 = 0; k1 < f2[i].Conditions.Count; k1++)
                        {
                            if (fieldsLabel[f2[i]][f2[i].Conditions[k1]].Contains(cond.MatchLabel1))
                            {
                                for (var k2 = 0; k2 < f2[j].Conditions.Count; k2++)
                                {
                                    if (fieldsLabel[f2[j]][f2[j].Conditions[k2]].Contains(cond.MatchLabel2))
                                    {
                                        if ((Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) <= 0 ||
                                             Duration.Compare(f2[i].Conditions[k1].Dur, f2[j].Conditions[k2].Dur) == 9) &&
                                            CheckPairInExternalFile(cond, f2[i].Conditions[k1],
                                                    f2[j].Conditions[k2],
                                                    out ruleCallBack))
                                        {
                                            fieldsLabel[f2[i]][f2[i].Conditions[k1]].Add(cond.LabelOp1);
                                            fieldsLabel[f2[j]][f2[j].Conditions[k2]].Add(cond.LabelOp2);
                                            if (ruleCallBack != null)
                                            {
                                                if (ruleCallBack.OutputFormatting != null && ruleCallBack.OutputFormatting != "")
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2],
                                                        CodeToProcessor.ProcessTokens(_engineSupport,
                                                            ruleCallBack.Left, ruleCallBack.Right,
                                                            ruleCallBack.CodeTo, ruleCallBack.OutputFormatting),
                                                        cond.PairMatch));
                                                }
                                                else if (ruleCallBack.CodeTo != null)
                                                {
                                                    UCComputedSequence.TempSubCodes.Add(new SubstituteCode(f2[i].Conditions[k1],
                                                        f2[j].Conditions[k2], ruleCallBack.CodeTo, cond.PairMatch));
                                                }

                                                if (ruleCallBack.AdditionalInstructionType != null)
                                                {
                                                    UCComputedSequence.TempAdditionalInstructionMessage.Add(ruleCallBack);
                                                }
                                            }

                                            evalCond = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                break;
            // An operation without a case raises NullReferenceException naming it.
            default:
                throw new NullReferenceException("Condition binary operation not found! " + cond.Operation);
        }

        // Select narrows LabelOp1 and LabelOp2 separately, with the same First, Last and Priority
        // choices as for unary conditions. Priority keeps the first labelled condition on the last
        // sequence line that carries the label, or else the first one in Part 2. If none is found,
        // an exception with the computational-error text is thrown.
        if (cond.Select != SelectOrder.All)
        {
            List<Field> selected1 = fieldsLabel.Select(x => x).ToList().Where(x => x.Value.Any(c => c.Value.Contains(cond.LabelOp1))).Select(x => x.Key)
                .ToList();
            List<Field> selected2 = fieldsLabel.Select(x => x).ToList().Where(x => x.Value.Any(c => c.Value.Contains(cond.LabelOp2))).Select(x => x.Key)
                .ToList();

            Condition specialC1 = null!, specialC2 = null!;
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (var condC in sequence[i].Conditions)
                {
                    if (specialC1 == null && fieldsLabel[sequence[i]][condC].Contains(cond.LabelOp1))
                    {
                        specialC1 = condC;
                    }

                    if (specialC2 == null && fieldsLabel[sequence[i]][condC].Contains(cond.LabelOp2))
                    {
                        specialC2 = condC;
                    }
                }
            }

            foreach (var condC in _certificate.Part2.Conditions)
            {
                if (specialC1 == null && fieldsLabel[_certificate.Part2][condC].Contains(cond.LabelOp1))
                {
                    specialC1 = condC;
                }

                if (specialC2 == null && fieldsLabel[_certificate.Part2][condC].Contains(cond.LabelOp2))
                {
                    specialC2 = condC;
                }
            }

            if (selected1.Count >= 1)
            {
                if (cond.Select == SelectOrder.First)
                {
                    var i = 0;
                    var keep = selected1.First().Conditions.First(c => fieldsLabel[selected1.First()][c].Contains(cond.LabelOp1));
                    selected1.First().Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected1.First()][c].Remove(cond.LabelOp1));
                    for (i = 1; i < selected1.Count; i++)
                    {
                        selected1[i].Conditions.ForEach(c => fieldsLabel[selected1[i]][c].Remove(cond.LabelOp1));
                    }
                }
                else if (cond.Select == SelectOrder.Last)
                {
                    var i = 0;
                    var keep = selected1[^1].Conditions.Last(c => fieldsLabel[selected1[^1]][c].Contains(cond.LabelOp1));
                    selected1[^1].Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected1[^1]][c].Remove(cond.LabelOp1));
                    for (i = selected1.Count - 2; i >= 0; i--)
                    {
                        selected1[i].Conditions.ForEach(c => fieldsLabel[selected1[i]][c].Remove(cond.LabelOp1));
                    }
                }
                else if (cond.Select == SelectOrder.Priority)
                {
                    if (specialC1 is null)
                    {
                        throw new Exception(_engineSupport.GetText("RE_E_ComputationalError"));
                    }

                    selected1.ForEach(f => f.Conditions.ForEach(c =>
                    {
                        if (c != specialC1)
                        {
                            fieldsLabel[f][c].Remove(cond.LabelOp1);
                        }
                    }));
                }
            }

            if (selected2.Count >= 1)
            {
                if (cond.Select == SelectOrder.First)
                {
                    var i = 0;
                    var keep = selected2.First().Conditions.First(c => fieldsLabel[selected2.First()][c].Contains(cond.LabelOp2));
                    selected2.First().Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected2.First()][c].Remove(cond.LabelOp2));
                    for (i = 1; i < selected2.Count; i++)
                    {
                        selected2[i].Conditions.ForEach(c => fieldsLabel[selected2[i]][c].Remove(cond.LabelOp2));
                    }
                }
                else if (cond.Select == SelectOrder.Last)
                {
                    var i = 0;
                    var keep = selected2[^1].Conditions.Last(c => fieldsLabel[selected2[^1]][c].Contains(cond.LabelOp2));
                    selected2[^1].Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected2[^1]][c].Remove(cond.LabelOp2));
                    for (i = selected2.Count - 2; i >= 0; i--)
                    {
                        selected2[i].Conditions.ForEach(c => fieldsLabel[selected2[i]][c].Remove(cond.LabelOp2));
                    }
                }
                else if (cond.Select == SelectOrder.Priority)
                {
                    if (specialC2 is null)
                    {
                        throw new Exception(_engineSupport.GetText("RE_E_ComputationalError"));
                    }

                    selected2.ForEach(f => f.Conditions.ForEach(c =>
                    {
                        if (c != specialC2)
                        {
                            fieldsLabel[f][c].Remove(cond.LabelOp2);
                        }
                    }));
                }
            }
        }

        return evalCond;
    }

    /// <summary>
    /// Passes when the condition has no PairMatch; otherwise Rule.RulePass decides on the pair
    /// (op1, op2). A returned callback gets Left and Right set to the pair, which ProcessTokens
    /// later reads when it builds a formatted code.
    /// </summary>
    private bool CheckPairInExternalFile(BinaryRuleCondition bc, Condition op1, Condition op2, out RuleCallBack? ruleCallBack)
    {
        ruleCallBack = null;
        if (bc.PairMatch is null || Rules.Rule.RulePass(_engineSupport, bc.PairMatch.Value, _certificate, op1, op2, out ruleCallBack))
        {
            if (ruleCallBack != null)
            {
                ruleCallBack.Left = op1;
                ruleCallBack.Right = op2;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// The unary counterpart: it passes when there is no ExternalFileMatch, otherwise LeftRulePass
    /// decides, and a returned callback's Left is set to the tested condition.
    /// </summary>
    private bool CheckInExternalFile(UnaryRuleCondition bc, Condition op, out RuleCallBack? ruleCallBack)
    {
        ruleCallBack = null;
        if (bc.ExternalFileMatch is null ||
            Rules.Rule.LeftRulePass(_engineSupport, bc.ExternalFileMatch.Value, _certificate, op, out ruleCallBack))
        {
            if (ruleCallBack != null)
            {
                ruleCallBack.Left = op;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// True only when f equals, by ==, the field that InPart1GetFirstField returns for cert.
    /// </summary>
    private bool ChainButFirst(DeathCertificateDoris cert, Field f)
    {
        if (f == cert.InPart1GetFirstField())
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks certificate-wide requirements before any condition looks at single conditions. Every
    /// operation of every global condition is ANDed and logged, and evaluation returns at the first
    /// false one, in debug mode as well, unlike the other checks. No global conditions means true.
    /// </summary>
    private bool EvaluateGlobalConditions(StepRule rule, List<Field> sequence, Field Part2,
        List<OperationLogger> opRules)
    {
        if (rule.GlobalConditions == null || rule.GlobalConditions.Length == 0)
        {
            return true;
        }

        bool evalConditional = true;

        foreach (var gc in rule.GlobalConditions)
        {
            foreach (var gOp in gc.GlobalOperations)
            {
                switch (gOp)
                {
                    case GlobalOperation.SingleCodeInTheCertificate:
                        // Counts conditions over the sequence plus Part 2; exactly one is needed,
                        // so zero fails as well.
                        evalConditional &= DeathCertificateDorisExtension.CountConditionsOnCertificate(sequence, Part2) == 1;
                        break;
                    case GlobalOperation.SingleUsedLineInPart1:
                        evalConditional &= DeathCertificateDorisExtension.HasASingleUsedLineInPart1(sequence);
                        break;
                    case GlobalOperation.NoCodeInPart1:
                        evalConditional &= DeathCertificateDorisExtension.HasNoUsedLineInPart1(sequence);
                        break;
                    case GlobalOperation.OneOfTheStepsWasApplied:
                        // Needs a non-empty Steps list and at least one listed step in
                        // StepApplied, which the single-sequence checker fills with steps whose
                        // rules held in the current run.
                        evalConditional &= gc.Steps is { Count: > 0 } &&
                                           gc.Steps.Any(s => _reasonerSupport.StepApplied.Any(sp => sp.Step == s));
                        break;
                    case GlobalOperation.AllStepsWasApplied:
                        // A null or empty Steps list passes; otherwise every listed step must be
                        // in StepApplied.
                        evalConditional &= gc.Steps is null or { Count: 0 } ||
                                           gc.Steps is { Count: > 0 } &&
                                           gc.Steps.All(s => _reasonerSupport.StepApplied.Any(sp => sp.Step == s));
                        break;
                    case GlobalOperation.AllStepsWasNotApplied:
                        // Passes when Steps is non-empty and at least one listed step is missing
                        // from StepApplied. Example: Steps [S1, S2] with only S1 applied gives
                        // true, both applied gives false, and an empty list gives false.
                        evalConditional &= gc.Steps is { Count: not 0 } && !(gc.Steps is { Count: > 0 } &&
                                                                             gc.Steps.All(s =>
                                                                                 _reasonerSupport.StepApplied.Any(sp =>
                                                                                     sp.Step == s)));
                        break;
                    default:
                        // An unknown global operation raises NullReferenceException naming it.
                        throw new NullReferenceException("Global condition not found! " + gOp);
                }

                OperationLogger opLog = new(gOp.ToFriendlyString(evalConditional), 2);
                opRules.Add(opLog);

                if (evalConditional == false)
                {
                    return evalConditional;
                }
            }
        }

        return evalConditional;
    }

    /// <summary>
    /// Checks named certificate values against the rule, either as numerical comparisons or as
    /// multiple-choice tests. Each check is logged, and outside debug mode the loop stops at the
    /// first failure. No such conditions means true.
    /// </summary>
    private bool EvaluateOtherConditions(StepRule rule, List<OperationLogger> opRules)
    {
        if (rule.OtherCondition == null || rule.OtherCondition.Count() == 0)
        {
            return true;
        }

        bool evalRule = true;

        foreach (var other in rule.OtherCondition)
        {
            bool evalOtherRule = true;
            OperationLogger opLog;
            // An exact type check: a subclass of NumericalCompare falls to the else branch, and
            // there anything that is not a MultipleChoises makes the cast throw
            // InvalidCastException.
            if (other.GetType() == typeof(NumericalCompare))
            {
                var num = (NumericalCompare)other;
                object? value = ParseValueFromCertificate(num.Name);

                // A missing value fails the check whatever the comparison returns, and it is
                // logged as -1. A value that is not a boxed int makes the unboxing cast throw.
                if (value == null)
                {
                    evalOtherRule = false;
                }

                int certValue = value != null ? (int)value : -1;


                evalOtherRule &= NumericalCompare.CompareDeathCertificate(certValue, num.Compare, num.Value);
                opLog = new OperationLogger(num.ToString(evalOtherRule, certValue), 2);
            }
            else
            {
                var mc = (MultipleChoises)other;
                object? value = ParseValueFromCertificate(mc.Name);
                // The value becomes a one-element list, holding null when it is missing. With one
                // element, OneOf and All both test membership, while Equivalent needs the rule's
                // list to be exactly that one value. Example: "M" against ["M", "F"] passes OneOf
                // and All but fails Equivalent.
                var valueChoices = value != null ? new List<string>() { value.ToString() } : new List<string>() { null };
                switch (mc.Compare)
                {
                    case MCCompare.All:
                        evalOtherRule &= AllOf(valueChoices, mc.Value.ToList());
                        break;
                    case MCCompare.OneOf:
                        evalOtherRule &= OneOf(valueChoices, mc.Value.ToList());
                        break;
                    case MCCompare.Equivalent:
                        evalOtherRule &= Equivalent(valueChoices, mc.Value.ToList());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                opLog = new OperationLogger(mc.ToString(evalOtherRule, valueChoices),
                    2);
            }

            evalRule &= evalOtherRule;
            opRules.Add(opLog);

            if (evalRule == false && !_debugLevel)
            {
                break;
            }
        }

        return evalRule;
    }

    /// <summary>
    /// True when value is non-empty and at least one of its entries is in list; | keeps checking
    /// every entry.
    /// </summary>
    private bool OneOf(List<string> value, List<string> list)
    {
        return value.Any() && value.Aggregate(false, (current, choice) => current | list.Contains(choice));
    }

    /// <summary>
    /// True when value is non-empty and every entry is in list, so an empty value list gives false
    /// rather than true.
    /// </summary>
    private bool AllOf(List<string> value, List<string> list)
    {
        return value.Any() && value.Aggregate(true, (current, choice) => current & list.Contains(choice));
    }

    /// <summary>
    /// SequenceEqual also compares order and count, so ["A", "B"] against ["B", "A"] fails.
    /// </summary>
    private bool Equivalent(List<string> value, List<string> list)
    {
        return value.Any() && value.SequenceEqual(list);
    }

    /// <summary>
    /// Resolves a rule-facing name to an instance path through PathMappings, then reads the value
    /// at that path on the certificate.
    /// </summary>
    private object? ParseValueFromCertificate(string name)
    {
        var path = _engineSupport.PathMappings[name];
        return GetValueFromPath(path);
    }

    private object? GetValueFromPath(string path)
    {
        return DeathCertificateDoris.GetValueFromInstancePath(_certificate, path);
    }

    /// <summary>
    /// The Field overload compares the concepts from GetFirstConceptWithDisabled and gives false
    /// when either field lacks one. It is true when the concepts differ, the second is among the
    /// first's distinct descendants and the first is not among the second's.
    /// </summary>
    private bool IsMoreGeneral(Field field1, Field field2)
    {
        if (field1.HasConceptWithDisabled() == false || field2.HasConceptWithDisabled() == false) return false;

        var concept1 = field1.GetFirstConceptWithDisabled();
        var concept2 = field2.GetFirstConceptWithDisabled();

        return concept1 != concept2
               && concept1.DescendantsDistinct().Contains(concept2)
               && concept2.DescendantsDistinct().Contains(concept1) is false;
    }

    /// <summary>
    /// The Condition overload, used by MoreGeneral, is false for the same condition or the same
    /// concept id. Otherwise it is true when the first parent of condition1's concept is among
    /// condition2's ancestors. Example: with P as that parent, a condition under P passes,
    /// including a sibling of condition1's concept. condition1's concept needs at least one parent,
    /// because First throws on an empty list.
    /// </summary>
    private bool IsMoreGeneral(Condition condition1, Condition condition2)
    {
        if (condition1 == condition2 || condition1.Concept.ConceptID == condition2.Concept.ConceptID)
        {
            return false;
        }

        var ancestors = condition2.Concept.TraverseAncestors();

        return ancestors.Contains(condition1.Concept.Parents.ToList().First());
    }

    /// <summary>
    /// False for the same condition or for a concept whose ontology major version is not "11".
    /// Otherwise true only for a strict superset, where condition1's code covers condition2's but
    /// not the reverse, so identical codes give false.
    /// </summary>
    private bool IsSupersetOf(Condition condition1, Condition condition2)
    {
        if (condition1 == condition2)
        {
            return false;
        }

        if (condition1.Concept.TheOntology.MajorVersion != "11")
        {
            return false;
        }

        return condition1.PostcoordinationCode.IsSupersetOf(condition2.PostcoordinationCode) &&
               !condition2.PostcoordinationCode.IsSupersetOf(condition1.PostcoordinationCode);
    }

    /// <summary>
    /// Looks up the causing-condition axis in the ontology and reads entity2's scale on it,
    /// resolved to entities in entity1's linearization. True when entity1 or any of its ancestors
    /// is among those entities, and false when entity2 has no scale on that axis. Example: if the
    /// scale holds P and entity1 lies under P, the result is true.
    /// </summary>
    public static bool IsCausingConditionOf(InMemoryLinearizationConcept entity1, InMemoryLinearizationConcept entity2)
    {
        //ontology -> metodo para buscar eixo
        var axis = ((InMemoryOntology)entity1.TheLinearization.TheOntology).GetPostcoordinationAxis(
            "http://who.int/icd#hasCausingCondition");
        //conceito -> postcoordenação -> escala
        var scale = entity2.GetPostcoordinationScale(axis);


        if (scale is null)
        {
            return false;
        }

        //conceito -> Entidadeescala -> ConceitoNoResultado
        var concepts = scale.GetLinearizationScaleEntities(entity1.TheLinearization.LinearizationID)
            .Select(se => se.EntityInHostingLinearization);
        if (concepts is null)
        {
            return false;
        }

        if (concepts.Contains(entity1))
            return true;

        var intersect = concepts.Intersect((entity1 as IConcept).TraverseAncestors()).Any();
        if (intersect)
            return true;

        return false;
    }


    /// <summary>
    /// The same test as IsCausingConditionOf, applied to the manifestation axis: true when entity1,
    /// or an ancestor of it, is among entity2's manifestation scale entities.
    /// </summary>
    public static bool IsManifestationOf(InMemoryLinearizationConcept entity1,
        InMemoryLinearizationConcept entity2)
    {
        //ontology -> metodo para buscar eixo
        var axis = ((InMemoryOntology)entity1.TheLinearization.TheOntology).GetPostcoordinationAxis(
            "http://who.int/icd#hasManifestation");
        //conceito -> postcoordenação -> escala
        var scale = entity2.GetPostcoordinationScale(axis);

        if (scale is null)
        {
            return false;
        }

        //conceito -> Entidadeescala -> ConceitoNoResultado
        var concepts = scale.GetLinearizationScaleEntities(entity1.TheLinearization.LinearizationID)
            .Select(se => se.EntityInHostingLinearization);
        if (concepts is null)
        {
            return false;
        }

        if (concepts.Contains(entity1))
            return true;

        var intersect = concepts.Intersect((entity1 as IConcept).TraverseAncestors()).Any();
        if (intersect)
            return true;

        return false;
    }

    /// <summary>
    /// Returns the UC concept a step left behind. When the step has no entry, it walks RuleSet
    /// backwards from that step and returns the entry of the nearest earlier step that has one, or
    /// null. Example: with the order S1, S2, S3 and only S1 recorded, S3 resolves to S1's concept.
    /// A step that ran without a UC is stored as null and returns null directly, and a step missing
    /// from RuleSet also gives null.
    /// </summary>
    private IConcept GetStepConcept(string step)
    {
        if (_reasonerSupport.StepTUC.ContainsKey(step))
            return _reasonerSupport.StepTUC[step];

        var next = false;

        foreach (var s in _engineSupport.RuleSet.Reverse())
        {
            if (!next && s.Step == step)
            {
                next = true;
            }
            else if (next && (_reasonerSupport.StepTUC.ContainsKey(s.Step)))
            {
                return _reasonerSupport.StepTUC[s.Step];
            }
        }

        return null;
    }
}
