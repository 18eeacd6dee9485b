/*
 * Implements rule actions that change the certificate being coded, the step-control operations
 * that reshape the list of rules still to evaluate, and helper tests used by rules. The action
 * methods look up matching conditions through a label map from field to condition to a set of
 * labels. Depending on the action, they disable those conditions, rewrite their concept and
 * postcoordination code, or copy a trimmed sequence into _certificate.SavedSequences. The step
 * methods edit _evalRuleset, taking rules from _ruleSet in their stored order; RepeatSteps and
 * GoToStep leave the entry at position 0 where it is. The comparison helpers test hierarchy,
 * postcoordination and axis relations between conditions or entities, and GetStepConcept reads
 * concepts recorded per step in _stepTUC.
 */
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine {
    public partial class DCReasoner
    {
        /// <summary>
        /// Rebuilds _certificate.SavedSequences from the given sequence. With no match label, every
        /// field is copied whole. With a label, the fields before the chosen matching condition are
        /// copied, followed by a copy of that condition's field holding only that condition. Copies
        /// have their conditions swapped for Part1SequencesMapping entries where one exists.
        /// Example: fields A, B, C with label matches in B and C and Select Last give copies of A
        /// and B, then C cut down to its last matching condition.
        /// </summary>
        private void SaveSequence(Action action, DeathCertificate cert, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
            //Save the Modified Sequence back to the dataset
            _certificate.SavedSequences = new List<Field>();
            var valid = sequence?.Where(f => f.Conditions.Any(c => !c.Disabled)).ToList();

            // SavedSequences was already replaced above, so a null sequence, or one whose fields
            // hold only disabled conditions, leaves it empty instead of keeping an earlier result.
            // The null test comes first, so valid is only read when it was computed.
            if (sequence == null || valid.Count == 0)
        {
           return;
        }

            //Save the sequence
            if (action.MatchLabel == null || action.MatchLabel == "")
            {
                foreach (var myField in sequence)
                {
                    var field = new Field(myField);
                    field.Conditions = field.Conditions.Select(f => _certificate.Part1SequencesMapping.ContainsKey(f) ? _certificate.Part1SequencesMapping[f] : f).ToList();
                    _certificate.SavedSequences.Add(field);
                }
            }
            else
            {

                Condition selectedPriority = null;

                // Priority candidate: fields are scanned from last to first, and within a field
                // the first enabled condition carrying the label wins. Part2 and then
                // UCComputed.NewCodes are searched only when no sequence field had one.
                for (int i = sequence.Count - 1; i >= 0; i--)
                {
                    
                    foreach (var condition in sequence[i].Conditions)
                    {
                        if (selectedPriority == null && !condition.Disabled && fields[sequence[i]][condition].Contains(action.MatchLabel))
                        {
                            selectedPriority = condition;
                            break;
                        }
                    }
                    if (selectedPriority != null)
                        break;
                }

                foreach (var condition in _certificate.Part2.Conditions)
                {
                    if (selectedPriority == null && !condition.Disabled && fields[_certificate.Part2][condition].Contains(action.MatchLabel))
                    {
                        selectedPriority = condition;
                        break;
                    }
                }

                foreach (var condition in _certificate.UCComputed.NewCodes.Conditions)
                {
                    if (selectedPriority == null && !condition.Disabled && fields[_certificate.UCComputed.NewCodes][condition].Contains(action.MatchLabel))
                    {
                        selectedPriority = condition;
                        break;
                    }
                }



                //Get the conditions that match the label
                var condMatch = new List<Condition>();
                // Unlike the priority scan, this collects disabled conditions too, in field order
                // and then condition order, so First and Last may pick a condition that is already
                // disabled.
                sequence.ForEach(f => f.Conditions.Where(c => fields[f][c].Contains(action.MatchLabel)).ToList().ForEach(c => condMatch.Add(c)));

                //Three selection strategies:
                //First - Get the first match. The fields before it are saved, and the match is saved outside of the field.
                //Last - Get the last match. The fields before it are saved.
                //Priority - select the condition with the highest priority. From the last match, go back until the first match is found

                Field f3;

                int index;
                int j;

                switch (action.Select)
                {
                    case SelectOrder.First:

                        f3 = sequence.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));
                        index = f3.Conditions.IndexOf(condMatch[0]);

                        break;
                    case SelectOrder.Last:

                        f3 = sequence.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count - 1]));
                        index = f3.Conditions.IndexOf(condMatch[condMatch.Count - 1]);

                        break;
                    // A priority pick that came from Part2 or NewCodes, or no pick at all, is not
                    // in the sequence, so f3 is null and SavedSequences stays empty.
                    case SelectOrder.Priority:

                        f3 = sequence.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                        if (f3 == null)
                        {
                            return;
                        }
                        index = f3.Conditions.IndexOf(selectedPriority);

                        break;
                    // Any other Select value is handled the same way as Priority.
                    default:

                        f3 = sequence.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                        if (f3 == null)
                        {
                            return;
                        }
                        index = f3.Conditions.IndexOf(selectedPriority);

                        break;
                }

                // j is the position of the chosen field; every field before it is copied with the
                // mapping applied, and fields after it are dropped.
                j = sequence.IndexOf(f3);

                for (int i = 0; i < j; i++)
                {
                    var field = new Field(sequence[i]);
                    field.Conditions = field.Conditions.Select(f => _certificate.Part1SequencesMapping != null && _certificate.Part1SequencesMapping.ContainsKey(f) ? _certificate.Part1SequencesMapping[f] : f).ToList();
                    _certificate.SavedSequences.Add(field);
                }

                // The chosen field is copied, then its condition list is replaced by the single
                // chosen condition taken from f3, without applying Part1SequencesMapping.
                var selectedField = new Field(sequence[j]);
                selectedField.Conditions = new List<Condition>() { f3.Conditions[index] };
                _certificate.SavedSequences.Add(selectedField);


            }

        }

        /// <summary>
        /// Runs only for ICD-11 classifications and recodes matching conditions in the sequence and
        /// Part2 to their related entity in the maternal chapter; with a null or empty match label
        /// every condition is taken. Each recode changes the Condition object in place, so every
        /// field and map holding it sees the new concept and postcoordination code. A line is added
        /// to UCComputed.Warnings whether creating the new code succeeds or fails.
        /// </summary>
        private void RecodeToMaternal(Action action, DeathCertificate cert, UCComputed UCComputed, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {

            if (_classification.GetClassification != Classification.ICD11)
            {
                return;
            }
            //Get the conditions that match the label
            var AllCondMatch = new List<Condition>();
            sequence.Concat(new List<Field>() { _certificate.Part2 }).ToList().ForEach(f => f.Conditions.Where(c => action.MatchLabel != null && action.MatchLabel != "" ? fields[f][c].Contains(action.MatchLabel) : true).ToList().ForEach(c => AllCondMatch.Add(c)));

            foreach (var condition in AllCondMatch)
            {

                // Conditions without any RelatedEntitiesInMaternalChapter value are left
                // unchanged.
                var propertyValues = condition.Concept.GetPropertyValues("RelatedEntitiesInMaternalChapter");
                if (propertyValues.Count() > 0)
                {
                    if (propertyValues.Count() > 1) //Collision, inform user
                    {
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.GetCode() + " has multiple related entities in maternal chapter, from which the first is selected.");
                    }

                    var maternalErrors = new List<string>();
                    // Only the first property value is used; any further values only produce the
                    // collision warning above.
                    var newEntity = _classification.GetCondition(propertyValues.First().ConceptValueId, maternalErrors);
                    //Get further down the tree
                    if (newEntity.Concept.Children.Count() > 0)
                    {
                        // A related entity that has children is replaced by its residual leaf, so
                        // the recode lands on a leaf.
                        newEntity = newEntity.GetResidualLeaf();
                    }

                    // Any error reported by GetCondition skips this condition with no warning and
                    // no change.
                    if (maternalErrors.Count > 0)
                        continue;
                    // The new code is the new entity's code, a slash, and the original condition's
                    // simplified postcoordination string, so the original postcoordination part is
                    // carried over onto the new stem.
                    var pcRes = PostcoordinationCodeSet.CreateFromCode((ILinearization)newEntity.Concept.TheOntology, newEntity.GetCode() + "/" + condition.PostcoordinationCode.SimplifiedCodeString, true);

                    if (!pcRes.Error)
                    {
                        newEntity.PostcoordinationCode = pcRes.PCCS;

                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.PostcoordinationCode.SimplifiedCodeString + " has a related entities in maternal chapter and was recoded to " + newEntity.GetCode() + "/" + condition.PostcoordinationCode.SimplifiedCodeString);


                        condition.Concept = newEntity.Concept;
                        condition.PostcoordinationCode = newEntity.PostcoordinationCode;
                    }
                    else
                    {
                        // On failure the condition keeps its old concept and code; only the
                        // warning is recorded.
                        UCComputed.Warnings = UCComputed.Warnings.AddNextLine(condition.PostcoordinationCode.SimplifiedCodeString + " has a related entities in maternal chapter, but it was not possible to create the entity " + newEntity.GetCode() + "/" + condition.PostcoordinationCode.SimplifiedCodeString);



                    }

                }
            }





        }
        private void RecodeToPerinatal(Action action, DeathCertificate cert, UCComputed UCComputed, List<Field> sequence, Dictionary<Condition, Condition> sequenceMapping, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {
        }
        /// <summary>
        /// Disables every condition labelled with match in all sequence fields, then in Part2 and
        /// UCComputed.NewCodes when the label map has those fields; each is also marked as no
        /// longer a potential underlying cause. Every sequence field must be a key of fields, since
        /// it is indexed without a check.
        /// </summary>
        private void ActionIgnoreAllActive(DeathCertificate cert, List<Field> sequence, string match, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields)
        {

            foreach (var f in sequence)
            {
                foreach (var c in f.Conditions)
                {
                    if (fields[f][c].Contains(match))
                    {
                        c.IsPotentialUCOD = false;
                        c.Disabled = true;
                    }
                }
            }
            if (fields.ContainsKey(_certificate.Part2))
            {
                foreach (var c in _certificate.Part2.Conditions.Where(c => fields[_certificate.Part2][c].Contains(match)))
                {
                    c.IsPotentialUCOD = false;
                    c.Disabled = true;
                }
            }
            if (fields.ContainsKey(_certificate.UCComputed.NewCodes))
            {
                foreach (var c in _certificate.UCComputed.NewCodes.Conditions.Where(c => fields[_certificate.UCComputed.NewCodes][c].Contains(match)))
                {
                    c.IsPotentialUCOD = false;
                    c.Disabled = true;
                }
            }
        }
        /// <summary>
        /// Disables one condition labelled with match and records it as the rule logger's
        /// candidate. First and Last pick from all matches, ordered as sequence fields, Part2, then
        /// NewCodes, including ones already disabled. Priority uses the same backward scan over
        /// enabled conditions as SaveSequence. Any order other than First or Priority behaves as
        /// Last.
        /// </summary>
        private void ActionIgnoreActive(DeathCertificate cert, List<Field> sequence, string match, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields, SelectOrder order, RuleLogger ruleLogger)
        {

            //Get the conditions that match the label
            var condMatch = new List<Condition>();
            sequence.ForEach(f => f.Conditions.Where(c => fields[f][c].Contains(match)).ToList().ForEach(c => condMatch.Add(c)));
            if (fields.ContainsKey(cert.Part2))
            {
                cert.Part2.Conditions.Where(c => fields[cert.Part2][c].Contains(match)).ToList().ForEach(c => condMatch.Add(c));
            }

            if (fields.ContainsKey(cert.UCComputed.NewCodes))
            {
                cert.UCComputed.NewCodes.Conditions.Where(c => fields[cert.UCComputed.NewCodes][c].Contains(match)).ToList().ForEach(c => condMatch.Add(c));
            }

            Condition selectedPriority = null;

            for (int i = sequence.Count - 1; i >= 0; i--)
            {

                foreach (var condition in sequence[i].Conditions)
                {
                    if (selectedPriority == null && !condition.Disabled && fields[sequence[i]][condition].Contains(match))
                    {
                        selectedPriority = condition;
                        break;
                    }
                }
                if (selectedPriority != null)
                    break;
            }

            foreach (var condition in _certificate.Part2.Conditions)
            {
                if (selectedPriority == null && !condition.Disabled && fields[_certificate.Part2][condition].Contains(match))
                {
                    selectedPriority = condition;
                    break;
                }
            }

            foreach (var condition in _certificate.UCComputed.NewCodes.Conditions)
            {
                if (selectedPriority == null && !condition.Disabled && fields[_certificate.UCComputed.NewCodes][condition].Contains(match))
                {
                    selectedPriority = condition;
                    break;
                }
            }

            // With no labelled condition, nothing is disabled and the logger keeps its values.
            if (condMatch.Count == 0)
            {
                return;
            }

            //Select the option to pick in case of a tie
            if (order == SelectOrder.First)
            {
                condMatch[0].Disabled = true;
                condMatch[0].IsPotentialUCOD = false;
                // The candidate is the readable ID of the concept in the current classification,
                // stored together with the concept itself.
                ruleLogger.Candidate = condMatch[0].Concept.GetReadableId(_classification.GetClassification);
                ruleLogger.CandidateConcept = condMatch[0].Concept;


            }
            else if (order == SelectOrder.Priority)
            {
                // The priority scan skips disabled conditions, so when every match is already
                // disabled this branch changes nothing.
                if (selectedPriority == null)
                {
                    return;
                }
                selectedPriority.Disabled = true;
                selectedPriority.IsPotentialUCOD = false;
                ruleLogger.Candidate = selectedPriority.Concept.GetReadableId(_classification.GetClassification);
                ruleLogger.CandidateConcept = selectedPriority.Concept;

            }
            else
            {
                // The last match comes from NewCodes or Part2 when any matched there, since those
                // were appended after the sequence fields.
                condMatch[condMatch.Count - 1].Disabled = true;
                condMatch[condMatch.Count - 1].IsPotentialUCOD = false;
                ruleLogger.Candidate = condMatch[condMatch.Count - 1].Concept.GetReadableId(_classification.GetClassification);
                ruleLogger.CandidateConcept = condMatch[condMatch.Count - 1].Concept;

            }
        }
        /// <summary>
        /// Keeps only the final entry of _evalRuleset, then appends the first rule in _ruleSet
        /// whose Step equals step and every rule after it. The list needs at least one entry,
        /// because RemoveRange is called with Count minus one. An unknown step appends nothing.
        /// </summary>
        private void ReturnToStep(string step)
        {
            //Start from scratch
            _evalRuleset.RemoveRange(0, _evalRuleset.Count - 1);
            var found = false;
            foreach (var s in _ruleSet)
            {
                if (found || s.Step == step)
                {
                    _evalRuleset.Add(s);
                    found = true;
                }

            }
        }

        /// <summary>
        /// Re-inserts the rules of the comma-separated steps right after position 0 of
        /// _evalRuleset, so they run next. Walking _ruleSet backwards while inserting at the same
        /// index keeps their stored order. For rules S1, S2, S3 and steps "S3, S1", S3 is inserted
        /// first and S1 then lands before it, giving S1 then S3.
        /// </summary>
        private void RepeatSteps(String steps)
        {
            var stepsList = steps.Split(',').Select(s => s.Trim()).ToList();


            foreach (var s in _ruleSet.Reverse())
            {

                if (stepsList.Contains(s.Step))
                {
                    _evalRuleset.Insert(1, s);
                }

            }

        }
        private void DeleteSteps(String steps)
        {
            // The list is comma-separated and each name is trimmed, so only whole step names
            // are removed.
            _evalRuleset = _evalRuleset.Where(s => !steps.Split(',').Select(x => x.Trim()).Contains(s.Step)).ToList();
        }
        private void DeleteAllSteps()
        {
            _evalRuleset.Clear();

        }
        /// <summary>
        /// Drops the rules between position 0 and the first rule named step, so that rule comes
        /// next. For entries R0, R1, R2, R3 and step R3 at index 3, two entries from index 1 are
        /// removed, leaving R0, R3. A step at index 1 removes nothing; a step at index 0 gives a
        /// negative count and RemoveRange throws.
        /// </summary>
        private void GoToStep(String step)
        {
            if (!_evalRuleset.Select(rs => rs.Step).Contains(step))
            {
                throw new Exception("Step not found, or not in list! " + step);
            }
            _evalRuleset.RemoveRange(1, _evalRuleset.Select(rs => rs.Step).ToList().IndexOf(step) - 1);
        }

        #region extensions

        /// <summary>
        /// True when value is non-empty and at least one of its items is in list; the
        /// non-short-circuit | still checks every item.
        /// </summary>
        private bool OneOf(List<string> value, List<string> list)
        {
            return value.Any() && value.Aggregate(false, (current, choice) => current | list.Contains(choice));

        }

        /// <summary>
        /// True when value is non-empty and each of its items is in list; extra items in list do
        /// not matter.
        /// </summary>
        private bool AllOf(List<string> value, List<string> list)
        {
            return value.Any() && value.Aggregate(true, (current, choice) => current & list.Contains(choice));
        }

        /// <summary>
        /// Requires the same items in the same order and count, so reordered lists are not
        /// equivalent. An empty value gives false, even against an empty list.
        /// </summary>
        private bool Equivalent(List<string> value, List<string> list)
        {
            return value.Any() && value.SequenceEqual(list);
        }

        #endregion

        /// <summary>
        /// Maps a field name to an instance path through _pathMappings and reads that path from
        /// _certificate.
        /// </summary>
        private object ParseValueFromCertificate(string name)
        {
            var path = _pathMappings[name];
            return GetValueFromPath( path);

        }
        private object GetValueFromPath(string path)
        {
            return DeathCertificate.GetValueFromInstancePath(_certificate, path);
        }

        //With disabled
        private bool IsMoreGeneral(Field field1, Field field2)
        {

            // Compares only the concept returned by GetFirstConceptWithDisabled for each field.
            // field1 is more general when c2 is among c1's distinct descendants and c1 is not
            // among c2's; the same concept gives false, and so does a field without such a
            // concept.
            if (!field1.HasConceptWithDisabled())
            {
                return false;
            }

            if (!field2.HasConceptWithDisabled())
            {
                return false;
            }

            var c1 = field1.GetFirstConceptWithDisabled();
            var c2 = field2.GetFirstConceptWithDisabled();



            if (c1 == c2)
            {
                return false;
            }

            if (c1.DescendantsDistinct().Contains(c2) && !c2.DescendantsDistinct().Contains(c1))
            {
                return true;
            }

            return false;
        }
        //With disabled
        private bool IsMoreGeneral(Condition condition1, Condition condition2)
        {
            // The same object or the same concept ID is never more general. Otherwise the result
            // is true when the first parent of condition1's concept is among condition2's
            // ancestors, so a sibling under that same first parent also returns true. condition1's
            // concept needs at least one parent, since First throws on an empty sequence.
            if (condition1 == condition2 || condition1.Concept.ConceptID == condition2.Concept.ConceptID)
            {
                return false;
            }

            if (condition2.Concept.TraverseAncestors().Contains(condition1.Concept.Parents.ToList().First())) 
            {
                return true;
            }

            return false;
        }



        //With disabled
        private bool IsSupersetOf(Condition condition1, Condition condition2)
        {

            if (condition1 == condition2)
            {
                return false;
            }

            // Only concepts whose ontology major version string is "11" are compared, by asking
            // whether condition1's postcoordination code is a superset of condition2's; any other
            // version gives false.
            if (condition1.Concept.TheOntology.MajorVersion == "11" )
            {
                if (condition1.PostcoordinationCode.IsSupersetOf(condition2.PostcoordinationCode) )
                {
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// True when entity1, or any of its ancestors, is among the values allowed on entity2's
        /// hasCausingCondition postcoordination axis, read in entity1's linearization. If entity2
        /// has no scale for that axis, the result is false.
        /// </summary>
        public static bool IsCausingConditionOf(InMemoryLinearizationConcept entity1, InMemoryLinearizationConcept entity2)
        {
            var axis = ((InMemoryOntology)entity1.TheLinearization.TheOntology).GetPostcoordinationAxis("http://who.int/icd#hasCausingCondition");
            var scale = entity2.GetPostcoordinationScale(axis);

            if (scale == null)
                return false;

            var lstScale = scale.GetLinearizationScaleEntities(entity1.TheLinearization.LinearizationID).Select(se => se.EntityInHostingLinearization);

            if (lstScale == null)
                return false;

            if (lstScale.Contains(entity1))
                return true;

            if (lstScale.Intersect(((IConcept)entity1).TraverseAncestors()).Any())
                return true;

            return false;
        }
        /// <summary>
        /// Same test as IsCausingConditionOf, applied to the hasManifestation axis instead.
        /// </summary>
        public static bool IsManifestationOf(InMemoryLinearizationConcept entity1, InMemoryLinearizationConcept entity2)
        {
            var axis = ((InMemoryOntology)entity1.TheLinearization.TheOntology).GetPostcoordinationAxis("http://who.int/icd#hasManifestation");
            var scale = entity2.GetPostcoordinationScale(axis);

            if (scale == null)
                return false;

            var lstScale = scale.GetLinearizationScaleEntities(entity1.TheLinearization.LinearizationID).Select(se => se.EntityInHostingLinearization);

            if (lstScale == null)
                return false;

            if (lstScale.Contains(entity1))
                return true;

            if (lstScale.Intersect(((IConcept)entity1).TraverseAncestors()).Any())
                return true;


            return false;
        }

        /// <summary>
        /// Returns the concept stored in _stepTUC for step. If there is none, walks _ruleSet
        /// backwards from the last rule named step and returns the entry of the nearest earlier
        /// rule that has one. Example: rules A, B, C with only A stored give A's concept for C.
        /// Returns null when step is unknown or no earlier rule has an entry.
        /// </summary>
        private IConcept GetStepConcept(string step)
        {
            if (_stepTUC.ContainsKey(step))
            {
                return _stepTUC[step];
            }

            var found = false;
            foreach (var s in _ruleSet.Reverse())
            {
                if (!found && s.Step == step)
                {
                    found = true;
                }
                else if (found && _stepTUC.ContainsKey(s.Step))
                {
                    return _stepTUC[s.Step];
                }
            }

            return null;
        }

    }
}
