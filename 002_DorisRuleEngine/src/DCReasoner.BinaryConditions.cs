/*
 * Applies one binary rule to the certificate's fields. It finds pairs of conditions that carry two
 * match labels and satisfy a relation chosen by the rule's operation, then tags each pair with two
 * result labels. All state flows through the fieldsLabel map, which is read and written in place,
 * so labels added for one pair are visible to later pairs and to the caller. A matching pair must
 * also pass CheckPairInExternalFile, and when that yields condition data the rule's pair label
 * drives AddCodeFromPair. An optional selection step afterwards trims each result label down to
 * one condition by first, last or priority order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OCT.InMemory;
using Newtonsoft.Json;
using System.Xml.Serialization;
using OCT;
using OCT.LinearizationConceptRegistry;
using Lucene.Net.Documents;
using static OCT.Serializers.BasicXMLSerializer;
using static DorisRuleEngine.Serializers.BasicXMLDeserializer;
using Condition = DorisRuleEngine.Certificates.Condition;
using Duration = DorisRuleEngine.Duration;

namespace DorisRuleEngine
{
    public partial class DCReasoner
    {
        /// <summary>
        /// Returns true when at least one pair matched in the switch; the selection step never
        /// changes the result. Every label lookup uses the Dictionary indexer, which throws
        /// KeyNotFoundException on a missing key. So fieldsLabel needs an entry for each field in
        /// sequence and for _certificate.Part2 that has an enabled condition, covering all of that
        /// field's conditions. It also needs one for _certificate.UCComputed.NewCodes whenever the
        /// priority scan reaches it. An operation without a case throws before any selection runs.
        /// </summary>
        private bool EvaluateBinaryRuleCondition(List<Field> sequence, UCComputed UCComputedSequence, BinaryRuleCondition cond, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel)
        {
            // Set only inside a case's innermost block after a pair passes all of its tests, so it
            // stays false when, for example, no condition holds MatchLabel1.
            var  somethingApplied = false;

            // Keeps, in sequence order, each field that has at least one enabled condition. The
            // filter works per field: a disabled condition inside such a field is still visited by
            // the loops below. The list is built once here, so it does not pick up fields added to
            // sequence later in this call.
            var emptySequence = sequence.Where(x => x.Conditions.Any(c => c.Disabled == false)).ToList();
            // Same filter over sequence followed by _certificate.Part2, so Part2, when it has an
            // enabled condition, is the last entry. Cases walking this list can pair numbered
            // fields with Part2, while cases walking emptySequence reach only the fields of
            // sequence.
            var emptySequencePart2 = sequence.Concat(new List<Field> { _certificate.Part2 }).Where(x => x.Conditions.Any(c => c.Disabled == false)).ToList();

            // Written by every CheckPairInExternalFile call through its out parameter and read
            // right after a successful check, so a value from an earlier pair is never the one
            // used for a later pair.
            Certificates.Condition conditionData = null;

            // Every case follows one pattern: find a condition holding MatchLabel1 and one holding
            // MatchLabel2, test the case's relation, then call CheckPairInExternalFile with the
            // MatchLabel1 condition first. On success the MatchLabel1 condition gets LabelOp1 and
            // the MatchLabel2 condition gets LabelOp2. The cases differ in which list they walk,
            // which positions they allow to pair and which extra test they apply.
            switch (cond.Operation)
            {
                // Pairs only neighbouring fields of emptySequence: the MatchLabel1 condition sits
                // in field i and the MatchLabel2 condition in field i + 1. With fields A, B, C the
                // field pairs tried are (A, B) and (B, C), never (A, C) or (B, A). Neighbours are
                // counted after filtering, so in A, X, B with every condition of X disabled, A and
                // B are neighbours.
                case CauseBinaryOperation.Dueto:

                    // Stops at Count - 1 so that i + 1 stays in range; with zero or one field the
                    // loop body never runs and the case matches nothing.
                    for (int i = 0; i < emptySequence.Count - 1; i++)
                    {
                        for (int j = 0; j < emptySequence[i].Conditions.Count; j++)
                        {
                            if (fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Contains(cond.MatchLabel1))
                            {
                                
                                for (int k = 0; k < emptySequence[i + 1].Conditions.Count; k++)
                                {
                                   
                                    // The brace-less if makes the CheckPairInExternalFile test the
                                    // entire body of this one, so the external check runs only for
                                    // pairs whose labels both match. The block below, flag
                                    // included, belongs to that inner test despite its
                                    // indentation.
                                    if (fieldsLabel[emptySequence[i + 1]][emptySequence[i + 1].Conditions[k]].Contains(cond.MatchLabel2))
                                        
                                        if (CheckPairInExternalFile(cond, emptySequence[i].Conditions[j], emptySequence[i + 1].Conditions[k],  out conditionData))
                                    {
                                        // Labels go into the shared sets in place, so a condition
                                        // tagged here can satisfy the match tests of pairs visited
                                        // later in the same loop whenever LabelOp1 or LabelOp2
                                        // equals a match label. HashSet.Add ignores a label the
                                        // condition already holds, so repeated matches add no
                                        // duplicates.
                                        fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Add(cond.LabelOp1);
                                        fieldsLabel[emptySequence[i + 1]][emptySequence[i + 1].Conditions[k]].Add(cond.LabelOp2);

                                        // AddCodeFromPair runs only when the external check
                                        // produced condition data and the rule names a pair label.
                                        // A match lacking either still sets both labels and counts
                                        // as applied.
                                        if (conditionData != null)
                                        {
                                            if (cond.LabelOpPairAddCode != null)
                                                AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                        }
                                            somethingApplied = true;
                                    } } }}}
                 
                    break;
                // Mirror of Dueto across neighbouring fields: the earlier field i must hold
                // MatchLabel2 and the later field i + 1 MatchLabel1. With fields A, B, a
                // MatchLabel2 condition in A and a MatchLabel1 condition in B match, and B's
                // condition receives LabelOp1.
                case CauseBinaryOperation.ReportedAsTheCauseOf:

                    for (int i = 0; i < emptySequence.Count - 1; i++)
                    {
                        for (int j = 0; j < emptySequence[i].Conditions.Count; j++)
                        {
                            if (fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Contains(cond.MatchLabel2))
                            {
                                for (int k = 0; k < emptySequence[i + 1].Conditions.Count; k++)
                                {
                                    // The arguments are swapped relative to the loop order so that
                                    // the later field's MatchLabel1 condition is still passed
                                    // first, as in every other case; && skips the external check
                                    // when the label test fails.
                                    if (fieldsLabel[emptySequence[i + 1]][emptySequence[i + 1].Conditions[k]].Contains(cond.MatchLabel1) && CheckPairInExternalFile(cond, emptySequence[i + 1].Conditions[k], emptySequence[i].Conditions[j],  out conditionData))
                                    {
                                        fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Add(cond.LabelOp2);
                                        fieldsLabel[emptySequence[i + 1]][emptySequence[i + 1].Conditions[k]].Add(cond.LabelOp1);


                                        if (conditionData != null)
                                        {
                                            if (cond.LabelOpPairAddCode != null)
                                                AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                        }

                                        somethingApplied = true;
                                    }
                                }
                            }
                        }
                    }

                    break;
                // Tries every ordered pair of fields from emptySequencePart2, a field with itself
                // included and both directions, so Part2 conditions can be on either side. With 3
                // fields that is 9 field pairs. The loops do not exclude pairing a condition with
                // itself; whether that can match rests on IsMoreGeneral.
                case CauseBinaryOperation.MoreGeneral:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        // The label test comes first and && short-circuits, so
                                        // IsMoreGeneral and the external check run only for pairs
                                        // whose labels both match.
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && IsMoreGeneral(emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l]) &&
                                        CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                        {
                                            fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }

                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Same full pairing as MoreGeneral, with IsSupersetOf as the relation. The
                // MatchLabel1 condition is its first argument, so swapping the match labels in a
                // rule reverses the direction of the test.
                case CauseBinaryOperation.SupersetOf:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && IsSupersetOf(emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l]) &&
                                        CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                        {
                                            fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }
                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    break;

                // Walks only field pairs with j >= i, where field i holds the MatchLabel2
                // condition and the same or a later field j holds the MatchLabel1 condition. With
                // fields A then Part2, a MatchLabel2 condition in A and a MatchLabel1 condition in
                // Part2 match, but the reverse placement is never tried.
                case CauseBinaryOperation.AsAnObviousCauseOf:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        // Starting j at i rather than 0 drops every field pair whose MatchLabel1
                        // condition lies in an earlier field than its MatchLabel2 condition.
                        for (int j = i; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel2))
                                {                                   
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        // Within one field only the very same condition is
                                        // skipped. A condition holding both labels therefore
                                        // cannot pair with itself, while two different conditions
                                        // of one field can, in either order.
                                        if (i != j || k != l)
                                        {
                                            if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel1) &&
                                            CheckPairInExternalFile(cond, emptySequencePart2[j].Conditions[l], emptySequencePart2[i].Conditions[k], out conditionData))
                                            {
                                                // LabelOp2 goes to the condition from field i, which
                                                // holds MatchLabel2, and LabelOp1 to the condition
                                                // from field j.
                                                fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp2);
                                                fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp1);

                                                if (conditionData != null)
                                                {
                                                    if (cond.LabelOpPairAddCode != null)
                                                        AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                }
                                                somethingApplied = true;
                                            }
                                        } } } } } }
                    break;

                // The MatchLabel1 condition must be in a strictly earlier field of emptySequence
                // than the MatchLabel2 condition, at any distance, unlike Dueto, which needs
                // neighbours. Part2 is not searched. With fields A, B, C the field pairs tried are
                // (A, B), (A, C) and (B, C).
                case CauseBinaryOperation.BeforeDiffLinesP1:

                    for (int i = 0; i < emptySequence.Count; i++)
                    {
                        // j starts after i, so two conditions of the same field never pair here.
                        for (int j = i + 1; j < emptySequence.Count; j++)
                        {
                            for (int k = 0; k < emptySequence[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequence[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequence[j]][emptySequence[j].Conditions[l]].Contains(cond.MatchLabel2) &&
                                        CheckPairInExternalFile(cond, emptySequence[i].Conditions[k], emptySequence[j].Conditions[l],  out conditionData))
                                        {
                                            fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequence[j]][emptySequence[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }
                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                // Orders the pair across emptySequencePart2: the MatchLabel1 condition lies in an
                // earlier field than the MatchLabel2 condition, or in the same field at an earlier
                // position. Part2, last in the list, can hold the second operand for any field, or
                // both operands.
                case CauseBinaryOperation.BeforeSameOrDiffLinesP1P2:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = i; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    // In the same field, l starts after k, which keeps the order
                                    // inside the field and excludes self-pairs; in a later field
                                    // every position counts. For a field with conditions 0, 1, 2
                                    // and MatchLabel1 on position 1, only l = 2 is tried there,
                                    // then every position of each later field.
                                    for (int l = i == j ? k + 1 : 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) &&
                                        CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                        {
                                            fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }
                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Both conditions come from one field of emptySequence, and the MatchLabel1
                // condition must sit at an earlier position than the MatchLabel2 one. Part2 is not
                // searched. For a field with conditions 0, 1, 2 and MatchLabel1 on 0, the
                // positions tried for MatchLabel2 are 1 and 2.
                case CauseBinaryOperation.BeforeSameLine:

                    for (int i = 0; i < emptySequence.Count; i++)
                    {
                        for (int j = 0; j < emptySequence[i].Conditions.Count; j++)
                        {
                            if (fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Contains(cond.MatchLabel1))
                            {
                                // Starting at j + 1 forbids both a self-pair and a MatchLabel2
                                // condition placed before the MatchLabel1 one.
                                for (int k = j + 1; k < emptySequence[i].Conditions.Count; k++)
                                {
                                    if (fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[k]].Contains(cond.MatchLabel2) &&
                                    CheckPairInExternalFile(cond, emptySequence[i].Conditions[j], emptySequence[i].Conditions[k],  out conditionData))
                                    {
                                        fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[j]].Add(cond.LabelOp1);
                                        fieldsLabel[emptySequence[i]][emptySequence[i].Conditions[k]].Add(cond.LabelOp2);

                                        if (conditionData != null)
                                        {
                                            if (cond.LabelOpPairAddCode != null)
                                                AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                        }
                                        somethingApplied = true;
                                    }
                                }
                            }
                        }
                    }

                    break;
                // Like BeforeSameOrDiffLinesP1P2 across fields, but within one field the two
                // conditions may come in either order; only the same condition twice is excluded.
                // In a field with MatchLabel2 on position 0 and MatchLabel1 on position 1, this
                // case can match while BeforeSameOrDiffLinesP1P2 never tries that pair.
                case CauseBinaryOperation.BeforeDiffLinesOrSameLineP1P2:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = i ; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (i != j || k != l)
                                        {
                                            if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) &&
                                            CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                            {
                                                fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                if (conditionData != null)
                                                {
                                                    if (cond.LabelOpPairAddCode != null)
                                                        AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                }
                                                somethingApplied = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Tries every ordered pair of distinct conditions in emptySequencePart2 and asks
                // IsCausingConditionOf about the MatchLabel1 concept and the MatchLabel2 concept.
                // Nothing can match unless _classification is an ICD11Handler; otherwise the loops
                // still run, but every pair fails at the classification test.
                case CauseBinaryOperation.CausingCondition:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        // The classification test sits after the label test inside
                                        // the loops, so it is evaluated for each label-matching
                                        // pair rather than once before them.
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && _classification is ICD11Handler)
                                        {
                                            // Skips only a condition paired with itself. Two
                                            // conditions of one field, or the same position in two
                                            // different fields, still pair.
                                            if (i != j || k != l)
                                            {
                                                // The concepts are cast directly, so a concept that
                                                // is not an InMemoryLinearizationConcept raises
                                                // InvalidCastException here instead of just failing
                                                // the test.
                                                if (IsCausingConditionOf((InMemoryLinearizationConcept)emptySequencePart2[i].Conditions[k].Concept, (InMemoryLinearizationConcept)emptySequencePart2[j].Conditions[l].Concept) &&
                                                CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                                {
                                                    fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                    fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                    // This case and Manifestation also require
                                                    // cond.PairMatch before calling AddCodeFromPair; the
                                                    // other cases check only conditionData and the pair
                                                    // label.
                                                    if (cond.PairMatch != null && conditionData != null)
                                                    {
                                                        if (cond.LabelOpPairAddCode != null)
                                                            AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                    }
                                                    somethingApplied = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    break;
                // Same pairing, classification test and self-pair exclusion as CausingCondition,
                // with IsManifestationOf as the relation between the MatchLabel1 and MatchLabel2
                // concepts.
                case CauseBinaryOperation.Manifestation:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && _classification is ICD11Handler)
                                        {
                                            if (i != j || k != l)
                                            {
                                                // Uses the same direct casts as CausingCondition,
                                                // with the same exception for a concept of another
                                                // type.
                                                if (IsManifestationOf((InMemoryLinearizationConcept)emptySequencePart2[i].Conditions[k].Concept, (InMemoryLinearizationConcept)emptySequencePart2[j].Conditions[l].Concept) &&
                                                CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l], out conditionData))
                                                {
                                                    fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                    fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                    if (cond.PairMatch != null && conditionData != null)
                                                    {
                                                        if (cond.LabelOpPairAddCode != null)
                                                            AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                    }
                                                    somethingApplied = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Matches ordered pairs across all fields of emptySequencePart2 whose conditions
                // share a ConceptID, such as one code appearing in a numbered field and in Part2.
                // Nothing here excludes pairing a condition with itself, so a condition holding
                // both match labels may match on its own.
                case CauseBinaryOperation.SameID:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && emptySequencePart2[i].Conditions[k].Concept.ConceptID == emptySequencePart2[j].Conditions[l].Concept.ConceptID &&
                                        CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                        {
                                            fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }
                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Pairs any two conditions in emptySequencePart2 holding the two labels unless
                // they compare equal under Condition's != operator. Both orders are tried, so two
                // conditions that each hold both match labels are tested as (A, B) and as (B, A).
                case CauseBinaryOperation.DifferentFrom:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2) && emptySequencePart2[i].Conditions[k] != emptySequencePart2[j].Conditions[l] &&
                                        CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],out conditionData))
                                        {
                                            fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                            fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                            if (conditionData != null)
                                            {
                                                if (cond.LabelOpPairAddCode != null)
                                                    AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                            }
                                            somethingApplied = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Compares the Dur of the MatchLabel1 condition with the Dur of the MatchLabel2
                // condition through Duration.Compare, over all ordered pairs, a condition with
                // itself included. The three duration cases differ only in which results they
                // accept.
                case CauseBinaryOperation.DurationIsEqual:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2))
                                        {
                                            // Accepts a Compare result of 0 and also
                                            // IncomparableError. A pair whose durations cannot be
                                            // compared therefore passes the duration test and is
                                            // decided by the external check alone. Compare is
                                            // called twice for the same pair.
                                            if (Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) == 0 || Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) == (int)Duration.DurationComparison.IncomparableError)
                                            {
                                                if (CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                                {
                                                    fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                    fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                    if (conditionData != null)
                                                    {
                                                        if (cond.LabelOpPairAddCode != null)
                                                            AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                    }
                                                    somethingApplied = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // The MatchLabel1 condition must have the shorter duration: Compare must return
                // exactly -1, or IncomparableError.
                case CauseBinaryOperation.DurationIsShorter:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2))
                                        {
                                            if (Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) == -1 || Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) == (int)Duration.DurationComparison.IncomparableError)
                                            {
                                                if (CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l], out conditionData))
                                                {
                                                    fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                    fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                    if (conditionData != null)
                                                    {
                                                        if (cond.LabelOpPairAddCode != null)
                                                            AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                    }
                                                    somethingApplied = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Accepts any Compare result of 0 or below, plus IncomparableError.
                case CauseBinaryOperation.DurationIsShorterOrEqual:

                    for (int i = 0; i < emptySequencePart2.Count; i++)
                    {
                        for (int j = 0; j < emptySequencePart2.Count; j++)
                        {
                            for (int k = 0; k < emptySequencePart2[i].Conditions.Count; k++)
                            {
                                if (fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Contains(cond.MatchLabel1))
                                {
                                    for (int l = 0; l < emptySequencePart2[j].Conditions.Count; l++)
                                    {
                                        if (fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Contains(cond.MatchLabel2))
                                        {
                                            if (Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) <= 0 || Duration.Compare(emptySequencePart2[i].Conditions[k].Dur, emptySequencePart2[j].Conditions[l].Dur) == (int)Duration.DurationComparison.IncomparableError)
                                            {
                                                if (CheckPairInExternalFile(cond, emptySequencePart2[i].Conditions[k], emptySequencePart2[j].Conditions[l],  out conditionData))
                                                {
                                                    fieldsLabel[emptySequencePart2[i]][emptySequencePart2[i].Conditions[k]].Add(cond.LabelOp1);
                                                    fieldsLabel[emptySequencePart2[j]][emptySequencePart2[j].Conditions[l]].Add(cond.LabelOp2);

                                                    if (conditionData != null)
                                                    {
                                                        if (cond.LabelOpPairAddCode != null)
                                                            AddCodeFromPair(sequence, UCComputedSequence, conditionData, cond.LabelOpPairAddCode, fieldsLabel);
                                                    }
                                                    somethingApplied = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // An operation without a case throws a NullReferenceException that names it. No
                // labels have changed at that point, and the selection step below does not run.
                default:
                    throw new NullReferenceException("Condition binary operation not found! " + cond.Operation.ToString());
            }

            // Selection runs whenever the rule asks for it, even if no pair matched, and it acts
            // on every label already in fieldsLabel, including labels set before this call.
            // Afterwards each of LabelOp1, LabelOp2 and LabelOpPairAddCode remains on one
            // condition. All lists and candidates are gathered before any label is removed.
            if (cond.Select != SelectOrder.None)
            {

                // Fields of fieldsLabel, in its enumeration order, that hold LabelOp1 on any
                // condition, enabled or not, which may include fields other than sequence and
                // Part2. First and Last pick from the start or the end of this order.
                List<Field> selected1 = fieldsLabel.ToList().Where(x => x.Value.Any(c => c.Value.Contains(cond.LabelOp1))).Select(x => x.Key).ToList();
                List<Field> selected2 = fieldsLabel.ToList().Where(x => x.Value.Any(c => c.Value.Contains(cond.LabelOp2))).Select(x => x.Key).ToList();
                // Built the same way for LabelOpPairAddCode, which is trimmed below by the same
                // rule as the two operand labels.
                List<Field> selected3 = fieldsLabel.ToList().Where(x => x.Value.Any(c => c.Value.Contains(cond.LabelOpPairAddCode))).Select(x => x.Key).ToList();

                // Candidates used only by Priority. Each is fixed by its first hit in the scan
                // order below and never overwritten after that.
                Condition selected1col = null;
                Condition selected2col = null;
                Condition selected3col = null;

                // Scans the numbered fields from last to first, but each field's conditions from
                // first to last, skipping disabled ones. With LabelOp1 on A.c0, B.c0 and B.c1,
                // where B follows A, the candidate is B.c0.
                for (int i = sequence.Count - 1; i >= 0; i--)
                {
                    foreach (Condition c in sequence[i].Conditions)
                    {
                        if (c.Disabled == false)
                        {
                            if (selected1col == null)
                                if (fieldsLabel[sequence[i]][c].Contains(cond.LabelOp1))
                                    selected1col = c;

                            if (selected2col == null)
                                if (fieldsLabel[sequence[i]][c].Contains(cond.LabelOp2))
                                    selected2col = c;

                            if (selected3col == null)
                                if (fieldsLabel[sequence[i]][c].Contains(cond.LabelOpPairAddCode))
                                    selected3col = c;
                        }
                    }
                }

                // Part2 is consulted only for labels still lacking a candidate after every
                // numbered field, so any enabled holder in a numbered field outranks Part2.
                foreach (Condition c in _certificate.Part2.Conditions)
                {
                    if (c.Disabled == false)
                    {
                        if (selected1col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.Part2][c].Contains(cond.LabelOp1))
                                selected1col = c;

                        if (selected2col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.Part2][c].Contains(cond.LabelOp2))
                                selected2col = c;

                        if (selected3col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.Part2][c].Contains(cond.LabelOpPairAddCode))
                                selected3col = c;
                    }
                }

                // Last in priority: its label sets are read only for labels that found no
                // candidate in the numbered fields or Part2, and fieldsLabel must then hold an
                // entry for this field.
                foreach (Condition c in _certificate.UCComputed.NewCodes.Conditions)
                {
                    if (c.Disabled == false)
                    {
                        if (selected1col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.UCComputed.NewCodes][c].Contains(cond.LabelOp1))
                                selected1col = c;

                        if (selected2col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.UCComputed.NewCodes][c].Contains(cond.LabelOp2))
                                selected2col = c;

                        if (selected3col == null)
                            if (c.Disabled == false
                                && fieldsLabel[_certificate.UCComputed.NewCodes][c].Contains(cond.LabelOpPairAddCode))
                                selected3col = c;
                    }
                }



                // A field is in selected1 only if one of its conditions holds the label, so the
                // kept index below is always found.
                if (selected1.Count >= 1)
                {
                    // Keeps the label only on the first condition holding it in the first field
                    // in selected1, and removes it from every other condition there and in the
                    // other fields.
                    if (cond.Select == SelectOrder.First)
                    {
                        // The ForEach lambda indexes by position through ci rather than using c.
                        // ci must therefore start at the first index visited, which is 0 here and
                        // in the loop below.
                        int ci = 0;
                        // FindIndex here, and FindLastIndex in the Last branch, scan the whole
                        // field, disabled conditions included, so the kept condition may be a
                        // disabled one.
                        int keep = selected1[0].Conditions.FindIndex(c => fieldsLabel[selected1[0]][c].Contains(cond.LabelOp1));
                        selected1[0].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected1[0]][selected1[0].Conditions[ci]].Remove(cond.LabelOp1); ci++; });
                        for (int i = 1; i < selected1.Count; i++)
                        {
                            ci = 0;
                            // ForEach runs the lambda at once, so the captured loop variable i
                            // still names the current field; ci is reset before each field because
                            // the lambda advances it with ci++.
                            selected1[i].Conditions.ForEach(c => { fieldsLabel[selected1[i]][selected1[i].Conditions[ci++]].Remove(cond.LabelOp1); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Last)
                    {
                        // Mirror of First: keeps only the last condition holding LabelOp1 in the
                        // last field of selected1 and removes the label from every other condition
                        // there and in each earlier field. With selected1 = [A, B], the label on
                        // B.c0, B.c2 and A.c1 ends up only on B.c2.
                        int ci = 0;
                        int keep = selected1[selected1.Count - 1].Conditions.FindLastIndex(c => fieldsLabel[selected1[selected1.Count - 1]][c].Contains(cond.LabelOp1));
                        selected1[selected1.Count - 1].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected1[selected1.Count - 1]][selected1[selected1.Count - 1].Conditions[ci]].Remove(cond.LabelOp1); ci++; });
                        // Walks the remaining fields back to front; the order does not change the
                        // outcome, since each of these fields loses the label entirely.
                        for (int i = selected1.Count - 2; i >= 0; i--)
                        {
                            ci = 0;
                            selected1[i].Conditions.ForEach(c => { fieldsLabel[selected1[i]][selected1[i].Conditions[ci++]].Remove(cond.LabelOp1); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Priority)
                    {

                        // Priority needs the candidate found by the scan. It can be missing while
                        // selected1 is not empty when every condition holding LabelOp1 is disabled
                        // or lies in a field other than the numbered fields, Part2 and the new
                        // codes field; the call then prints the message and throws.
                        if (selected1col == null)
                        {
                            Console.WriteLine("Internal error: Selected cannot be null. CODE-757");
                            throw new Exception("Internal error: Selected cannot be null. CODE-757");
                        }

                        // Removes LabelOp1 from every condition but the candidate in each field
                        // that holds it, so the candidate alone keeps it. Unlike First and Last,
                        // the kept condition need not be in the first or last listed field.
                        foreach (Field f in selected1)
                        {
                            foreach (Condition c in f.Conditions)
                            {
                                if (c != selected1col)
                                {
                                    fieldsLabel[f][c].Remove(cond.LabelOp1);
                                }
                            }
                        }
                    }
                }


                // LabelOp2 is trimmed exactly as LabelOp1 was, with selected2 and its own
                // candidate and without regard to which condition kept LabelOp1. The two labels
                // can therefore end up on conditions that came from different matched pairs.
                if (selected2.Count >= 1)
                {
                    if (cond.Select == SelectOrder.First)
                    {
                        int ci = 0;
                        int keep = selected2[0].Conditions.FindIndex(c => fieldsLabel[selected2[0]][c].Contains(cond.LabelOp2));
                        selected2[0].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected2[0]][selected2[0].Conditions[ci]].Remove(cond.LabelOp2); ci++; });
                        for (int i = 1; i < selected2.Count; i++)
                        {
                            ci = 0;
                            selected2[i].Conditions.ForEach(c => { fieldsLabel[selected2[i]][selected2[i].Conditions[ci++]].Remove(cond.LabelOp2); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Last)
                    {
                        int ci = 0;
                        int keep = selected2[selected2.Count - 1].Conditions.FindLastIndex(c => fieldsLabel[selected2[selected2.Count - 1]][c].Contains(cond.LabelOp2));
                        selected2[selected2.Count - 1].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected2[selected2.Count - 1]][selected2[selected2.Count - 1].Conditions[ci]].Remove(cond.LabelOp2); ci++; });
                        for (int i = selected2.Count - 2; i >= 0; i--)
                        {
                            ci = 0;
                            selected2[i].Conditions.ForEach(c => { fieldsLabel[selected2[i]][selected2[i].Conditions[ci++]].Remove(cond.LabelOp2); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Priority)
                    {
                        // Fails the same way as for LabelOp1, with its own code in the message,
                        // when no enabled condition in the scanned fields holds LabelOp2.
                        if (selected2col == null)
                        {
                            Console.WriteLine("Internal error: Selected cannot be null. CODE-758");
                            throw new Exception("Internal error: Selected cannot be null. CODE-758");
                        }

                        foreach (Field f in selected2)
                        {
                            foreach (Condition c in f.Conditions)
                            {
                                if (c != selected2col)
                                {
                                    fieldsLabel[f][c].Remove(cond.LabelOp2);
                                }
                            }
                        }
                    }
                }

                // The pair label is trimmed by the same First, Last or Priority rule as the
                // operand labels, using selected3 and its own candidate.
                if (selected3.Count >= 1)
                {
                    if (cond.Select == SelectOrder.First)
                    {
                        int ci = 0;
                        int keep = selected3[0].Conditions.FindIndex(c => fieldsLabel[selected3[0]][c].Contains(cond.LabelOpPairAddCode));
                        selected3[0].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected3[0]][selected3[0].Conditions[ci]].Remove(cond.LabelOpPairAddCode); ci++; });
                        for (int i = 1; i < selected3.Count; i++)
                        {
                            ci = 0;
                            selected3[i].Conditions.ForEach(c => { fieldsLabel[selected3[i]][selected3[i].Conditions[ci++]].Remove(cond.LabelOpPairAddCode); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Last)
                    {
                        int ci = 0;
                        int keep = selected3[selected3.Count - 1].Conditions.FindLastIndex(c => fieldsLabel[selected3[selected3.Count - 1]][c].Contains(cond.LabelOpPairAddCode));
                        selected3[selected3.Count - 1].Conditions.ForEach(c => { if (ci != keep) fieldsLabel[selected3[selected3.Count - 1]][selected3[selected3.Count - 1].Conditions[ci]].Remove(cond.LabelOpPairAddCode); ci++; });
                        for (int i = selected3.Count - 2; i >= 0; i--)
                        {
                            ci = 0;
                            selected3[i].Conditions.ForEach(c => { fieldsLabel[selected3[i]][selected3[i].Conditions[ci++]].Remove(cond.LabelOpPairAddCode); });
                        }
                    }
                    else if (cond.Select == SelectOrder.Priority)
                    {
                        // Fails the same way when no enabled condition in the scanned fields holds
                        // LabelOpPairAddCode.
                        if (selected3col == null)
                        {
                            Console.WriteLine("Internal error: Selected cannot be null. CODE-759");
                            throw new Exception("Internal error: Selected cannot be null. CODE-759");
                        }

                        foreach (Field f in selected3)
                        {
                            foreach (Condition c in f.Conditions)
                            {
                                if (c != selected3col)
                                {
                                    fieldsLabel[f][c].Remove(cond.LabelOpPairAddCode);
                                }
                            }
                        }
                    }
                }
            }

            // Reports matches from the switch only. A call that matched nothing but trimmed labels
            // in the selection step still returns false.
            return somethingApplied;
        }
    }
}
