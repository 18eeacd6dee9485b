/*
 * Checks rule preconditions and carries out rule actions on a death certificate. Global and other
 * conditions are combined with AND, and each check adds a log entry to the caller's opRules list.
 * PerformAction picks a helper by the action's operation: helpers add codes, postcoordinate,
 * select a cause, record warnings or errors, reset flags, save or recode sequences, or change
 * which steps run. Helpers share a label map that ties each condition of each field to the labels
 * the rule matched. They search it in Part 1 order, then Part 2, then the added codes in
 * UCComputed.NewCodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OCT.Base;
using OCT.Interfaces;
using OCT.LayoutFile.Postcoordination;
using OCT.Mapping;
using OCT.TES;
using OCT.Utils;
using DorisRuleEngine.Exceptions;
using DorisRuleEngine.Utils;
using Condition = DorisRuleEngine.Utils.Condition;
using Extension = OCT.Utils.Extension;
using Newtonsoft.Json;
using Microsoft.VisualBasic;
using Newtonsoft.Json.Serialization;
using DorisRuleEngine.Logger;
using DorisRuleEngine.Core;
using OCT.PostCoordination;

namespace DorisRuleEngine
{
    public partial class DCReasoner
    {
        /// <summary>
        /// Passes when no pair match is configured, leaving addCode null. Otherwise the result and
        /// addCode both come from Rule.RulePass, which is given the rule set and both operands.
        /// </summary>
        private bool CheckPairInExternalFile(BinaryRuleCondition bc, Condition op1, Condition op2, out Condition addCode)
        {
            addCode = null;
            if(bc.PairMatch == null || (bc.PairMatch != null && Rule.RulePass(_rules, bc.PairMatch, op1, op2, out addCode)))
                return true;

            return false;
        }
        
        /// <summary>
        /// Single-operand form of the pair check. A missing ExternalFileMatch passes; otherwise
        /// Rule.LeftRulePass decides and may fill addCode.
        /// </summary>
        private bool CheckInExternalFile(UnaryRuleCondition bc, Condition op, out Condition addCode)
        {
            addCode = null;
            if(bc.ExternalFileMatch == null || (bc.ExternalFileMatch != null && Rule.LeftRulePass(_rules, bc.ExternalFileMatch, op, out addCode)))
                return true;
            
            return false;
        }

        /// <summary>
        /// True only when f equals, by ==, the field that cert.InPart1GetFirstField returns.
        /// </summary>
        private bool ChainButFirst(DeathCertificate cert, Field f)
        {
            if (f == cert.InPart1GetFirstField())
                return true;
            
            return false;
        }

        /// <summary>
        /// With no global conditions, the rule passes. Otherwise each operation of each condition
        /// is ANDed into result and logged at level 2. The method returns at the first failure, so
        /// later operations are neither evaluated nor logged. Because of that early return, result
        /// is still true before each check, so every logged value is that single operation's
        /// outcome.
        /// </summary>
        private bool EvaluateGlobalConditions(Rules rule, List<Field> sequence, Field Part2, List<OperationLogger> opRules)
        {
            if (rule.GlobalConditions == null || rule.GlobalConditions.Length == 0)
                return true;
            
            bool result = true;

            foreach (GlobalCondition gc in rule.GlobalConditions)
            {
                foreach (GlobalOperation gcOperation in gc.GlobalOperations)
                {
                    switch (gcOperation)
                    {
                        case GlobalOperation.SingleCodeInTheCertificate:
                            // Passes only when CountConditionsOnCertificate, given Part 2, counts
                            // exactly one condition.
                            result &= sequence.CountConditionsOnCertificate(Part2) == 1;
                            break;
                        case GlobalOperation.SingleUsedLineInPart1:
                            result &= sequence.HasASingleUsedLineInPart1();
                            break;
                        case GlobalOperation.NoCodeInPart1:
                            result &= sequence.HasNoUsedLineInPart1();
                            break;
                        case GlobalOperation.OneOfTheStepsWasApplied:
                            // Needs a non-empty step list, and at least one listed step must
                            // appear in _stepApplied. A null or empty list fails.
                            result &= gc.Steps != null && gc.Steps.Count > 0 && gc.Steps.Any(s => _stepApplied.Any(sp => sp.Step == s));
                            break;
                        case GlobalOperation.AllStepsWasApplied:
                            // A null or empty step list passes. Otherwise every listed step must
                            // appear in _stepApplied.
                            result &= gc.Steps == null || gc.Steps.Count == 0 || (gc.Steps != null && gc.Steps.Count > 0 && gc.Steps.All(s => _stepApplied.Any(sp => sp.Step == s)));
                            break;
                        case GlobalOperation.AllStepsWasNotApplied:
                            // Needs a non-empty list and passes unless every listed step was
                            // applied. For steps {A, B} with only A applied, the check passes;
                            // with both applied, it fails; with an empty list, it fails.
                            result &= (gc.Steps != null && gc.Steps.Count != 0 && (!(gc.Steps != null && gc.Steps.Count > 0 && gc.Steps.All(s => _stepApplied.Any(sp => sp.Step == s)))));
                            break;
                        default:
                            // An operation value not handled above stops evaluation with an
                            // exception that names it.
                            throw new NullReferenceException("Global condition not found! " + gcOperation);
                    }

                    OperationLogger globalConditionRuleLogger = new OperationLogger(gcOperation.ToFriendlyString(result), 2);
                    opRules.Add(globalConditionRuleLogger);

                    if (!result)
                        return result;
                }
            }

            return result;
        }

        /// <summary>
        /// With no other conditions, the rule passes. Each condition reads a value by name through
        /// ParseValueFromCertificate and is compared either numerically or as a choice set. The
        /// check is logged at level 2 and ANDed into the result. Evaluation stops at the first
        /// failure unless _debugLevel is set. In that case every condition is still evaluated and
        /// logged, but the result stays false.
        /// </summary>
        private bool EvaluateOtherConditions(Rules rule, List<OperationLogger> opRules)
        {
            if(rule.OtherCondition == null || rule.OtherCondition.Count() == 0)
                return true;

            bool result = true;
            foreach (OtherCondition oc in rule.OtherCondition)
            {
                bool tmpRes = true;
                OperationLogger opRuleLogger = null;

                // Exact runtime type test: anything else, including a subtype of NumericalCompare,
                // takes the MultipleChoises branch, and the cast there throws if it is not one.
                if (oc.GetType() == typeof(NumericalCompare))
                {
                    NumericalCompare numComp = (NumericalCompare)oc;
                    var autoContractionValue = ParseValueFromCertificate(numComp.Name);
                    // An absent value fails the check. -1 is then compared and logged, but cannot
                    // turn the result back to true.
                    if(autoContractionValue == null)
                        tmpRes = false;
                    var val = autoContractionValue != null ? (int)autoContractionValue: -1 ;
                    tmpRes &= NumericalCompare.CompareDeathCertificate(
                        val,
                        numComp.Compare,
                        numComp.Value);
                    
                    opRuleLogger = new OperationLogger(numComp.ToString(tmpRes, val), 2);
                }
                else
                {
                    MultipleChoises mulComp = (MultipleChoises)oc;
                    var autoContractionValue = ParseValueFromCertificate(mulComp.Name);
                    // An absent value becomes a one-element list holding null rather than an empty
                    // list, so the comparison helpers still see one entry.
                    var val = autoContractionValue != null ? new List<string> { autoContractionValue.ToString() } : new List<string> { null };

                    switch(mulComp.Compare)
                    {   
                        case MCCompare.All:
                            tmpRes &= AllOf(val, mulComp.Value.ToList());
                            break;
                        case MCCompare.OneOf:
                            tmpRes &= OneOf(val, mulComp.Value.ToList());
                            break;
                        case MCCompare.Equivalent:
                            tmpRes &= Equivalent(val, mulComp.Value.ToList());
                            break;
                        default:
                            // Comparison modes other than All, OneOf and Equivalent are rejected.
                            throw new ArgumentOutOfRangeException();
                    }

                    opRuleLogger = new OperationLogger(mulComp.ToString(tmpRes,val), 2);
                }
                result &= tmpRes;

                opRules.Add(opRuleLogger);

                // Without debug logging, the first failed condition ends the loop and the rest are
                // not logged.
                if(!result && !_debugLevel)
                    break;
            }
            
            return result;
        }
        
        /// <summary>
        /// Runs one action, then appends a log entry at the action's priority. The entry lists
        /// conditions labelled MatchLabel and, for AddCode, the added concept. breakAction is set
        /// for ReturnToStep, RepeatSteps, DeleteSteps, DeleteAllSteps and GoToStep, so the caller
        /// can stop the remaining actions after the step order changes. Cases that throw leave
        /// before the log entry is written.
        /// </summary>
        private void PerformAction(
            Action action,
            DeathCertificate cert,
            List<Field> sequence,
            UCComputed UCComputed,
            Dictionary<Condition, Condition> sequenceMapping,
            Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel,
            RuleLogger ruleLogger,
            out bool breakAction)
        {
            breakAction = false;

            switch (action.Operation)
            {
                case ActionOperation.AddCode:
                    AddCode(cert, sequence, UCComputed, action, fieldsLabel);
                    break;
                case ActionOperation.AddPostcoordination:
                    AddPostcoordination(sequence, action.MatchLabel, action.MatchLabelAdditional, fieldsLabel, action.Select, ruleLogger);
                    break;
                case ActionOperation.Select:
                    // Select uses MatchLabelAdditional when any condition in any field carries it;
                    // otherwise it falls back to MatchLabel.
                    Select(sequence, UCComputed, action.Value, fieldsLabel.Any(f => f.Value.Any(c => c.Value.Contains(action.MatchLabelAdditional))) ? 
                            action.MatchLabelAdditional : action.MatchLabel, fieldsLabel, action.Select, ruleLogger);
                    break;
                case ActionOperation.SetFlag:
                    // The flag text is converted against the label map, then added to Warnings on
                    // a new line.
                    UCComputed.Warnings = UCComputed.Warnings.AddNextLine(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                    break;
                case ActionOperation.SetWarning:
                    // Outside fully automatic mode, a warning is treated like an error: it is
                    // recorded in Errors and stops processing with an exception. In fully
                    // automatic mode, it is only added to Warnings.
                    if(!_fullyAutomatic){
                        UCComputed.Errors = UCComputed.Errors.AddNextLine(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                        throw new DorisExpertActionException(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                    }
                    UCComputed.Warnings =  UCComputed.Warnings.AddNextLine(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                    break;
                case ActionOperation.SetError:
                    // The error is recorded first, so it stays in UCComputed.Errors after the
                    // exception propagates.
                    UCComputed.Errors = UCComputed.Errors.AddNextLine(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                    throw new DorisExpertActionException(action.Value.ConvertStringDescriptionFileds(fieldsLabel));
                case ActionOperation.IgnoreAllActive:
                    ActionIgnoreAllActive(cert, sequence, action.MatchLabel, fieldsLabel); 
                    break;
                case ActionOperation.IgnoreActive:
                    ActionIgnoreActive(cert, sequence, action.MatchLabel, fieldsLabel, action.Select, ruleLogger); 
                    break;
                case ActionOperation.ReturnToStep:
                    ReturnToStep(action.Value);
                    breakAction = true;
                    break;
                case ActionOperation.RepeatSteps:
                    RepeatSteps(action.Value);
                    breakAction = true; 
                    break;
                case ActionOperation.DeleteSteps:
                    DeleteSteps(action.Value);
                    breakAction = true;
                    break;
                case ActionOperation.DeleteAllSteps:
                    DeleteAllSteps();
                    breakAction = true;
                    break;
                case ActionOperation.GoToStep:
                    GoToStep(action.Value);
                    breakAction = true;
                    break;
                case ActionOperation.ResetUCOD:
                    cert.ResetUCOD();
                    break;
                case ActionOperation.ResetPotUCOD:
                    cert.ResetPotentialUCOD();
                    break;
                case ActionOperation.SaveSequence:
                    SaveSequence(action, cert, sequence, sequenceMapping, fieldsLabel);
                    break;
                case ActionOperation.RecodeToMaternal:
                    RecodeToMaternal(action, cert, UCComputed, sequence, sequenceMapping, fieldsLabel);
                    break;
                case ActionOperation.RecodeToPerinatal:
                    RecodeToPerinatal(action, cert, UCComputed, sequence, sequenceMapping, fieldsLabel);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // For AddCode, the _addCodes indexer finds its key because AddCode has already thrown
            // when the key is missing.
            var ruleLoggerAction = new OperationLogger(action.ToString(
                    fieldsLabel.SelectMany(x => x.Value)
                        .Where(c => c.Value.Contains(action.MatchLabel))
                        .Select(y => y.Key).ToList(),
                    action.Operation == ActionOperation.AddCode ? _addCodes[action.Value]: null,
                    _classification.GetClassification), 
                    action.GetPriority());
            ruleLogger.Operations.Add(ruleLoggerAction);
        }

        /// <summary>
        /// Looks up the concept configured for action.Value in _addCodes. Its ConceptID goes into
        /// both CodeSplit and URISplit, and a condition without postcoordination is appended to
        /// NewCodes. The new condition is labelled with action.Label in the label map, so later
        /// Select or postcoordination actions can find it. The label map gets an entry for NewCodes
        /// on first use.
        /// </summary>
        private void AddCode(DeathCertificate cert, List<Field> sequence, UCComputed UCComputed,
            Action action, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            if (!_addCodes.ContainsKey(action.Value))
                throw new ArgumentException("Concept id not set in add codes file for this classification!");

            UCComputed.NewCodes.CodeSplit.Add(_addCodes[action.Value].ConceptID);
            UCComputed.NewCodes.URISplit.Add(_addCodes[action.Value].ConceptID);
            
            UCComputed.NewCodes.Conditions.Add(new Condition(_addCodes[action.Value], (PostcoordinationCodeSet)null));
            
            if (fields.ContainsKey(UCComputed.NewCodes))
            {
                // The condition just appended is the last one in the list, so it is the one
                // labelled here.
                fields[UCComputed.NewCodes].Add(UCComputed.NewCodes.Conditions[UCComputed.NewCodes.Conditions.Count-1], new HashSet<string>{action.Label});
            }
            else
            {
                fields[UCComputed.NewCodes] = new Dictionary<Condition, HashSet<string>>();
                fields[UCComputed.NewCodes].Add(UCComputed.NewCodes.Conditions[UCComputed.NewCodes.Conditions.Count-1], new HashSet<string>{action.Label});
            }

            // HasConceptWithDisabled is called on each sequence field and its return value is
            // discarded.
            foreach (Field f in sequence)
            {
                f.HasConceptWithDisabled();
            }
        }
        
        /// <summary>
        /// Works only for ICD-11. Conditions labelled matchLabel1 and matchLabel2 are collected in
        /// Part 1 field order, then Part 2, then NewCodes. A priority pick for each label is also
        /// computed. Depending on order, one labelled-1 condition and one labelled-2 condition are
        /// chosen. The second one's concept is added to the first one's postcoordination, and the
        /// first one is logged as the candidate.
        /// </summary>
        private void AddPostcoordination(List<Field> sequence, string matchLabel1, string matchLabel2,
            Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, SelectOrder order, RuleLogger ruleLogger)
        {

            if (_classification.GetClassification != Classification.ICD11)
                return;
            
            var errors = new List<string>();
            
            var condMatch1 = new List<Condition>();
            var condMatch2 = new List<Condition>();

            // Every sequence field and each of its conditions needs an entry in the label map. A
            // missing one throws KeyNotFoundException.
            sequence.ForEach(f => f.Conditions.Where(c => fields[f][c].Contains(matchLabel1)).ToList().ForEach(c =>
            {
                condMatch1.Add(c);
            }));
            sequence.ForEach(f => f.Conditions.Where(c => fields[f][c].Contains(matchLabel2)).ToList().ForEach(c =>
            {
                condMatch2.Add(c);
            }));
            
            // Part 2 and NewCodes are scanned only when the label map has an entry for them.
            if(fields.ContainsKey(_certificate.Part2))
                _certificate.Part2.Conditions.Where(c => fields[_certificate.Part2][c].Contains(matchLabel1)).ToList().ForEach(c =>
                {
                    condMatch1.Add(c);
                });
            if(fields.ContainsKey(_certificate.Part2))
                _certificate.Part2.Conditions.Where(c => fields[_certificate.Part2][c].Contains(matchLabel2)).ToList().ForEach(c =>
                {
                    condMatch2.Add(c);
                });
            
            if(fields.ContainsKey(_certificate.UCComputed.NewCodes))
                _certificate.UCComputed.NewCodes.Conditions.Where(c => fields[_certificate.UCComputed.NewCodes][c].Contains(matchLabel1)).ToList().ForEach(c =>
                {
                    condMatch1.Add(c);
                });
            if(fields.ContainsKey(_certificate.UCComputed.NewCodes))
                _certificate.UCComputed.NewCodes.Conditions.Where(c => fields[_certificate.UCComputed.NewCodes][c].Contains(matchLabel2)).ToList().ForEach(c =>
                {
                    condMatch2.Add(c);
                });
            
            Condition selectedPriority1 = null;
            Condition selectedPriority2 = null;
            // The priority pick scans fields from last to first, and conditions within a field in
            // their order, taking the first non-disabled match per label. It stops once both
            // labels are found. Example: fields [A, B, C] with label 1 on a condition of A and of
            // C gives C's condition. Part 2 and then NewCodes are searched only for a label still
            // unmatched.
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (Condition cond in sequence[i].Conditions)
                {
                    if (selectedPriority1 == null && !cond.Disabled && fields[sequence[i]][cond].Contains(matchLabel1))
                    {
                        selectedPriority1 = cond;
                    }
                    if (selectedPriority2 == null && !cond.Disabled && fields[sequence[i]][cond].Contains(matchLabel2))
                    {
                        selectedPriority2 = cond;
                    }
                }

                if (selectedPriority1 != null && selectedPriority2 != null)
                    break;
            }

            foreach (Condition cond in _certificate.Part2.Conditions)
            {
                if (selectedPriority1 == null && !cond.Disabled && fields[_certificate.Part2][cond].Contains(matchLabel1))
                {
                    selectedPriority1 = cond;
                }
                if (selectedPriority2 == null && !cond.Disabled && fields[_certificate.Part2][cond].Contains(matchLabel2))
                {
                    selectedPriority2 = cond;
                }
            }

            foreach (Condition cond in _certificate.UCComputed.NewCodes.Conditions)
            {
                if (selectedPriority1 == null && !cond.Disabled && fields[_certificate.UCComputed.NewCodes][cond].Contains(matchLabel1))
                {
                    selectedPriority1 = cond;
                }
                if (selectedPriority2 == null && !cond.Disabled && fields[_certificate.UCComputed.NewCodes][cond].Contains(matchLabel2))
                {
                    selectedPriority2 = cond;
                }
            }

            Field f3 = null;
            int pos3 = -1;
            
            // First and Last index the collected lists, which ignore Disabled. Last therefore
            // prefers NewCodes, then Part 2, over Part 1. Priority and any other order use the
            // priority picks. f3 and pos3 locate the postcoordinated condition so it can be
            // logged.
            switch (order)
            {
                case SelectOrder.First:
                    f3 = _certificate.GetFieldFromCondition(condMatch1[0]);
                    pos3 = f3.Conditions.IndexOf(condMatch1[0]);
                    // The first labelled-1 condition is paired with the first labelled-2
                    // condition, each taken from its own list.
                    TryPostcoordinate(condMatch1[0], condMatch2[0], errors);
                    break;
                case SelectOrder.Last:
                    f3 = _certificate.GetFieldFromCondition(condMatch1[condMatch1.Count-1]);
                    pos3 = f3.Conditions.IndexOf(condMatch1[condMatch1.Count-1]);
                    TryPostcoordinate(condMatch1[condMatch1.Count-1], condMatch2[condMatch2.Count-1], errors);
                    break;
                case SelectOrder.Priority:
                    f3 = _certificate.GetFieldFromCondition(selectedPriority1);
                    pos3 = f3.Conditions.IndexOf(selectedPriority1);
                    TryPostcoordinate(selectedPriority1, selectedPriority2, errors);
                    break;
                default:
                    f3 = _certificate.GetFieldFromCondition(selectedPriority1);
                    pos3 = f3.Conditions.IndexOf(selectedPriority1);
                    TryPostcoordinate(selectedPriority1, selectedPriority2, errors);
                    break;
            }

            ruleLogger.CandidateConcept = f3.Conditions[pos3].Concept;
            ruleLogger.Candidate = ruleLogger.CandidateConcept.GetReadableId(_classification.GetClassification);

            // Messages collected during postcoordination are added to the certificate's errors,
            // each followed by a newline.
            if (errors.Count > 0)
            {
                foreach (var s in errors)
                {
                    _certificate.UCComputed.Errors += s + "\n";
                }
            }
        }

        /// <summary>
        /// Both conditions need a postcoordination code. When either lacks one, a message is added
        /// to errors and a NullReferenceException is thrown. Otherwise cond2's concept id is added
        /// to cond1's postcoordination through AddFlatValueFromOnlyId, which may add messages to
        /// errors.
        /// </summary>
        private void TryPostcoordinate(Condition cond1, Condition cond2, List<string> errors)
        {
            if(cond1.PostcoordinationCode == null)
            {
                errors.Add("The Id " + cond1.Concept.ConceptID + "has no postcoordinated associated");
                throw new NullReferenceException("The Id " + cond1.Concept.ConceptID + "has no postcoordinated associated");
            }
            if(cond2.PostcoordinationCode == null)
            {
                errors.Add("The Id " + cond2.Concept.ConceptID + "has no postcoordinated associated");
                throw new NullReferenceException("The Id " + cond2.Concept.ConceptID + "has no postcoordinated associated");
            }
            cond1.PostcoordinationCode.AddFlatValueFromOnlyId(cond2.Concept.ConceptID, errors, true); 
        }

        /// <summary>
        /// Copies an existing condition into NewCodes: its full code goes into CodeSplit, its full
        /// condition id into URISplit, and a new Condition built from it into Conditions. The copy
        /// is labelled with label, and the label map gets a NewCodes entry on first use.
        /// </summary>
        private void AddCodeFromPair(List<Field> sequence, UCComputed UCComputed, Condition concept, string label,
            Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            UCComputed.NewCodes.CodeSplit.Add(concept.GetFullCode());
            UCComputed.NewCodes.URISplit.Add(concept.GetFullConditionId());
            UCComputed.NewCodes.Conditions.Add(new Condition(concept));
            if (fields.ContainsKey(UCComputed.NewCodes))
            {
                fields[UCComputed.NewCodes].Add(UCComputed.NewCodes.Conditions[UCComputed.NewCodes.Conditions.Count-1], new HashSet<string>{label});
            }
            else
            {
                fields[UCComputed.NewCodes] = new Dictionary<Condition, HashSet<string>>();
                fields[UCComputed.NewCodes].Add(UCComputed.NewCodes.Conditions[UCComputed.NewCodes.Conditions.Count-1], new HashSet<string>{label});
            }
        }
        
        /// <summary>
        /// Chooses one condition labelled matchLabel and marks it as a potential underlying cause,
        /// or sets it as the underlying cause. Matches are collected in Part 1 field order, then
        /// Part 2, then NewCodes. The priority pick is the first non-disabled match found from the
        /// last Part 1 field backwards, then in Part 2, then in NewCodes. The chosen condition's
        /// concept is logged as the candidate.
        /// </summary>
        private void Select(List<Field> sequence, UCComputed UCComputed, string setName, string matchLabel,
            Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, SelectOrder order, RuleLogger ruleLogger)
        {
            // Fields that could hold the chosen condition: Part 1 fields and Part 2, kept only
            // when they have a condition labelled matchLabel.
            var seqAndPart2 = sequence.Concat(new List<Field> {_certificate.Part2}).Where(p =>
                fields[p].Any(c => c.Value.Contains(matchLabel))).ToList();

            var condMatch = new List<Condition>();

            sequence.ForEach(f => f.Conditions.Where(c => fields[f][c].Contains(matchLabel)).ToList().ForEach(c =>
            {
                condMatch.Add(c);
            }));
            
            Condition selectedPriority = null;
            // The inner break stops at the first match in a field, and the outer break stops at
            // the latest field that has one. Example: fields [A, B] each with a match gives B's
            // first non-disabled match.
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (Condition cond in sequence[i].Conditions)
                {
                    if (selectedPriority == null && !cond.Disabled && fields[sequence[i]][cond].Contains(matchLabel))
                    {
                        selectedPriority = cond;
                        break;
                    }
                }

                if(selectedPriority != null)
                        break;
            }

            foreach (Condition cond in _certificate.Part2.Conditions)
            {
                if (selectedPriority == null && !cond.Disabled && fields[_certificate.Part2][cond].Contains(matchLabel))
                {
                    selectedPriority = cond;
                    break;
                }
            }

            foreach (Condition cond in _certificate.UCComputed.NewCodes.Conditions)
            {
                if (selectedPriority == null && !cond.Disabled && fields[_certificate.UCComputed.NewCodes][cond].Contains(matchLabel))
                {
                    selectedPriority = cond;
                    break;
                }
            }
            
            if(fields.ContainsKey(_certificate.Part2))
                _certificate.Part2.Conditions.Where(c => fields[_certificate.Part2][c].Contains(matchLabel)).ToList().ForEach(c =>
            {
                condMatch.Add(c);
            });
            if(fields.ContainsKey(_certificate.UCComputed.NewCodes))
                _certificate.UCComputed.NewCodes.Conditions.Where(c => fields[_certificate.UCComputed.NewCodes][c].Contains(matchLabel)).ToList().ForEach(c =>
            {
                condMatch.Add(c);
            });

            // Adding NewCodes lets the lookups below find a condition chosen from the added codes.
            // Every added code is also given matchLabel in the shared label map, which changes
            // what later lookups of this label see.
            if (fields.ContainsKey(UCComputed.NewCodes))
            {
                seqAndPart2.Add(UCComputed.NewCodes);
                fields[UCComputed.NewCodes].ToList().ForEach(p =>
                {
                    p.Value.Add(matchLabel);
                });
            }

            // This check uses the matches collected before the labelling above, so added codes
            // count only when they already carried matchLabel.
            if (condMatch.Count == 0) //If there is no condition corresponding to that match label
                return;

            Field selectedField = null;
            int selectedPos = -1;

            switch (order)
            {
                case SelectOrder.First:
                    // condMatch lists Part 1 matches in field order, then Part 2, then NewCodes.
                    // First and Last index into that order and ignore Disabled.
                    selectedField = seqAndPart2.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));
                    selectedPos = selectedField.Conditions.IndexOf(condMatch[0]);
                    break;
                case SelectOrder.Last:
                    selectedField = seqAndPart2.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count - 1]));
                    selectedPos = selectedField.Conditions.IndexOf(condMatch[condMatch.Count - 1]);
                    break;
                case SelectOrder.Priority:
                    // With no non-disabled match, a priority selection leaves the certificate
                    // unchanged.
                    if (selectedPriority == null)
                    {
                        return;
                    }
                    selectedField = seqAndPart2.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                    selectedPos = selectedField.Conditions.IndexOf(selectedPriority);
                    break;
                default:
                    if (selectedPriority == null)
                    {
                        return;
                    }
                    selectedField = seqAndPart2.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                    selectedPos = selectedField.Conditions.IndexOf(selectedPriority);
                    break;
            }
            
            ruleLogger.CandidateConcept = selectedField.Conditions[selectedPos].Concept;
            ruleLogger.Candidate = ruleLogger.CandidateConcept.GetReadableId(_classification.GetClassification);
            
            // "potentialUCOD" only sets the flag on the chosen condition. "UCOD" and any other
            // name set the underlying cause in the same way.
            switch (setName)
            {
                case "potentialUCOD":
                    selectedField.Conditions[selectedPos].IsPotentialUCOD = true;
                    break;
                case "UCOD":
                    // If CodeSplit has fewer entries than Conditions, the code is built from the
                    // condition; otherwise the entry at the same index is used. The URI is used
                    // only when URISplit is at least as long as Conditions, else it is empty.
                    // Example: two conditions and one code split, so GetFullCode is used.
                    UCComputed.SetUCOD(selectedField.CodeSplit.Count < selectedField.Conditions.Count ? selectedField.Conditions[selectedPos].GetFullCode() : selectedField.CodeSplit[selectedPos], 
                        selectedField.URISplit.Count >= selectedField.Conditions.Count ? selectedField.URISplit[selectedPos] : "", 
                        selectedField.Text, selectedField.Conditions[selectedPos]);
                    
                    // Records the selected concept under the step of the first evaluated ruleset.
                    // Nothing is recorded when no ruleset is being evaluated.
                    if(_evalRuleset.Count > 0)
                        _stepTUC[_evalRuleset[0].Step] = selectedField.Conditions[selectedPos].Concept;
                    break;
                default:
                    UCComputed.SetUCOD(selectedField.CodeSplit.Count < selectedField.Conditions.Count ? selectedField.Conditions[selectedPos].GetFullCode() : selectedField.CodeSplit[selectedPos], 
                        selectedField.URISplit.Count >= selectedField.Conditions.Count ? selectedField.URISplit[selectedPos] : "", 
                        selectedField.Text, selectedField.Conditions[selectedPos]);
                    
                    if(_evalRuleset.Count > 0)
                        _stepTUC[_evalRuleset[0].Step] = selectedField.Conditions[selectedPos].Concept;
                    break;
            }
        }
    }
}
