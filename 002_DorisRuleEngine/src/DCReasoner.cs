/*
 * Derives the underlying cause of death for one certificate by working through a queue of rule
 * sets, with extra maternal and perinatal handling when the classification is ICD-11.
 * ExecuteReasoner validates its input and keeps only the rule sets whose SpecialInstruction is
 * null or false. It then resets the per-run step annotations and runs the maternal and perinatal
 * pre-steps before the loop. Each pass of the loop clears the applied markers for the head rule
 * set, dispatches it by its sequence type and removes it. Once the queue is empty, the maternal
 * post-steps may recode the computed cause, and UpdateUC runs only if a cause exists. The maternal
 * panels read and overwrite the certificate's computed cause and append matching lines to its
 * short and full reports.
 */
using CsvHelper;
using DorisRuleEngine.Utils;
using JiebaNet.Segmenter.PosSeg;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Newtonsoft.Json;
using OCT.Base;
using OCT.PostCoordination;
using System;
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Net.Http.Headers;
using System.Reflection.Emit;
using System.Transactions;

namespace DorisRuleEngine
{
    public partial class DCReasoner
    {


        /// <summary>
        /// Starts as true, but the constructor always overwrites it with its debugLevel argument,
        /// which defaults to false.
        /// </summary>
        private readonly bool _debugLevel = true;
        private readonly ClassificationHandler _classification;
        /// <summary>
        /// Holds every rule set handed in. ExecuteReasoner filters it into _evalRuleset, and
        /// InputValidate rejects a null array before that filter dereferences it.
        /// </summary>
        private readonly RuleSet[] _ruleSet;
        /// <summary>
        /// The certificate being coded. The maternal and perinatal steps write its computed cause,
        /// warnings and reports in place.
        /// </summary>
        private DeathCertificate _certificate;
        private readonly Dictionary<string, Set> _sets;
        private readonly Dictionary<string, List<Rule>> _rules;
        /// <summary>
        /// Extra concepts looked up by fixed key names. A maternal panel builds a new cause from
        /// one of them when no reported condition fits, and throws when the key is absent.
        /// </summary>
        private readonly Dictionary<string, IConcept> _addCodes;
        private readonly Dictionary<IConcept, AgeRelated> _ageRelated;
        private readonly Dictionary<string, string> _pathMappings;
        /// <summary>
        /// Recreated empty at the start of every ExecuteReasoner run, together with the two
        /// applied-marker sets, so annotations from an earlier run are not carried into the next.
        /// </summary>
        private Dictionary<string, IConcept> _stepTUC;
        /// <summary>
        /// Records the rule sets already applied. Each loop pass removes the current rule set from
        /// it before evaluating it.
        /// </summary>
        private HashSet<RuleSet> _stepApplied;
        private HashSet<Rules> _ruleApplied;
        /// <summary>
        /// Queue of rule sets still to evaluate. The loop always works on index 0 and removes that
        /// entry after dispatching it.
        /// </summary>
        private List<RuleSet> _evalRuleset;
        /// <summary>
        /// Created once in the constructor and never cleared by ExecuteReasoner, so a second run on
        /// the same instance appends to the entries of the first.
        /// </summary>
        private List<RuleLogger> _ruleLogger;
        private readonly Boolean _fullyAutomatic;

        /// <summary>
        /// Static and read-only, so one value is shared by every reasoner. The property below only
        /// reads it.
        /// </summary>
        private static readonly bool _showTextualDescription;
        public static Boolean ShowTextualDescription
        {
            get { return DCReasoner._showTextualDescription; }
        }


