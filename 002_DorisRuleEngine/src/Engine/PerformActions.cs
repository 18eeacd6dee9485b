/*
 * Carries out the actions of matched rules on a death certificate that is being coded.
 * PerformAction dispatches on the action's operation to helpers that add, postcoordinate,
 * substitute, select or ignore conditions, queue messages, or rewrite the list of steps still to
 * be evaluated, and then logs the operation on the RuleLogger. Helpers find conditions through a
 * shared map from each Field to its Conditions and the set of match labels each one carries. They
 * pick the First, Last or Priority match from that map and update it whenever they insert, replace
 * or remove a condition, so the map and the field lists must stay in step. Code changes are also
 * recorded as CodeModification entries on the certificate's UCComputed. Step-flow actions edit
 * reasonerSupport.EvalRuleset, and ReturnToStep, RepeatSteps and GoToStep leave its element 0 in
 * place.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using JiebaNet.Segmenter.Common;
using OCT;
using OCT.Base;
using OCT.PostCoordination;
using Action = DorisRuleEngine.MainSteps.Action;

namespace DorisRuleEngine.Engine
{
    /// <summary>
    /// Holds no fields of its own. Every method works on the certificate, the field sequence, the
    /// label map and the EngineSupport, ReasonerSupport and RuleLogger objects passed to it, and
    /// most of them change those arguments in place.
    /// </summary>
    public static class PerformActions
    {
        /// <summary>
        /// Runs one action against the current state and then appends an OperationLogger entry to
        /// ruleLogger.Operations. The sequence list and the fieldsLabel map are shared with the
        /// helpers and edited in place, so a later action sees what an earlier one changed.
        /// breakAction comes back true for the five operations that rewrite
        /// reasonerSupport.EvalRuleset: ReturnToStep, RepeatSteps, DeleteSteps, DeleteAllSteps and
        /// GoToStep. Every other case that returns normally leaves it false.
        /// </summary>
        public static void PerformAction(EngineSupport engineSupport, ReasonerSupport reasonerSupport, Action action, DeathCertificateDoris certificate, List<Field> sequence, UCComputed UCComputed, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel, Condition ucodOld, bool fullyAutomatic, RuleLogger ruleLogger, out bool breakAction)
        {
            breakAction = false;

            switch (action.Operation)
            {
                
                // The new code is inserted next to the chosen labelled condition, or it becomes a
                // field of its own when the certificate has nothing to attach it to.
                case ActionOperation.AddCode:

                    AddCode(engineSupport, sequence, certificate.Part2, action, fieldsLabel);

                break;
                // Postcoordination happens only for ICD-11. For any other classification the
                // helper returns at once, but the operation is still logged below.
                case ActionOperation.AddPostcoordination:

                    AddPostcoordination(engineSupport, certificate, sequence, certificate.Part2, action, fieldsLabel, ruleLogger);

                    break;
                
                case ActionOperation.Select:
                    
                    // Select receives MatchLabelAdditional as its label when any condition
                    // anywhere in fieldsLabel carries that label, and MatchLabel otherwise.
                    // action.Value is passed as the set name, and it decides whether the chosen
                    // condition becomes the cause or is only marked as a potential one.
                    Select(engineSupport, reasonerSupport, sequence, certificate.Part2,UCComputed, action.Value, fieldsLabel.Any(f=>f.Value.Any(c=>c.Value.Contains(action.MatchLabelAdditional)))?action.MatchLabelAdditional:action.MatchLabel, fieldsLabel, action.Select, ruleLogger);
                    break;
                
                case ActionOperation.SetFlag:
                    
                    // A flag is only queued on TempAdditionalInstructionMessage. Processing
                    // carries on, and the operation is logged at the end of the method.
                    UCComputed.TempAdditionalInstructionMessage.Add(new RuleCallBack() { AdditionalInstructionMessage = action.Value, AdditionalInstructionType = RuleInstructionMessageType.Flag, RuleId = action.RuleId });

                    break;

                case ActionOperation.SetWarning:
                    
                    // In fully automatic mode a warning is downgraded to a queued Flag and
                    // processing continues. Otherwise it is queued as a Reject, and a
                    // DorisExpertActionException ends the action with the text that
                    // ConvertStringDescriptionFileds builds from action.Value, fieldsLabel and
                    // engineSupport.
                    if (fullyAutomatic)
                    {
                        UCComputed.TempAdditionalInstructionMessage.Add(new RuleCallBack() { AdditionalInstructionMessage = action.Value, AdditionalInstructionType = RuleInstructionMessageType.Flag, RuleId = action.RuleId });
                    }
                    else
                    {
                        UCComputed.TempAdditionalInstructionMessage.Add(new RuleCallBack() { AdditionalInstructionMessage = action.Value, AdditionalInstructionType = RuleInstructionMessageType.Reject, RuleId = action.RuleId });
                        throw new DorisExpertActionException(Utils.Utils.ConvertStringDescriptionFileds(action.Value,fieldsLabel,engineSupport));
                    }
                    break;
                
                // An error is always queued as a Reject and then thrown, so this case never
                // reaches the operation log at the end of the method.
                case ActionOperation.SetError:

                    UCComputed.TempAdditionalInstructionMessage.Add(new RuleCallBack() { AdditionalInstructionMessage = action.Value, AdditionalInstructionType = RuleInstructionMessageType.Reject, RuleId = action.RuleId });
                    throw new DorisExpertActionException(Utils.Utils.ConvertStringDescriptionFileds(action.Value, fieldsLabel, engineSupport));

                // IgnoreAllActive drops every condition carrying MatchLabel, while IgnoreActive
                // drops a single one chosen by action.Select.
                case ActionOperation.IgnoreAllActive:

                    ActionIgnoreAllActive(certificate, sequence, action.MatchLabel, fieldsLabel);

                    break;

                case ActionOperation.IgnoreActive:

                    ActionIgnoreActive(certificate, sequence, action.MatchLabel, fieldsLabel, action.Select, ruleLogger);

                    break;
                
                // The step-flow operations below each edit reasonerSupport.EvalRuleset and report
                // that through breakAction.
                case ActionOperation.ReturnToStep:

                    ReturnToStep(engineSupport, reasonerSupport, action.Value);
                    breakAction = true;
                    break;

                case ActionOperation.RepeatSteps:

                    RepeatSteps(engineSupport, reasonerSupport, action.Value);
                    breakAction = true;
                    break;

                case ActionOperation.DeleteSteps:
                    
                    DeleteSteps(engineSupport, reasonerSupport, action.Value);

                    breakAction = true;
                    break;
                
                case ActionOperation.DeleteAllSteps:
                    
                    DeleteAllSteps(reasonerSupport);
                    breakAction = true;
                    break;

                // GoToStep receives the current cause so that it can store that cause's concept in
                // StepTUC for every step from the start of the list up to the target.
                case ActionOperation.GoToStep:
                    
                    GoToStep(reasonerSupport, action.Value, UCComputed.UC);
                    breakAction = true;
                    break;
                
                case ActionOperation.ResetUCOD:
                    
                    certificate.CleanUCOD();
                    
                    break;
                
                case ActionOperation.ResetPotUCOD:
                    
                    certificate.ResetPotentialUCOD();

                    break;

                // Replaces certificate.SavedSequences with copies of the current sequence. When
                // MatchLabel is set, the copy is cut off at a chosen labelled condition.
                case ActionOperation.SaveSequence:
                    
                    SaveSequence(action, certificate, sequence, sequenceMapping, fieldsLabel);

                    break;

                case ActionOperation.RecodeToMaternal:

                    RecodeToMaternal(engineSupport, action, certificate, UCComputed, sequence, sequenceMapping, fieldsLabel);

                    break;

                case ActionOperation.RecodeToPerinatal:

                    RecodeToPerinatal(action, certificate, UCComputed, sequence, sequenceMapping, fieldsLabel);

                    break;
                
                // SubstituteCode, SubstituteCodePostcoordinateOld and
                // AddSubstituteCodeAsPostcoordinate all enter the same method. It picks the
                // conditions once and then branches on action.Operation to the matching
                // replacement routine.
                case ActionOperation.SubstituteCode:
                    
                    SubstituteCode(action, certificate, UCComputed, sequence, certificate.Part2, fieldsLabel);
                    
                    break;
                
                case ActionOperation.SubstituteCodePostcoordinateOld:
                    
                    SubstituteCode(action, certificate, UCComputed, sequence, certificate.Part2, fieldsLabel);
                    
                    break;
                
                case ActionOperation.AddSubstituteCodeAsPostcoordinate:
                    
                    SubstituteCode(action, certificate, UCComputed, sequence, certificate.Part2, fieldsLabel);
                    
                    break;

                // The external-cause and sequelae operations are delegated with the whole
                // certificate and the action. Only CodeToSequelae and CodeInjuryWithExternalCause
                // also receive the label map.
                case ActionOperation.SelectExternalCause:

                    ExternalCauses.SelectExternalCause(engineSupport, reasonerSupport, certificate, action);

                    break;

                case ActionOperation.CheckMannerOfDeath:

                    ExternalCauses.CheckExternalWithMannerOfDeath(engineSupport, reasonerSupport, certificate, action);

                    break;

                case ActionOperation.PostCoordinateMainInjury:

                    ExternalCauses.PostCoordinateMainInjury(engineSupport, reasonerSupport, certificate, action);

                    break;

                case ActionOperation.CodeToSequelae:

                    Sequelae.CodeToSequelae(engineSupport, reasonerSupport, certificate, action, fieldsLabel);

                    break;

                case ActionOperation.CodeInjuryWithExternalCause:

                    ExternalCauses.CodeInjuryWithExternalCause(engineSupport, reasonerSupport, certificate, action, fieldsLabel);

                    break;

                case ActionOperation.SwapInjuryWithExternalCause:

                    ExternalCauses.SwapInjuryWithExternalCause(engineSupport, reasonerSupport, certificate, action);

                    break;

                // Any operation not listed here throws ArgumentOutOfRangeException before anything
                // is logged.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // The logged text is built after the action has run, so its list of conditions
            // carrying MatchLabel shows the labels as the action left them. The AddCodes entry is
            // looked up only for AddCode, whose helper has already thrown if action.Value is
            // missing from that table.
            var op = new OperationLogger(
                action.ToString(
                    fieldsLabel.ToList().SelectMany(x => x.Value).Where(c => c.Value.Contains(action.MatchLabel)).Select(y => y.Key).ToList(),
                    action.Operation == ActionOperation.AddCode ? engineSupport.AddCodes[action.Value] : null,
                    engineSupport.Classification.GetClassification),
                action.GetPriority());
            ruleLogger.Operations.Add(op);
        }
        
        /// <summary>
        /// Turns a queued rule callback into text on UCComputed. A null callback or an empty
        /// message adds nothing. Report text goes to both ReportShort and ReportFull, Flag text
        /// goes to Warnings and Reject text goes to Errors. Each line is produced by
        /// FormatReportMessage from the localised message, the current cause, Part1, the saved
        /// sequences and ucodOld. A null type, or any type other than these three, adds no message
        /// but still appends the rule id.
        /// </summary>
        public static void AddAdditionalInstructionMessage(this UCComputed UCComputed, EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, List<Field> sequence, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel, Condition ucodOld, RuleCallBack ruleCallBack)
        {
            if (ruleCallBack != null && ruleCallBack.AdditionalInstructionMessage.IsNotEmpty())
            {
                if (ruleCallBack.AdditionalInstructionType != null)
                    switch (ruleCallBack.AdditionalInstructionType)
                    {
                        case RuleInstructionMessageType.Report:

                            // The Report message is formatted twice with identical arguments, once
                            // for the short report and once for the full report.
                            UCComputed.ReportShort = UCComputed.ReportShort.AddNextLine(engineSupport.FormatReportMessage(UCComputed, UCComputed.UC, certificate.Part1, certificate.SavedSequences, engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage), fieldsLabel, ucodOld));
                            UCComputed.ReportFull = UCComputed.ReportFull.AddNextLine(engineSupport.FormatReportMessage(UCComputed, UCComputed.UC, certificate.Part1, certificate.SavedSequences, engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage), fieldsLabel, ucodOld));
                            break;
                        case RuleInstructionMessageType.Flag:

                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(engineSupport.FormatReportMessage(UCComputed, UCComputed.UC, certificate.Part1, certificate.SavedSequences, engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage), fieldsLabel, ucodOld));
                            break;
                        case RuleInstructionMessageType.Reject:

                            UCComputed.Errors = UCComputed.Errors.AddNextLine(engineSupport.FormatReportMessage(UCComputed, UCComputed.UC, certificate.Part1, certificate.SavedSequences, engineSupport.GetText(ruleCallBack.AdditionalInstructionMessage), fieldsLabel, ucodOld));
                            break;

                    }
                
                // The rule id is appended on its own line whenever the message is non-empty,
                // whichever type the callback has, so RuleId builds up one line per processed
                // callback.
                UCComputed.RuleId = UCComputed.RuleId.AddNextLine(ruleCallBack.RuleId);

            }
        }

        #region ActionFunctions

        /// <summary>
        /// Inserts the concept that engineSupport.AddCodes maps to action.Value. The new condition
        /// is placed right after the condition picked by action.Select among those carrying
        /// MatchLabel, or it becomes a new one-condition field at the end of sequence when the
        /// sequence is empty and Part2 has no conditions. The new condition gets action.Label as
        /// its only label, or an empty label set. A missing AddCodes key throws ArgumentException,
        /// and a non-empty certificate with no condition carrying the label throws
        /// DorisInternalErrorException.
        /// </summary>
        public static void AddCode(EngineSupport engineSupport, List<Field> sequence, Field part2, Action action, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
           
            if (!engineSupport.AddCodes.ContainsKey(action.Value))
            {
                throw new ArgumentException("Concept id not set in add codes file for this classification!");
            }

            // Because && binds tighter than ||, the insert path is taken when the sequence has any
            // field, or when Part2 exists and holds at least one condition.
            if (sequence.Count != 0 || part2 != null && part2.Conditions.Count > 0)
            {
                // fSelect contains only the fields, Part2 included, that hold at least one
                // condition labelled MatchLabel, in sequence order with Part2 last.
                var fSelect = sequence.Concat(new List<Field>(){part2}).Where(p => fields[p].Where(c => c.Value.Contains(action.MatchLabel)).Any()).ToList();

                var condMatch = GetConditionsFromMatch(sequence, part2, action.MatchLabel, fields);
                var selectedPriority = SelectConditionWithPriority(sequence, part2, action.MatchLabel, fields);

                // A non-empty certificate without any condition carrying the label cannot host the
                // new code, so this is treated as an internal error rather than falling back to a
                // new field.
                if (condMatch.Count == 0 || selectedPriority == null)
                {
                    throw new DorisInternalErrorException();
                }

                Field fSelect_match = null;
                int cIndex = -1;

                // First and Last take the ends of the GetConditionsFromMatch list. Priority and
                // any other order use SelectConditionWithPriority. The field is then found by
                // object identity of the chosen condition.
                switch (action.Select)
                {
                    case SelectOrder.First:

                        fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));

                        cIndex = fSelect_match.Conditions.IndexOf(condMatch[0]);

                        break;
                    case SelectOrder.Last:
                        
                        fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count-1]));

                        cIndex = fSelect_match.Conditions.IndexOf(condMatch[condMatch.Count - 1]);

                        break;
                    case SelectOrder.Priority:

                        fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                        cIndex = fSelect_match.Conditions.IndexOf(selectedPriority);

                        break;

                    default:
                        
                        fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                        cIndex = fSelect_match.Conditions.IndexOf(selectedPriority);

                        break;
                }

                if (fSelect_match == null || cIndex == -1)
                {
                    throw new DorisInternalErrorException();
                }
                
                // Inserting at cIndex + 1 puts the new code directly after the matched condition.
                // For example, in [a, b, c] with b matched at index 1, the new code lands at index
                // 2 and gives [a, b, new, c].
                fSelect_match.Conditions.Insert(cIndex + 1,
                    new Condition(engineSupport.AddCodes[action.Value]));
                

                // The label map is keyed by condition object, so the new condition needs its own
                // entry before later actions can look it up. Without a label, it still gets an
                // empty set.
                if (action.Label != null && action.Label != "")
                {
                    fields[fSelect_match][fSelect_match.Conditions[cIndex + 1]] = new HashSet<string> { action.Label };

                }
                else
                {
                    fields[fSelect_match][fSelect_match.Conditions[cIndex + 1]] = new HashSet<string>();

                }

            }
            else
            {
                // When nothing exists yet, the code becomes the only condition of a new Field
                // appended to sequence. The field is registered in the label map first, so that
                // its condition can be given a label set.
                var f = new Field();

                var c = new Condition(engineSupport.AddCodes[action.Value]);

                f.Conditions.Add(c);
                sequence.Add(f);
                fields[f]=new();
                if (action.Label != null && action.Label != "")
                {
                    fields[f][c] = new HashSet<string> { action.Label };

                }
                else
                {
                    fields[f][c] = new HashSet<string>();

                }
            }

            
        }
        /// <summary>
        /// For ICD-11 only, folds the conditions carrying MatchLabelAdditional into the
        /// postcoordination of a condition carrying MatchLabel, through
        /// PostcoordinationSet.TryPostcoordinate, which changes the target condition in place.
        /// action.Select decides the pairing. The change is recorded as a Substitution
        /// CodeModification, the target becomes the logger's candidate, and any postcoordination
        /// messages are appended to the certificate's Errors.
        /// </summary>
        public static void AddPostcoordination(EngineSupport engineSupport, DeathCertificateDoris cert, List<Field> sequence, Field part2, Action action, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, RuleLogger ruleLogger)
        {
            if (engineSupport.Classification.GetClassification != Classification.ICD11)
                return;
            
            var errors = new List<string>();
            
            


            // Both the ordered match lists and the priority picks are computed up front for both
            // labels, because the branches below use different ones.
            var condMatch_match1 = GetConditionsFromMatch(sequence, part2, action.MatchLabel, fields);
            var condMatch_match2 = GetConditionsFromMatch(sequence, part2, action.MatchLabelAdditional, fields);

            var selectedPriority_match1 = SelectConditionWithPriority(sequence, part2, action.MatchLabel, fields);
            var selectedPriority_match2 = SelectConditionWithPriority(sequence, part2, action.MatchLabelAdditional, fields);

            // Each branch creates a Substitution CodeModification holding the target's code before
            // the change and its field position, then sets SubCode to the code after
            // TryPostcoordinate, so that the record pairs the before and after strings.
            CodeModification modification;
            Field f=null;
            int n;
            switch (action.Select)
            {
                // All: every condition carrying MatchLabelAdditional is postcoordinated in turn
                // onto the single priority condition for MatchLabel, and one CodeModification
                // covers the combined result.
                case SelectOrder.All:
                    
                    modification=new CodeModification(selectedPriority_match1, selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution,cert.GetFieldPosition(cert.GetFieldFromCondition(selectedPriority_match1)));
                    f=cert.GetFieldFromCondition(selectedPriority_match1);
                    n=f.Conditions.IndexOf(selectedPriority_match1);

                    foreach (var additionalCondition in condMatch_match2)
                    {
                        PostcoordinationSet.TryPostcoordinate(selectedPriority_match1, additionalCondition, errors);
                    }

                    modification.SubCode = selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true);

                    cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(modification, null));

                    break;
                // First pairs the first MatchLabel condition with the first MatchLabelAdditional
                // condition, both in GetConditionsFromMatch order: sequence fields first, then
                // Part2.
                case SelectOrder.First:

                    modification = new CodeModification(condMatch_match1[0], condMatch_match1[0].PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution,cert.GetFieldPosition(cert.GetFieldFromCondition(condMatch_match1[0])));
                    f=cert.GetFieldFromCondition(condMatch_match1[0]);
                    n=f.Conditions.IndexOf(condMatch_match1[0]);
                    
                    PostcoordinationSet.TryPostcoordinate(condMatch_match1[0], condMatch_match2[0], errors);

                    modification.SubCode = condMatch_match1[0].PostcoordinationCode.GetTheCodeString(true);

                    cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(modification, null));

                    break;

                // Last pairs the last condition of each match list, so a labelled Part2 condition
                // wins over any sequence condition.
                case SelectOrder.Last:

                    modification = new CodeModification(condMatch_match1[condMatch_match1.Count - 1],
                        condMatch_match1[condMatch_match1.Count - 1].PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution,cert.GetFieldPosition(cert.GetFieldFromCondition(condMatch_match1[condMatch_match1.Count-1])));
                    f=cert.GetFieldFromCondition(condMatch_match1[condMatch_match1.Count-1]);
                    n=f.Conditions.IndexOf(condMatch_match1[condMatch_match1.Count-1]);
                    
                    PostcoordinationSet.TryPostcoordinate(condMatch_match1[condMatch_match1.Count-1], condMatch_match2[condMatch_match2.Count-1], errors);

                    modification.SubCode = condMatch_match1[condMatch_match1.Count - 1].PostcoordinationCode.GetTheCodeString(true);

                    cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(modification, null));

                    break;

                // Priority, and any order not listed, pairs the two SelectConditionWithPriority
                // picks.
                case SelectOrder.Priority:

                    modification = new CodeModification(selectedPriority_match1, selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution,cert.GetFieldPosition(cert.GetFieldFromCondition(selectedPriority_match1)));
                    f=cert.GetFieldFromCondition(selectedPriority_match1);
                    n=f.Conditions.IndexOf(selectedPriority_match1);

                    PostcoordinationSet.TryPostcoordinate(selectedPriority_match1, selectedPriority_match2, errors);

                    modification.SubCode = selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true);

                    cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(modification, null));

                    break;

                default:

                    modification = new CodeModification(selectedPriority_match1, selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution,cert.GetFieldPosition(cert.GetFieldFromCondition(selectedPriority_match1)));
                    f=cert.GetFieldFromCondition(selectedPriority_match1);
                    n=f.Conditions.IndexOf(selectedPriority_match1);

                    PostcoordinationSet.TryPostcoordinate(selectedPriority_match1, selectedPriority_match2, errors);

                    modification.SubCode = selectedPriority_match1.PostcoordinationCode.GetTheCodeString(true);

                    cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(modification, null));

                    break;
            }
            
            // f and n locate the target that was postcoordinated. Since it was changed in place,
            // f.Conditions[n] is the same object now carrying its new code, and the logger records
            // its concept and readable id.
            ruleLogger.CandidateConcept = f.Conditions[n].Concept;
            ruleLogger.Candidate = ruleLogger.CandidateConcept.GetReadableId(engineSupport.Classification.GetClassification);

            // Messages collected from every TryPostcoordinate call are appended to the
            // certificate's Errors, one per line, after the change has already been applied and
            // recorded.
            if (errors.Count > 0)
            {
                foreach (var error in errors)
                {
                    cert.UCComputed.Errors += error + "\n";
                }
            }
        }

        /// <summary>
        /// Picks one condition carrying matchLabel and either marks it as a potential underlying
        /// cause or makes it the cause in UCComputed. Unlike AddCode and SubstituteCode, it returns
        /// quietly when no field carries the label. The chosen condition is always logged as the
        /// rule's candidate.
        /// </summary>
        public static void Select(EngineSupport engineSupport, ReasonerSupport reasonerSupport, List<Field> sequence, Field part2, UCComputed UCComputed, string setName, string matchLabel, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, SelectOrder order, RuleLogger ruleLogger)
        {
            
            var fSelect = sequence.Concat(new List<Field>(){part2}).Where(p => fields[p].Where(c => c.Value.Contains(matchLabel)).Any()).ToList();

            var condMatch = GetConditionsFromMatch(sequence, part2, matchLabel, fields); 

            var selectedPriority = SelectConditionWithPriority(sequence, part2, matchLabel, fields);

            if(fSelect.Count == 0)
                return;

            Field fSelect_match = null;
            int cIndex = -1;
            // The order decides the pick. For example, with sequence fields F0 = [a(L)] and F1 =
            // [b, c(L), d(L)], First gives a, Last gives d and Priority gives c, the first
            // labelled condition of the last field that has one.
            switch (order)
            {
                case SelectOrder.First:

                    fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));

                    cIndex = fSelect_match.Conditions.IndexOf(condMatch[0]);

                    break;
                case SelectOrder.Last:
                
                    fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count-1]));

                    cIndex = fSelect_match.Conditions.IndexOf(condMatch[condMatch.Count - 1]);

                    break;
                case SelectOrder.Priority:

                    fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                    cIndex = fSelect_match.Conditions.IndexOf(selectedPriority);

                    break; 
                
                default:
                    
                    fSelect_match = fSelect.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                    cIndex = fSelect_match.Conditions.IndexOf(selectedPriority);

                    break;
            }

            ruleLogger.CandidateConcept = fSelect_match.Conditions[cIndex].Concept;
            ruleLogger.Candidate = ruleLogger.CandidateConcept.GetReadableId(engineSupport.Classification.GetClassification);


            // Only the exact name "potentialUCOD" just sets the flag. "UCOD" and every other name
            // take the same path, which replaces the cause.
            switch (setName)
            {
                case "potentialUCOD":

                    fSelect_match.Conditions[cIndex].IsPotentialUCOD = true;

                    break;

                case "UCOD":

                    // A change is written to UCChange as (old cause, first entry of EvalRuleset or
                    // null when that list is empty, new cause) only when the pick differs from the
                    // current cause. SetUCOD is called in both cases.
                    if (UCComputed.UC != fSelect_match.Conditions[cIndex])
                    {
                        reasonerSupport.UCChange.Add((UCComputed.UC, reasonerSupport.EvalRuleset.Count > 0 ? reasonerSupport.EvalRuleset[0] : null, fSelect_match.Conditions[cIndex]));
                    }

                    UCComputed.SetUCOD(fSelect_match.Conditions[cIndex]);

                    if (reasonerSupport.EvalRuleset.Count > 0)
                    {
                        // StepTUC keeps, for each step name, the concept set as the cause while
                        // that step was first in EvalRuleset. With an empty EvalRuleset nothing is
                        // stored.
                        reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[0].Step] = fSelect_match.Conditions[cIndex].Concept;
                    }

                    break;

                default:
                    
                    if (UCComputed.UC != fSelect_match.Conditions[cIndex])
                    {
                        reasonerSupport.UCChange.Add((UCComputed.UC, reasonerSupport.EvalRuleset.Count > 0 ? reasonerSupport.EvalRuleset[0] : null, fSelect_match.Conditions[cIndex]));
                    }

                    UCComputed.SetUCOD(fSelect_match.Conditions[cIndex]);

                    if (reasonerSupport.EvalRuleset.Count > 0)
                    {
                        reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[0].Step] = fSelect_match.Conditions[cIndex].Concept;
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects one or more conditions carrying MatchLabel, each optionally paired with a
        /// condition carrying MatchLabelAdditional, and hands every pair to the routine named by
        /// action.Operation. No field carrying MatchLabel means nothing to change, and the method
        /// returns. If a field does carry it but the priority or match list comes back empty, or a
        /// requested second label has no match, DorisInternalErrorException is thrown.
        /// </summary>
        public static void SubstituteCode(Action action, DeathCertificateDoris certificate, UCComputed UCComputed, List<Field> sequence, Field part2, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            
            var fSelect_match1 = sequence.Concat(new List<Field>(){part2}).Where(p => fields[p].Where(c => c.Value.Contains(action.MatchLabel)).Any()).ToList();
            // The second field list is built only when MatchLabelAdditional is non-null. A null
            // label gives an empty list, which the All branch then never walks.
            var fSelect_match2 = action.MatchLabelAdditional!=null?sequence.Concat(new List<Field>(){part2}).Where(p => fields[p].Where(c => c.Value.Contains(action.MatchLabelAdditional)).Any()).ToList():new List<Field>();

            if (fSelect_match1.Count == 0)
            {
                return;
            }
            
            var selectedPriority_match1 = SelectConditionWithPriority(sequence, part2, action.MatchLabel, fields);
            var condMatch_match1 = GetConditionsFromMatch(sequence, part2, action.MatchLabel, fields);
            
            if (selectedPriority_match1 == null || condMatch_match1.Count == 0)
            {
                throw new DorisInternalErrorException();
            }
            

            Condition selectedPriority_match2 = null;
            List<Condition> condMatch_match2 = null;
            bool secondMatch = false;
            // secondMatch needs a non-empty MatchLabelAdditional. When it is set, the second label
            // must be found too, or an internal error is thrown before anything is changed.
            if (action.MatchLabelAdditional != null && action.MatchLabelAdditional != "")
            {
                secondMatch = true;
                selectedPriority_match2 = SelectConditionWithPriority(sequence, part2, action.MatchLabelAdditional, fields);
                condMatch_match2 = GetConditionsFromMatch(sequence, part2, action.MatchLabelAdditional, fields);

                if (selectedPriority_match2 == null || condMatch_match2.Count == 0)
                {
                    throw new DorisInternalErrorException();
                }
            }

            // Each entry pairs a first condition, given by its field and index, with an optional
            // second one. A missing second is stored as a null field with index -1, which every
            // helper reads as having no second match.
            var selected = new List<(Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2)>();
            
            Field fSelect_match1T = null;
            Field fSelect_match2T = null;

            int cIndex_match1 = -1;
            int cIndex_match2 = -1;

            // First, Last and Priority each produce one pair, picked the same way for both labels.
            // All can produce many pairs.
            switch (action.Select)
            {
                case SelectOrder.First:

                    fSelect_match1T = fSelect_match1.FirstOrDefault(f => f.Conditions.Contains(condMatch_match1[0]));

                    cIndex_match1 = fSelect_match1T.Conditions.IndexOf(condMatch_match1[0]);

                    var aux = (fSelect_match1T, cIndex_match1, null as Field, -1);
                    
                    if (secondMatch)
                    {
                        fSelect_match2T =
                            fSelect_match2.FirstOrDefault(f => f.Conditions.Contains(condMatch_match2[0]));

                        cIndex_match2 = fSelect_match2T.Conditions.IndexOf(condMatch_match2[0]);

                        aux.Item3 = fSelect_match2T;
                        aux.Item4 = cIndex_match2;
                    }
                    
                    selected.Add(aux);

                    break;
                case SelectOrder.Last:
                    
                    fSelect_match1T = fSelect_match1.FirstOrDefault(f => f.Conditions.Contains(condMatch_match1[condMatch_match1.Count-1]));

                    cIndex_match1 = fSelect_match1T.Conditions.IndexOf(condMatch_match1[condMatch_match1.Count - 1]);

                    var aux1 = (fSelect_match1T, cIndex_match1, null as Field, -1);
                    
                    if (secondMatch)
                    {
                        fSelect_match2T =
                            fSelect_match2.FirstOrDefault(f => f.Conditions.Contains(condMatch_match2[condMatch_match2.Count-1]));

                        cIndex_match2 = fSelect_match2T.Conditions.IndexOf(condMatch_match2[condMatch_match2.Count - 1]);

                        aux1.Item3 = fSelect_match2T;
                        aux1.Item4 = cIndex_match2;
                    }

                    selected.Add(aux1);
                    
                    break;
                case SelectOrder.Priority:

                    fSelect_match1T = fSelect_match1.FirstOrDefault(f => f.Conditions.Contains(selectedPriority_match1));

                    cIndex_match1 = fSelect_match1T.Conditions.IndexOf(selectedPriority_match1);

                    var aux2 = (fSelect_match1T, cIndex_match1, null as Field, -1);
                    
                    if (secondMatch)
                    {
                        fSelect_match2T =
                            fSelect_match2.FirstOrDefault(f => f.Conditions.Contains(selectedPriority_match2));

                        cIndex_match2 = fSelect_match2T.Conditions.IndexOf(selectedPriority_match2);

                        aux2.Item3 = fSelect_match2T;
                        aux2.Item4 = cIndex_match2;
                    }
                    
                    selected.Add(aux2);

                    break;  
                
                // All pairs greedily. Each unused condition carrying MatchLabel takes the first
                // unused condition carrying MatchLabelAdditional, and both go into a shared used
                // set. For example, MatchLabel on a and b with the second label on x and y gives
                // (a, x) and (b, y). With only x available, b gets no partner and is not
                // processed.
                case SelectOrder.All:

                    HashSet<Condition> selectedMatch_match1 = new HashSet<Condition>(); 
                    
                    foreach (var f in fSelect_match1)
                        foreach (var c in f.Conditions.ToList())
                        if(!selectedMatch_match1.Contains(c) && fields[f][c].Contains(action.MatchLabel))
                        {
                            if (action.MatchLabelAdditional != null)
                            {
                                foreach (var f2 in fSelect_match2)
                                {
                                    foreach (var c2 in f2.Conditions.ToList())
                                    {
                                        // After c has been paired it is in the used set, so this
                                        // test fails for every remaining c2. Each first condition
                                        // therefore gets at most one partner.
                                        if (!selectedMatch_match1.Contains(c) && !selectedMatch_match1.Contains(c2) && fields[f2][c2].Contains(action.MatchLabelAdditional))
                                        {
                                            fSelect_match1T = fSelect_match1.FirstOrDefault(f1 => f1.Conditions.Contains(c));

                                            cIndex_match1 = fSelect_match1T.Conditions.IndexOf(c);

                                            fSelect_match2T = fSelect_match2.FirstOrDefault(f2 => f2.Conditions.Contains(c2));

                                            cIndex_match2 = fSelect_match2T.Conditions.IndexOf(c2);

                                            (Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2) aux3 = (fSelect_match1T, cIndex_match1, fSelect_match2T, cIndex_match2);

                                            selected.Add(aux3);

                                            selectedMatch_match1.Add(c);
                                            selectedMatch_match1.Add(c2);
                                        }
                                    }   
                                    
                                }
                            }
                            else
                            {
                                // Without a second label, each labelled condition becomes its own
                                // entry with no partner, and the used set keeps a condition from
                                // being added twice.
                                fSelect_match1T = fSelect_match1.FirstOrDefault(f1 => f1.Conditions.Contains(c));

                                cIndex_match1 = fSelect_match1T.Conditions.IndexOf(c);
                                
                                (Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2) aux4 = (fSelect_match1T, cIndex_match1, null, -1);
                                
                                selected.Add(aux4);

                                selectedMatch_match1.Add(c);
                            }
                        }
                    
                    break;
                
                default:
                    
                    fSelect_match1T = fSelect_match1.FirstOrDefault(f => f.Conditions.Contains(selectedPriority_match1));

                    cIndex_match1 = fSelect_match1T.Conditions.IndexOf(selectedPriority_match1);

                    var aux5 = (fSelect_match1T, cIndex_match1, null as Field, -1);
                    
                    if (secondMatch)
                    {
                        fSelect_match2T =
                            fSelect_match2.FirstOrDefault(f => f.Conditions.Contains(selectedPriority_match2));

                        cIndex_match2 = fSelect_match2T.Conditions.IndexOf(selectedPriority_match2);

                        aux5.Item3 = fSelect_match2T;
                        aux5.Item4 = cIndex_match2;
                    }
                    
                    selected.Add(aux5);

                    break;
            }
            
            // This test looks at the variables of the last pick. For All with a second label,
            // finding no pair leaves fSelect_match1T null, and the internal error is raised.
            if (fSelect_match1T == null || cIndex_match1 == -1)
            {
                throw new DorisInternalErrorException();
            }

            // Pairs are processed in the order they were collected. Each routine edits the field
            // lists and label map in place before the next pair is handled.
            foreach (var sel in selected)
            {
                switch (action.Operation)
                {
                    case ActionOperation.SubstituteCode:
                        
                        SubCodeInList(action, certificate, UCComputed, sequence, part2, sel.fSelect_match1, sel.cIndex_match1, sel.fSelect_match2, sel.cIndex_match2, fields);

                        break;
                    case ActionOperation.SubstituteCodePostcoordinateOld:
                        
                        SubCodeInListPostcoordinateOld(action, certificate, UCComputed, sequence, part2, sel.fSelect_match1, sel.cIndex_match1, sel.fSelect_match2, sel.cIndex_match2, fields);

                        break;
                    case ActionOperation.AddSubstituteCodeAsPostcoordinate:
                        
                        AddSubstituteSubCodeInListAsPostcoordinate(action, certificate, UCComputed, sequence, part2, sel.fSelect_match1, sel.cIndex_match1, sel.fSelect_match2, sel.cIndex_match2, fields);

                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the first selected condition. If UCComputed.SubCodes has an entry targeting
        /// that condition (and, when a second condition is given, related to it through
        /// InRelationOf), the slot gets a new condition for the entry's SubCode, or the second
        /// condition itself. The second condition is then removed, the entry is consumed, and a
        /// CodeModification pair is recorded. Without such an entry, a given second condition
        /// simply takes the first one's slot and keeps its own labels. With neither, nothing in the
        /// fields changes.
        /// </summary>
        private static void SubCodeInList(Action action, DeathCertificateDoris certificate, UCComputed UCComputed, List<Field> sequence, Field part2, Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            if (fSelect_match1 == null || cIndex_match1 == -1)
                return;
            
            // A separate Field holding copies of the selected conditions and copies of their label
            // sets is added to the label map under its own key. It is not inserted into sequence.
            var f = new Field();
            
            var c = new Condition(fSelect_match1.Conditions[cIndex_match1]);
            f.Conditions.Add(c);
            
            fields[f] = new Dictionary<Condition, HashSet<string>>();
            fields[f][c] = new HashSet<string>(fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]]);
            
            if (fSelect_match2 != null && cIndex_match2 != -1)
            {
                f.Conditions.Add(new Condition(fSelect_match2.Conditions[cIndex_match2]));

                c = new Condition(fSelect_match2.Conditions[cIndex_match2]);
                fields[f][c] = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
            }
            
            // An entry qualifies when it has a SubCode or a second condition is given, its Target
            // is the first condition by reference, and, only when a second condition is given,
            // that second condition is its InRelationOf.
            foreach (var rc in UCComputed.SubCodes)
            {
                if (rc.SubCode != null || (fSelect_match2 != null && cIndex_match2 != -1))
                {
                    if (fSelect_match1.Conditions[cIndex_match1] == rc.Target)
                    {
                        if (fSelect_match2 == null || cIndex_match2 == -1 || fSelect_match2.Conditions[cIndex_match2] == rc.InRelationOf)
                        {
                            // Both records are built before anything changes, so they hold the
                            // original codes. The Remove record for the second condition exists
                            // only when a second field is present.
                            var codeModProcessed = new CodeModification(fSelect_match1.Conditions[cIndex_match1],fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Substitution,certificate.GetFieldPosition(fSelect_match1));
                            CodeModification codeModProcessed2 = null;
                            
                            // cIndex_match1 was checked at entry, so this test and the similar
                            // ones below depend only on fSelect_match2 being present.
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                codeModProcessed2 = new CodeModification(fSelect_match2.Conditions[cIndex_match2],fSelect_match2.Conditions[cIndex_match2].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Remove,certificate.GetFieldPosition(fSelect_match2));
                            }

                            // The label entries are dropped under the old keys first, because the
                            // map is keyed by condition object and the slot is about to hold a
                            // different condition.
                            fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                            
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                            }
                            
                            if (rc.SubCode != null)
                            {
                                fSelect_match1.Conditions[cIndex_match1] = new Condition(rc.SubCode);

                            }
                            else
                            {
                               // This branch is reached only when rc.SubCode is null, and the
                               // qualifying test then needs a second condition, so fSelect_match2
                               // is set here.
                               fSelect_match1.Conditions[cIndex_match1] = fSelect_match2.Conditions[cIndex_match2];
                            }

                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                fSelect_match2.Conditions.RemoveAt(cIndex_match2);

                                // Removing the second condition shifts later indices in the same
                                // list. For example, in [a, b, c] with c the first match at 2 and
                                // a the second at 0, slot 2 becomes a, RemoveAt(0) leaves [b, a],
                                // and cIndex_match1 moves to 1.
                                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                                {
                                    cIndex_match1--;
                                }

                                // A field emptied by the removal leaves both sequence and the
                                // label map, except Part2, which is kept even when empty.
                                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                                {
                                    fields.Remove(fSelect_match2);
                                    sequence.Remove(fSelect_match2);
                                }
                            }

                            // The entry is removed from the collection being enumerated. The
                            // return that follows ends the loop before it advances, so at most one
                            // entry is consumed per call.
                            UCComputed.SubCodes.Remove(rc);

                            // The replacing condition's labels are reset to just action.Label, or
                            // to an empty set, and its earlier labels are dropped.
                            if (action.Label != null && action.Label != "")
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>{ action.Label };
                            }
                            else
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                            }
                            // The record is pointed at the condition now in the slot and at its
                            // code, then stored together with the optional Remove record.
                            codeModProcessed.Condition = fSelect_match1.Conditions[cIndex_match1];
                            codeModProcessed.SubCode = fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true);
                            certificate.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProcessed,codeModProcessed2));
                            
                            return;
                        }
                    }
                }
            }

            // Fallback when no SubCodes entry matched. It only acts when a second condition was
            // given, and it records no CodeModification.
            if (fSelect_match2 != null && cIndex_match1 != -1)
            {
                fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                
                // The second condition's labels are copied before its entry is removed, and are
                // re-attached to it once it sits in the first field.
                var aux_fields = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                
                fSelect_match1.Conditions[cIndex_match1] = fSelect_match2.Conditions[cIndex_match2];

                
                if (aux_fields != null && aux_fields.Count > 0)
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = aux_fields;
                }
                else
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                }

                fSelect_match2.Conditions.RemoveAt(cIndex_match2);
                
                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                {
                    cIndex_match1--;
                }

                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                {
                    fields.Remove(fSelect_match2);
                    sequence.Remove(fSelect_match2);
                }

                // In this path action.Label is added to the carried-over labels instead of
                // replacing them.
                if (action.Label != null && action.Label != "")
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]].Add(action.Label);
                }
            }
        }

        /// <summary>
        /// Works like SubCodeInList, except that the replaced condition is not simply dropped.
        /// After the slot receives the SubCode condition or the second condition, the displaced
        /// first condition is passed to TryPostcoordinate together with its substitute, so the new
        /// code can carry the old one. Both the SubCodes path and the fallback path do this.
        /// </summary>
        private static void SubCodeInListPostcoordinateOld(Action action, DeathCertificateDoris certificate, UCComputed UCComputed, List<Field> sequence,Field part2, Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            if (fSelect_match1 == null || cIndex_match1 == -1)
                return;

            

            var f = new Field();

            var c = new Condition(fSelect_match1.Conditions[cIndex_match1]);
            f.Conditions.Add(c);
            
            fields[f] = new Dictionary<Condition, HashSet<string>>();
            fields[f][c] = new HashSet<string>(fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]]);
            
            if (fSelect_match2 != null && cIndex_match2 != -1)
            {
                f.Conditions.Add(new Condition(fSelect_match2.Conditions[cIndex_match2]));
                
                c = new Condition(fSelect_match2.Conditions[cIndex_match2]);
                fields[f][c] = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
            }
            
            foreach (var rc in UCComputed.SubCodes)
            {
                if (rc.SubCode != null || (fSelect_match2 != null && cIndex_match2 != -1))
                {
                    if (fSelect_match1.Conditions[cIndex_match1] == rc.Target)
                    {
                        if (fSelect_match2 == null || cIndex_match2 == -1 || fSelect_match2.Conditions[cIndex_match2] == rc.InRelationOf)
                        {
                            var codeModProcessed = new CodeModification(fSelect_match1.Conditions[cIndex_match1],fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Substitution,certificate.GetFieldPosition(fSelect_match1));
                            CodeModification codeModProcessed2 = null;
                            
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                codeModProcessed2 = new CodeModification(fSelect_match2.Conditions[cIndex_match2],fSelect_match2.Conditions[cIndex_match2].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Remove,certificate.GetFieldPosition(fSelect_match2));
                            }
                            
                            // auxC keeps the displaced condition, because the slot is overwritten
                            // before the postcoordination call.
                            var auxC = fSelect_match1.Conditions[cIndex_match1];

                            fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                            
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                            }
                            
                            if (rc.SubCode != null)
                            {
                                fSelect_match1.Conditions[cIndex_match1] = new Condition(rc.SubCode);
                            }
                            else
                            {
                               fSelect_match1.Conditions[cIndex_match1] = fSelect_match2.Conditions[cIndex_match2];
                            }

                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                fSelect_match2.Conditions.RemoveAt(cIndex_match2);

                                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                                {
                                    cIndex_match1--;
                                }

                                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                                {
                                    fields.Remove(fSelect_match2);
                                    sequence.Remove(fSelect_match2);
                                }
                            }

                            // The substitute comes first, the position AddPostcoordination treats
                            // as the condition whose code changes, and the old condition second.
                            // This runs after the index adjustment, so cIndex_match1 points at the
                            // substitute.
                            PostcoordinationSet.TryPostcoordinate(fSelect_match1.Conditions[cIndex_match1],auxC,new List<string>());

                            if (action.Label != null && action.Label != "")
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>{ action.Label };
                            }
                            else
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                            }

                            // Here rc is removed after the label update. The return right after
                            // still ends the loop before it advances.
                            UCComputed.SubCodes.Remove(rc);
                            
                            codeModProcessed.Condition = fSelect_match1.Conditions[cIndex_match1];
                            codeModProcessed.SubCode = fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true);
                            certificate.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProcessed,codeModProcessed2));
                            return;
                        }
                    }
                }
            }

            // Fallback without a SubCodes entry: the second condition takes the first one's slot,
            // as in SubCodeInList, and additionally receives the displaced first condition as
            // postcoordination.
            if (fSelect_match2 != null && cIndex_match1 != -1)
            {
                fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                
                var aux_fields = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                
                // The old first condition has to be captured before the assignment to
                // fSelect_match1.Conditions[cIndex_match1] below overwrites its slot.
                var auxC = fSelect_match1.Conditions[cIndex_match1];

                fSelect_match1.Conditions[cIndex_match1] = fSelect_match2.Conditions[cIndex_match2];
                
                PostcoordinationSet.TryPostcoordinate(fSelect_match1.Conditions[cIndex_match1],auxC,new List<string>());

                
                if (aux_fields != null && aux_fields.Count > 0)
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = aux_fields;
                }
                else
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                }

                fSelect_match2.Conditions.RemoveAt(cIndex_match2);
                
                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                {
                    cIndex_match1--;
                }

                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                {
                    fields.Remove(fSelect_match2);
                    sequence.Remove(fSelect_match2);
                }

                if (action.Label != null && action.Label != "")
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]].Add(action.Label);
                }
            }
        }
        
        /// <summary>
        /// Keeps the first selected condition in its slot and folds the substitute into its
        /// postcoordination instead of replacing it. The substitute is a new condition for the
        /// matching SubCodes entry's SubCode, or the second condition. A given second condition is
        /// then removed from its field, and a field left empty is dropped unless it is Part2. A
        /// CodeModification pair records the change. Without a SubCodes entry, the second condition
        /// is postcoordinated onto the first directly.
        /// </summary>
        private static void AddSubstituteSubCodeInListAsPostcoordinate(Action action, DeathCertificateDoris certificate, UCComputed UCComputed, List<Field> sequence, Field part2, Field fSelect_match1, int cIndex_match1, Field fSelect_match2, int cIndex_match2, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            if (fSelect_match1 == null || cIndex_match1 == -1)
                return;
            
            var f = new Field();
            
            var c = new Condition(fSelect_match1.Conditions[cIndex_match1]);
            f.Conditions.Add(c);
            
            fields[f] = new Dictionary<Condition, HashSet<string>>();
            fields[f][c] = new HashSet<string>(fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]]);
            
            if (fSelect_match2 != null && cIndex_match2 != -1)
            {
                f.Conditions.Add(new Condition(fSelect_match2.Conditions[cIndex_match2]));

                c = new Condition(fSelect_match2.Conditions[cIndex_match2]);
                fields[f][c] = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
            }
            
            foreach (var rc in UCComputed.SubCodes)
            {
                if (rc.SubCode != null || (fSelect_match2 != null && cIndex_match2 != -1))
                {
                    if (fSelect_match1.Conditions[cIndex_match1] == rc.Target)
                    {
                        if (fSelect_match2 == null || cIndex_match2 == -1 || fSelect_match2.Conditions[cIndex_match2] == rc.InRelationOf)
                        {
                            var codeModProcessed = new CodeModification(fSelect_match1.Conditions[cIndex_match1],fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Substitution,certificate.GetFieldPosition(fSelect_match1));
                            CodeModification codeModProcessed2 = null;
                            
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                codeModProcessed2 = new CodeModification(fSelect_match2.Conditions[cIndex_match2],fSelect_match2.Conditions[cIndex_match2].PostcoordinationCode.GetTheCodeString(true),"",OperationType.Remove,certificate.GetFieldPosition(fSelect_match2));
                            }
                            
                            // substitute is never placed in a field list. It only feeds
                            // TryPostcoordinate, so the first condition object stays where it is
                            // and only its code changes.
                            Condition substitute = null;
                            
                            fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                            
                            if (fSelect_match2 != null && cIndex_match2 != -1)
                            {
                                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                            }
                            
                            if (rc.SubCode != null)
                            {
                                substitute = new Condition(rc.SubCode);
                            }
                            else
                            {
                                substitute = fSelect_match2.Conditions[cIndex_match2];
                            }

                            // This runs before the second condition is removed from its list, so
                            // when substitute is that condition it is still readable by index. The
                            // first condition is then relabelled under the same object.
                            PostcoordinationSet.TryPostcoordinate(fSelect_match1.Conditions[cIndex_match1],substitute, new());
                            
                            if (fSelect_match2 != null && cIndex_match1 != -1)
                            {
                                fSelect_match2.Conditions.RemoveAt(cIndex_match2);

                                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                                {
                                    cIndex_match1--;
                                }

                                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                                {
                                    fields.Remove(fSelect_match2);
                                    sequence.Remove(fSelect_match2);
                                }
                            }
                            
                            if (action.Label != null && action.Label != "")
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>{ action.Label };
                            }
                            else
                            {
                                fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                            }
                            
                            codeModProcessed.Condition = fSelect_match1.Conditions[cIndex_match1];
                            codeModProcessed.SubCode = fSelect_match1.Conditions[cIndex_match1].PostcoordinationCode.GetTheCodeString(true);
                            certificate.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProcessed,codeModProcessed2));
                            
                            // The entry is consumed only after the modification is recorded, and
                            // the return below stops the enumeration.
                            UCComputed.SubCodes.Remove(rc);
                            
                            return;
                        }
                    }
                }
            }

            // Fallback without a SubCodes entry: the second condition is postcoordinated onto the
            // first, and the first condition then takes over the second's labels, or an empty set,
            // in place of its own.
            if (fSelect_match2 != null && cIndex_match1 != -1)
            {
                fields[fSelect_match1].Remove(fSelect_match1.Conditions[cIndex_match1]);
                
                var aux_fields = new HashSet<string>(fields[fSelect_match2][fSelect_match2.Conditions[cIndex_match2]]);
                fields[fSelect_match2].Remove(fSelect_match2.Conditions[cIndex_match2]);
                // The condition is read by index after only its label entry was removed; the list
                // itself still holds it until fSelect_match2.Conditions.RemoveAt(cIndex_match2) below.
                var secondCondition = fSelect_match2.Conditions[cIndex_match2];

                PostcoordinationSet.TryPostcoordinate(fSelect_match1.Conditions[cIndex_match1],secondCondition, new List<string>());
                
                if (aux_fields != null && aux_fields.Count > 0)
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = aux_fields;
                }
                else
                {
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]] = new HashSet<string>();
                }

                fSelect_match2.Conditions.RemoveAt(cIndex_match2);
                
                if (fSelect_match1 == fSelect_match2 && cIndex_match2 < cIndex_match1)
                {
                    cIndex_match1--;
                }

                if (fSelect_match2.Conditions.Count == 0 && fSelect_match2 != part2)
                {
                    fields.Remove(fSelect_match2);
                    sequence.Remove(fSelect_match2);
                }

                if (action.Label != null && action.Label != "")
                {
                    // action.Label is added to the inherited label set, so the first condition can
                    // keep the second condition's labels alongside the new one.
                    fields[fSelect_match1][fSelect_match1.Conditions[cIndex_match1]].Add(action.Label);
                }
            }
        }

        /// <summary>
        /// Stores on cert.SavedSequences copies of the sequence fields, with their conditions
        /// passed through cert.Part1SequencesMapping. Without a MatchLabel the whole sequence is
        /// copied. With one, the copy stops at the field holding the condition picked by
        /// action.Select, and that last field is reduced to the picked condition alone.
        /// </summary>
        public static void SaveSequence(Action action, DeathCertificateDoris cert, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            // SavedSequences is reset before any check, so an empty sequence still clears what an
            // earlier SaveSequence stored.
            cert.SavedSequences = new List<Field>();
                
            // A sequence whose fields all have no conditions counts as empty, and the saved list
            // stays empty.
            if (sequence == null || sequence.Where(f => f.Conditions.Count > 0).ToList().Count == 0)
                return;

            if (action.MatchLabel == null || action.MatchLabel == "")
            {
                foreach (var field in sequence)
                {
                    var _f = new Field(field);
                    // Each copy is made with the Field copy constructor, and its condition list is
                    // rebuilt so that any condition that is a key in Part1SequencesMapping is
                    // replaced by its mapped value. SavedSequences can therefore hold different
                    // Condition objects than sequence.
                    _f.Conditions = _f.Conditions.Select(f => cert.Part1SequencesMapping.ContainsKey(f)?cert.Part1SequencesMapping[f]:f).ToList();
                    cert.SavedSequences.Add(_f);
                }
            }
            else
            {
                // Same priority search as SelectConditionWithPriority: the first labelled
                // condition of the last sequence field that has one, falling back to the first
                // labelled condition in Part2.
                Condition selectedPriority = null;
                
                for (int i = sequence.Count - 1; i >= 0; i--)
                {
                    foreach (var c in sequence[i].Conditions)
                    {
                        if (selectedPriority == null && fields[sequence[i]][c].Contains(action.MatchLabel))
                        {
                            selectedPriority = c;
                            break;
                        }
                    }

                    if (selectedPriority != null)
                        break;
                }

                foreach (var c in cert.Part2.Conditions)
                {
                    if (selectedPriority == null && fields[cert.Part2][c].Contains(action.MatchLabel))
                    {
                        selectedPriority = c;
                        break;
                    }
                }

                // Unlike GetConditionsFromMatch, this list covers sequence fields only, not Part2,
                // so First and Last always choose a sequence condition.
                List<Condition> condMatch = new List<Condition>();
                
                sequence.ForEach(f =>
                {
                    f.Conditions.Where(c => fields[f][c].Contains(action.MatchLabel)).ToList().ForEach(c => condMatch.Add(c));
                });
                
                Field fSelect_match = null;
                int cIndex_match;

                //Match
                switch (action.Select)
                {
                    case SelectOrder.First:

                        fSelect_match = sequence.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));

                        cIndex_match = fSelect_match.Conditions.IndexOf(condMatch[0]);

                        break;
                    
                    case SelectOrder.Last:

                        fSelect_match = sequence.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count - 1]));

                        cIndex_match = fSelect_match.Conditions.IndexOf(condMatch[condMatch.Count - 1]);

                        break;
                    
                    case SelectOrder.Priority:

                        fSelect_match = sequence.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                        cIndex_match = fSelect_match.Conditions.IndexOf(selectedPriority);

                        break;

                    default:

                        fSelect_match = sequence.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));

                        cIndex_match = fSelect_match.Conditions.IndexOf(selectedPriority);

                        break;
                }

                // posF cuts the copy. For example, with sequence [F0, F1, F2] and y chosen in F1 =
                // [x, y], SavedSequences becomes [copy of F0, copy of F1 holding only y], and F2
                // is left out.
                int posF = sequence.IndexOf(fSelect_match);

                for (int i = 0; i < posF; i++)
                {
                    var _f = new Field(sequence[i]);
                    _f.Conditions = _f.Conditions.Select(f => cert.Part1SequencesMapping!=null && cert.Part1SequencesMapping.ContainsKey(f)?cert.Part1SequencesMapping[f]:f).ToList();
                    cert.SavedSequences.Add(_f);
                }
                
                // The last saved field keeps the matched field's other data through the copy
                // constructor, but its condition list is just the chosen condition. That condition
                // is added as it is, without the mapping lookup used for the earlier fields.
                var matchedField = new Field(sequence[posF]);
                matchedField.Conditions = new List<Condition>() {fSelect_match.Conditions[cIndex_match]}; 
                cert.SavedSequences.Add(matchedField);
            }
        }

        /// <summary>
        /// For ICD-11 only, moves labelled conditions to their related entity in the maternal
        /// chapter. Each condition whose concept has RelatedEntitiesInMaternalChapter values is
        /// recoded in place to the first such entity, or to its residual leaf when that entity has
        /// children, with the old full code kept as postcoordination. Every success, failure to
        /// build the code and multiple-candidate case adds a line to UCComputed.Warnings.
        /// </summary>
        public static void RecodeToMaternal(EngineSupport engineSupport, Action action, DeathCertificateDoris cert, UCComputed UCComputed, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            if (engineSupport.Classification.GetClassification != Classification.ICD11)
                return; 

            var AllCondMatch = new List<Condition>();
            
            // An empty or null MatchLabel selects every condition in sequence and Part2. Otherwise
            // only conditions labelled MatchLabel are taken.
            sequence.Concat(new List<Field>(){cert.Part2}).ToList().ForEach(f =>
            {
                f.Conditions.Where(c => action.MatchLabel==null || action.MatchLabel==""?true:fields[f][c].Contains(action.MatchLabel)).ToList().ForEach(c => AllCondMatch.Add(c));
            });

            foreach (var condMatch in AllCondMatch)
            {
                var relatedEntities = condMatch.Concept.GetPropertyValues("RelatedEntitiesInMaternalChapter");

                if (relatedEntities.Count() > 0)
                {
                    // When several related entities exist, a warning names the condition's code
                    // and the first entity is used.
                    if (relatedEntities.Count() > 1)
                    {
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(string.Format(engineSupport.GetText("RE_R_MS_M4_Ma_W_MultipleRecodeEntities"), condMatch.GetCode()));
                    }

                    var error = new List<string>();
                    
                    // GetCondition resolves the entity id and reports problems through the error
                    // list. Any message there skips the recode for this condition.
                    var rect = engineSupport.Classification.GetCondition(engineSupport, relatedEntities.First().ConceptValueId, error);

                    if (rect.Concept.Children.Count() > 0)
                    {
                        rect = rect.GetResidualLeaf();
                    }

                    if (error.Count <= 0)
                    {
                        // The new code string is the entity's code, a slash, then the matched
                        // condition's full postcoordinated code. CreateFromCode parses it against
                        // the entity's ontology, and its Error flag decides which warning is
                        // written.
                        var aux = OCT.PostCoordination.PostcoordinationCodeSet.CreateFromCode(rect.Concept.TheOntology,
                            rect.GetCode() + "/" + condMatch.PostcoordinationCode.GetTheCodeString(true), true);


                        if (!aux.Error)
                        {
                            rect.PostcoordinationCode = aux.PCCS;
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(
                                $"{condMatch.PostcoordinationCode.GetTheCodeString(true)} has a related entities in maternal chapter and was recoded to {rect.GetCode() + "/" + condMatch.PostcoordinationCode.GetTheCodeString(true)}");
                            // The matched Condition object is changed in place rather than
                            // replaced in its field, so every list and label-map entry holding it
                            // sees the new concept and code without further updates.
                            condMatch.Concept = rect.Concept;
                            condMatch.PostcoordinationCode = rect.PostcoordinationCode;
                        }
                        else
                        {
                            UCComputed.Warnings = UCComputed.Warnings.AddNextLine(
                                $"{condMatch.PostcoordinationCode.GetTheCodeString(true)} has a related entities in maternal chapter, but it was not possible to create the entity {rect.GetCode() + "/" + condMatch.PostcoordinationCode.GetTheCodeString(true)}");

                        }
                    }
                }
            }
        }
        
        public static void RecodeToPerinatal(Action action, DeathCertificateDoris cert, UCComputed UCComputed, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            
        }

        /// <summary>
        /// Drops every condition carrying the given label, from sequence and from Part2 when Part2
        /// is in the label map. Each one first has IsPotentialUCOD cleared, and it is then cleaned
        /// from Part1, SavedSequences, sequence and Part2. No CodeModification or logger candidate
        /// is recorded here.
        /// </summary>
        public static void ActionIgnoreAllActive(DeathCertificateDoris cert, List<Field> sequence, string match, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            var condMatch = new List<Condition>();

            foreach (var f in sequence)
            {
                foreach (var c in f.Conditions)
                {
                    if (fields[f][c].Contains(match))
                    {
                        c.IsPotentialUCOD = false;
                        condMatch.Add(c);
                    }
                }
            }
            
            if(fields.ContainsKey(cert.Part2))
                foreach (var c in cert.Part2.Conditions.Where(c=>fields[cert.Part2][c].Contains(match)))
                {
                    c.IsPotentialUCOD = false;
                    condMatch.Add(c);
                }

            // Cleaning runs in a separate pass after collection, so whatever CleanCondition does
            // to those lists happens after the foreach loops above have finished walking them.
            foreach (var cond in condMatch)
            {
                cert.Part1.CleanCondition(cond);
                cert.SavedSequences.CleanCondition(cond);
                sequence.CleanCondition(cond);
                cert.Part2.CleanCondition(cond);
            }
        }

        /// <summary>
        /// Drops one condition carrying the given label. First takes the earliest match in
        /// sequence-then-Part2 order, Priority takes the SelectConditionWithPriority pick, and
        /// every other order takes the last match. The chosen condition loses IsPotentialUCOD,
        /// becomes the logger candidate, gets a Remove CodeModification, and is cleaned from Part1,
        /// SavedSequences, sequence and Part2.
        /// </summary>
        public static void ActionIgnoreActive(DeathCertificateDoris cert, List<Field> sequence, string match, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, SelectOrder order, RuleLogger ruleLogger)
        {
            var condMatch = new List<Condition>();
            sequence.ForEach(f =>
            {
                f.Conditions.Where(c => fields[f][c].Contains(match)).ToList().ForEach(c => condMatch.Add(c));
            });

            if (fields.ContainsKey(cert.Part2))
            {
                cert.Part2.Conditions.Where(c => fields[cert.Part2][c].Contains(match)).ToList()
                    .ForEach(c => condMatch.Add(c));
            }
            
            Condition selectedPriority = null;
                
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (var c in sequence[i].Conditions)
                {
                    if (selectedPriority == null && fields[sequence[i]][c].Contains(match))
                    {
                        selectedPriority = c;
                        break;
                    }
                }

                if (selectedPriority != null)
                    break;
            }

            foreach (var c in cert.Part2.Conditions)
            {
                if (selectedPriority == null && fields[cert.Part2][c].Contains(match))
                {
                    selectedPriority = c;
                    break;
                }
            }
            
            // The early return sits after the priority search but before any change, so with no
            // labelled condition nothing is logged or removed.
            if (condMatch.Count == 0)
                return;
            
            if (order == SelectOrder.First)
            {
                ruleLogger.Candidate = condMatch[0].GetFullCode();
                ruleLogger.CandidateConcept = condMatch[0].Concept;
                
                condMatch[0].IsPotentialUCOD = false;
                
                var codeModProc = new CodeModification(condMatch[0],condMatch[0].PostcoordinationCode.GetTheCodeString(true),"", OperationType.Remove, cert.GetFieldPosition(cert.GetFieldFromCondition(condMatch[0])));

                cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProc, null));
                
                cert.Part1.CleanCondition(condMatch[0]);
                cert.SavedSequences.CleanCondition(condMatch[0]);
                sequence.CleanCondition(condMatch[0]);
                cert.Part2.CleanCondition(condMatch[0]);
            }
            else if (order == SelectOrder.Priority)
            {
                // selectedPriority can only be null when condMatch is empty, and that case has
                // already returned.
                ruleLogger.Candidate = selectedPriority.GetFullCode();
                ruleLogger.CandidateConcept = selectedPriority.Concept;
                
                selectedPriority.IsPotentialUCOD = false;
                
                var codeModProc = new CodeModification(selectedPriority,selectedPriority.PostcoordinationCode.GetTheCodeString(true),"", OperationType.Remove, cert.GetFieldPosition(cert.GetFieldFromCondition(selectedPriority)));

                cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProc, null));
                
                cert.Part1.CleanCondition(selectedPriority);
                cert.SavedSequences.CleanCondition(selectedPriority);
                sequence.CleanCondition(selectedPriority);
                cert.Part2.CleanCondition(selectedPriority);

            }
            else
            {
                // Last, All and any other order share this branch and remove only the final match,
                // so All here does not remove every labelled condition.
                ruleLogger.Candidate = condMatch[condMatch.Count - 1].GetFullCode();
                ruleLogger.CandidateConcept = condMatch[condMatch.Count - 1].Concept;
                
                condMatch[condMatch.Count - 1].IsPotentialUCOD = false;
                
                var codeModProc = new CodeModification(condMatch[condMatch.Count-1],condMatch[condMatch.Count-1].PostcoordinationCode.GetTheCodeString(true),"", OperationType.Remove, cert.GetFieldPosition(cert.GetFieldFromCondition(condMatch[condMatch.Count-1])));

                cert.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModProc, null));
                
                cert.Part1.CleanCondition(condMatch[condMatch.Count - 1]);
                cert.SavedSequences.CleanCondition(condMatch[condMatch.Count - 1]);
                sequence.CleanCondition(condMatch[condMatch.Count - 1]);
                cert.Part2.CleanCondition(condMatch[condMatch.Count - 1]);
            }
        }
        
        /// <summary>
        /// Walks the sequence from its last field back to its first and returns the first condition
        /// carrying the label in the first field that has one. For example, with F0 = [a(L)] and F1
        /// = [b, c(L), d(L)], the walk starts at F1 and returns c. Returns null when no condition
        /// carries the label.
        /// </summary>
        public static Condition SelectConditionWithPriority(List<Field> sequence, Field part2, string condMatchLabel, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            Condition selectedPriority = null;
                
            for (int i = sequence.Count - 1; i >= 0; i--)
            {
                foreach (var c in sequence[i].Conditions)
                {
                    if (selectedPriority == null && fields[sequence[i]][c].Contains(condMatchLabel))
                    {
                        selectedPriority = c;
                        break;
                    }
                }

                if (selectedPriority != null)
                    break;
            }

            // Part2 is searched only when no sequence field carries the label, and then its first
            // labelled condition is taken.
            foreach (var c in part2.Conditions)
            {
                if (selectedPriority == null && fields[part2][c].Contains(condMatchLabel))
                {
                    selectedPriority = c;
                    break;
                }
            }
            
            return selectedPriority;
        }
        
        /// <summary>
        /// Lists every condition carrying the label in reading order: each sequence field in turn,
        /// then Part2. Part2 is included only when it has an entry in the label map. For the
        /// example F0 = [a(L)], F1 = [b, c(L), d(L)] the result is [a, c, d], so First gives a and
        /// Last gives d.
        /// </summary>
        public static List<Condition> GetConditionsFromMatch(List<Field> sequence, Field part2, string condMatchLabel, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            var condMatch = new List<Condition>();
            sequence.ForEach(f =>
            {
                f.Conditions.Where(c => fields[f][c].Contains(condMatchLabel)).ToList()
                    .ForEach(c => condMatch.Add(c));
            });

            if (fields.ContainsKey(part2))
            {
                part2.Conditions.Where(c => fields[part2][c].Contains(condMatchLabel)).ToList()
                    .ForEach(c => condMatch.Add(c));
            }
            
            return condMatch;
        }

        /// <summary>
        /// Keeps EvalRuleset[0], drops everything after it, and appends the rule set from the named
        /// step to the end. For example, [X, Y, Z] with RuleSet [S1, S2, S3, S4] and step "S2"
        /// gives [X, S2, S3, S4]. An unknown step name leaves just [X].
        /// </summary>
        public static void ReturnToStep(EngineSupport engineSupport, ReasonerSupport reasonerSupport, string step)
        {
            reasonerSupport.EvalRuleset.RemoveRange(1, reasonerSupport.EvalRuleset.Count -1);

            bool stepFound = false;

            foreach (var stepAux in engineSupport.RuleSet)
            {
                if (stepFound || stepAux.Step == step)
                {
                    reasonerSupport.EvalRuleset.Add(stepAux);
                    stepFound = true;
                }
            }
        }

        /// <summary>
        /// Splits the comma-separated step names, trims them, and inserts each matching rule-set
        /// step at index 1. Walking the rule set in reverse leaves them in rule-set order right
        /// after the first entry. For example, "S3, S1" on [X, Y] gives [X, S1, S3, Y]. Steps
        /// already in the list are not removed, so a repeated step can appear twice.
        /// </summary>
        public static void RepeatSteps(EngineSupport engineSupport, ReasonerSupport reasonerSupport, string steps)
        {
            var sList = steps.Split(',').Select(s=>s.Trim()).ToList();
            
            foreach (var stepAux in Enumerable.Reverse(engineSupport.RuleSet))
            {
                if (sList.Contains(stepAux.Step))
                {
                    reasonerSupport.EvalRuleset.Insert(1, stepAux);
                }
            }
        }
        
        /// <summary>
        /// Keeps only the entries whose Step is not among the comma-separated, trimmed names,
        /// element 0 included. The result is a new list assigned to EvalRuleset, so any code
        /// holding the old list object still sees the unfiltered entries.
        /// </summary>
        public static void DeleteSteps(EngineSupport engineSupport, ReasonerSupport reasonerSupport, string steps)
        {
            reasonerSupport.EvalRuleset = reasonerSupport.EvalRuleset.Where(s => !steps.Split(',').Select(x => x.Trim()).Contains(s.Step)).ToList();
        }
        
        /// <summary>
        /// Empties the list in place, so nothing is left for evaluation and the same list object
        /// stays referenced.
        /// </summary>
        public static void DeleteAllSteps(ReasonerSupport reasonerSupport)
        {
            reasonerSupport.EvalRuleset.Clear();
        }

        /// <summary>
        /// Jumps to a step already in EvalRuleset, and throws a plain Exception naming the step
        /// when it is absent. Every step from the start of the list through the target gets the
        /// current cause's concept in StepTUC, or null when there is no cause. The steps between
        /// the first entry and the target are then removed.
        /// </summary>
        public static void GoToStep(ReasonerSupport reasonerSupport, string step, Condition uc)
        {
            if(!reasonerSupport.EvalRuleset.Select(rs=>rs.Step).Contains(step))
                throw new Exception("Step not found, or not in list! " + step);
            
            for (int i = 0; i < reasonerSupport.EvalRuleset.Count; i++)
            {
                if (uc != null)
                    reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[i].Step] = uc.Concept;
                else
                    reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[i].Step] = null;
                // The loop stops after writing the target step, so the steps after it keep their
                // StepTUC values.
                if (reasonerSupport.EvalRuleset[i].Step == step)
                    break;
            }
            
            // The count IndexOf(step) - 1 removes exactly the entries between index 0 and the
            // target. For example, [A, B, C, D] with target C at index 2 removes one entry and
            // gives [A, C, D]. A target at index 1 removes nothing.
            reasonerSupport.EvalRuleset.RemoveRange(1, reasonerSupport.EvalRuleset.Select(rs=>rs.Step).ToList().IndexOf(step) - 1);
        }

        #endregion

        
    }
}
