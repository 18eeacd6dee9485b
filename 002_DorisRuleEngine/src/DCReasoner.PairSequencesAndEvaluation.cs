/*
 * Evaluates a rule set against every field sequence built from the certificate's first part, one
 * adjacent pair of fields at a time, with a separate UCComputed per sequence built from the shared
 * one. After the pair scan it picks the sequence whose furthest potential UCOD field lies deepest.
 * It can then force that field as the UCOD or save the sequence for later rule sets. Finally it
 * copies the chosen sequence's new codes, UC code, URI, condition and rule logs back into the
 * shared UCComputed. EvaluateRuleConditions does the per-rule work: global and other conditions,
 * then unary and binary conditions that label fields, then actions that can ask the caller to
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.ComponentModel;

namespace DorisRuleEngine
{
    public partial class DCReasoner
    {
        private void CheckRulesWithMultipleSequencesOfPairs(RuleSet ruleSet)
        {
            // Part1Sequences is rebuilt on every call, so sequences left by an earlier rule set
            // are replaced here.
            _certificate.Part1Sequences = _certificate.ComputeSequences(_certificate.Part1,true);

            _certificate.MapSequenceCond();
            _certificate.UCComputedSequences = new List<UCComputed>();
            // One UCComputed is created per sequence from the shared UCComputed, so index pos in
            // both lists always names the same sequence; the loops below rely on that positional
            // pairing.
            _certificate.Part1Sequences.ForEach(seq => _certificate.UCComputedSequences.Add(new UCComputed(_certificate.UCComputed)));
            bool stop = false;

            if (_certificate.Part1Sequences.Count != _certificate.UCComputedSequences.Count)
            {
                throw new Exception("Error on computing sequences in rulesPre");
            }

            for (int pos = 0; pos < _certificate.Part1Sequences.Count; pos++)
            {

                // The slot is cleared so log entries from an earlier run on this sequence do not
                // mix with this rule set's entries.
                _certificate.UCComputedSequences[pos].RuleLogger.Clear();
                // One logger per rule, shared by every pair of this sequence. Message and
                // descriptions end up reflecting the last pair evaluated, while SequencePairEval
                // collects each pair index where the rule held.
                Dictionary<Rules, RuleLogger> ruleLoggerSatisfied = ruleSet.Rules.ToDictionary(
                        k => k,
                        v => new RuleLogger("", new List<OperationLogger>())
                    );

                // Sliding window of width two: a sequence of 4 fields gives i = 0, 1, 2, i.e.
                // pairs (0,1), (1,2), (2,3). A sequence with 0 or 1 fields yields no pairs, and
                // its loggers are added unfilled.
                for (int i = 0; i < _certificate.Part1Sequences[pos].Count - 1; i++)
                {

                    var seqPair = _certificate.Part1Sequences[pos].GetRange(i, 2);

                    foreach (Rules rule in ruleSet.Rules)
                    {
                        // A rule marked OnlyOnFirst is evaluated against the sequence saved by an
                        // earlier SaveSequence rule set instead of the current pair, and the same
                        // saved list is used for every pair.
                        var seqPairE = seqPair;        
                        if (rule.SpecialActions != null)
                        {
                            foreach (SpecialAction spA in rule.SpecialActions)
                            {
                                if(spA == SpecialAction.OnlyOnFirst)
                                {
                                    seqPairE = _certificate.SavedSequences;
                                }
                            }
                        }

                        // When an action raises stop, the whole method returns at once: no
                        // sequence is selected, nothing is copied into the shared UCComputed and
                        // this sequence's loggers are not added.
                        bool res = EvaluateRuleConditions(seqPairE, _certificate.UCComputedSequences[pos],_certificate.Part1SequencesMapping, rule, ruleLoggerSatisfied[rule], out stop);
                        if (stop)
                        {
                            return;
                        }


                        //the RuleLogger information will be added at the end of the method, iff the rules is satisfied
                        ruleLoggerSatisfied[rule].Message = rule.ToString(res);

                        ruleLoggerSatisfied[rule].DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                        ruleLoggerSatisfied[rule].DescriptionLong = rule.Description != null ? rule.Description.GetFull(true) : "";

                        ruleLoggerSatisfied[rule].RuleSequenceName = ruleSet.Name;
                        ruleLoggerSatisfied[rule].Name = rule.Name;
                        // Sequence records which sequence this logger belongs to, matching the
                        // index of UCComputedSequences.
                        ruleLoggerSatisfied[rule].Sequence = pos;

                        //the RuleLogger information will be added at the end of the method, iff the rules is satisfied
                        if (res)
                        {
                            // Satisfied is only ever set to true, never reset, so one satisfied
                            // pair marks the rule satisfied for the whole sequence.
                            ruleLoggerSatisfied[rule].SequencePairEval.Add(i);
                            ruleLoggerSatisfied[rule].Satisfied = res;
                            // Candidate is fixed the first time the rule holds in this sequence;
                            // later satisfied pairs keep it, while CandidateConcept is overwritten
                            // on each satisfied pair.
                            if (ruleLoggerSatisfied[rule].Candidate == "" || ruleLoggerSatisfied[rule].Candidate == null)
                            {
                                if (_certificate.UCComputedSequences[pos].UC.GetFirstCondition() != null && _certificate.UCComputedSequences[pos].UC.GetFirstConcept() != null)
                                {
                                    ruleLoggerSatisfied[rule].Candidate = _certificate.UCComputedSequences[pos].UC.GetFirstConcept().ConceptID;
                                }
                                else
                                {
                                    ruleLoggerSatisfied[rule].Candidate = "";
                                }
                            }
                            ruleLoggerSatisfied[rule].CandidateConcept = _certificate.UCComputedSequences[pos].GetConcept();
                            ruleLoggerSatisfied[rule].Title = "";
                        }

                        // With Break set, the first rule satisfied on a pair skips the remaining
                        // rules for that pair only; the next pair is still evaluated from the
                        // first rule.
                        if (ruleSet.Break && res)
                        {
                            break;
                        }
                    }

                    // The pair scan ends once a potential UCOD field is followed by a
                    // non-potential one. With flags [T,T,F,T], pairs at i = 0 and i = 1 are
                    // evaluated, the loop breaks at i = 1 and pair (2,3) is never checked.
                    if (seqPair[0].IsFieldPotentialUCOD() && !seqPair[1].IsFieldPotentialUCOD())
                    {
                        break;
                    }

                }

                //there is the need to keep this checking between sequences of fields (or sequences in our terminology)
                _certificate.UCComputedSequences[pos].RuleLogger.AddRange(ruleLoggerSatisfied.Values.ToList());
            }

            // maxPotUCOD holds the 1-based position of the deepest potential UCOD field over all
            // sequences, and maxIndexPotUCOD holds its sequence. A potential field at index 1 in
            // sequence 0 and at index 3 in sequence 1 gives 4 and 1. The strict comparison keeps
            // the earlier sequence on ties, and with no potential field both stay 0, so sequence 0
            // is chosen.
            int maxPotUCOD = 0, maxIndexPotUCOD = 0;
            for (int i = 0; i < _certificate.Part1Sequences.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < _certificate.Part1Sequences[i].Count; j++)
                {
                    if (_certificate.Part1Sequences[i][j].IsFieldPotentialUCOD())
                    {
                        found = true;
                        if (j + 1 > maxPotUCOD)
                        {
                            maxPotUCOD = j + 1;
                            maxIndexPotUCOD = i;
                        }
                    }
                }

                
                // A sequence without any potential UCOD field can have all conditions of its last
                // field marked potential, and then competes with its full length.
                if (ruleSet.SetPotUCODLastElementIfNoneBefore && !found)
                {
                    if (_certificate.Part1Sequences[i].Count > 0)
                    {

                        //Description - Overwritten Potential UCOD 
                        //there was no potential ucod, so the last field is set passed to potential ucods
                        //relevant-notrelevant
                        _certificate.Part1Sequences[i][_certificate.Part1Sequences[i].Count - 1].Conditions.ForEach(c => c.IsPotentialUCOD = true);

                        if (_certificate.Part1Sequences[i].Count > maxPotUCOD)
                        {
                            maxIndexPotUCOD = i;
                            maxPotUCOD = _certificate.Part1Sequences[i].Count;
                        }
                    }
                }

                // Once the position reaches the length of sequence 0, later sequences are not
                // scanned.
                if(maxPotUCOD >= _certificate.Part1Sequences[0].Count)
                    break;
            }

            

            // The chosen field is the one at position maxPotUCOD in the chosen sequence. Its first
            // potential condition picks the index into the parallel CodeSplit and URISplit lists,
            // falling back to index 0 when no condition is marked.
            if (ruleSet.SetUCODLongestSequenceFromPotUCOD && maxPotUCOD > 0 && _certificate.Part1Sequences.Count > 0)
            {
                //Description - Overwritten Longest Sequence (from potential ucods) 
                //the longest sequence becomes the UCOD
                Condition bestF = _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].Conditions.FirstOrDefault(x => x.IsPotentialUCOD);
                // When the split lists are shorter than the index, the code falls back to the
                // condition's full code and an empty URI. The last argument is the condition's
                // entry in Part1SequencesMapping.
                int indexBestF = bestF != null ? _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].Conditions.IndexOf(bestF) : 0;
                

                //splits must be checked because Unspecified could have been removed beforehand
                _certificate.UCComputedSequences[maxIndexPotUCOD].SetUCOD(
                    _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].CodeSplit.Count > indexBestF ? _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].CodeSplit[indexBestF] : _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].Conditions[indexBestF].GetFullCode(), 
                    _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].URISplit.Count > indexBestF ? _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].URISplit[indexBestF] : "",
                    _certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].Text, 
                    _certificate.Part1SequencesMapping[_certificate.Part1Sequences[maxIndexPotUCOD][maxPotUCOD - 1].Conditions[indexBestF]]);
            }

            // Copies the first maxPotUCOD fields of the chosen sequence, up to and including its
            // deepest potential UCOD field. Conditions are swapped for their mapped counterparts
            // where the mapping has them, and OnlyOnFirst rules of later rule sets read this list.
            // With maxPotUCOD of 0 the saved list is empty.
            if (ruleSet.SaveSequence)
            {
                _certificate.SavedSequences = new List<Field>(); 
                for(int i = 0; i < maxPotUCOD; i++)
                {
                    Field f = new Field( _certificate.Part1Sequences[maxIndexPotUCOD][i]);
                    f.Conditions = f.Conditions.Select(c => _certificate.Part1SequencesMapping != null && _certificate.Part1SequencesMapping.ContainsKey(c) ? _certificate.Part1SequencesMapping[c] : c ).ToList();
                    _certificate.SavedSequences.Add(f);
                }
            }

            // Both reports describe the chosen sequence and its current first UC condition, with
            // satisfied set to true.
            if (ruleSet.Description != null)
            {
                ruleSet.Description.AddToReport(_certificate.UCComputed, _certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition(),
                                        _certificate.Part1Sequences[maxIndexPotUCOD], null, true);
            }

            if (ruleSet.DescriptionPost != null)
            {
                ruleSet.DescriptionPost.AddToReport(_certificate.UCComputed, _certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition(),
                                        _certificate.Part1Sequences[maxIndexPotUCOD], null, true);
            }


            //codes could have been added or removed
            _certificate.UCComputed.NewCodes.CodeSplit.AddRange(_certificate.UCComputedSequences[maxIndexPotUCOD].NewCodes.CodeSplit);
            _certificate.UCComputed.NewCodes.URISplit.AddRange(_certificate.UCComputedSequences[maxIndexPotUCOD].NewCodes.URISplit);
            _certificate.UCComputed.NewCodes.Conditions.AddRange(_certificate.UCComputedSequences[maxIndexPotUCOD].NewCodes.Conditions);

            // Only the chosen sequence's UC code and URI reach the shared UCComputed; results of
            // other sequences are dropped.
            _certificate.UCComputed.UC.Code = _certificate.UCComputedSequences[maxIndexPotUCOD].UC.Code;
            _certificate.UCComputed.UC.LinearizationURI = _certificate.UCComputedSequences[maxIndexPotUCOD].UC.LinearizationURI;
            
            // The shared UC condition becomes the mapped counterpart of the chosen sequence's
            // first condition when the mapping holds it, otherwise that condition itself. The
            // Where filter turns a null condition into an empty list rather than a list holding
            // null.
            if (_certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition() != null && 
                _certificate.Part1SequencesMapping.ContainsKey(_certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition()))
            {
                _certificate.UCComputed.UC.Conditions = new List<Condition>()
                    {
                        _certificate.Part1SequencesMapping[_certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition()]
                    };
            }
            else
            {
                _certificate.UCComputed.UC.Conditions = new List<Condition>()
                    {
                        _certificate.UCComputedSequences[maxIndexPotUCOD].UC.GetFirstCondition(),
                    }.Where(c => c != null).ToList();
            }

            // The chosen sequence's loggers go to both the shared UCComputed and the reasoner-wide
            // rule log.
            _certificate.UCComputed.RuleLogger.AddRange(_certificate.UCComputedSequences[maxIndexPotUCOD].RuleLogger);
            //all the rules
            _ruleLogger.AddRange(_certificate.UCComputedSequences[maxIndexPotUCOD].RuleLogger);
            // Comments records the chosen sequence index, e.g. "Seq: 2".
            _certificate.Comments = "Seq: " + maxIndexPotUCOD;
        }


        /// <summary>
        /// Returns whether the rule holds for the given sequence, folding every check into one flag
        /// with &amp;=. Outside debug mode it reports and returns false at the first failing step.
        /// In debug mode every condition is still evaluated and logged before false is returned.
        /// When the rule holds, its actions run in order, and a breakAction raised by one skips the
        /// rest and is passed back to the caller.
        /// </summary>
        private bool EvaluateRuleConditions(
            List<Field> sequence, UCComputed UCComputedSequence, Dictionary<Condition, Condition> sequenceMapping,  Rules rule, RuleLogger ruleLogger, out bool breakAction)
        {

            // Captured before any action runs, so each report gets both the first UC condition at
            // entry and the one current when the report is made.
            Condition ucFirstCond = UCComputedSequence.UC.GetFirstCondition();

            bool RuleSatisfied = true;
            breakAction = false;
            // &= does not short-circuit, so EvaluateOtherConditions still runs and logs its
            // operations even after the global conditions fail.
            RuleSatisfied &= EvaluateGlobalConditions( rule, sequence, _certificate.Part2, ruleLogger.Operations);

            RuleSatisfied &= EvaluateOtherConditions( rule, ruleLogger.Operations);

            // Label sets are keyed by Field instance for the sequence fields plus Part2 and the
            // new-codes field. Each condition starts with an empty set that the condition
            // evaluators fill and the operation logs read.
            var allConcepts = sequence.Concat(new List<Field> { _certificate.Part2, _certificate.UCComputed.NewCodes });
            Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel = allConcepts.ToDictionary(p1 => p1, p1 => p1.Conditions.ToDictionary(c => c, c => new HashSet<string>()));

            // Outside debug mode a failed global or other condition returns before any rule
            // condition is evaluated.
            if (!RuleSatisfied && !_debugLevel)
            {
                if (rule.Description != null)
                {
                    rule.Description.AddToReport(UCComputedSequence, UCComputedSequence.UC.GetFirstCondition(),
                        sequence, fieldsLabel, false, ucFirstCond);
                }
                return false;
            }

            if (rule.RuleConditions != null)
            {

                //check all conditions from rule
                foreach (RuleCondition cond in rule.RuleConditions)
                {
                    if (cond is UnaryRuleCondition)
                    {
                        UnaryRuleCondition unCond = (UnaryRuleCondition)cond;
                        RuleSatisfied &= EvaluateUnaryRuleCondition(_certificate, sequence, UCComputedSequence, unCond, fieldsLabel);

                        // The log lists the indices of sequence fields whose conditions carry the
                        // unary label. If only the second field was labelled, it lists [1]; Part2
                        // and the new codes never appear because only the sequence is filtered.
                        OperationLogger op = new OperationLogger(
                            unCond.ToString(sequence.Where(x=> fieldsLabel[x].Any(c=> c.Value.Contains(unCond.Label))).Select(x =>sequence.IndexOf(x)).ToList()), 2
                        );
                        ruleLogger.Operations.Add(op);
                    }

                    else if (cond is BinaryRuleCondition)
                    {
                        BinaryRuleCondition binCond = (BinaryRuleCondition)cond;

                        RuleSatisfied &= EvaluateBinaryRuleCondition(sequence, UCComputedSequence, binCond, fieldsLabel);

                        // A field is listed when any of its conditions carries either operand's
                        // label.
                        OperationLogger op = new OperationLogger(
                            binCond.ToString(sequence.Where(x => fieldsLabel[x].Any(c => c.Value.Contains(binCond.LabelOp1)) || fieldsLabel[x].Any(c=> c.Value.Contains(binCond.LabelOp2))).Select(x =>sequence.IndexOf(x)).ToList()), 2
                        );
                        ruleLogger.Operations.Add(op);
                    }

                    // Outside debug mode the first failing condition ends the loop, so later
                    // conditions neither run nor add labels.
                    if (!RuleSatisfied && !_debugLevel)
                    {
                        if (rule.Description != null)
                        {
                            rule.Description.AddToReport(UCComputedSequence, UCComputedSequence.UC.GetFirstCondition(),
                                sequence, fieldsLabel, false, ucFirstCond);
                        }
                        return false;
                    }
                }
            }


            //if at least one of the conditions was not satisfied
            if (!RuleSatisfied)
            {
                // A false result reaches this point only in debug mode, after every condition has
                // been evaluated and logged.
                if (rule.Description != null)
                {
                    rule.Description.AddToReport(UCComputedSequence, UCComputedSequence.UC.GetFirstCondition(),
                        sequence, fieldsLabel, false, ucFirstCond);
                }
                return false;
            }
            //additional actions for rule satisfied
            foreach (Action ac in rule.Actions)
            {
                // Actions run only after every condition has passed.
                PerformAction(ac, _certificate, sequence, UCComputedSequence,sequenceMapping, fieldsLabel, ruleLogger, out breakAction);

                // A raised breakAction skips the remaining actions and makes the calling method
                // return at once.
                if (breakAction)
                {
                    if (rule.Description != null)
                    {
                        rule.Description.AddToReport(UCComputedSequence, UCComputedSequence.UC.GetFirstCondition(),
                            sequence, fieldsLabel, true, ucFirstCond);
                    }

                    ruleLogger.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
                    return true;
                }
            }

            // The final report is made with satisfied set to true, after all actions have changed
            // the sequence's UC.
            if (rule.Description != null)
            {
                rule.Description.AddToReport(UCComputedSequence, UCComputedSequence.UC.GetFirstCondition(),
                    sequence, fieldsLabel, true, ucFirstCond);
            }

            ruleLogger.DescriptionShort = rule.Description != null ? rule.Description.GetShort(true) : "";
            return true;
        }

    }
}