        /// <summary>
        /// Keeps the caller's own array and dictionaries as references rather than copying them, so
        /// later changes made by the caller are seen here. A null certificate or rule set array is
        /// not caught here; it surfaces only when ExecuteReasoner calls InputValidate.
        /// </summary>
        public DCReasoner(ClassificationHandler classification, RuleSet[] ruleSet, DeathCertificate certificate, Dictionary<string, Set> sets, Dictionary<string, List<Rule>> rules, Dictionary<string, IConcept> addCodes, Dictionary<IConcept, AgeRelated> ageRelated, Dictionary<string, string> pathMappings, Boolean fullyAutomatic = false, Boolean debugLevel = false)
        {
            _classification = classification;
            _ruleSet = ruleSet;
            _certificate = certificate;
            _sets = sets;
            _rules = rules;
            _addCodes = addCodes;
            _ageRelated = ageRelated;
            _pathMappings = pathMappings;
            _ruleLogger = new List<RuleLogger>();
            _debugLevel = debugLevel;
            _fullyAutomatic = fullyAutomatic;

        }

        /// <summary>
        /// Runs the whole derivation once. The order matters: validation must come before the
        /// filter that reads the rule set array. The maternal and perinatal pre-steps act on the
        /// certificate before any rule set is evaluated, and the maternal post-steps act after all
        /// of them, so they see the cause the rule sets produced.
        /// </summary>
        public void ExecuteReasoner()
        {
            // Counts loop passes for the guard below.
            int i = 0;

            // A validation is done about the input passed to the reasoner
            InputValidate();

            // We select the rulesets that won't be step validations to iterate over them
            _evalRuleset = _ruleSet.Where(r => r.SpecialInstruction == null || r.SpecialInstruction == false).ToList();

            // This is to restart the annotations for each step validation stepped
            _stepTUC = new Dictionary<string, IConcept>();
            _stepApplied = new HashSet<RuleSet>();
            _ruleApplied = new HashSet<Rules>();

            // We ensure that there are no maternal or perinatal cases
            if (_classification.GetClassification == Classification.ICD11)
            {
                // When the pre-step sets breakComputation, it has already chosen the cause through
                // a maternal panel. The run then ends here: no rule set is evaluated, the
                // post-steps do not run and UpdateUC is not called.
                CheckRuleMaternalPreSteps(out Boolean breakComputation);
                if (breakComputation)
                {
                    return;
                }
                // Runs only for ICD-11 and only when the maternal pre-step did not end the run.
                CheckRulePerinatalPreSteps();
            }


            while (_evalRuleset.Count() > 0)
            {
                i++;

                // Caps the loop at 501 passes, whatever the dispatched Check methods do to the
                // queue; the 502nd pass throws instead of evaluating. Callers see this as a plain
                // Exception leaving ExecuteReasoner.
                if (i > 501)
                {
                    throw new Exception("Internal error in computation, please report the case to the experts to check what may be the error.");
                }
                if(_ruleLogger.Select(r => r.Candidate).Contains(null))
                {
                    Console.WriteLine();
                }

                // We update both variables where rulesets applied and rules applied are assiged
                _stepApplied.Remove(_evalRuleset[0]);
                // Clearing these markers lets the head rule set and each of its rules count as not
                // yet applied for this evaluation, whatever earlier passes recorded.
                foreach (Rules rule in _evalRuleset[0].Rules)
                {
                    _ruleApplied.Remove(rule);
                }


                // Depending of which type of sequence, the method is different
                switch (_evalRuleset[0].SeqType)
                {
                    // Every case hands the head rule set itself to its Check method. A sequence
                    // type not listed here falls through without any evaluation, yet the rule set
                    // is still removed from the queue below.
                    case RuleSetEvSeq.SingleSeq:
                        CheckRulesWithSingleSequence(_evalRuleset[0]);
                        break;
                    case RuleSetEvSeq.SingleSeqOfPairs:
                        CheckRulesWithSingleSequenceOfPairs(_evalRuleset[0]);
                        break;
                    case RuleSetEvSeq.MultipleSeq:
                        CheckRulesWithMultipleSequences(_evalRuleset[0]);
                        break;
                    case RuleSetEvSeq.MultipleSeqOfPairs:
                        CheckRulesWithMultipleSequencesOfPairs(_evalRuleset[0]);
                        break;
                }

                // After a rule is applied, it is removed from the evaluated rulesets list
                _evalRuleset.RemoveAt(0);
            }

            // We ensure that there are no maternal or perinatal cases
            if (_classification.GetClassification == Classification.ICD11)
            {
                // Runs after the queue is empty, so it tests the cause left by all rule sets and
                // may recode it again.
                CheckRuleMaternalPostSteps();
            }

            // At the end, the certificate's UC should have been computed
            if (_certificate.HasUCConceptComputed())
            {
                // Skipped when no cause was computed, leaving the certificate's cause as the steps
                // left it.
                _certificate.UpdateUC(_classification.GetClassification);
            }
        }


