/*
 * Recodes certificate conditions into maternal-chapter or perinatal-chapter entities, answers
 * whether Part 1 and Part 2 conditions belong to named sets, and runs rule sets against the
 * certificate in three modes. Every set-membership test goes through the named sets in _sets, so a
 * missing set makes a condition count as "not in set". The three rule-check modes pass a list of
 * fields to EvaluateRuleConditions, build RuleLogger entries, and read the underlying cause that
 * the rules leave in UCComputed. The multiple-sequence mode evaluates each computed Part 1
 * sequence against its own copy of UCComputed, then copies one chosen sequence's result back into
 * _certificate.UCComputed. _certificate, _sets, _classification, _ruleLogger, _ruleApplied and
 * _stepApplied are shared across these methods.
 */
using OCT;
using OCT.Base;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using OCT.PostCoordination;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine
{
    /// <summary>
    ///  Class to apply the rules on the DC
    /// </summary>
    public partial class DCReasoner
    {
        // Init the certificate fields with the defined sets
        public Dictionary<Field, Dictionary<Condition, HashSet<string>>> InitFieldsWithCondition(string set, string label)
        {
            // The key order is every Part 1 field, then Part 2, then the NewCodes field.
            // ToDictionary throws if the same Field object appears twice here, or if one field's
            // Conditions holds the same Condition twice under its equality comparer.
            var f = _certificate.Part1.Concat<Field>(new List<Field> { _certificate.Part2, _certificate.UCComputed.NewCodes});

            // Each condition gets a fresh HashSet: { label } when the condition is in the named
            // set, otherwise empty, so no condition maps to null. An unknown set name leaves every
            // set empty.
            return f.ToDictionary(p1 => p1, p1 => p1.Conditions.ToDictionary(c => c, c =>
            {
                if (IsConditionInSet(c, set))
                    return new HashSet<string> { label };
                return new HashSet<string>();
            }));
        }

        // Add a new code, set UCOD and URI
        public void AddNewConditionAndSetUCOD(Condition newCond)
        {
            // The condition is recorded in NewCodes first, and only then does it become the sole
            // underlying cause.
            AddNewCondition(newCond);
            // Any earlier UC conditions are discarded and replaced by a one-element list.
            _certificate.UCComputed.UC.Conditions = new List<Condition> { newCond };
            _certificate.UCComputed.UC.Dur = newCond.Dur;
            // Code and LinearizationURI both come from the same concept, so the code and the URI
            // of the UC always describe one entity.
            _certificate.UCComputed.UC.Code = newCond.Concept.TheCode();
            _certificate.UCComputed.UC.LinearizationURI = newCond.Concept.ConceptID;
        }
        
        public void AddNewCondition(Condition newCond)
        {
            // CodeSplit, URISplit and Conditions are appended together, so index i in each of the
            // three lists refers to the same new condition; callers that add to only one list
            // break that alignment.
            _certificate.UCComputed.NewCodes.CodeSplit.Add(newCond.Concept.TheCode());
            _certificate.UCComputed.NewCodes.URISplit.Add(newCond.Concept.ConceptID);
            _certificate.UCComputed.NewCodes.Conditions.Add(newCond);
        }

        /// <summary>
        /// Runs only when a "PregnancyCondition" set exists and the classification is ICD11. Each
        /// non-maternal condition in Part 1 and Part 2 that has a RelatedEntitiesInMaternalChapter
        /// property is rewritten in place to the related maternal entity, postcoordinated with the
        /// condition's own simplified code string. Conditions without the property, or whose lookup
        /// logs anything, stay unchanged.
        /// </summary>
        public void RecodeNonPregnancyConditions()
        {
            // Get ICD11 Code of each code that is not in the maternal chapter and recode to the corresponding code in the maternal chapter
            if (_sets.ContainsKey("PregnancyCondition") && _classification.GetClassification == Classification.ICD11)
            {
                // Both report lines are added once per call whenever the guard passes, even if no
                // condition ends up recoded.
                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine("The coding tool is used to assign a specific code for each condition reported out of Chapter 18.");
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine("The coding tool is used to assign a specific code for each condition reported out of Chapter 18.");
                // Only Part 1 and Part 2 are scanned; conditions already in NewCodes are not
                // recoded.
                foreach (Field f in _certificate.Part1.Concat<Field>(new List<Field> { _certificate.Part2 }))
                {
                    foreach (Condition c in f.Conditions)
                    {
                        if (!IsMaternalCondition(c))
                        {
                            IEnumerable<IPropertyValue> relPregnancy = c.Concept.GetPropertyValues("RelatedEntitiesInMaternalChapter");
                            // When there are several related entities, a warning is added and only
                            // the first one is used.
                            if (relPregnancy.Count() > 0)
                            {
                                if (relPregnancy.Count() > 1)
                                {
                                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.GetCode() + " has multiple related entities in maternal chapter, from which the first is selected.");
                                }
                                List<string> log = new List<string>();
                                // The lookup gets a fresh log, and the recode goes ahead only if
                                // that log is still empty afterwards.
                                Condition pregnantCond = _classification.GetCondition(relPregnancy.First().ConceptValueId, log);
                                if (pregnantCond.Concept.Children.Count() > 0) //get leaf if not terminal
                                {
                                    // A related entity that still has children is swapped for its
                                    // residual leaf, so the code built below starts from a
                                    // terminal entity.
                                    pregnantCond = pregnantCond.GetResidualLeaf();
                                }
                                if (log.Count <= 0)
                                {
                                    // The new code string is the maternal stem plus "/" plus the
                                    // original condition's simplified code string. For example,
                                    // stem A and original string B give "A/B".
                                    PostcoordinationCodeSetResult status = PostcoordinationCodeSet.CreateFromCode(pregnantCond.Concept.TheOntology, pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString, true);
                                    if (!status.Error)
                                    {
                                        // The warning is written before c is changed, so it still
                                        // shows the original code string. c keeps its identity and
                                        // only takes over the new concept and postcoordination
                                        // code.
                                        pregnantCond.PostcoordinationCode = status.PCCS;
                                        _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.PostcoordinationCode.SimplifiedCodeString + " has a related entities in maternal chapter and was recoded to " + pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString);
                                        c.Concept = pregnantCond.Concept;
                                        c.PostcoordinationCode = pregnantCond.PostcoordinationCode;
                                    }
                                    else
                                    {
                                        // When the combined code cannot be built, c is left
                                        // exactly as it was and only the warning records the
                                        // attempt.
                                        _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.PostcoordinationCode.SimplifiedCodeString + " has a related entities in maternal chapter, but it was not possible to create the entity " + pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString);
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as RecodeNonPregnancyConditions, but it is guarded by the
        /// perinatal set and reads RelatedEntitiesInPerinatalChapter. When the combined code string
        /// fails, it retries through TryPostcoordinate before giving up.
        /// </summary>
        public void RecodeNonPerinatalConditions()
        {
            // Get ICD11 Code of each code that is not in the maternal chapter and recode to the corresponding code in the perinatal chapter
            if (_sets.ContainsKey("CertainConditionsOriginatingInThePerinatalPeriod") && _classification.GetClassification == Classification.ICD11)
            {
                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine("The coding tool is used to assign a specific code for each condition reported out of Chapter 19.");
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine("The coding tool is used to assign a specific code for each condition reported out of Chapter 19.");
                foreach (Field f in _certificate.Part1.Concat<Field>(new List<Field> { _certificate.Part2 }))
                {
                    foreach (Condition c in f.Conditions)
                    {
                        // The filter is the pregnancy set, not the perinatal set. Conditions in
                        // PregnancyCondition are skipped, and if that set is absent every
                        // condition is a candidate.
                        if (!IsMaternalCondition(c))
                        {
                            IEnumerable<IPropertyValue> relPregnancy = c.Concept.GetPropertyValues("RelatedEntitiesInPerinatalChapter");
                            if (relPregnancy.Count() > 0)
                            {
                                if (relPregnancy.Count() > 1)
                                {
                                    _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.GetCode() + " has multiple related entities in perinatal chapter, from which the first is selected.");
                                }
                                List<string> log = new List<string>();
                                Condition pregnantCond = _classification.GetCondition(relPregnancy.First().ConceptValueId, log);
                                if (pregnantCond.Concept.Children.Count() > 0) //get leaf if not terminal
                                {
                                    pregnantCond = pregnantCond.GetResidualLeaf();
                                }
                                if (log.Count <= 0)
                                {
                                    PostcoordinationCodeSetResult status = PostcoordinationCodeSet.CreateFromCode(pregnantCond.Concept.TheOntology, pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString, true);
                                    if (!status.Error)
                                    {
                                        pregnantCond.PostcoordinationCode = status.PCCS;
                                        _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.PostcoordinationCode.SimplifiedCodeString + " has a related entities in perinatal chapter and was recoded to " + pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString);
                                        c.Concept = pregnantCond.Concept;
                                        c.PostcoordinationCode = pregnantCond.PostcoordinationCode;
                                    }
                                    else
                                    {
                                        // The fallback uses its own log, and an empty log2 counts
                                        // as success. On success c takes pregnantCond's concept
                                        // and whatever PostcoordinationCode pregnantCond then
                                        // holds.
                                        List<string> log2 = new List<string>();
                                        TryPostcoordinate(pregnantCond, c, log2);
                                        if(log2.Count > 0)
                                        {
                                            // The fallback failed, so c is left unchanged.
                                            _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.PostcoordinationCode.SimplifiedCodeString + " has a related entities in perinatal chapter, but it was not possible to create the entity " + pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString);
                                        }
                                        else
                                        {
                                            _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine(c.PostcoordinationCode.SimplifiedCodeString + " has a related entities in perinatal chapter and was recoded to " + pregnantCond.GetCode() + "/" + c.PostcoordinationCode.SimplifiedCodeString);
                                            c.Concept = pregnantCond.Concept;
                                            c.PostcoordinationCode = pregnantCond.PostcoordinationCode;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }



        // Is pregnancy mentioned by the DC
        public bool IsPregnancyMentioned()
        {
            // check maternal death rule 
            if (_certificate.MaternalDeath != null)
            {
                // The maternal-death section alone is enough: WasPregnant or PregnancyContribute
                // equal to 1, or TimeFromPregnancy equal to 0, 1 or 2. Any other TimeFromPregnancy
                // value, such as 3, falls through to the condition check.
                if (_certificate.MaternalDeath.WasPregnant == 1 || _certificate.MaternalDeath.PregnancyContribute == 1 || _certificate.MaternalDeath.TimeFromPregnancy == 0 || _certificate.MaternalDeath.TimeFromPregnancy == 1 || _certificate.MaternalDeath.TimeFromPregnancy == 2)
                    return true;
            }

            // Otherwise the answer depends on whether any Part 1 or Part 2 condition is in the
            // pregnancy set; NewCodes is not consulted.
            if (_certificate.Part1.Any(f => f.Conditions.Any(c => IsMaternalCondition(c))) || _certificate.Part2.Conditions.Any(c => IsMaternalCondition(c)))
                return true;
            return false;
        }
        // Are all part 1 and 2 code pregnancy related
        public bool AllP1P2Maternal()
        {
            // All is true on empty collections, so a certificate with no conditions counts as all
            // maternal. Without a PregnancyCondition set, this is true only when there are no
            // conditions at all.
            if (_certificate.Part1.All(f => f.Conditions.All(c => IsMaternalCondition(c)))
                && _certificate.Part2.Conditions.All(c => IsMaternalCondition(c)))
                return true;
            return false;
        }
        // Is any part 1 and 2 code pregnancy related
        public bool AnyP1P2Maternal()
        {
            // This is the condition half of IsPregnancyMentioned without the maternal-death flags.
            if (_certificate.Part1.Any(f => f.Conditions.Any(c => IsMaternalCondition(c)))
                || _certificate.Part2.Conditions.Any(c => IsMaternalCondition(c)))
                return true;
            return false;
        }
        // Is any part 1 and 2 code set-type related
        public bool AnyP1P2Set(string set)
        {
            // An unknown set name makes IsConditionInSet false for every condition, so the result
            // is false.
            if (_certificate.Part1.Any(f => f.Conditions.Any(c => IsConditionInSet(c, set)))
                || _certificate.Part2.Conditions.Any(c => IsConditionInSet(c, set)))
                return true;
            return false;
        }

        public bool IsMaternalCondition(Condition c)
        {
            // The set is fetched only after the key check, so a missing "PregnancyCondition" entry
            // yields false instead of a failed lookup.
            if (_sets.ContainsKey("PregnancyCondition"))
            {
                if (Set.GetSetByName(_sets, "PregnancyCondition").OptimizedContains(c))
                    return true;
            }
            return false;
        }

        public bool IsConditionInSet(Condition c, string set)
        {
            // A set name that is missing from _sets yields false for every condition.
            if (_sets.ContainsKey(set))
            {
                if (Set.GetSetByName(_sets, set).OptimizedContains(c))
                    return true;
            }
            return false;
        }

        #region RuleCheck
        /// <summary>
        /// Evaluates the rules of ruleSet in order against Part 1, or against SavedSequences for
        /// rules flagged CheckOriginalSequence. It logs every rule it reaches. The loop stops at
        /// the first success when ruleSet.Break is set, and always stops after an exception. Report
        /// descriptions and the accumulated loggers are written only after the loop.
        /// </summary>
        private void CheckRulesWithSingleSequence(RuleSet ruleSet)
        {
            List<RuleLogger> rulesLogger = new List<RuleLogger>();
            bool exception = false;
            // Potential-UCOD marks are cleared once before any rule runs, not between rules.
            if (ruleSet.CleanPotential)
                _certificate.ResetPotentialUCOD();

            foreach (Rules rule in ruleSet.Rules)
            {
                RuleLogger rl = new RuleLogger("", new List<OperationLogger>());  // init rule RuleLogger

                // dc is reset to Part 1 for each rule, so a CheckOriginalSequence switch affects
                // only the rule that carries it.
                var dc = _certificate.Part1;
                if (rule.SpecialActions != null)
                {
                    foreach (var spAction in rule.SpecialActions)
                    {
                        // Only CheckOriginalSequence changes the input; other special actions are
                        // ignored here.
                        switch (spAction)
                        {
                            case SpecialAction.CheckOriginalSequence:
                                dc = _certificate.SavedSequences;
                                break;
                            default:
                                break;
                        }
                    }
                }
                // The out flag reports whether evaluation hit an exception, and it decides below
                // whether the loop ends early.
                bool ruleSuccessful = EvaluateRuleConditions(dc, _certificate.UCComputed, null, rule, rl, out exception);

                // Rule has been activated
                if (ruleSuccessful)
                {
                    //Statistics
                    _ruleApplied.Add(rule);
                    // Every successful rule adds an entry here, so a rule set with two successes
                    // appears twice in _stepApplied.
                    _stepApplied.Add(ruleSet);
                }

                // The logger is collected whether the rule succeeded, failed or raised an
                // exception.
                rulesLogger.Add(rl);

                // Generate messages
                rl.Message = rule.ToString(ruleSuccessful);
                rl.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                rl.DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                rl.RuleSequenceName = ruleSet.Name;
                rl.Name = rule.Name;
                rl.Satisfied = ruleSuccessful;
                // A single sequence is always reported as sequence 0.
                rl.Sequence = 0;

                // After an exception the loop always ends. If UCComputed already holds a code,
                // that code becomes this logger's candidate. If this logger already has a
                // candidate, it is replaced by the most recent logger in this run that carries a
                // non-empty one.
                if (exception)
                {
                    if (_certificate.GetUCComputed(_classification.GetClassification) != "")
                    {
                        rl.Candidate = _certificate.GetUCComputed(_classification.GetClassification);
                        rl.CandidateConcept = _certificate.GetUCConceptComputed();
                        break;
                    }
                    else if (rl.Candidate != "")
                    {
                        RuleLogger lastCandidate = rulesLogger.Any(logger => logger.Candidate != "" && logger.Candidate != null) ? rulesLogger.Last(logger => logger.Candidate != "" && logger.Candidate != null) : null;
                        if (lastCandidate != null) { 
                            rl.Candidate = lastCandidate.Candidate;
                            rl.CandidateConcept = lastCandidate.CandidateConcept;
                        }
                    }
                    break;
                }


                if (ruleSuccessful)
                {
                    // The candidate is the UC code as it stands after this rule ran. A failed rule
                    // gets an empty candidate even if an earlier rule set a UC.
                    rl.Candidate = _certificate.GetUCComputed(_classification.GetClassification);
                    rl.CandidateConcept = _certificate.GetUCConceptComputed();
                }
                else
                {
                    rl.Candidate = "";
                }

                // Without Break every rule is evaluated, and a later successful rule can overwrite
                // the UC left by an earlier one.
                if (ruleSuccessful && ruleSet.Break)
                {
                    break;
                }
            }

            // Descriptions are added after the loop regardless of outcome, using the first UC
            // condition and Part 1.
            if (ruleSet.Description != null)
            {
                ruleSet.Description.AddToReport(_certificate.UCComputed, _certificate.UCComputed.UC.GetFirstCondition(), _certificate.Part1, null, true, null);
            }
            if (ruleSet.DescriptionPost != null)
            {
                ruleSet.DescriptionPost.AddToReport(_certificate.UCComputed, _certificate.UCComputed.UC.GetFirstCondition(), _certificate.Part1, null, true, null);
            }
            // Loggers reach _ruleLogger only here, after all rules and descriptions.
            _ruleLogger.AddRange(rulesLogger);
        }

        /// <summary>
        /// Slides a window of two adjacent fields along the plausible Part 1 sequence and evaluates
        /// every rule on each pair. One logger per rule accumulates results across all pairs. With
        /// fields [a, b, c] the pairs are (a, b) at k = 0 and (b, c) at k = 1. With fewer than two
        /// fields no rule runs, but loggers and descriptions are still written.
        /// </summary>
        private void CheckRulesWithSingleSequenceOfPairs(RuleSet ruleSet)
        {
            bool exception = false;
            if (ruleSet.CleanPotential)
                _certificate.ResetPotentialUCOD();

            // Compute single sequence without delimiters ##
            List<Field> fields = _certificate.Part1.GetSequencePlausible();
            // The loggers are keyed by rule object, so a rule listed twice in ruleSet.Rules makes
            // ToDictionary throw.
            Dictionary<Rules, RuleLogger> rulesLogger = ruleSet.Rules.ToDictionary(k => k, v => new RuleLogger("", new List<OperationLogger>()));

            for (int k = 0; k < fields.Count - 1; k++)
            {
                // GetRange(k, 2) needs k + 1 < fields.Count, which the loop bound guarantees.
                List<Field> evalPair = fields.GetRange(k, 2);
                foreach (var rule in ruleSet.Rules)
                {
                    // The pair is the default input for each rule, unless CheckOriginalSequence
                    // switches it to SavedSequences.
                    var dc = evalPair;
                    if (rule.SpecialActions != null)
                    {
                        foreach (var spAction in rule.SpecialActions)
                        {
                            switch (spAction)
                            {
                                case SpecialAction.CheckOriginalSequence:
                                    dc = _certificate.SavedSequences;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // The same logger object is passed for every pair, so what
                    // EvaluateRuleConditions records accumulates across pairs.
                    bool ruleSuccessful = EvaluateRuleConditions(dc, _certificate.UCComputed, null, rule, rulesLogger[rule], out exception);

                    if (exception)
                    {
                        // An exception ends the method before any logger reaches _ruleLogger and
                        // before descriptions are added.
                        return;
                    }

                    // Generate messages
                    rulesLogger[rule].Message = rule.ToString(ruleSuccessful);
                    rulesLogger[rule].DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                    rulesLogger[rule].DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                    rulesLogger[rule].RuleSequenceName = ruleSet.Name;
                    rulesLogger[rule].Name = rule.Name;
                    rulesLogger[rule].Sequence = 0;

                    if (ruleSuccessful)
                    {
                        // Satisfied is only ever set to true, so one successful pair marks the
                        // rule satisfied for good. For example, success on pairs 0 and 2 with UC
                        // codes X then Y gives SequencePairEval [0, 2] and Candidate "X, Y".
                        rulesLogger[rule].Satisfied = ruleSuccessful;
                        rulesLogger[rule].SequencePairEval.Add(k);
                        if (rulesLogger[rule].Candidate == "" || rulesLogger[rule].Candidate == null)
                            rulesLogger[rule].Candidate = _certificate.GetUCComputed(_classification.GetClassification);
                        else
                            rulesLogger[rule].Candidate += ", " + _certificate.GetUCComputed(_classification.GetClassification);

                        rulesLogger[rule].CandidateConcept = _certificate.GetUCConceptComputed();
                    }

                    // Break leaves only the rule loop for this pair; the next pair is still
                    // evaluated.
                    if (ruleSuccessful && ruleSet.Break)
                    {
                        break;
                    }
                }
                // Scanning stops once a potential-UCOD field is followed by one that is not, so
                // later pairs are never evaluated.
                if (evalPair[0].IsFieldPotentialUCOD() && !evalPair[1].IsFieldPotentialUCOD())
                    break;
            }
            _ruleLogger.AddRange(rulesLogger.Values.ToList());

            if (ruleSet.Description != null)
            {
                // The report gets the plausible fields, not Part 1 itself.
                ruleSet.Description.AddToReport(_certificate.UCComputed, _certificate.UCComputed.UC.GetFirstCondition(), fields, null, true, null);
            }
            if (ruleSet.DescriptionPost != null)
            {
                ruleSet.DescriptionPost.AddToReport(_certificate.UCComputed, _certificate.UCComputed.UC.GetFirstCondition(), fields, null, true, null);
            }

            return;
            // End Of Compute Single Sequence without Delimiters  ###
        }
        /// <summary>
        /// Splits Part 1 into sequences and gives each sequence its own copy of UCComputed. Each
        /// sequence is run through the rules until its first success. The method then picks one
        /// sequence (maxIndex) and copies that sequence's UC, new codes and rule logs into the main
        /// UCComputed.
        /// </summary>
        private void CheckRulesWithMultipleSequences(RuleSet ruleSet)
        {
            // MapSequenceCond runs right after the new sequences are stored. The
            // Part1SequencesMapping lookups below are what turn sequence conditions back into
            // certificate conditions.
            _certificate.Part1Sequences = _certificate.ComputeSequences(_certificate.Part1, true);
            _certificate.MapSequenceCond();
            _certificate.UCComputedSequences = new List<UCComputed>();
            // Each sequence gets its own UCComputed built from the current one, so rules on one
            // sequence do not change another's result.
            _certificate.Part1Sequences.ForEach(seq => _certificate.UCComputedSequences.Add(new UCComputed(_certificate.UCComputed)));

            bool exception = false;
            // Checks the lists of sequences carries the same count
            if (_certificate.Part1Sequences.Count != _certificate.UCComputedSequences.Count)
                throw new Exception("Error on computing sequences in rulesPre");

            for (int j = 0; j < _certificate.Part1Sequences.Count; j++)
            {
                // Each sequence's log starts empty before its rules run.
                _certificate.UCComputedSequences[j].RuleLogger.Clear();
                foreach (var rule in ruleSet.Rules)
                {
                    // Logger for each rule with no action, later src by rule
                    RuleLogger rl = new RuleLogger("", new List<OperationLogger>());
                    // dc is reset to the current sequence for each rule.
                    var dc = _certificate.Part1Sequences[j];

                    if (rule.SpecialActions != null)
                    {
                        foreach (var add in rule.SpecialActions)
                        {
                            switch (add)
                            {
                                case SpecialAction.CheckOriginalSequence:
                                    dc = _certificate.SavedSequences; //savedSeq needed for GS replace
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // The mapping is passed so that evaluation can relate sequence conditions to
                    // the original ones.
                    bool ruleSuccessful = EvaluateRuleConditions(dc, _certificate.UCComputedSequences[j], _certificate.Part1SequencesMapping, rule, rl, out exception);

                    // An exception returns before selection, so the main UCComputed is left
                    // untouched.
                    if (exception)
                        return;

                    _certificate.UCComputedSequences[j].RuleLogger.Add(rl);

                    // Generate messages
                    rl.Message = rule.ToString(ruleSuccessful);
                    // Descriptions are filled only when still empty, so any text already placed in
                    // rl is kept.
                    if (rl.DescriptionShort == "")
                        rl.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                    if (rl.DescriptionLong == "")
                        rl.DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";
                    rl.RuleSequenceName = ruleSet.Name;
                    rl.Name = rule.Name;
                    rl.Satisfied = ruleSuccessful;
                    rl.Sequence = j;

                    if (ruleSuccessful)
                    {
                        // The candidate here is the ConceptID of the sequence UC's first concept,
                        // not a code string as in the other modes.
                        rl.Candidate = _certificate.UCComputedSequences[j].UC.GetFirstConcept().ConceptID;
                        rl.CandidateConcept = _certificate.UCComputedSequences[j].UC.GetFirstConcept();
                        rl.Title = "";
                    }
                    else
                    {
                        rl.Candidate = "";
                        rl.CandidateConcept = null;
                        rl.Title = "";
                    }

                    if (ruleSuccessful)
                    {

                        // The first success always ends the rules for that sequence, whatever
                        // ruleSet.Break says.
                        break;
                    }
                }

            }
            // The chosen sequence is the one whose deepest potential-UCOD field sits furthest
            // along; that position plus one is its length, and ties go to the earlier sequence.
            // Example: potential at index 1 in sequence 0 (length 2) and at index 3 in sequence 1
            // (length 4) gives maxIndex 1 and length 4.
            int maxLengthSequence = 0;   //end with longest matching sequence
            int maxIndex = 0;
            for (int s = 0; s < _certificate.Part1Sequences.Count; s++)
            {
                bool pointer = false; //checks if there is any potentialUCoD
                for (int i = 0; i < _certificate.Part1Sequences[s].Count; i++)
                {
                    if (_certificate.Part1Sequences[s][i].IsFieldPotentialUCOD())
                    {
                        pointer = true;
                        if (i + 1 > maxLengthSequence)
                        {
                            maxLengthSequence = i + 1;
                            maxIndex = s;
                        }
                    }
                }
                //longest sequence with address_potPoint
                if (ruleSet.SetPotUCODLastElementIfNoneBefore && !pointer && _certificate.Part1Sequences[s].Count > 0 && _certificate.Part1Sequences[s].Count > maxLengthSequence)
                {// if there is a sequence of length 5, no pointer and a pointing sequence with length 4: prefer the long one
                    // With SetPotUCODLastElementIfNoneBefore, a sequence with no potential field
                    // competes with its full length.
                    maxIndex = s;
                    maxLengthSequence = _certificate.Part1Sequences[s].Count;
                }
                // The search stops once the length reaches the size of sequence 0. For example, if
                // sequence 0 has 3 fields and a length of 3 is found, later sequences are not
                // examined.
                if (maxLengthSequence >= _certificate.Part1Sequences[0].Count)
                    break;
            }

            //Set UCOD for Selection Algorithms, var seq coutner set later
            if (ruleSet.SetUCODLongestSequenceFromPotUCOD && maxLengthSequence > 0)
            {
                // The first potential condition in the field at position length − 1 is used, or
                // index 0 when that field has none.
                Condition potential = _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].Conditions.FirstOrDefault(x => x.IsPotentialUCOD);
                int potIndex = potential != null ? _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].Conditions.IndexOf(potential) : 0;
                // The URI falls back to an empty string when URISplit is shorter than CodeSplit.
                // The last argument maps the sequence condition back to its certificate condition.
                _certificate.UCComputedSequences[maxIndex].SetUCOD(
                    _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].CodeSplit[potIndex],
                    _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].URISplit.Count > potIndex ? _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].URISplit[potIndex] : "",
                    _certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].Text,
                    _certificate.Part1SequencesMapping[_certificate.Part1Sequences[maxIndex][maxLengthSequence - 1].Conditions[potIndex]]);
            }

            // Store all consuidered (postulated) conditions
            List<Condition> con = new List<Condition>();
            // The conditions of the chosen sequence are gathered in order up to and including the
            // first potential-UCOD condition, and then the loop stops.
            bool cancel = false;
            foreach (var field in _certificate.Part1Sequences[maxIndex])
            {
                if (cancel)
                    break;
                foreach (var con1 in field.Conditions)
                {
                    if (con1.IsPotentialUCOD)
                    {
                        cancel = true;
                        con.Add(con1);
                        break;
                    }
                    con.Add(con1);
                }
            }
            if (ruleSet.Description != null)
            {
                // The report is written to the main UCComputed, but with the condition and fields
                // of the chosen sequence.
                ruleSet.Description.AddToReport(_certificate.UCComputed, _certificate.UCComputedSequences[maxIndex].UC.GetFirstCondition(), _certificate.Part1Sequences[maxIndex], null, true, null);
            }
            if (ruleSet.DescriptionPost != null)
            {
                ruleSet.DescriptionPost.AddToReport(_certificate.UCComputed, _certificate.UCComputedSequences[maxIndex].UC.GetFirstCondition(), _certificate.Part1Sequences[maxIndex], null, true, null);
            }

            // Add new codes
            _certificate.UCComputed.NewCodes.CodeSplit.AddRange(_certificate.UCComputedSequences[maxIndex].NewCodes.CodeSplit);
            // The three NewCodes lists are extended from the same source in the same order, which
            // keeps their indices aligned.
            _certificate.UCComputed.NewCodes.URISplit.AddRange(_certificate.UCComputedSequences[maxIndex].NewCodes.URISplit);
            _certificate.UCComputed.NewCodes.Conditions.AddRange(_certificate.UCComputedSequences[maxIndex].NewCodes.Conditions);

            // Set UCOD
            _certificate.UCComputed.UC.Code = _certificate.UCComputedSequences[maxIndex].UC.Code;
            _certificate.UCComputed.UC.LinearizationURI = _certificate.UCComputedSequences[maxIndex].UC.LinearizationURI;
            // The UC condition becomes the mapped certificate condition when the mapping holds it,
            // otherwise the sequence's own condition.
            if (_certificate.Part1SequencesMapping.ContainsKey(_certificate.UCComputedSequences[maxIndex].UC.GetFirstCondition()))
                _certificate.UCComputed.UC.Conditions = new List<Condition> { _certificate.Part1SequencesMapping[_certificate.UCComputedSequences[maxIndex].UC.GetFirstCondition()] };
            else
                _certificate.UCComputed.UC.Conditions = new List<Condition> { _certificate.UCComputedSequences[maxIndex].UC.GetFirstCondition() };

            // The chosen sequence's logs go to both the main UCComputed and _ruleLogger; logs of
            // other sequences are dropped.
            _certificate.UCComputed.RuleLogger.AddRange(_certificate.UCComputedSequences[maxIndex].RuleLogger);
            _ruleLogger.AddRange(_certificate.UCComputedSequences[maxIndex].RuleLogger);

            // Any earlier Comments value is overwritten with the chosen index, for example "Seq:
            // 2".
            _certificate.Comments = "Seq: " + maxIndex;
            return;
        }



        #endregion
    }
}
