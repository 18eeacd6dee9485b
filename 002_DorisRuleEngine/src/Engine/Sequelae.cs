/*
 * Applies the substitutions in the certificate's computed SubCodes list to the conditions that an
 * action selects, and only when the classification is ICD-11. A field (each Part 1 line, plus Part
 * 2) qualifies when any of its conditions carries the action's match label in the label map passed
 * in. The action's Select order then picks which condition positions to process. For each picked
 * condition, the first SubCodes entry that targets it and has a non-null SubCode rewrites its
 * postcoordination code and concept, and the change is logged in MultipleCodeModifications.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.MainSteps;
using OCT.ICD11;

namespace DorisRuleEngine.Engine
{
    public static class Sequelae
    {
        public static void CodeToSequelae(
        EngineSupport engineSupport,
        ReasonerSupport reasonerSupport,
        DeathCertificateDoris certificate,
        DorisRuleEngine.MainSteps.Action action,
        Dictionary<Field, Dictionary<Condition, HashSet<String>>> fields)
        {
            if (engineSupport.Classification.GetClassification != Classification.ICD11) return; //Only sequelae in ICD-11

            // Every Part 1 field and Part 2 must be keys in fields, because the indexer is used
            // directly. A field qualifies when the label set of any of its conditions contains
            // MatchLabel.
            var fieldsWithCode = certificate.Part1.Concat(new List<Field>() { certificate.Part2 }).Where(p =>
                      fields[p].Any(c => c.Value.Contains(action.MatchLabel))).ToList();

            var priorityConditionWithMatch = PerformActions.SelectConditionWithPriority(certificate.Part1, certificate.Part2, action.MatchLabel, fields);

            var conditionsWithMatch = PerformActions.GetConditionsFromMatch(certificate.Part1, certificate.Part2, action.MatchLabel, fields);

            if (fieldsWithCode.Count() == 0) //Nothing to do
            { return; }

            List<(Field, int)> fieldsConditionsToConsider = new List<(Field, int)>();

            // Each case records (field, index) pairs. The field is the first qualifying field
            // whose Conditions contain the chosen condition, and the index is that condition's
            // position within it. First and Last use the two ends of the matched-condition list,
            // while Priority and any other value use the priority condition.
            switch (action.Select)
            {
                case DorisRuleEngine.MainSteps.SelectOrder.First:
                    var firstField = fieldsWithCode.FirstOrDefault(f => f.Conditions.Contains(conditionsWithMatch[0]));
                    var indexFirstCondition = firstField.Conditions.IndexOf(conditionsWithMatch[0]);
                    fieldsConditionsToConsider.Add((firstField, indexFirstCondition));
                    break;
                case DorisRuleEngine.MainSteps.SelectOrder.Last:
                    var lastField = fieldsWithCode.FirstOrDefault(f => f.Conditions.Contains(conditionsWithMatch[conditionsWithMatch.Count - 1]));
                    var indexLastCondition = lastField.Conditions.IndexOf(conditionsWithMatch[conditionsWithMatch.Count - 1]);
                    fieldsConditionsToConsider.Add((lastField, indexLastCondition));
                    break;
                case DorisRuleEngine.MainSteps.SelectOrder.Priority:
                    var priorityField = fieldsWithCode.FirstOrDefault(f => f.Conditions.Contains(priorityConditionWithMatch));
                    var priorityIndexCondition = priorityField.Conditions.IndexOf(priorityConditionWithMatch);
                    fieldsConditionsToConsider.Add((priorityField, priorityIndexCondition));
                    break;
                // All takes every condition in each qualifying field, not only the conditions that
                // carry the label.
                case DorisRuleEngine.MainSteps.SelectOrder.All:
                    foreach (var f in fieldsWithCode)
                    {
                        foreach (var c in f.Conditions)
                        {
                            var fieldAll = fieldsWithCode.FirstOrDefault(p => p.Conditions.Contains(c));
                            var indexCondAll = fieldAll.Conditions.IndexOf(c);
                            fieldsConditionsToConsider.Add((fieldAll, indexCondAll));
                        }
                    }
                    break;
                default: //Priority
                    var priorityFieldAll = fieldsWithCode.FirstOrDefault(f => f.Conditions.Contains(priorityConditionWithMatch));
                    var priorityIndexCondDefault = priorityFieldAll.Conditions.IndexOf(priorityConditionWithMatch);
                    fieldsConditionsToConsider.Add((priorityFieldAll, priorityIndexCondDefault));
                    break;
            }

            // Tracks conditions already substituted, so a condition reached twice, or targeted by
            // several SubCodes entries, is changed at most once.
            HashSet<Condition> substitutedForImpossible = new HashSet<Condition>();

            foreach (var fc in fieldsConditionsToConsider)
            {
                if (!substitutedForImpossible.Contains(fc.Item1.Conditions[fc.Item2]))
                {
                    foreach (var sub in certificate.UCComputed.SubCodes)
                    {
                        if (!substitutedForImpossible.Contains(sub.Target) && sub.Target == fc.Item1.Conditions[fc.Item2])
                        {
                            if (sub != null && sub.SubCode != null)
                            {
                                substitutedForImpossible.Add(sub.Target);

                                // The modification is created before the code changes, so it keeps
                                // the original code string. The new string is filled in after the
                                // rewrite.
                                var codeModification = new CodeModification(sub.Target, sub.Target.PostcoordinationCode.GetTheCodeString(true), "", OperationType.Substitution, certificate.GetFieldPosition(fc.Item1));

                                // A substitute whose concept is in the X chapter is
                                // postcoordinated onto the target. Any other substitute becomes
                                // the new stem, with the old code appended after a slash: full
                                // code A with target B gives "A/B".
                                if (sub.SubCode.Concept.IsInXChapter())
                                {
                                    DorisRuleEngine.Sets.PostcoordinationSet.TryPostcoordinate(sub.Target, sub.SubCode, new List<string>());
                                }
                                else
                                {
                                    var result = OCT.PostCoordination.PostcoordinationCodeSet.CreateFromCode(sub.Target.Concept.TheOntology, sub.SubCode.GetFullCode() + "/" + sub.Target.PostcoordinationCode.GetTheCodeString(true), true);
                                    // On a parse error the target keeps its code and concept, and
                                    // the logged SubCode then equals the original string.
                                    if (!result.Error)
                                    {
                                        sub.Target.PostcoordinationCode = result.PCCS;
                                        sub.Target.Concept = sub.Target.PostcoordinationCode.Stem;
                                    }

                                }
                                codeModification.SubCode = sub.Target.PostcoordinationCode.GetTheCodeString(true);

                                certificate.UCComputed.MultipleCodeModifications.Add(new MultipleCodeModification(codeModification, null));

                            }
                        }
                    }
                }
            }



        }
    }
}