        /// <summary>
        /// Checks only the certificate and the rule set array; the dictionaries passed to the
        /// constructor are not checked.
        /// </summary>
        public void InputValidate()
        {
            if (_certificate == null || _ruleSet == null)
            {
                throw new ArgumentNullException("Death certificate or ruleset not defined");
            }
        }


        /// <summary>
        /// Returns the reasoner's own list rather than a copy, so entries appended by later runs
        /// also appear in it.
        /// </summary>
        public List<RuleLogger> GetLogger()
        {
            return _ruleLogger;
        }
        /// <summary>
        /// Sets breakComputation to true only when pregnancy is mentioned and AllP1P2Maternal
        /// returns true; the cause is then set by panel 1 or panel 4. When pregnancy is mentioned
        /// but AllP1P2Maternal is false, RecodeNonPregnancyConditions runs and evaluation
        /// continues. When pregnancy is not mentioned, nothing is changed.
        /// </summary>
        public void CheckRuleMaternalPreSteps (out Boolean breakComputation)
        {
           

            //2018 List of Conditions Related to Pregnancy
            Dictionary<string, string> setnames = new Dictionary<string, string>()
            {
                { "pregnancyMention", "PregnancyCondition" },
                { "DurationWithin42Days", "MaternalWithin_42_Days"},
                { "DurationBetween43DaysAnd1Year", "MaternalBetween_43_DaysUpTo_1_Year"},
                { "DurationAfter1Year", "Maternal_1_YearAndMore"},
                { "ObstetricDeathOfUnspecifiedCause", "ObstetricDeathOfUnspecifiedCause" },
                { "DurationWithin42DaysPlusObstetric", "MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause" },
                { "OutsideChapter18AndExcludeTable", "OutsideChapter18AndExcludeTable" },
                { "PossibleObstetricCausesExcludedFromChapter18", "PossibleObstetricCausesExcludedFromChapter18" }
            };

            // The warning and both report lines are written whenever pregnancy is mentioned,
            // before deciding which branch follows.
            if (IsPregnancyMentioned())
            {
                _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine("Pregnancy, childbirth, or puerperium is mentioned anywhere on the certificate. May need manual check.");
                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"Pregnancy, childbirth, or puerperium is mentioned anywhere on the certificate.");
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"Pregnancy, childbirth, or puerperium is mentioned anywhere on the certificate.");

