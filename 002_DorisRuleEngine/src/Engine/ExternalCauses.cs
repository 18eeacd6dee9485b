/*
 * Runs the external-cause steps of underlying-cause selection on a death certificate. One step
 * works for ICD-10 and ICD-11; the others work only for ICD-11. Each public step takes the engine
 * support, the reasoner support, the certificate and a rule action whose select order chooses
 * among candidates. The steps read Part 1 line by line and then Part 2, test conditions against
 * set ids looked up by name, and rewrite the computed underlying cause or the certificate's
 * condition lists in place. GetAllEntities is the shared collector that pulls matching conditions
 * out of a field, building new conditions from postcoordinated codes when needed. Results are
 * appended as lines to the computed cause's warnings, rule ids and reports, and the reasoner's
 * per-step underlying cause is kept in step with any new cause.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using JiebaNet.Segmenter.Common;
using OCT.Base;
using OCT.ICD11;
using OCT.LinearizationsNS;
using OCT.PostCoordination;


namespace DorisRuleEngine.Engine {
    /// <summary>
    /// Holds no state. Each step rebuilds its set-name map, but every step reads and writes the
    /// same certificate, so results depend on the order the rules call them in.
    /// </summary>
    public static class ExternalCauses {
        /// <summary>
        /// Maps the set names used below to set ids for the active classification. Under ICD-10
        /// only Injury and ExternalCauses exist, and under any other classification the map is
        /// empty. Indexing a missing name throws KeyNotFoundException, which is why the ICD-11-only
        /// steps return or short-circuit before reading the rank or manner names.
        /// </summary>
        private static Dictionary<string, int> InitSetDictionaryMapping(EngineSupport engineSupport) {
            Dictionary<string, int> setsNameMapping = new();
            if (engineSupport.Classification.GetClassification == Classification.ICD10) {
                setsNameMapping["Injury"] = 19;
                setsNameMapping["ExternalCauses"] = 20;
            }
            else if (engineSupport.Classification.GetClassification == Classification.ICD11) {
                setsNameMapping["Injury"] = 555;
                setsNameMapping["ExternalCauses"] = 556;

                // Tried in this order by FilterMainInjuries, ahead of the broad Injury set.
                setsNameMapping["InjuryRank1"] = 1067;
                setsNameMapping["InjuryRank2"] = 1069;
                setsNameMapping["InjuryRank3"] = 1070;
                setsNameMapping["InjuryRank4"] = 1071;
                setsNameMapping["InjuryRank5"] = 2361;
                setsNameMapping["InjuryRank6"] = 2362;

                // Read by CheckExternalWithMannerOfDeath. A plain manner name gives the set the
                // underlying cause is expected to be in, and a name ending in Implausible gives a
                // set whose members raise the warning.
                setsNameMapping["Accident"] = 2651;
                setsNameMapping["Assault"] = 593;
                setsNameMapping["Disease"] = 2653;
                setsNameMapping["IntentionalSelfHarm"] = 2654;
                setsNameMapping["LegalIntervention"] = 2655;
                setsNameMapping["PendingInvestigation"] = 2372;
                setsNameMapping["War"] = 2656;
                setsNameMapping["AccidentImplausible"] = 2371;
                setsNameMapping["AssaultImplausible"] = 2650;
                setsNameMapping["CouldNotBeDeterminedImplausible"] = 2374;
                setsNameMapping["DiseaseImplausible"] = 2365;
                setsNameMapping["IntentionalSelfHarmImplausible"] = 2366;
                setsNameMapping["LegalInterventionImplausible"] = 2370;
                setsNameMapping["PendingInvestigationImplausible"] = 2657;
                setsNameMapping["UnknownImplausible"] = 2373;
                setsNameMapping["WarImplausible"] = 2367;
            }
            return setsNameMapping;
        }

        /// <summary>
        ///     M1: If multiple external causes of death are entered in Part I and pre-selection is not possible based on the criteria above, the first of the multiple may be substituted with any other of the entered external causes and may be stated as “not to be used for Injury reporting”.
        /// </summary>
        
        public static void SelectExternalCause(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action) {
            // Runs only when the current underlying cause is in the Injury set. It then gathers
            // every external cause on the certificate, warns when there is more than one, makes
            // one of them the underlying cause and writes the M1 report.
            Dictionary<string, int> setsNameMapping = InitSetDictionaryMapping(engineSupport);
            List<MessageStructure> messages = new();

            if (ReasonerUtil.IsUcInSet(certificate, engineSupport, setsNameMapping["Injury"])) {
                List<Field> allCausesInPart1 = new();
                Field allCausesInPart2 = new();
                // Receives the conditions GetAllEntities builds from postcoordination values
                // rather than finds on the certificate. Membership here later decides whether the
                // chosen cause must be written into the certificate.
                HashSet<Condition> subCondition = new HashSet<Condition>();

                //PART 1
                foreach (var line in certificate.Part1) {
                    // Lines without an external cause are skipped, so positions in
                    // allCausesInPart1 do not match line positions in Part1.
                    Field allExternalCause = GetAllEntities(engineSupport, line, setsNameMapping, subCondition, "ExternalCauses"); //only get externalcauses

                    if (allExternalCause.Conditions.Count > 0) {
                        allCausesInPart1.Add(allExternalCause);
                    }
                }

                // PART 2
                Field part2Field = GetAllEntities(engineSupport, certificate.Part2, setsNameMapping, subCondition, "ExternalCauses");
                // When Part 2 has no external cause, allCausesInPart2 stays a fresh empty Field.
                // The later count checks then see zero instead of needing a null test.
                if (part2Field.Conditions.Count > 0) {
                    allCausesInPart2 = part2Field;
                }

                // WARNING
                var all = Enumerable.Concat(allCausesInPart1, new List<Field>() { allCausesInPart2 });

                // Counts conditions across all collected fields, not fields. One cause on a Part 1
                // line plus one in Part 2 gives 2 and raises BER-DRS-36, and so do two causes on a
                // single line. The same text also goes into messages for the markdown report.
                if (all.SelectMany(f => f.Conditions).ToList().Count > 1) {
                    //AD W_EC_MULTIPLE=Multiple causes of death stated in medical certificate. Selection based on medical knowledge.
                    certificate.UCComputed.Warnings = Extension.AddNextLine(certificate.UCComputed.Warnings, engineSupport.GetText("RE_W_EC_MultipleExternalCausesStated"));
                    certificate.UCComputed.RuleId = Extension.AddNextLine(certificate.UCComputed.RuleId, "BER-DRS-36");

                    messages.Add(new(1, engineSupport.GetText("RE_W_EC_MultipleExternalCausesStated"), "BER-DRS-36"));
                }

                if (allCausesInPart1.Count > 0 || allCausesInPart2.Conditions.Count > 0) {
                    Condition? selected = null;
                    // Example with Part 1 lines holding [E1] and then [E2, E3], and Part 2 holding
                    // [E4]. First gives E1, Last gives E4, and Priority or any other order gives
                    // E2, the first cause on the lowest Part 1 line that has one. First and
                    // Priority fall back to Part 2 only when Part 1 has no cause, while Last
                    // prefers Part 2.
                    switch (action.Select) {
                        case SelectOrder.First:
                            selected = allCausesInPart1.Count > 0 ? allCausesInPart1.First().Conditions.First() : allCausesInPart2.Conditions.First();
                            break;
                        case SelectOrder.Last:
                            selected = allCausesInPart2.Conditions.Count > 0? allCausesInPart2.Conditions.Last() : allCausesInPart1.Last().Conditions.Last() ;
                            break;
                        case SelectOrder.Priority:
                            selected = allCausesInPart1.Count > 0 ? allCausesInPart1.Last().Conditions.First() : allCausesInPart2.Conditions.First();
                            break;
                        default:
                            selected = allCausesInPart1.Count > 0 ? allCausesInPart1.Last().Conditions.First() : allCausesInPart2.Conditions.First();
                            break;
                    }
                    // A built condition is not yet on the certificate. It therefore takes the
                    // place of the current underlying cause in the first field holding it, or is
                    // appended to Part 2 when there is no underlying cause. A cause found on the
                    // certificate leaves the fields unchanged.
                    if (subCondition.Contains(selected)) {
                        if (certificate.UCComputed.UC != null) {
                            foreach (var field in Enumerable.Concat(certificate.Part1, new List<Field>() { certificate.Part2 })) {
                                int index = field.Conditions.IndexOf(certificate.UCComputed.UC);
                                if (index != -1) {
                                    field.Conditions[index] = selected;
                                    break;
                                }
                            }
                        }
                        else {
                            certificate.Part2.Conditions.Add(selected);
                        }
                    }

                    // Built before SetUCOD so that the old underlying cause's code is recorded as
                    // the replaced code. The position is that of the field now holding the
                    // selected cause.
                    CodeModification codeModification = new CodeModification(selected, certificate.UCComputed.UC.PostcoordinationCode.GetTheCodeString(false), selected.PostcoordinationCode.GetTheCodeString(false), OperationType.Substitution, certificate.GetFieldPosition(certificate.GetFieldFromCondition(selected)));

                    // Kept so the report can name the replaced cause after the underlying cause
                    // changes.
                    Condition swappedCondition = certificate.UCComputed.UC;
                    certificate.UCComputed.SetUCOD(selected);
                    // The reasoner keeps an underlying cause per step. Only the first evaluated
                    // ruleset's step is updated, and nothing is recorded when no ruleset has been
                    // evaluated.
                    if (reasonerSupport.EvalRuleset.Count > 0) {
                        reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[0].Step] = selected.Concept;
                    }
                    //AD: R_MS_M1_NotToBeUsedInjury=M1{0} not to be used for Injury reporting
                    string report = engineSupport.GetText("RE_R_MS_M1_NotToBeUsedInjury");

                    // The template is formatted only when it contains both {0} and {1}. Otherwise
                    // it is appended verbatim, without the two codes.
                    if (engineSupport.GetText("RE_R_MS_M1_NotToBeUsedInjury").Contains("{0}") && engineSupport.GetText("RE_R_MS_M1_NotToBeUsedInjury").Contains("{1}")) {
                        report = string.Format(engineSupport.GetText("RE_R_MS_M1_NotToBeUsedInjury"), selected.GetCode(), swappedCondition.GetCode());
                    }

                    certificate.UCComputed.ReportShort = Extension.AddNextLine(certificate.UCComputed.ReportShort, report);
                    certificate.UCComputed.ReportFull = Extension.AddNextLine(certificate.UCComputed.ReportFull, report);

                    // Serialization failures are swallowed. The short and full reports already
                    // hold the text, so only the markdown line is lost.
                    try {
                        var markdownReport = new MarkdownReport("M1", true, codeModification.Code, codeModification.SubCode, null, new List<MultipleCodeModification>() { new(codeModification, null) }, null, 1, report, "", null, messages, "");
                        certificate.UCComputed.ReportMarkdown = Extension.AddNextLine(certificate.UCComputed.ReportMarkdown, markdownReport.Serialize());
                    }
                    catch (Exception) { }
                }

                //no warning for missing external cause because AO should not be allowed to intervene for the external causes of the UC if it's injury
            }
        }

        /// <summary>
        /// ICD-11 only. Rewrites in place every injury condition whose postcoordination carries an
        /// external cause, so that the external cause becomes the stem and the rest of the original
        /// code follows. All rewrites are then reported together.
        /// </summary>
        public static void SwapInjuryWithExternalCause(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action) {
            if (engineSupport.Classification.GetClassification != Classification.ICD11) return;
            List<MultipleCodeModification> codeModifications = new();
            Dictionary<string, int> setsNameMapping = InitSetDictionaryMapping(engineSupport);

            foreach (var field in Enumerable.Concat(certificate.Part1, new List<Field>() { certificate.Part2 })) {
                foreach (var condition in field.Conditions) {
                    // The full code before the rewrite. It is used both to build the new code and
                    // as the old code in the modification record.
                    string original = condition.GetFullCode();
                    if (ReasonerUtil.IsInSet(condition, engineSupport, setsNameMapping["Injury"])) {
                        Condition? externalCause = ReasonerUtil.GetPostcoordinationInSet(condition, engineSupport, setsNameMapping["ExternalCauses"]);
                        if (externalCause != null) {
                            // Example: an original "I/E/P" with external cause "E" becomes "E" +
                            // "/" + "I/P", which gives "E/I/P".
                            string newPost = externalCause.GetFullCode() + "/" + original.Replace("/" + externalCause.GetFullCode(), "");
                            // When the new code cannot be built, the condition is left as it was
                            // and no modification is recorded.
                            PostcoordinationCodeSetResult setResult = PostcoordinationCodeSet.CreateFromCode(externalCause.PostcoordinationCode.TheLinearization, newPost, true);
                            if (!setResult.Error) {
                                Condition newCondition = new Condition(setResult.PCCS);
                                CodeModification codeModification = new CodeModification(newCondition, original, newCondition.PostcoordinationCode.GetTheCodeString(false), OperationType.Substitution, certificate.GetFieldPosition(field));
                                codeModifications.Add(new MultipleCodeModification(codeModification, null));
                                // The existing condition object is updated rather than replaced,
                                // so every list that holds it sees the new concept and code.
                                condition.Concept = newCondition.Concept;
                                condition.PostcoordinationCode = newCondition.PostcoordinationCode;
                            }
                        }
                    }
                }
            }

            // Nothing is reported when no condition was rewritten.
            if (codeModifications.IsEmpty()) return;

            string report = engineSupport.GetText("RE_R_MS_PRE_SwapInjuryEC");

            // Both lists follow certificate order, Part 1 lines first and Part 2 last, joined with
            // commas. A template lacking either placeholder is appended unformatted.
            if (engineSupport.GetText("RE_R_MS_PRE_SwapInjuryEC").Contains("{0}") && engineSupport.GetText("RE_R_MS_PRE_SwapInjuryEC").Contains("{1}")) {
                report = string.Format(engineSupport.GetText("RE_R_MS_PRE_SwapInjuryEC"), string.Join(", ", codeModifications.Select(k => k.Target.SubCode.StemFromString())), string.Join(", ", codeModifications.Select(k => k.Target.Code.StemFromString())));
            }

            certificate.UCComputed.ReportShort = Extension.AddNextLine(certificate.UCComputed.ReportShort, report);
            certificate.UCComputed.ReportFull = Extension.AddNextLine(certificate.UCComputed.ReportFull, report);

            try {
                // One markdown entry under the IC label lists every rewrite. Serialization
                // failures are swallowed, as in the M1 report.
                var markdownReport = new MarkdownReport("IC", true, "", "", null, codeModifications, null, 0, report, "", null, null, "");
                certificate.UCComputed.ReportMarkdown = Extension.AddNextLine(certificate.UCComputed.ReportMarkdown, markdownReport.Serialize());
            }
            catch (Exception) { }
        }

        /// <summary>
        ///     BER-DRS-RE-34:
        ///     If the UC is a disease and the mode of death is stated as “accident” then some warning as to consistency check.
        ///     R_EC_CheckExternalWithMannerOfDeath[ManAcc->TUCDis->AD(W_EC_CONSISTENCY), BER-DRS-37]
        /// </summary>
        /// <param name="certificate"></param>
        /// <param name="action"></param>
        public static void CheckExternalWithMannerOfDeath(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action) {
            // ICD-11 only. A certificate with no manner-of-death record, or with a record whose
            // value is null, gets no check.
            if (engineSupport.Classification.GetClassification != Classification.ICD11) return;

            Dictionary<string, int> setsNameMapping = InitSetDictionaryMapping(engineSupport);
            string manner;
            if (certificate.MannerOfDeath is null || certificate.MannerOfDeath.MannerOfDeath is null) return;
            else {
                // Each manner value picks the text from GetText that appears in the warning as the
                // manner, and the set to check. Value 8 and any value with no case add nothing.
                switch (certificate.MannerOfDeath.MannerOfDeath) {
                    // Disease and the pending case pass no injury set. For these, any underlying
                    // cause outside the expected set raises the warning. For the undetermined and
                    // unknown cases, an underlying cause inside the implausible set raises it.
                    case 0: //mod disease
                        manner = engineSupport.GetText("DC_MOD_Disease");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["Disease"], manner);
                        break;
                    case 1: //mod accident
                        manner = engineSupport.GetText("DC_MOD_Accident");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["Accident"], manner, setsNameMapping["Injury"]);
                        break;
                    case 2: //mod self-inflicted
                        manner = engineSupport.GetText("DC_MOD_IntentionalSelfHarm");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["IntentionalSelfHarm"], manner, setsNameMapping["Injury"]);
                        break;
                    case 3: //mod assault
                        manner = engineSupport.GetText("DC_MOD_Assault");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["Assault"], manner, setsNameMapping["Injury"]);
                        break;
                    case 4: //mod legal intervention
                        manner = engineSupport.GetText("DC_MOD_LegalIntervention");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["LegalIntervention"], manner, setsNameMapping["Injury"]);
                        break;
                    case 5: //mod war
                        manner = engineSupport.GetText("DC_MOD_War");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["War"], manner, setsNameMapping["Injury"]);
                        break;
                    case 6: //mod could not be determined
                        manner = engineSupport.GetText("DC_MOD_CouldNotBeDetermined");
                        WarnIfUcInImplausibleSet(engineSupport, certificate, setsNameMapping["CouldNotBeDeterminedImplausible"], manner);
                        break;
                    case 7: //mod pending investigation
                        manner = engineSupport.GetText("DC_MOD_PendingInvestigation");
                        SelectExternalCauseFromMannerOfDeath(engineSupport, reasonerSupport, certificate, action, setsNameMapping["PendingInvestigation"], manner);
                        break;
                    case 9: //mod unknown
                        manner = engineSupport.GetText("DC_General_Unknown");
                        WarnIfUcInImplausibleSet(engineSupport, certificate, setsNameMapping["UnknownImplausible"], manner);
                        break;
                    case 8: //mod natural --> skip warning check
                        break;
                }
            }
        }

        /// <summary>
        /// Applies stored substitute codes as postcoordination to the conditions chosen through the
        /// action's match label. fields maps each certificate field to its conditions and the
        /// labels each one matched. Every Part 1 field and Part 2 must be a key, because the
        /// indexer throws for a missing one.
        /// </summary>
        public static void CodeInjuryWithExternalCause(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action, Dictionary<Field, Dictionary<Condition, HashSet<string>>> fields) {
            // Keeps only fields with at least one condition carrying the label, in Part 1 order
            // and then Part 2.
            List<Field> allFields = Enumerable.Concat(certificate.Part1, new List<Field>() { certificate.Part2 }).Where(p => fields[p].Any(c => c.Value.Contains(action.MatchLabel))).ToList();
            // The priority pick and the ordered match list are computed before the empty check, so
            // they run even when nothing matched.
            Condition selectedPriority = PerformActions.SelectConditionWithPriority(certificate.Part1, certificate.Part2, action.MatchLabel, fields);

            List<Condition> condMatch = PerformActions.GetConditionsFromMatch(certificate.Part1, certificate.Part2, action.MatchLabel, fields);

            if (allFields.Count == 0) return;

            List<(Field field, int index)> filterFields = new();
            // First and Last take the first and last matched condition, while Priority and any
            // other order take the priority pick. Each pick becomes a (field, index) pair. All
            // takes every condition of every labelled field, including conditions in those fields
            // that did not carry the label.
            switch (action.Select) {
                case SelectOrder.First: {
                        Field field = allFields.FirstOrDefault(f => f.Conditions.Contains(condMatch[0]));
                        int index = field.Conditions.IndexOf(condMatch[0]);
                        filterFields.Add((field, index));
                    }
                    break;
                case SelectOrder.Last: {
                        Field field = allFields.FirstOrDefault(f => f.Conditions.Contains(condMatch[condMatch.Count - 1]));
                        int index = field.Conditions.IndexOf(condMatch[condMatch.Count - 1]);
                        filterFields.Add((field, index));
                    }
                    break;
                case SelectOrder.Priority: {
                        Field field = allFields.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                        int index = field.Conditions.IndexOf(selectedPriority);
                        filterFields.Add((field, index));
                    }
                    break;
                case SelectOrder.All: {
                        foreach (var f in allFields) {
                            foreach (Condition condition in f.Conditions) {
                                // The field found is the first labelled field that holds this
                                // condition. That is the current field unless the same condition
                                // object also appears in an earlier one.
                                Field field = allFields.FirstOrDefault(f => f.Conditions.Contains(condition));
                                int index = field.Conditions.IndexOf(condition);
                                filterFields.Add((field, index));
                            }
                        }
                    }
                    break;
                default: {
                        Field field = allFields.FirstOrDefault(f => f.Conditions.Contains(selectedPriority));
                        int index = field.Conditions.IndexOf(selectedPriority);
                        filterFields.Add((field, index));
                    }
                    break;
            }

            // Stops a condition from being postcoordinated twice when it is picked more than once
            // or when several substitute entries target it.
            HashSet<Condition> replacedConditions = new HashSet<Condition>();

            foreach (var fields2 in filterFields) {
                if (!replacedConditions.Contains(fields2.field.Conditions[fields2.index])) {
                    // Targets are matched with ==, so only an entry pointing at this condition
                    // applies. The first such entry with a non-null sub code is applied, and later
                    // entries for the same target are skipped.
                    foreach (SubstituteCode s in certificate.UCComputed.SubCodes) {
                        if (!replacedConditions.Contains(s.Target) && s.Target == fields2.field.Conditions[fields2.index] && s is not null && s.SubCode is not null) {
                            replacedConditions.Add(s.Target);
                            PostcoordinationSet.TryPostcoordinate(s.Target, s.SubCode, new List<string>());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the consistency warning BER-DRS-37 unless the underlying cause is in the manner's
        /// own set, or a second set was passed and the cause is in that set. Example for an
        /// accident: a cause in the Accident set passes. A cause outside Accident but inside Injury
        /// also passes, because Injury is the second set. A cause in neither set warns.
        /// </summary>
        private static void SelectExternalCauseFromMannerOfDeath(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action, int set, string manner, int? setWarning = null) {
            if (ReasonerUtil.IsUcInSet(certificate, engineSupport, set)) return;
            else if (setWarning is null || !ReasonerUtil.IsUcInSet(certificate, engineSupport, setWarning.Value)) {
                //AD: W_EC_CONSISTENCY={0} (underlying cause of death) is not clinically consistent with the manner of death ({1}).
                certificate.UCComputed.Warnings = Extension.AddNextLine(certificate.UCComputed.Warnings, string.Format(engineSupport.GetText("RE_W_EC_ConsistencyBetweenMannerAndTUC"), certificate.UCComputed.UC.GetCode(), manner));
                certificate.UCComputed.RuleId = Extension.AddNextLine(certificate.UCComputed.RuleId, "BER-DRS-37");
            }
        }

        private static void WarnIfUcInImplausibleSet(EngineSupport engineSupport, DeathCertificateDoris certificate, int implausibleSet, string manner) {
            // Being in the implausible set raises the warning; anything else passes.
            if (!ReasonerUtil.IsUcInSet(certificate, engineSupport, implausibleSet)) return;
            // Uses the same warning text and rule id as the manner-set check, so both kinds of
            // mismatch read alike in the output.
            certificate.UCComputed.Warnings = Extension.AddNextLine(certificate.UCComputed.Warnings, string.Format(engineSupport.GetText("RE_W_EC_ConsistencyBetweenMannerAndTUC"), certificate.UCComputed.UC.GetCode(), manner));
            certificate.UCComputed.RuleId = Extension.AddNextLine(certificate.UCComputed.RuleId, "BER-DRS-37");
        }

        /// <summary>
        ///     BER-DRS-RE-36: if EC in part 1 or 2, TUC is injury, then select one of EC to be UC, m1?
        ///     R_EC_PostCoordinateMainInjury(ECInPa1OrPart2 & TUCInjury -> AD(W_EC_MULTIPLE), BER-DRS-36; PostCoordInjuryWithEC).
        /// </summary>
        public static void PostCoordinateMainInjury(EngineSupport engineSupport, ReasonerSupport reasonerSupport, DeathCertificateDoris certificate, MainSteps.Action action) {
            // ICD-11 only, and only when the underlying cause is itself in the external-causes
            // set. The step picks one injury from the certificate, merges it into the underlying
            // cause's code as the main injury, and replaces the underlying cause with the result.
            // When no injury is found it warns instead.
            Dictionary<string, int> setsNameMapping = InitSetDictionaryMapping(engineSupport);
            if (engineSupport.Classification.GetClassification == Classification.ICD11 && ReasonerUtil.IsUcInSet(certificate, engineSupport, setsNameMapping["ExternalCauses"])) {
                List<Field> allInjuriesInPart1 = new();
                Field allInjuriesInPart2 = new();

                // Part 1 is read only up to and including the line that holds the underlying
                // cause, and later lines are passed over. Part 2 is read only when the cause is
                // not on any Part 1 line.
                bool ucLineReached = false;
                foreach (var line in certificate.Part1) {
                    if (!ucLineReached) {
                        //PART 1
                        Field allInjury = GetAllEntities(engineSupport, line, setsNameMapping, new HashSet<Condition>(), "Injury", false); //only get injuries

                        if (allInjury.Conditions.Count > 0) {
                            allInjuriesInPart1.Add(allInjury);
                        }

                        if (line.Conditions.Contains(certificate.UCComputed.UC)) {
                            ucLineReached = true;
                        }
                    }
                }

                if (!ucLineReached) {
                    // PART 2
                    Field part2Field = GetAllEntities(engineSupport, certificate.Part2, setsNameMapping, new HashSet<Condition>(), "Injury", false);
                    if (part2Field.Conditions.Count > 0) {
                        allInjuriesInPart2 = part2Field;
                    }
                }

                // WARNING
                var all = Enumerable.Concat(allInjuriesInPart1, new List<Field>() { allInjuriesInPart2 });

                // Counted before FilterMainInjuries narrows the lists, so any two injuries raise
                // BER-DRS-38 even when only one of them is of the narrowest rank.
                if (all.SelectMany(f => f.Conditions).ToList().Count > 1) {
                    //AD W_EC_MULTIPLE=Multiple causes of death stated in medical certificate. Selection based on medical knowledge.
                    certificate.UCComputed.Warnings = Extension.AddNextLine(certificate.UCComputed.Warnings, engineSupport.GetText("RE_W_EC_MultipleInjuriesStated"));
                    certificate.UCComputed.RuleId = Extension.AddNextLine(certificate.UCComputed.RuleId, "BER-DRS-38");
                }


                if (allInjuriesInPart1.Count > 0 || allInjuriesInPart2.Conditions.Count > 0) {
                    // Every collected injury is in the Injury set, so the filter stops at some set
                    // and keeps at least one condition. Example: if only a Part 2 injury is in the
                    // narrowest rank present, every Part 1 field is emptied and removed, and the
                    // selection below falls to Part 2.
                    FilterMainInjuries(engineSupport, setsNameMapping, allInjuriesInPart1, allInjuriesInPart2);

                    Condition? selected = null;
                    // Uses the same order rules as SelectExternalCause, applied to the filtered
                    // injuries.
                    switch (action.Select) {
                        case SelectOrder.First:
                            selected = allInjuriesInPart1.Count > 0 ? allInjuriesInPart1.First().Conditions.First() : allInjuriesInPart2.Conditions.First();
                            break;
                        case SelectOrder.Last:
                            selected = allInjuriesInPart2.Conditions.Count>0?allInjuriesInPart2.Conditions.Last():allInjuriesInPart1.Last().Conditions.Last();
                            break;
                        case SelectOrder.Priority:
                            selected = allInjuriesInPart1.Count > 0 ? allInjuriesInPart1.Last().Conditions.First() : allInjuriesInPart2.Conditions.First();
                            break;
                        default:
                            selected = allInjuriesInPart1.Count > 0 ? allInjuriesInPart1.Last().Conditions.First() : allInjuriesInPart2.Conditions.First();
                            break;
                    }

                    // Finds the injuries carried inside the underlying cause's own code by
                    // wrapping the cause in a one-condition field.
                    Field ucInjuries = GetAllEntities(engineSupport, new Field(new List<Condition>() { certificate.UCComputed.UC }), setsNameMapping, new HashSet<Condition>(), "Injury", false);

                    string TUC = certificate.UCComputed.UC.PostcoordinationCode.GetTheCodeString(false);

                    // Each such injury is removed as "/code" from the cause's code string, so the
                    // old injury is dropped before the selected one is added.
                    ucInjuries.Conditions.ForEach(c => {
                        TUC = TUC.Replace("/" + c.PostcoordinationCode.GetTheCodeString(false), "");
                    });
                    string newCode;
                    try {
                        // Builds the insertion from the selected injury's stem followed by those
                        // of its extension codes that the cause code does not already carry,
                        // joined with "&". Example: with a remaining cause code "S/P" and list [I,
                        // Q], the insertion "/I&Q" goes in at the first '/', giving "S/I&Q/P". A
                        // cause code "S" with no '/' gives "S/I&Q".
                        var postOfExternal = DorisRuleEngine.Utils.Utils.GetAllXCodesFromCondition(TUC).Select(s => s.Trim()).ToList();
                        var postOfInjury = DorisRuleEngine.Utils.Utils.GetAllXCodesFromCondition(selected.PostcoordinationCode.GetTheCodeString(false)).Select(s => s.Trim()).ToList();
                        postOfInjury.RemoveAll(code => postOfExternal.Contains(code));
                        // If the stem is not an ILinearizationConcept, the cast throws and the
                        // catch below takes over.
                        postOfInjury.Insert(0, ((ILinearizationConcept)selected.PostcoordinationCode.Stem).TheCode);
                        string insertedEC = postOfInjury.Any() ? "/" + string.Join("&", postOfInjury) : string.Empty;
                        int index = TUC.IndexOf('/');
                        if (index >= 0) {
                            newCode = TUC.Insert(index, insertedEC);
                        }
                        else {
                            newCode = TUC + insertedEC;
                        }
                    }
                    catch (Exception) {
                        // Fallback that appends the selected injury's full code after the cause
                        // code.
                        newCode = TUC + "/" + selected.PostcoordinationCode.GetTheCodeString(false);
                    }

                    Condition newCondition;
                    try {
                        // If the merged code cannot be turned into a condition, the cause code
                        // stripped of its old injuries is used instead, so the selected injury is
                        // not added.
                        newCondition = engineSupport.Classification.GetCondition(engineSupport, newCode, new List<string>());
                    }
                    catch (Exception) {
                        newCondition = engineSupport.Classification.GetCondition(engineSupport, TUC, new List<string>());
                    }

                    // The new condition takes the place of the underlying cause in the first field
                    // that holds it, or is appended to Part 2 when there is no underlying cause.
                    if (certificate.UCComputed.UC != null) {
                        foreach (var field in Enumerable.Concat(certificate.Part1, new List<Field>() { certificate.Part2 })) {
                            int index = field.Conditions.IndexOf(certificate.UCComputed.UC);
                            if (index != -1) {
                                field.Conditions[index] = newCondition;
                                break;
                            }
                        }
                    } else {
                        certificate.Part2.Conditions.Add(newCondition);
                    }

                    certificate.UCComputed.SetUCOD(newCondition);

                    // Same reasoner step update as in SelectExternalCause.
                    if (reasonerSupport.EvalRuleset.Count > 0) {
                        reasonerSupport.StepTUC[reasonerSupport.EvalRuleset[0].Step] = newCondition.Concept;
                    }

                    //AD: R_EC_PRE_SWAPINJURYEC=Postcoordinate{0} as main injury with {1} as external cause of death.
                    string report = string.Format(engineSupport.GetText("RE_W_EC_PostCoordinateInjury"), selected.GetCode(), certificate.UCComputed.UC.GetCode());
                    certificate.UCComputed.ReportShort = Extension.AddNextLine(certificate.UCComputed.ReportShort, report);
                    certificate.UCComputed.ReportFull = Extension.AddNextLine(certificate.UCComputed.ReportFull, report);
                }
                else {
                    // With no injury at all, the warning names the cause's code as given by
                    // GetTheCodeString(true) and records BER-DRS-39.
                    certificate.UCComputed.Warnings = Extension.AddNextLine(certificate.UCComputed.Warnings, string.Format(engineSupport.GetText("RE_W_EC_NoInjuryStatedToPostcoordinate"), certificate.UCComputed.UC.PostcoordinationCode.GetTheCodeString(true)));
                    certificate.UCComputed.RuleId = Extension.AddNextLine(certificate.UCComputed.RuleId, "BER-DRS-39");
                }
            }
        }

        /// <summary>
        /// Returns a new Field holding the conditions of f that fall in the named set, or that can
        /// be made to fall in it from their postcoordination. With addPostCoordination true, a
        /// direct hit is kept as the same object. With false under ICD-11, a hit that contains '/'
        /// is replaced by a condition for its stem alone. Under ICD-10 only direct hits count.
        /// Every built condition is also added to subCondition, and one input condition can yield
        /// several entries.
        /// </summary>
        private static Field GetAllEntities(EngineSupport engineSupport, Field f, Dictionary<string, int> setsNameMapping, HashSet<Condition> subCondition, string match, bool addPostCoordination = true) {
            Field newf = new();
            foreach (var condition in f.Conditions) {
                if (Set.GetSetById(engineSupport.SetsId, setsNameMapping[match]).OptimizedContains(condition)) {
                    if (engineSupport.Classification.GetClassification == Classification.ICD11) {
                        if (addPostCoordination) {
                            newf.Conditions.Add(condition);
                        }
                        else {
                            // The stem is the part before the first '/'. If the stem alone is
                            // outside the set, the hit is dropped rather than kept with its
                            // postcoordination. Example: "I/Q" in the Injury set gives a new "I"
                            // condition when "I" alone is in that set.
                            int index = condition.PostcoordinationCode.GetTheCodeString(false).IndexOf('/');
                            if (index != -1) {
                                string code = condition.PostcoordinationCode.GetTheCodeString(false).Substring(0, index);
                                Condition newCondition = engineSupport.Classification.GetCondition(engineSupport, code, new List<string>());
                                if (Set.GetSetById(engineSupport.SetsId, setsNameMapping[match]).OptimizedContains(newCondition)) {
                                    //Copy if not the same
                                    newCondition.Dur = condition.Dur;
                                    newCondition.Interval = condition.Interval;
                                    newCondition.IsPotentialUCOD = condition.IsPotentialUCOD;
                                    newCondition.Text = condition.Text;
                                    newf.Conditions.Add(newCondition);
                                    subCondition.Add(newCondition);
                                }
                            }
                            else {
                                newf.Conditions.Add(condition);
                            }
                        }
                    }
                    else {
                        newf.Conditions.Add(condition);
                    }
                }
                else {
                    // Also check PC code matches injury of external causes
                    if (engineSupport.Classification.GetClassification == Classification.ICD11) {
                        // A condition outside the set is checked through each of its
                        // postcoordination values, skipping values in the X and V chapters.
                        foreach (var postlist in condition.PostcoordinationCode.AxisToValueIds.Values) {
                            foreach (var code in postlist) {
                                if (!code.Stem.IsInXChapter() && !code.Stem.IsInVChapter()) {
                                    string pcCode;
                                    if (addPostCoordination) {
                                        // With postcoordination, the value becomes the stem and
                                        // the rest of the code follows. For example, "I/E" checked
                                        // for external causes through the value "E" gives "E/I".
                                        // Without postcoordination, the value is used alone.
                                        pcCode = code.GetTheCodeString(false) + "/" + condition.PostcoordinationCode.GetTheCodeString(false).Replace("/" + code.GetTheCodeString(false), "");
                                    }
                                    else {
                                        pcCode = code.GetTheCodeString(false);
                                    }
                                    // Codes that the classification cannot turn into a condition
                                    // are skipped silently.
                                    try {
                                        Condition newCondition = engineSupport.Classification.GetCondition(engineSupport, pcCode, new List<string>());
                                        if (Set.GetSetById(engineSupport.SetsId, setsNameMapping[match]).OptimizedContains(newCondition)) {
                                            //Copy if not the same
                                            newCondition.Dur = condition.Dur;
                                            newCondition.Interval = condition.Interval;
                                            newCondition.IsPotentialUCOD = condition.IsPotentialUCOD;
                                            newCondition.Text = condition.Text;
                                            newf.Conditions.Add(newCondition);
                                            subCondition.Add(newCondition);
                                        }
                                    }
                                    catch (Exception) {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return newf;
        }

        /// <summary>
        /// Narrows both lists in place to the narrowest rank set present. Part 1 fields left empty
        /// are removed from the list, while Part 2 may end up empty. The new lists are assigned to
        /// the Field objects passed in, which are copies built by GetAllEntities, so the
        /// certificate's own fields are untouched. Example: with one injury in rank 3 and one only
        /// in rank 5, ranks 1 and 2 match nothing, rank 3 matches, and only the rank-3 injury
        /// remains.
        /// </summary>
        private static void FilterMainInjuries(EngineSupport engineSupport, Dictionary<string, int> setsNameMapping, List<Field> part1, Field part2) {
            // These are checked in order from the narrowest rank to the broad Injury set. The
            // first set that matches any collected condition decides the filter, then the method
            // returns.
            List<string> subsettedlist = new List<string>() { "InjuryRank1", "InjuryRank2", "InjuryRank3", "InjuryRank4", "InjuryRank5", "InjuryRank6", "Injury" };
            foreach (var setname in subsettedlist) {
                if (Enumerable.Concat(part1, new List<Field>() { part2 }).Any(f => f.Conditions.Any(c => Set.GetSetById(engineSupport.SetsId, setsNameMapping[setname]).OptimizedContains(c)))) {
                    foreach (var f in part1) {
                        f.Conditions = f.Conditions.Where(c => Set.GetSetById(engineSupport.SetsId, setsNameMapping[setname]).OptimizedContains(c)).ToList();
                    }
                    part1.RemoveAll(f => f.Conditions.Count == 0);

                    part2.Conditions = part2.Conditions.Where(c => Set.GetSetById(engineSupport.SetsId, setsNameMapping[setname]).OptimizedContains(c)).ToList();

                    return;
                }
            }
        }
    }
}
