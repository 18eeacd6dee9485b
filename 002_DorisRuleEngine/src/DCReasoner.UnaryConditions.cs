/*
 * Evaluates one unary rule condition against a death certificate, testing each enabled condition
 * on its own and recording matches as labels in the shared fieldsLabel map. Conditions are scanned
 * in three passes: the fields of the given sequence, then the certificate's Part 2, then the
 * computed new codes. Each pass filters by named set, an existing label and CheckInExternalFile,
 * then ANDs the rule's operations and tags each passing condition with the rule's label. After the
 * passes, AllOf operations require whole parts to carry the label and strip it otherwise, and a
 * Select mode other than All narrows the label to one field or condition. fieldsLabel is read and
 * written, so labels already in it steer MatchLabel filtering and the labels added here remain
 * after return.
 */
using DorisRuleEngine;
using DRCodingSupport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine
{
    public partial class DCReasoner
    {
        /// <summary>
        /// Returns true when at least one condition in any of the three passes satisfies every
        /// operation, forced to false by a failed AllOf check. fieldsLabel must hold an entry for
        /// every condition of every sequence field, Part 2 and the new codes, including disabled
        /// ones. The AllOf and Select steps remove labels from all of these entries, and a missing
        /// key makes the dictionary indexer throw.
        /// </summary>
        private bool EvaluateUnaryRuleCondition(DeathCertificate cert, List<Field> sequence, UCComputed UCComputedSequence, UnaryRuleCondition ruleCond, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel)
        {
            // Starts false and is only ORed with per-condition results, so a rule with no
            // surviving condition returns false.
            bool ret = false;
            // Fields whose conditions are all disabled are skipped; the inner filter then drops
            // the disabled conditions of the remaining fields.
            foreach (Field f in sequence.Where(x => x.Conditions.Any(c => c.Disabled == false)))
            {
                foreach (Condition cond in f.Conditions.Where(c => c.Disabled == false))
                {
                    // A null MatchSet means any condition qualifies; otherwise the named set is
                    // looked up again for each condition and must contain it.
                    if (ruleCond.MatchSet == null || Set.GetSetByName(_sets, ruleCond.MatchSet).OptimizedContains(cond))
                    {
                        // Both null and empty MatchLabel disable label filtering; otherwise the
                        // condition must already carry that label.
                        if (ruleCond.MatchLabel == null || ruleCond.MatchLabel == "" || fieldsLabel[f][cond].Contains(ruleCond.MatchLabel))
                        {
                            Condition? pair = null;
                            // Only conditions for which CheckInExternalFile returns true reach the
                            // operations; it may also report a paired condition through pair.
                            if (CheckInExternalFile(ruleCond, cond, out pair))
                            {
                                // The pair's code is added before the operations run, so it is
                                // added even when the operations later fail for this condition.
                                if (pair != null && ruleCond.LabelOpPairAddCode != null)
                                {
                                    AddCodeFromPair(sequence, UCComputedSequence, pair, ruleCond.LabelOpPairAddCode, fieldsLabel);
                                }

                                // Starts true so the operations combine by AND; an empty Operation
                                // list lets every filtered condition match.
                                bool operationResult = true;
                                foreach (var ruleCondOp in ruleCond.Operation)
                                {
                                    // No default case here, so operations not listed, such as the
                                    // AllOf ones, leave the result unchanged in this pass.
                                    switch (ruleCondOp)
                                    {
                                        case CauseUnaryOperation.IsFirstField:
                                            // Position is checked among Part 1 fields of the
                                            // sequence.
                                            operationResult = operationResult && sequence.InPart1IsFirstField(f);
                                            break;
                                        case CauseUnaryOperation.IsLastField:
                                            operationResult = operationResult && sequence.InPart1IsLastField(f);
                                            break;
                                        case CauseUnaryOperation.IsFirstConditionInTheField:
                                            // Position checks look at the condition's place within
                                            // its field, not the field's place in the sequence.
                                            operationResult = operationResult && sequence.InFirstConditionInTheField(cond);
                                            break;
                                        case CauseUnaryOperation.IsLastConditionInTheField:
                                            operationResult = operationResult && sequence.InLastConditionInTheField(cond);
                                            break;
                                        case CauseUnaryOperation.OneOfP1:
                                            operationResult = operationResult && sequence.IsFieldInPart1(f);
                                            break;
                                        case CauseUnaryOperation.OneOfP2:
                                            // A sequence field is treated as a Part 1 field, so a
                                            // Part 2 membership requirement always fails in this
                                            // pass.
                                            operationResult = false;
                                            break;
                                        case CauseUnaryOperation.OneOfP1P2:
                                            // Passes when the field is in Part 1 of the sequence
                                            // or when the certificate reports it as a Part 2
                                            // field.
                                            operationResult = operationResult && (sequence.IsFieldInPart1(f) || _certificate.IsPart2Field(f));
                                            break;
                                        case CauseUnaryOperation.IsUCOD:
                                            // Compares against the first condition of the
                                            // sequence's computed underlying cause.
                                            operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() == cond;
                                            break;
                                        case CauseUnaryOperation.IsNotUCOD:
                                            operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() != cond;
                                            break;
                                        case CauseUnaryOperation.IsPotentialUCOD:
                                            operationResult = operationResult && cond.IsPotentialUCOD;
                                            break;
                                        case CauseUnaryOperation.IsNotPotentialUCOD:
                                            operationResult = operationResult && !cond.IsPotentialUCOD;
                                            break;
                                        case CauseUnaryOperation.SameUCInOneOfTheSteps:
                                            // With null Steps this fails; otherwise it passes when
                                            // the condition's concept equals the concept of any
                                            // listed step.
                                            operationResult = operationResult && ruleCond.Steps != null && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s));
                                            break;
                                        case CauseUnaryOperation.NotSameUCInOneOfTheSteps:
                                            // The inverse of the case above, so null Steps passes
                                            // here.
                                            operationResult = operationResult && (ruleCond.Steps == null || !ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s)));
                                            break;
                                        case CauseUnaryOperation.FirstColumn:
                                            // Casting to object makes this a reference comparison,
                                            // so cond must be the very instance stored first; a
                                            // disabled first entry means no enabled condition of
                                            // that field can pass.
                                            operationResult = operationResult && (object?)f.Conditions[0] == cond;
                                            break;
                                        case CauseUnaryOperation.NotFirstColumn:
                                            // IndexOf is at least 0 because cond comes from this
                                            // field's list, so this passes for every position
                                            // after the first, even when the first entry is
                                            // disabled.
                                            operationResult = operationResult && f.Conditions.IndexOf(cond) > 0;
                                            break;
                                        case CauseUnaryOperation.IsResidual:
                                            operationResult = operationResult && cond.IsResidual();
                                            break;
                                        case CauseUnaryOperation.IsOtherSpecified:
                                            operationResult = operationResult && cond.IsResidualOther();
                                            break;
                                        case CauseUnaryOperation.IsUnspecified:
                                            operationResult = operationResult && cond.IsResidualUnspecified();
                                            break;
                                        case CauseUnaryOperation.HasDurationSet:
                                            // Passes when the condition has any duration recorded.
                                            operationResult = operationResult && !cond.Dur.IsEmpty();
                                            break;
                                        case CauseUnaryOperation.WithinDuration:
                                            // A new Duration is built from the rule's Duration
                                            // value for each condition and compared with the
                                            // condition's own duration.
                                            operationResult = operationResult && cond.Dur.WithinDuration(new Duration(ruleCond.Duration));
                                            break;
                                        case CauseUnaryOperation.AfterDuration:
                                            operationResult = operationResult && cond.Dur.AfterDuration(new Duration(ruleCond.Duration));
                                            break;
                                        case CauseUnaryOperation.AgeInRange:
                                            // Checks the age from the certificate's administrative
                                            // data against the age limits in _ageRelated for this
                                            // condition.
                                            operationResult = operationResult && AgeRelated.IsConditionIntervalInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                            break;
                                        case CauseUnaryOperation.AgeOutOfRange:
                                            operationResult = operationResult && AgeRelated.IsConditionIntervalNotInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                            break;
                                    }
                                    //Stop evaluating if it was false
                                    if (operationResult == false)
                                        break;
                                }

                                // One matching condition is enough to make the whole call return
                                // true, unless an AllOf check later resets it.
                                ret = ret || operationResult;
                                // The label lands in a HashSet, so matching the same condition
                                // twice keeps a single entry.
                                if (operationResult)
                                    fieldsLabel[f][cond].Add(ruleCond.Label);
                            }
                        }
                    }
                }
            }

            // Part 2 is scanned whether or not the sequence contains it, with the same filters as
            // the first pass.
            foreach (Condition cond in _certificate.Part2.Conditions.Where(c => c.Disabled == false))
            {
                // Same set filter as the first pass, applied to Part 2 conditions.
                if (ruleCond.MatchSet == null || Set.GetSetByName(_sets, ruleCond.MatchSet).OptimizedContains(cond))
                {
                    // Label filtering reads Part 2's own entry in fieldsLabel.
                    if (ruleCond.MatchLabel == null || ruleCond.MatchLabel == "" || fieldsLabel[_certificate.Part2][cond].Contains(ruleCond.MatchLabel))
                    {
                        // The pair handling is the same as in the first pass.
                        Condition? pair = null;
                        if (CheckInExternalFile(ruleCond, cond, out pair))
                        {
                            // As in the first pass, the pair's code is added before the operations
                            // decide.
                            if (pair != null && ruleCond.LabelOpPairAddCode != null)
                            {
                                AddCodeFromPair(sequence, UCComputedSequence, pair, ruleCond.LabelOpPairAddCode, fieldsLabel);
                            }

                            // Empty Operation lists again accept every filtered Part 2 condition.
                            bool operationResult = true;
                            foreach (var ruleCondOp in ruleCond.Operation)
                            {
                                // This switch also has no default, so AllOf and unlisted
                                // operations are ignored.
                                switch (ruleCondOp)
                                {
                                    case CauseUnaryOperation.IsFirstField:
                                        // Part 2 conditions never satisfy a Part 1 field-position
                                        // check.
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsLastField:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsFirstConditionInTheField:
                                        // Wrapping Part 2 in a one-element list lets the sequence
                                        // helper test the condition's position within Part 2
                                        // alone.
                                        operationResult = operationResult && new List<Field> { _certificate.Part2 }.InFirstConditionInTheField(cond);
                                        break;
                                    case CauseUnaryOperation.IsLastConditionInTheField:
                                        operationResult = operationResult && new List<Field> { _certificate.Part2 }.InLastConditionInTheField(cond);
                                        break;
                                    case CauseUnaryOperation.OneOfP1:
                                        // Part 2 conditions never satisfy a Part 1 membership
                                        // requirement.
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.OneOfP2:
                                        // Part 2 conditions satisfy Part 2 membership by
                                        // definition, so the running result is kept.
                                        operationResult = operationResult;
                                        break;
                                    case CauseUnaryOperation.OneOfP1P2:
                                        // They also satisfy the Part 1 or Part 2 requirement, so
                                        // the result is kept.
                                        operationResult = operationResult;
                                        break;
                                    case CauseUnaryOperation.IsUCOD:
                                        // The UCOD comparison uses the sequence's computed cause,
                                        // as in the first pass.
                                        operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() == cond;
                                        break;
                                    case CauseUnaryOperation.IsNotUCOD:
                                        operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() != cond;
                                        break;
                                    case CauseUnaryOperation.IsPotentialUCOD:
                                        operationResult = operationResult && cond.IsPotentialUCOD;
                                        break;
                                    case CauseUnaryOperation.IsNotPotentialUCOD:
                                        operationResult = operationResult && !cond.IsPotentialUCOD;
                                        break;
                                    case CauseUnaryOperation.SameUCInOneOfTheSteps:
                                        // Step matching behaves as in the first pass, failing when
                                        // Steps is null.
                                        operationResult = operationResult && ruleCond.Steps != null && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s));
                                        break;
                                    case CauseUnaryOperation.NotSameUCInOneOfTheSteps:
                                        operationResult = operationResult && (ruleCond.Steps == null || !ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s)));
                                        break;
                                    case CauseUnaryOperation.FirstColumn:
                                        // Reference comparison against the first entry of Part 2,
                                        // disabled or not.
                                        operationResult = operationResult && (object?)_certificate.Part2.Conditions[0] == cond;
                                        break;
                                    case CauseUnaryOperation.NotFirstColumn:
                                        // Passes for any Part 2 condition after the first entry.
                                        operationResult = operationResult && _certificate.Part2.Conditions.IndexOf(cond) > 0;
                                        break;
                                    case CauseUnaryOperation.IsResidual:
                                        operationResult = operationResult && cond.IsResidual();
                                        break;
                                    case CauseUnaryOperation.IsOtherSpecified:
                                        operationResult = operationResult && cond.IsResidualOther();
                                        break;
                                    case CauseUnaryOperation.IsUnspecified:
                                        operationResult = operationResult && cond.IsResidualUnspecified();
                                        break;
                                    case CauseUnaryOperation.HasDurationSet:
                                        operationResult = operationResult && !cond.Dur.IsEmpty();
                                        break;
                                    case CauseUnaryOperation.WithinDuration:
                                        // Duration checks use the rule's Duration value as in the
                                        // first pass.
                                        operationResult = operationResult && cond.Dur.WithinDuration(new Duration(ruleCond.Duration));
                                        break;
                                    case CauseUnaryOperation.AfterDuration:
                                        operationResult = operationResult && cond.Dur.AfterDuration(new Duration(ruleCond.Duration));
                                        break;
                                    case CauseUnaryOperation.AgeInRange:
                                        // Age checks use the same administrative age and
                                        // _ageRelated limits as the first pass.
                                        operationResult = operationResult && AgeRelated.IsConditionIntervalInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                        break;
                                    case CauseUnaryOperation.AgeOutOfRange:
                                        operationResult = operationResult && AgeRelated.IsConditionIntervalNotInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                        break;
                                }
                                //Stop evaluating if it was false
                                if (operationResult == false)
                                    break;
                            }
                            // Part 2 matches feed the same return value as sequence matches.
                            ret = ret || operationResult;
                            // Labels go into Part 2's own entry in fieldsLabel.
                            if (operationResult)
                                fieldsLabel[_certificate.Part2][cond].Add(ruleCond.Label);
                        }
                    }
                }
            }

            // The third pass covers the new codes held in the certificate's computed result, again
            // with the same filters.
            foreach (Condition cond in _certificate.UCComputed.NewCodes.Conditions.Where(c => c.Disabled == false))
            {
                // The set filter is the same as in the other passes.
                if (ruleCond.MatchSet == null || Set.GetSetByName(_sets, ruleCond.MatchSet).OptimizedContains(cond))
                {
                    // Label filtering reads the new codes' entry in fieldsLabel.
                    if (ruleCond.MatchLabel == null || ruleCond.MatchLabel == "" || fieldsLabel[_certificate.UCComputed.NewCodes][cond].Contains(ruleCond.MatchLabel))
                    {
                        Condition? pair = null;
                        // The pair handling matches the other passes.
                        if (CheckInExternalFile(ruleCond, cond, out pair))
                        {
                            if (pair != null && ruleCond.LabelOpPairAddCode != null)
                            {
                                // Pair codes are added here too before the operations decide.
                                AddCodeFromPair(sequence, UCComputedSequence, pair, ruleCond.LabelOpPairAddCode, fieldsLabel);
                            }

                            // Starts true, so an empty Operation list accepts every filtered new
                            // code.
                            bool operationResult = true;
                            foreach (var ruleCondOp in ruleCond.Operation)
                            {
                                // Only this switch lists every operation and throws on an unknown
                                // one.
                                switch (ruleCondOp)
                                {
                                    case CauseUnaryOperation.IsFirstField:
                                        // New codes belong to no field position or part, so every
                                        // positional and part operation fails for them.
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsLastField:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsFirstConditionInTheField:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsLastConditionInTheField:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.OneOfP1:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.OneOfP2:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.OneOfP1P2:
                                        operationResult = false;
                                        break;
                                    case CauseUnaryOperation.IsUCOD:
                                        // The UCOD check still compares against the sequence's
                                        // computed cause.
                                        operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() == cond;
                                        break;
                                    case CauseUnaryOperation.IsNotUCOD:
                                        operationResult = operationResult && UCComputedSequence.UC.GetFirstCondition() != cond;
                                        break;
                                    case CauseUnaryOperation.IsPotentialUCOD:
                                        operationResult = operationResult && cond.IsPotentialUCOD;
                                        break;
                                    case CauseUnaryOperation.IsNotPotentialUCOD:
                                        operationResult = operationResult && !cond.IsPotentialUCOD;
                                        break;
                                    case CauseUnaryOperation.SameUCInOneOfTheSteps:
                                        // Step matching fails when Steps is null, as in the other
                                        // passes.
                                        operationResult = operationResult && ruleCond.Steps != null && ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s));
                                        break;
                                    case CauseUnaryOperation.NotSameUCInOneOfTheSteps:
                                        operationResult = operationResult && (ruleCond.Steps == null || !ruleCond.Steps.Any(s => cond.Concept == GetStepConcept(s)));
                                        break;
                                    case CauseUnaryOperation.FirstColumn:
                                        // Reference comparison against the first new code,
                                        // disabled or not.
                                        operationResult = operationResult && (object?)_certificate.UCComputed.NewCodes.Conditions[0] == cond;
                                        break;
                                    case CauseUnaryOperation.NotFirstColumn:
                                        // Passes for any new code after the first entry.
                                        operationResult = operationResult && _certificate.UCComputed.NewCodes.Conditions.IndexOf(cond) > 0;
                                        break;
                                    case CauseUnaryOperation.IsResidual:
                                        operationResult = operationResult && cond.IsResidual();
                                        break;
                                    case CauseUnaryOperation.IsOtherSpecified:
                                        operationResult = operationResult && cond.IsResidualOther();
                                        break;
                                    case CauseUnaryOperation.IsUnspecified:
                                        operationResult = operationResult && cond.IsResidualUnspecified();
                                        break;
                                    case CauseUnaryOperation.HasDurationSet:
                                        operationResult = operationResult && !cond.Dur.IsEmpty();
                                        break;
                                    case CauseUnaryOperation.WithinDuration:
                                        operationResult = operationResult && cond.Dur.WithinDuration(new Duration(ruleCond.Duration));
                                        break;
                                    case CauseUnaryOperation.AfterDuration:
                                        operationResult = operationResult && cond.Dur.AfterDuration(new Duration(ruleCond.Duration));
                                        break;
                                    case CauseUnaryOperation.AgeInRange:
                                        operationResult = operationResult && AgeRelated.IsConditionIntervalInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                        break;
                                    case CauseUnaryOperation.AgeOutOfRange:
                                        operationResult = operationResult && AgeRelated.IsConditionIntervalNotInRange(_ageRelated, cert.AdministrativeData.Age, cond);
                                        break;
                                    // The AllOf operations are settled after the three passes, so
                                    // here they leave the result unchanged.
                                    case CauseUnaryOperation.AllOfP1:
                                    case CauseUnaryOperation.AllOfP2:
                                    case CauseUnaryOperation.AllOfP1P2:
                                        break;
                                    default:
                                        // An operation missing from this switch raises an
                                        // exception, but only if a new code passes the filters and
                                        // reaches it before an earlier operation fails.
                                        throw new NullReferenceException("Condition unary operation not found! " + ruleCondOp.ToString());
                                }
                                //Stop evaluating if it was false
                                if (operationResult == false)
                                    break;
                            }
                            // New-code matches count toward the return value like the others.
                            ret = ret || operationResult;
                            // Labels go into the new codes' own entry in fieldsLabel.
                            if (operationResult)
                                fieldsLabel[_certificate.UCComputed.NewCodes][cond].Add(ruleCond.Label);
                        }
                    }
                }
            }

            //Remove the target if sequence conditions was not matched
            foreach (var unaryOp in ruleCond.Operation)
            {
                // Every enabled condition in every sequence field must carry the label. If any
                // lacks it, the label is stripped
                // from the whole sequence and the rule condition fails.
                if (unaryOp == CauseUnaryOperation.AllOfP1)
                {
                    // An empty sequence, or a field with no enabled conditions, passes vacuously
                    // because All over nothing is true.
                    if (!sequence.All(f =>
                        f.Conditions.Where(c => c.Disabled == false).All(c => fieldsLabel[f][c].Contains(ruleCond.Label))))
                    {
                        // Removal runs over every condition, disabled ones included.
                        sequence.ForEach(f => f.Conditions.ForEach(c => fieldsLabel[f][c].Remove(ruleCond.Label)));
                        // The call then returns false even if Part 2 or new codes matched.
                        ret = false;
                    }
                }

                // Every enabled Part 2 condition must carry the label; a Part 2 with no enabled
                // conditions passes.
                if (unaryOp == CauseUnaryOperation.AllOfP2)
                {
                    // Checks only enabled Part 2 conditions for the label.
                    if (!_certificate.Part2.Conditions.Where(c => c.Disabled == false).All(c => fieldsLabel[_certificate.Part2][c].Contains(ruleCond.Label)))
                    {
                        // On failure the label is cleared from every Part 2 condition, disabled
                        // ones included.
                        _certificate.Part2.Conditions.ForEach(c => fieldsLabel[_certificate.Part2][c].Remove(ruleCond.Label));
                        // The call then returns false whatever matched elsewhere.
                        ret = false;
                    }
                }

                // Both the sequence and Part 2 must be fully labelled; if either falls short, both
                // lose the label.
                if (unaryOp == CauseUnaryOperation.AllOfP1P2)
                {
                    // The sequence side is tested first, then the enabled Part 2 conditions.
                    if (!(sequence.All(f => f.Conditions.Where(c => c.Disabled == false).All(c => fieldsLabel[f][c].Contains(ruleCond.Label))) &&
                        _certificate.Part2.Conditions.Where(c => c.Disabled == false).All(c => fieldsLabel[_certificate.Part2][c].Contains(ruleCond.Label))))
                    {
                        // On failure the label is stripped from every sequence condition.
                        sequence.ForEach(f => f.Conditions.ForEach(c => fieldsLabel[f][c].Remove(ruleCond.Label)));
                        // It is stripped from every Part 2 condition too, so neither part keeps a
                        // partial labelling.
                        _certificate.Part2.Conditions.ForEach(c => fieldsLabel[_certificate.Part2][c].Remove(ruleCond.Label));
                        // The call then returns false.
                        ret = false;
                    }
                }
            }

            //The conditions was matched, continue executing the select
            if (ruleCond.Select != null && ruleCond.Select != SelectOrder.All)
            {
                // A field is added once if any of its conditions is labelled.
                // The order follows the enumeration order of fieldsLabel.
                List<Field> selected = new List<Field>(); //hold the selected fields in order
                // Computed for every Select mode but used only by Priority.
                Condition? priorityCondition = null;

                //pega quantos e quais foram os campos selecionados
                foreach (var item in fieldsLabel)
                {
                    // The inner break means a field is listed once no matter how many of its
                    // conditions are labelled.
                    foreach (var item2 in item.Value)
                    {
                        // This reads any entry with the label, including disabled conditions and
                        // labels that were already present before this call.
                        if (item2.Value.Contains(ruleCond.Label))
                        {
                            // Fields come in fieldsLabel's order, which need not match the order
                            // of the sequence.
                            selected.Add(item.Key);
                            break;
                        }
                    }
                }

                //acha a condição prioritaria
                for (int i = sequence.Count - 1; i >= 0; i--)
                {
                    // Sequence fields are scanned from last to first, and within a field from
                    // first condition to last. For example, with condition 1 of field A and
                    // condition 2 of field B labelled in sequence A, B, the priority is B's
                    // condition 2.
                    foreach (var item in sequence[i].Conditions)
                    {
                        // Disabled conditions are passed over, and the Disabled check comes before
                        // the lookup so their fieldsLabel entries are not read here.
                        if (priorityCondition == null && item.Disabled == false && fieldsLabel[sequence[i]][item].Contains(ruleCond.Label))
                        {
                            priorityCondition = item;
                            break;
                        }
                    }
                    // Stops at the first field that yields a labelled condition.
                    if (priorityCondition != null)
                        break;
                }

                // Part 2 is consulted only if no sequence condition carries the label.
                foreach (var item in _certificate.Part2.Conditions)
                {
                    // Takes the first enabled, labelled Part 2 condition in list order.
                    if (priorityCondition == null && item.Disabled == false && fieldsLabel[_certificate.Part2][item].Contains(ruleCond.Label))
                    {
                        priorityCondition = item;
                        break;
                    }
                }

                // The new codes come last in priority.
                foreach (var item in _certificate.UCComputed.NewCodes.Conditions)
                {
                    // Takes the first enabled, labelled new code in list order.
                    if (priorityCondition == null && item.Disabled == false && fieldsLabel[_certificate.UCComputed.NewCodes][item].Contains(ruleCond.Label))
                    {
                        priorityCondition = item;
                        break;
                    }
                }

                // With no labelled field nothing is narrowed, whatever the Select mode.
                if (selected.Count >= 1)
                {
                    // Only the first labelled condition of the first selected field keeps the
                    // label. For example, with labels on a field's conditions 1 and 2 and on
                    // another field, only condition 1 of the first field stays labelled.
                    if (ruleCond.Select == SelectOrder.First)
                    {
                        // Disabled is not checked, so the kept condition can be a disabled one if
                        // it is labelled and comes first.
                        Condition keep = selected[0].Conditions.First(c => fieldsLabel[selected[0]][c].Contains(ruleCond.Label));
                        // ToList is needed because ForEach is a List method, not available on the
                        // Where result.
                        selected[0].Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected[0]][c].Remove(ruleCond.Label));
                        // Every later selected field loses the label on all its conditions.
                        for (int i = 1; i < selected.Count; i++)
                        {
                            selected[i].Conditions.ForEach(c => fieldsLabel[selected[i]][c].Remove(ruleCond.Label));
                        }
                    }
                    else if (ruleCond.Select == SelectOrder.Last)
                    {
                        // This mirrors First: only the last labelled condition of the last selected
                        // field keeps the label, and every other entry is cleared.
                        Condition keep = selected[selected.Count - 1].Conditions.Last(c => fieldsLabel[selected[selected.Count - 1]][c].Contains(ruleCond.Label));
                        // Clears the label from every other condition of the last selected field.
                        selected[selected.Count - 1].Conditions.Where(c => c != keep).ToList().ForEach(c => fieldsLabel[selected[selected.Count - 1]][c].Remove(ruleCond.Label));
                        // Walks back from the second-to-last selected field, clearing the label
                        // from all its conditions.
                        for (int i = selected.Count - 2; i >= 0; i--)
                        {
                            selected[i].Conditions.ForEach(c => fieldsLabel[selected[i]][c].Remove(ruleCond.Label));
                        }
                    }
                    else if (ruleCond.Select == SelectOrder.Priority)
                    {
                        // No priority condition is found when only disabled conditions carry the
                        // label, or when the labelled field lies outside the sequence, Part 2 and
                        // new codes.
                        if (priorityCondition == null)
                        {
                            // The message is printed before throwing so it also appears on the
                            // console.
                            Console.WriteLine("Internal error: Selected cannot be null. CODE-756");
                            throw new Exception("Internal error: Selected cannot be null. CODE-756");
                        }
                        // Across all selected fields only priorityCondition keeps the label;
                        // fields that were not selected carry no label to remove.
                        foreach (Field field in selected)
                        {
                            foreach (Condition cond in field.Conditions)
                            {
                                // The priority condition is compared by ==, and the label is
                                // cleared from each condition that differs from it.
                                if (cond != priorityCondition)
                                    fieldsLabel[field][cond].Remove(ruleCond.Label);
                            }
                        }
                    }
                }
            }

            // The Select step changes only the labels, never this result.
            return ret;
        }
    }
}