                if (AllP1P2Maternal())
                {
                    // A missing MaternalDeath record, a null PregnancyContribute, or a value of 1
                    // or 9 leads to panel 1. Any other value leads to panel 4; for example,
                    // PregnancyContribute 2 gives panel 4.
                    if(_certificate.MaternalDeath == null || _certificate.MaternalDeath?.PregnancyContribute == null || _certificate.MaternalDeath?.PregnancyContribute == 1 || _certificate.MaternalDeath?.PregnancyContribute == 9)
                    {
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"All the conditions reported are Pregnancy, childbirth, or puerperium, and the certifier report that pregnancy, childbirth or puerperium did contributed to death.");
                        MaternalPanel1();
                    }
                    else
                    {
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"All the conditions reported are Pregnancy, childbirth, or puerperium, and the certifier report that pregnancy, childbirth or puerperium did NOT contributed to death.");
                        MaternalPanel4();
                    }
                    // Set after either panel, so ExecuteReasoner skips the rule set loop and the
                    // post-steps.
                    breakComputation = true;
                    return;
                }
                else
                {
                    // The run continues afterwards, because breakComputation is set to false at
                    // the end of the method.
                    RecodeNonPregnancyConditions();
                }


            }
            else
            {
                breakComputation = false;
                return;
            }
            breakComputation = false;
        }


        /// <summary>
        /// The three tests are separate ifs, not else-ifs. Each reads the cause as the previous
        /// panel left it, so a cause recoded by one panel is tested again by the next.
        /// </summary>
        public void CheckRuleMaternalPostSteps()
        {
            if (IsPregnancyMentioned())
            {
                // Panel 1 is called here with no check of PregnancyContribute, unlike the two sets
                // below.
                if (IsUcInSet("MaternalWithin_42_Days"))
                {
                    MaternalPanel1();
                }

                if (IsUcInSet("OutsideChapter18AndExcludeTable"))
                {
                    // A null MaternalDeath makes the ?. comparison false, so the choice then rests
                    // on AnyP1P2Maternal alone. For example, PregnancyContribute 2 with
                    // AnyP1P2Maternal false gives panel 4.
                    if(_certificate.MaternalDeath?.PregnancyContribute == 1 || AnyP1P2Maternal())
                    {
                        MaternalPanel2();
                    }
                    else
                    {
                        MaternalPanel4();
                    }


                }
                if (IsUcInSet("PossibleObstetricCausesExcludedFromChapter18"))
                {

                    // Same test as above, but a positive result leads to panel 3 instead of panel
                    // 2.
                    if (_certificate.MaternalDeath?.PregnancyContribute == 1 || AnyP1P2Maternal())
                    {
                        MaternalPanel3();
                    }
                    else
                    {
                        MaternalPanel4();
                    }

                }
            }
        }


        /// <summary>
        /// P28D is an ISO 8601 duration of 28 days. A missing administrative record or a missing
        /// age skips the step without error.
        /// </summary>
        public void CheckRulePerinatalPreSteps()
        {

            if (_certificate.AdministrativeData != null && _certificate.AdministrativeData.Age != null && _certificate.AdministrativeData.Age.WithinDuration(new Duration("P28D")))
            {
                _certificate.UCComputed.Warnings = _certificate.UCComputed.Warnings.AddNextLine("Age is within 28 Days and need manual check for perinatal conditions.");
                _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The reported age is within 28 days, a perinatal condition may be necessary to be selected as the UC.");
                _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The reported age is within 28 days, a perinatal condition may be necessary to be selected as the UC.");

                // Runs only when the age is within 28 days, after the warning and report lines are
                // added.
                RecodeNonPerinatalConditions();


            }
        }
        /// <summary>
        /// Returns false, without throwing, when no cause has been computed or the set name is not
        /// a key of _sets. Otherwise only the first condition of the computed cause is tested for
        /// membership.
        /// </summary>
        public Boolean IsUcInSet(string set)
        {
            if (_certificate.HasUCConceptComputed() && _sets.ContainsKey(set))
            {
                if (Set.GetSetByName(_sets, set).OptimizedContains(_certificate.UCComputed.UC.GetFirstCondition()))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Recodes the cause from how long after pregnancy death occurred. With a computed cause,
        /// the duration of its first condition picks the branch, and an empty duration falls back
        /// to TimeFromPregnancy; with no cause, TimeFromPregnancy alone decides. In most branches,
        /// a reported condition from the matching set is selected by priority into the cause;
        /// failing that, a fallback concept from _addCodes becomes the cause; failing both, an
        /// exception is thrown.
        /// </summary>
        public void MaternalPanel1()
        {
            // Traces with an empty duration on the cause's first condition: TimeFromPregnancy 9 or
            // a missing MaternalDeath record takes the first branch, 2 takes the 1B.2A branch, and
            // 3 reaches the final 1B.2B branch. A non-empty duration is instead tested against 42
            // days, then 1 year.
            if (_certificate.HasUCConceptComputed())
            {
                // If the duration contained in UCOD is within 42 days, or if duration is unspecified in the certificate the rule should apply
                if ((!_certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && _certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P42D"))) ||
                    (_certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && (_certificate.MaternalDeath == null || _certificate.MaternalDeath?.TimeFromPregnancy == null || _certificate.MaternalDeath?.TimeFromPregnancy == 0 || _certificate.MaternalDeath?.TimeFromPregnancy == 1 || _certificate.MaternalDeath?.TimeFromPregnancy == 9)))
                {
                    // Step 2
                    if (!IsUcInSet("MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause")) // If not all JAxx, 1C14 and JB60, then the logic applies. Otherwise don’t apply step 2.
                    {
                        // Reached only when the cause lies outside the set. A reported condition
                        // from the set is preferred over the fallback code.
                        if (AnyP1P2Set("MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause"))
                        {
                            Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause", "newUCOD");
                            // The report lines below are written after Select, so they show the
                            // code just chosen. A new RuleLogger is passed on each call rather
                            // than an entry of _ruleLogger.
                            Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        }
                        else if (_addCodes.ContainsKey("ObstetricDeathOfUnspecifiedCause"))
                        {
                            // The fallback concept is wrapped in a new Condition and made the
                            // cause. Without this key, the exception below leaves ExecuteReasoner
                            // uncaught in this method.
                            Condition newCondition = new Condition(_addCodes["ObstetricDeathOfUnspecifiedCause"]);
                            AddNewConditionAndSetUCOD(newCondition);
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        }
                        else
                        {
                            throw new Exception("Maternal case cannot be handled.");
                        }
                    }
                    else
                    {
                        // No recode and no post-coordination are done when the cause already lies
                        // in the set; the method ends here.
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC is already correctly assigned to JA00 to JB4Z, 1C14 or JB60, and no additional post coordination is needed.");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC is already correctly assigned to JA00 to JB4Z, 1C14 or JB60, and no additional post coordination is needed.");

                        return;
                    }
                }
                // Perform 1B.2A
                else if ((!_certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && (_certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P42D")) && _certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P1Y")))) ||
                    (_certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && _certificate.MaternalDeath?.TimeFromPregnancy == 2))
                {
                    // 1B.2A follows the same select-or-fallback pattern, using the
                    // 43-days-to-1-year set and its own fallback key.
                    if (!IsUcInSet("MaternalBetween_43_DaysUpTo_1_Year"))
                    {
                        if (AnyP1P2Set("MaternalBetween_43_DaysUpTo_1_Year"))
                        {
                            Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("MaternalBetween_43_DaysUpTo_1_Year", "newUCOD");
                            Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        }
                        else if (_addCodes.ContainsKey("DeathFromAnyObstetricCauseOccurringMoreThan42Days"))
                        {
                            Condition newCondition = new Condition(_addCodes["DeathFromAnyObstetricCauseOccurringMoreThan42Days"]);
                            AddNewConditionAndSetUCOD(newCondition);
                            // In this fallback path, post-coordination also runs here, before the
                            // report lines, as well as after the if-else below.
                            AddPostcoordination(_certificate.UCComputed.UC.GetFirstCondition(), "MaternalWithin_42_Days");
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        }
                        else
                        {
                            throw new Exception("Maternal case cannot be handled.");
                        }
                    }
                    else
                    {
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC is already correctly assigned to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. It has been post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC is already correctly assigned to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. It has been post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                    }
                    // Runs on every path of this branch that does not throw, so the cause's first
                    // condition is post-coordinated with the MaternalWithin_42_Days set whether it
                    // was selected, replaced or kept.
                    AddPostcoordination(_certificate.UCComputed.UC.GetFirstCondition(), "MaternalWithin_42_Days");
                    return;
                }
                // Perform 1B.2C
                else if (!_certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && _certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P1Y")))
                {
                    // Only a non-empty duration reaches 1B.2C. An empty one with a
                    // TimeFromPregnancy other than null, 0, 1, 2 or 9 goes on to 1B.2B.
                    if (!IsUcInSet("Maternal_1_YearAndMore"))
                    {
                        if (AnyP1P2Set("Maternal_1_YearAndMore"))
                        {
                            Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("Maternal_1_YearAndMore", "newUCOD");
                            Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        }
                        else if (_addCodes.ContainsKey("DeathFromSequelaeOfObstetricCauses"))
                        {
                            // Unlike 1B.2A, this fallback path does not post-coordinate before the
                            // shared call below.
                            Condition newCondition = new Condition(_addCodes["DeathFromSequelaeOfObstetricCauses"]);
                            AddNewConditionAndSetUCOD(newCondition);
                            _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                            _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        }
                        else
                        {
                            throw new Exception("Maternal case cannot be handled.");
                        }
                    }
                    else
                    {
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC is already correctly assigned to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. It has been post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant for 1 year or more. The TUC is already correctly assigned to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. It has been post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                    }
                    // Shared by every non-throwing path of 1B.2C, as in the branch above.
                    AddPostcoordination(_certificate.UCComputed.UC.GetFirstCondition(), "MaternalWithin_42_Days");
                    return;
                }
                // Perform 1B.2B
                else
                {
                    // 1B.2B selects from the broader PregnancyCondition set and writes no report
                    // lines or post-coordination.
                    Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("PregnancyCondition", "newUCOD");
                    Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                }
            }
            else
            {
                // Perform 1B.1
                if (_certificate.MaternalDeath == null || _certificate.MaternalDeath?.TimeFromPregnancy == null || _certificate.MaternalDeath?.TimeFromPregnancy == 0 || _certificate.MaternalDeath?.TimeFromPregnancy == 1 || _certificate.MaternalDeath?.TimeFromPregnancy == 9)
                {
                    // With no computed cause, the same tests run on TimeFromPregnancy alone. There
                    // is no check whether a cause already lies in the set, and no duration is
                    // read.
                    if (AnyP1P2Set("MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause"))
                    {
                        Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("MaternalWithin_42_Days_WithObstetricDeathOfUnspecifiedCause", "newUCOD");
                        Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        // Each branch here returns as soon as the cause is set.
                        return;
                    }
                    else if (_addCodes.ContainsKey("ObstetricDeathOfUnspecifiedCause"))
                    {
                        Condition newCondition = new Condition(_addCodes["ObstetricDeathOfUnspecifiedCause"]);
                        AddNewConditionAndSetUCOD(newCondition);
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant at the time of death, within 42 days, or duration unknown. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        return;
                    }
                    else
                    {
                        throw new Exception("Maternal case cannot be handled.");
                    }
                }
                else if (_certificate.MaternalDeath?.TimeFromPregnancy == 2)
                {
                    // Unlike 1B.2A above, post-coordination here happens only on the fallback
                    // path, not after a selected condition.
                    if (AnyP1P2Set("MaternalBetween_43_DaysUpTo_1_Year"))
                    {
                        Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("MaternalBetween_43_DaysUpTo_1_Year", "newUCOD");
                        Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded with a condition reported on the certificate - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
                        return;
                    }
                    else if (_addCodes.ContainsKey("DeathFromAnyObstetricCauseOccurringMoreThan42Days"))
                    {
                        Condition newCondition = new Condition(_addCodes["DeathFromAnyObstetricCauseOccurringMoreThan42Days"]);
                        AddNewConditionAndSetUCOD(newCondition);
                        AddPostcoordination(_certificate.UCComputed.UC.GetFirstCondition(), "MaternalWithin_42_Days");
                        _certificate.UCComputed.ReportShort = _certificate.UCComputed.ReportShort.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        _certificate.UCComputed.ReportFull = _certificate.UCComputed.ReportFull.AddNextLine($"The deceased was pregnant between 42 days and 1 year. The TUC was recoded to - {_certificate.UCComputed.UC.GetFirstConcept().TheCode()} - and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
                        return;
                    }
                    else
                    {
                        throw new Exception("Maternal case cannot be handled.");
                    }
                }
                else
                {
                    // Any other TimeFromPregnancy value, for example 3, selects from
                    // PregnancyCondition with no report lines.
                    Dictionary<Field, Dictionary<Condition, HashSet<string>>> newField = InitFieldsWithCondition("PregnancyCondition", "newUCOD");
                    Select(_certificate.Part1, _certificate.UCComputed, "UCOD", "newUCOD", newField, SelectOrder.Priority, new RuleLogger());
                    return;
                }
            }
        }
    }
}
