using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Engine;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using Expressions;
using Expressions.DurationNS;
using SelvaTra.Rules;
using Newtonsoft.Json;
using OCT.Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DorisRuleEngine.Rules
{
    /// <summary>
    /// A Rule is a check against a set, or two sets (couple), of values with the aims of invalidating a Doris value pair, removing a condition, do an action triggering a plan, or forcing an intervention.
    /// </summary>
    public class Rule
    {
        /// <summary>
        /// Rule id.
        /// </summary>
        [JsonProperty("ruleId", NullValueHandling = NullValueHandling.Ignore)]
        public int RuleId { get; set; }

        /// <summary>
        /// Rule name.
        /// </summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string? Name { get; set; }

        /// <summary>
        /// The guide to medical certification reference for the rule.
        /// </summary>
        [JsonProperty("RefGuideReference", NullValueHandling = NullValueHandling.Ignore)]
        public string? RefGuideReference { get; set; }

        /// <summary>
        /// Contains the id property used to check against the condition in left (or as single value in unary operations).
        /// </summary>
        [JsonProperty("left", NullValueHandling = NullValueHandling.Ignore)]
        public int? Left { get; set; }

        /// <summary>
        /// A Set instance to check against the condition in left (or as single value in unary operations).
        /// </summary>
        [JsonProperty("leftSet", NullValueHandling = NullValueHandling.Ignore)]
        public Set? LeftSet { get; set; }

        /// <summary>
        /// Contains the id property used to check against the condition in right. If this field is not null then LeftSet must be not null, and the engine understand the type of rule as a binary one.
        /// </summary>
        [JsonProperty("right", NullValueHandling = NullValueHandling.Ignore)]
        public int? Right { get; set; }

        /// <summary>
        /// A Set instance to check against the condition in right. If this field is not null then LeftSet must be not null, and the engine understand the type of rule as a binary one.
        /// </summary>
        [JsonProperty("rightSet", NullValueHandling = NullValueHandling.Ignore)]
        public Set? RightSet { get; set; }

        /// <summary>
        /// A concept id used to determine the consequence of the entire rule. It can be an invalidation or an intervention.
        /// </summary>
        [JsonProperty("codeTo", NullValueHandling = NullValueHandling.Ignore)]
        public string? CodeTo { get; set; }

        /// <summary>
        /// An optional description of the rule.
        /// </summary>
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string? Description { get; set; }

        /// <summary>
        /// An enum indicating the type of the rule:
        /// <br />
        /// <br /> Standard Rules
        /// <br />
        /// <br /> 1) PostModificationBin: rule for binary relation applied when the contained sets are filled (X -> Y);
        /// <br /> 2) PostModificationUn: rule for unary relation applied when the contained sets are filled  (X);
        /// <br /> 3) PostModificationDic: rule for undirected relation applied when the contained sets are filled  (X -- Y);
        /// <br />
        /// <br /> 4) LinearizationBin: rule for binary relation applied when the contained sets are filled (X -> Y);
        /// <br /> 5) LinearizationUn: rule for unary relation applied when the contained sets are filled  (X);
        /// <br /> 6) LinearizationDic: rule for undirected relation applied when the contained sets are filled  (X -- Y);
        /// <br />
        /// <br /> 7) BinAlways: a binary rule that will ever be applied after all rules of all level messages;
        /// <br /> 8) UnAlways: an unary rule that will ever be applied after all rules of all level messages;
        /// <br />
        /// <br /> 9) HUnrelatedRuleBin: rule for unrelated causes;
        /// <br /> 10) LMucWithIssueBin: rule for linearization of unrelated causes;
        /// <br />
        /// <br /> UC Rules
        /// <br />
        /// <br /> 11) UCApplyVsIssuePart1Bin: rule to trigger an urban pattern;
        /// <br /> 12) UCApplyVsIssuePart1BinHSelection: rule to trigger an urban pattern;
        /// <br />
        /// <br /> 13) ClassicalPattern_10thRev_V1_1Bin: rule to apply a Type A logic pattern (RS);
        /// <br /> 14) ClassicalPattern_10thRev_V1_2Bin: rule to apply a Type B logic pattern (RS);
        /// <br /> 15) ClassicalPattern_10thRev_V1_3bBin: rule to apply a Type A pregnancy related logic pattern (RS);
        /// <br /> 16) ClassicalPattern_10thRev_V1_3aBin: rule to apply a Type B pregnancy related logic pattern (RS);
        /// <br />
        /// <br /> BD Rules
        /// <br />
        /// <br /> 17) DominanceByDestructionBin: not used
        /// <br /> 18) DominanceByDestructionMultipleLevelIssuesBin: not used
        /// <br />
        /// <br /> MCOD Module Rules
        /// <br />
        /// <br /> 19) DorisMulti_InRelationWithInFallowAndNotM_ChildOf_Value21multiple_V5Bin: rule for MCOD IC gathering;
        /// <br /> 20) DorisMulti_InRelationWithInAndNotM_ChildOf_Value21multiple_V5Bin: rule for MCOD IC gathering;
        /// <br />
        /// <br /> 21) DorisMulti_OnlyForExplicitCancellationMulti_Value21: rule for MCOD explicit cancellation;
        /// <br /> 22) DorisMulti_OnlyForExplicitCancellationMulti_Part1Multi_Value21: rule for MCOD explicit cancellation;
        /// <br />
        /// <br /> 23) DorisMulti_Part1ExecMultipleBin_Value21: rule for Part 1 Repair;
        /// <br /> 24) DorisMulti_Part1ExecMultipleBin_Value21_1RecOld: rule for Part 1 Repair;
        /// <br /> 25) DorisMulti_Part1ExecMultipleBin_Value21_1RecOld_ContEvent: rule for Part 1 Repair;
        /// <br />
        /// <br /> OTR Module Rules
        /// <br />
        /// <br /> 26) ClassicalPatternOTR_10thRev_V1_1Bin
        /// <br /> 27) ClassicalPatternOTR_10thRev_V1_2Bin
        /// <br /> 28) ClassicalPatternOTR_10thRev_V1_3bBin
        /// <br /> 29) ClassicalPatternOTR_10thRev_V1_3aBin
        /// <br />
        /// <br /> Custom Module Rules
        /// <br /> 
        /// <br /> 30) Child_Of return the condition if the right condition is the child of left condition.
        /// </summary>
        [JsonProperty("RuleType")]
        public List<RuleTypeEnum> RuleType { get; set; }

        /// <summary>
        /// Tags associated to the rule.
        /// </summary>
        [JsonProperty("tags", NullValueHandling = NullValueHandling.Ignore)]
        public List<string>? Tags { get; set; }

        /// <summary>
        /// Contains the boundaries/duration in which the condition in Left appeared.
        /// </summary>
        [JsonProperty("DurationOfLeftValueSet", NullValueHandling = NullValueHandling.Ignore)]
        public RuleDuration? LeftDuration { get; set; }

        /// <summary>
        /// Contains the boundaries/duration in which the condition in Right appeared.
        /// </summary>
        [JsonProperty("DurationOfRightValueSet", NullValueHandling = NullValueHandling.Ignore)]
        public RuleDuration? RightDuration { get; set; }

        /// <summary>
        /// Contains an additional condition associated to OperatorLeft and the condition in Left.
        /// </summary>
        [JsonProperty("additionalConditionLeft", NullValueHandling = NullValueHandling.Ignore)]
        public AdditionalCondition? AdditionalConditionLeft { get; set; }

        /// <summary>
        /// Contains an additional condition associated to OperatorRight and the condition in Right.
        /// </summary>
        [JsonProperty("additionalConditionRight", NullValueHandling = NullValueHandling.Ignore)]
        public AdditionalCondition? AdditionalConditionRight { get; set; }

        /// <summary>
        /// If AdditionalConditionLeft is not null, contains the criterion to check if AdditionalConditionLeft is true. An example is in the unary rule "NotInCauseMention", fired for selecting the condition that is not a part I line (AdditionalConditionLeft is "InSameCertAndNotM", Left is null, and AdditionalConditionCheckLeft is "NotInPartI").
        /// </summary>
        [JsonProperty("additionalConditionCheckLeft", NullValueHandling = NullValueHandling.Ignore)]
        public CauseUnaryOperation? AdditionalConditionCheckLeft { get; set; }

        /// <summary>
        /// If AdditionalConditionRight is not null, contains the criterion to check if AdditionalConditionRight is true.
        /// </summary>
        [JsonProperty("additionalConditionCheckRight", NullValueHandling = NullValueHandling.Ignore)]
        public CauseUnaryOperation? AdditionalConditionCheckRight { get; set; }

        [JsonIgnore]
        public Condition? CodeToConcept { get; set; }

        [JsonProperty("additionalInstructionType", NullValueHandling = NullValueHandling.Ignore)]
        public RuleInstructionMessageType? AdditionalInstructionType { get; set; }

        [JsonProperty("additionalInstructionMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string? AdditionalInstructionMessage { get; set; }

        [JsonProperty("ruleExpression", NullValueHandling = NullValueHandling.Ignore)]
        public string? RuleExpression { get; set; }

        [JsonProperty("outputFormatting", NullValueHandling = NullValueHandling.Ignore)]
        public string? OutputFormatting { get; set; }

        /// <summary>
        /// Check if a condition value pair match with a rule in input (couple check).
        /// </summary>
        /// <returns>True if the rule has passed.</returns>
        public static bool RulePass(EngineSupport engineSupport, RuleTypeEnum ruleType, DeathCertificateDoris dc, Condition? first, Condition? second, out RuleCallBack? ruleCallBack)
        {
            if (engineSupport.Rules == null) throw new ArgumentNullException("Rules not inizialized!");
            if (!engineSupport.Rules.ContainsKey(ruleType))
            {
                ruleCallBack = null;
                return false;
            }
            // Rules are tried in list order and the first full match wins, so the order in the
            // JSON decides which CodeTo is returned when several rules match.
            foreach (Rule rule in engineSupport.Rules[ruleType])
            {
                if (rule == null) throw new ArgumentNullException("Binary rule cannot have a valueset null");
                // Both sets must be present; the inner null tests on LeftSet and RightSet are
                // therefore always false and only membership decides.
                if (rule.LeftSet != null && rule.RightSet != null &&
                    (rule.LeftSet == null || rule.LeftSet.OptimizedContains(first)) &&
                    (rule.RightSet == null || rule.RightSet.OptimizedContains(second)))
                {
                    // Each side's duration is checked against the other condition, and each
                    // additional condition receives the other condition as its related one, so
                    // swapping first and second changes the outcome.
                    if (rule.LeftSet.OptimizedContains(first) && RuleDurationPass(rule.LeftDuration, first, second) &&
                        AdditionalConditionRulePass(engineSupport, dc, first, second, rule.AdditionalConditionLeft) && 
                        rule.RightSet != null && rule.RightSet.OptimizedContains(second) && RuleDurationPass(rule.RightDuration, second, first) &&
                        AdditionalConditionRulePass(engineSupport, dc, second, first, rule.AdditionalConditionRight))
                    {
                        // The release year comes from the first condition's ontology date, so
                        // first must be non-null with a loaded concept whenever both sets contain
                        // it.
                        if (RuleExpressionPass(dc, rule.RuleExpression, first.Concept.TheOntology.Date.Year))
                        {
                            ruleCallBack = new RuleCallBack();
                            ruleCallBack.CodeTo = rule.CodeToConcept;
                            ruleCallBack.OutputFormatting = rule.OutputFormatting;
                            ruleCallBack.AdditionalInstructionType = rule.AdditionalInstructionType;
                            ruleCallBack.AdditionalInstructionMessage = rule.AdditionalInstructionMessage;
                            ruleCallBack.RuleId = rule.RuleId.ToString();
                            ruleCallBack.RefGuide = rule.RefGuideReference;
                            ruleCallBack.RuleExpression = rule.RuleExpression;
                            if (rule.AdditionalConditionCheckLeft != null && rule.AdditionalConditionCheckLeft != CauseUnaryOperation.None)
                            {
                                ruleCallBack.AdditionalConditionCheckLeft = rule.AdditionalConditionCheckLeft;
                                // When both check operations are set, the right branch runs last
                                // and CheckSet ends up as RightSet.
                                ruleCallBack.CheckSet = rule.LeftSet;
                            }
                            if (rule.AdditionalConditionCheckRight != null && rule.AdditionalConditionCheckRight != CauseUnaryOperation.None)
                            {
                                ruleCallBack.AdditionalConditionCheckRight = rule.AdditionalConditionCheckRight;
                                ruleCallBack.CheckSet = rule.RightSet;
                            }
                            return true;
                        }
                    }
                }
            }
            ruleCallBack = null;
            return false;
        }

        /// <summary>
        /// Check if a condition (selected as target or source) match with a rule in input (single check).
        /// </summary>
        /// <returns>True if the rule has passed.</returns>
        public static bool LeftRulePass(EngineSupport engineSupport, RuleTypeEnum ruleType, DeathCertificateDoris dc, Condition cond, out RuleCallBack? ruleCallBack)
        {
            if (engineSupport.Rules == null) throw new ArgumentNullException("Rules not inizialized!");
            if (!engineSupport.Rules.ContainsKey(ruleType))
            {
                ruleCallBack = null;
                return false;
            }
            foreach (Rule rule in engineSupport.Rules[ruleType])
            {
                if (rule == null || rule == null) throw new ArgumentNullException("Unary rule cannot have a valueset null");
                // Left must be set as an id; a rule whose LeftSet was given inline without an id
                // never matches here. LeftSet is dereferenced without a null check.
                if (rule.Left != null && rule.LeftSet.OptimizedContains(cond) && RuleDurationPass(rule.LeftDuration, cond, null))
                {
                    if (RuleExpressionPass(dc, rule.RuleExpression, cond.Concept.TheOntology.Date.Year) &&
                        AdditionalConditionRulePass(engineSupport, dc, cond, null, rule.AdditionalConditionLeft))
                    {
                        ruleCallBack = new RuleCallBack();
                        ruleCallBack.CodeTo = rule.CodeToConcept;
                        ruleCallBack.OutputFormatting = rule.OutputFormatting;
                        ruleCallBack.AdditionalInstructionType = rule.AdditionalInstructionType;
                        ruleCallBack.AdditionalInstructionMessage = rule.AdditionalInstructionMessage;
                        ruleCallBack.RuleId = rule.RuleId.ToString();
                        ruleCallBack.RefGuide = rule.RefGuideReference;
                        ruleCallBack.RuleExpression = rule.RuleExpression;
                        if (rule.AdditionalConditionCheckLeft != null && rule.AdditionalConditionCheckLeft != CauseUnaryOperation.None)
                        {

                            ruleCallBack.AdditionalConditionCheckLeft = rule.AdditionalConditionCheckLeft;
                            ruleCallBack.CheckSet = rule.LeftSet;
                        }
                        return true;
                    }
                }
            }
            ruleCallBack = null;
            return false;
        }

        /// <summary>
        /// Check if a condition (selected as target or source) match with a rule in input (single check).
        /// </summary>
        /// <returns>True if the rule has passed.</returns>
        public static bool RightRulePass(EngineSupport engineSupport, RuleTypeEnum ruleType, DeathCertificateDoris dc, Condition cond, out RuleCallBack? ruleCallBack)
        {
            if (engineSupport.Rules == null) throw new ArgumentNullException("Rules not inizialized!");
            if (!engineSupport.Rules.ContainsKey(ruleType))
            {
                ruleCallBack = null;
                return false;
            }
            foreach (Rule rule in engineSupport.Rules[ruleType])
            {
                if (rule == null || rule == null) throw new ArgumentNullException("Unary rule cannot have a valueset null");
                // Unlike the left variant, this does not test Right and will throw if a rule of
                // the requested type has no RightSet.
                if (rule.RightSet.OptimizedContains(cond) && RuleDurationPass(rule.RightDuration, cond, null))
                {
                    if (RuleExpressionPass(dc, rule.RuleExpression, cond.Concept.TheOntology.Date.Year) &&
                        AdditionalConditionRulePass(engineSupport, dc, cond, null, rule.AdditionalConditionRight))
                    {
                        ruleCallBack = new RuleCallBack();
                        ruleCallBack.CodeTo = rule.CodeToConcept;
                        ruleCallBack.OutputFormatting = rule.OutputFormatting;
                        ruleCallBack.AdditionalInstructionType = rule.AdditionalInstructionType;
                        ruleCallBack.AdditionalInstructionMessage = rule.AdditionalInstructionMessage;
                        ruleCallBack.RuleId = rule.RuleId.ToString();
                        ruleCallBack.RefGuide = rule.RefGuideReference;
                        ruleCallBack.RuleExpression = rule.RuleExpression;
                        if (rule.AdditionalConditionCheckRight != null && rule.AdditionalConditionCheckRight != CauseUnaryOperation.None)
                        {
                            ruleCallBack.AdditionalConditionCheckRight = rule.AdditionalConditionCheckRight;
                            ruleCallBack.CheckSet = rule.RightSet;
                        }
                        return true;
                    }
                }
            }
            ruleCallBack = null;
            return false;
        }

        /// <summary>
        /// Check if a duration respects the boundaries set in a rule (with only the left duration if any).
        /// </summary>
        /// <returns>True if the duration respects the boundaries set in a rule.</returns>
        public static bool RuleDurationPass(RuleDuration rd, Condition cond, Condition inRelCond = null)
        {
            // A missing or empty duration constraint never blocks a rule.
            if (rd == null || rd.IsEmpty()) return true;
            // Without InRelation the condition's own duration is compared to the fixed Duration of
            // the rule; with InRelation it is compared to the related condition's duration
            // instead.
            if (rd.InRelation == null || rd.InRelation == false) //without inRelCond
            {
                switch (rd.DurationCheckOperator)
                {
                    case DurationCheckEnum.OnlyIf: return true;
                    // Dur is dereferenced without a null test, so every condition must carry a Dur
                    // object, possibly empty. The plain operators fail on an empty duration, while
                    // the OrNull forms pass on it.
                    case DurationCheckEnum.Less: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) < 0;
                    case DurationCheckEnum.LessEqual: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) <= 0;
                    case DurationCheckEnum.LessOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) < 0;
                    case DurationCheckEnum.LessEqualOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) <= 0;
                    case DurationCheckEnum.Greater: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) > 0;
                    case DurationCheckEnum.GreaterEqual: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) >= 0;
                    case DurationCheckEnum.GreaterOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) > 0;
                    case DurationCheckEnum.GreaterEqualOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) >= 0;
                    case DurationCheckEnum.Equal: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) == 0;
                    case DurationCheckEnum.EqualOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) == 0;
                    case DurationCheckEnum.Between: return !cond.Dur.IsEmpty() && Duration.Compare(cond.Dur, rd.Duration) >= 0 && Duration.Compare(cond.Dur, rd.DurationRightBoundary) <= 0;
                    case DurationCheckEnum.BetweenOrNull: return cond.Dur.IsEmpty() || (Duration.Compare(cond.Dur, rd.Duration) >= 0 && Duration.Compare(cond.Dur, rd.DurationRightBoundary) <= 0);
                    case DurationCheckEnum.Out: return !cond.Dur.IsEmpty() && (Duration.Compare(cond.Dur, rd.Duration) < 0 || Duration.Compare(cond.Dur, rd.DurationRightBoundary) > 0);
                    case DurationCheckEnum.OutOrNull: return cond.Dur.IsEmpty() || Duration.Compare(cond.Dur, rd.Duration) < 0 || Duration.Compare(cond.Dur, rd.DurationRightBoundary) > 0;
                    // IfNot passes only when no duration is recorded, and in the related form when
                    // either side lacks one.
                    case DurationCheckEnum.IfNot: return cond.Dur == null || cond.Dur.IsEmpty();
                    default: return false;
                }
            } else if (inRelCond != null)
            { 
                switch (rd.DurationCheckOperator)
                {
                    case DurationCheckEnum.OnlyIf: return true;
                    case DurationCheckEnum.Less: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) < 0;
                    case DurationCheckEnum.LessEqual: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) <= 0;
                    case DurationCheckEnum.LessOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || Duration.Compare(cond.Dur, inRelCond.Dur) < 0;
                    case DurationCheckEnum.LessEqualOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || Duration.Compare(cond.Dur, inRelCond.Dur) <= 0;
                    case DurationCheckEnum.Greater: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) > 0;
                    case DurationCheckEnum.GreaterEqual: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) >= 0;
                    case DurationCheckEnum.GreaterOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || Duration.Compare(cond.Dur, inRelCond.Dur) > 0;
                    case DurationCheckEnum.GreaterEqualOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || Duration.Compare(cond.Dur, inRelCond.Dur) >= 0;
                    case DurationCheckEnum.Equal: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) == 0;
                    case DurationCheckEnum.EqualOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || Duration.Compare(cond.Dur, inRelCond.Dur) == 0;
                    case DurationCheckEnum.Between: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) >= 0 && Duration.Compare(cond.Dur, inRelCond.Dur) <= 0;
                    case DurationCheckEnum.BetweenOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || (Duration.Compare(cond.Dur, inRelCond.Dur) >= 0 && Duration.Compare(cond.Dur, inRelCond.Dur) <= 0);
                    case DurationCheckEnum.Out: return !cond.Dur.IsEmpty() && !inRelCond.Dur.IsEmpty() && Duration.Compare(cond.Dur, inRelCond.Dur) < 0 && Duration.Compare(cond.Dur, inRelCond.Dur) > 0;
                    case DurationCheckEnum.OutOrNull: return cond.Dur.IsEmpty() || inRelCond.Dur.IsEmpty() || (Duration.Compare(cond.Dur, inRelCond.Dur) < 0 && Duration.Compare(cond.Dur, inRelCond.Dur) > 0);
                    case DurationCheckEnum.IfNot: return cond.Dur == null || cond.Dur.IsEmpty() || inRelCond.Dur == null || inRelCond.Dur.IsEmpty();
                    default: return false;
                }
            } else return false;
        }

        /// <summary>
        /// Check if a condition respects a formula of a rule.
        /// </summary>
        /// <returns>True if the condition respects a formula of a rule.</returns>
        public static bool RuleExpressionPass(DeathCertificateDoris dc, string? ruleExpression, int releaseYear)
        {
            // An empty formula places no constraint.
            if (ruleExpression == null || ruleExpression == "") return true;
            try
            {
                DorisExpressionEvaluator evaluator = new DorisExpressionEvaluator(dc, ruleExpression, releaseYear);
                return evaluator.Evaluate();
            }
            catch (Exception)
            {
                // Any parse or evaluation error makes the rule fail instead of propagating.
                return false;
            }
        }

        /// <summary>
        /// Check if a analysed condition and a possible related one, or just a single one, respect the additional conditions for the rule.
        /// </summary>
        /// <returns>True if the additional conditions for the rule are respected.</returns>
        public static bool AdditionalConditionRulePass(EngineSupport engineSupport, DeathCertificateDoris dc, Condition cond, Condition? inRelCond, AdditionalCondition? ac)
        {
            // A rule with no additional condition, or one without a value set id, passes; an id
            // that is not among the loaded sets fails it.
            if (ac == null || ac.ValueSet == null) return true;
            if (!engineSupport.SetsId.ContainsKey(ac.ValueSet.Value)) return false;

            // index is the Part 1 line holding cond by reference, or -1 when cond sits in Part 2
            // or nowhere on the certificate.
            int index = dc.Part1.FindIndex(line => line.Conditions.Any(c => c == cond));
            switch (ac.Type)
            {
                case AdditionalConditionTypeEnum.None: return true;
                case AdditionalConditionTypeEnum.InSameCertificate:
                    {
                        // "In the same certificate" here means on the line just before cond's own
                        // line in Part 1; cond in Part 2 or on the first line always fails.
                        if (dc.Part2.Conditions.Contains(cond)) return false;
                        if (index == -1 || index == 0) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return dc.Part1[index - 1].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && dc.Part1[index - 1].Conditions.Contains(inRelCond);
                    }
                case AdditionalConditionTypeEnum.InSameCertificateMultiline:
                    {
                        if (dc.Part2.Conditions.Contains(cond)) return false;
                        if (index == -1 || index == 0) return false;
                        // Multiline variants scan every earlier line, closest first, and stop at
                        // the first hit.
                        for (int i = index - 1; i >= 0; i--)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                            {
                                if (dc.Part1[i].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x))) return true;
                            }
                            else
                            if (inRelCond != null && dc.Part1[i].Conditions.Contains(inRelCond)) return true;
                        }
                        return false;
                    }
                case AdditionalConditionTypeEnum.InSameCertificateCurrentLine:
                    {
                        // The negated forms pass when there is no earlier line to look at: cond in
                        // Part 2 or on the first line.
                        if (dc.Part2.Conditions.Contains(cond) || index == 0) return true;
                        if (index == -1) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return !dc.Part1[index - 1].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && !dc.Part1[index - 1].Conditions.Contains(inRelCond);
                    }
                case AdditionalConditionTypeEnum.InSameCertificateCurrentLineMultiline:
                    {
                        if (dc.Part2.Conditions.Contains(cond) || index == 0) return true;
                        if (index == -1) return false;
                        for (int i = index - 1; i >= 0; i--)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                            {
                                if (dc.Part1[i].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x))) return false;
                            }
                            else
                            if (inRelCond != null && dc.Part1[i].Conditions.Contains(inRelCond)) return false;
                        }
                        return true;
                    }
                case AdditionalConditionTypeEnum.InSameCertificateNextLine:
                    {
                        if (dc.Part2.Conditions.Contains(cond)) return false;
                        // The next-line forms fail for the last Part 1 line, since there is no
                        // line below it.
                        if (index == -1 || index == dc.Part1.Count - 1) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return dc.Part1[index + 1].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && dc.Part1[index + 1].Conditions.Contains(inRelCond);
                    }
                case AdditionalConditionTypeEnum.InSameCertificateNextLineMultiline:
                    {
                        if (dc.Part2.Conditions.Contains(cond)) return false;
                        if (index == -1 || index == dc.Part1.Count - 1) return false;
                        for (int i = index + 1; i < dc.Part1.Count; i++)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                            {
                                if (dc.Part1[i].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x))) return true;
                            }
                            else
                            if (inRelCond != null && dc.Part1[i].Conditions.Contains(inRelCond)) return true;
                        }
                        return false;
                    }
                case AdditionalConditionTypeEnum.InSameCertificateNextLine_Not:
                    {
                        // The negated next-line forms pass for cond in Part 2 or on the last line.
                        if (dc.Part2.Conditions.Contains(cond) || index == (dc.Part1.Count - 1)) return true;
                        if (index == -1) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return !dc.Part1[index + 1].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && !dc.Part1[index + 1].Conditions.Contains(inRelCond);
					}
                case AdditionalConditionTypeEnum.InSameCertificateNextLineMultiline_Not:
                    {
                        if (dc.Part2.Conditions.Contains(cond) || index == (dc.Part1.Count - 1)) return true;
                        if (index == -1) return false;
                        for (int i = index + 1; i < dc.Part1.Count; i++)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                            {
								if (dc.Part1[i].Conditions.Any(x => engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x))) return false;
                            }
							else
                            if (inRelCond != null && dc.Part1[i].Conditions.Contains(inRelCond)) return false;
						}
                        return true;
                    }
                case AdditionalConditionTypeEnum.InSameCertificateFirstLinesOr:
                    {
                        // The "Or" forms accept cond in Part 2 as well as in Part 1, and fail only
                        // when cond is on neither.
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return dc.Part1.ToList().Concat(new Field[] { dc.Part2 }).ToList().Any(l => l.Conditions.Any(x => x != cond && engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x)));
                        else
                            return inRelCond != null && dc.Part1.ToList().Concat(new Field[] { dc.Part2 }).ToList().Any(l => l.Conditions.Any(x => x != cond && x == inRelCond));
                    }
                case AdditionalConditionTypeEnum.InSameCertificateFirstLinesOr_Not:
                    {
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return !dc.Part1.ToList().Concat(new Field[] { dc.Part2 }).ToList().Any(l => l.Conditions.Any(x => x != cond && engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x)));
                        else
                            return inRelCond != null && !dc.Part1.ToList().Concat(new Field[] { dc.Part2 }).ToList().Any(l => l.Conditions.Any(x => x != cond && x == inRelCond));
                    }
                case AdditionalConditionTypeEnum.InSameCertificateCurrentLineOr:
                    {
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        Field? line = null;
                        // The current line is cond's Part 1 line, or Part 2 when cond is not in
                        // Part 1.
                        if (index != -1) line = dc.Part1[index];
                        else line = dc.Part2;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return line.Conditions.Any(x => x != cond && engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && line.Conditions.Any(x => x != cond && x == inRelCond);
                    }
                case AdditionalConditionTypeEnum.InSameCertificateCurrentLineOr_Not:
                    {
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        Field? line = null;
                        if (index != -1) line = dc.Part1[index];
                        else line = dc.Part2;
                        if (ac.InRelation == null || ac.InRelation == false)
                            return !line.Conditions.Any(x => x != cond && engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(x));
                        else
                            return inRelCond != null && !line.Conditions.Any(x => x != cond && x == inRelCond);
                    }
                case AdditionalConditionTypeEnum.BeforeInSameCertificateCurrentLine:
                    {
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        Field? line = null;
                        if (index != -1) line = dc.Part1[index];
                        else line = dc.Part2;
                        // Only the direct neighbours of cond on its own line count, the one before
                        // first and then the one after. Example: on a line A, cond, B, either A or
                        // B in the value set gives true.
                        int pos = line.Conditions.IndexOf(cond);
                        bool res = false;
                        if (pos > 0)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                                res = engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(line.Conditions[pos - 1]);
                            else
                            if (inRelCond != null) res = line.Conditions[pos - 1] == inRelCond;
                        }
                        // When cond is the only condition, pos is 0 and Count-1 is also 0, so
                        // neither neighbour is looked at and the result stays false.
                        if (!res && pos != (line.Conditions.Count - 1))
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                                res = engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(line.Conditions[pos + 1]);
                            else
                            if (inRelCond != null) res = line.Conditions[pos + 1] == inRelCond;
                        }
                        return res;
                    }
                case AdditionalConditionTypeEnum.BeforeInSameCertificateCurrentLine_Not:
                    {
                        if (index == -1 && !dc.Part2.Conditions.Contains(cond)) return false;
                        Field? line = null;
                        if (index != -1) line = dc.Part1[index];
                        else line = dc.Part2;
                        int pos = line.Conditions.IndexOf(cond);
                        bool res = false;
                        if (pos > 0)
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                                res = engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(line.Conditions[pos - 1]);
                            else
                            if (inRelCond != null) res = line.Conditions[pos - 1] == inRelCond;
                        }
                        if (!res && pos != (line.Conditions.Count - 1))
                        {
                            if (ac.InRelation == null || ac.InRelation == false)
                                res = engineSupport.SetsId[ac.ValueSet.Value].OptimizedContains(line.Conditions[pos + 1]);
                            else
                            if (inRelCond != null) res = line.Conditions[pos + 1] == inRelCond;
                        }
                        // Negation of the neighbour test above, with the same rule that cond must
                        // be on the certificate.
                        return !res;
                    }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Initialize the correct links between classes with the data in a JSON-like string.
        /// </summary>
        /// <returns>A dictionary that contain rules grouped by type.</returns>
        public static Dictionary<RuleTypeEnum, List<Rule>> FromJson(string json, EngineSupport engineSupport, Dictionary<int, Set> sets, out List<string> errors)
        {
            // The JSON must be an array of rules; deserialization uses the shared RS settings.
            List<Rule> rules = JsonConvert.DeserializeObject<List<Rule>>(json, Converter.SettingsRS)!;
            ProcessRules(rules, engineSupport, sets, out errors);
            // For these types a non-empty LeftSet alone is enough to register the rule; any other
            // type also needs a non-empty RightSet.
            List<RuleTypeEnum> setRules = new List<RuleTypeEnum> 
            {
                RuleTypeEnum.PostModificationBin,
                RuleTypeEnum.PostModificationUn,
                RuleTypeEnum.PostModificationDic,
                RuleTypeEnum.LinearizationBin,
                RuleTypeEnum.LinearizationUn,
                RuleTypeEnum.LinearizationDic,
                RuleTypeEnum.UnAlways,
                RuleTypeEnum.HUnrelatedRuleBin,
                RuleTypeEnum.LMucWithIssueBin,
                RuleTypeEnum.PostModificationDicV2,
            };
            // These types are registered whatever their sets contain.
            List<RuleTypeEnum> dicRules = new List<RuleTypeEnum>
            {
                RuleTypeEnum.UncertainRelations,
                RuleTypeEnum.Child_Of
            };
            Dictionary<RuleTypeEnum, List<Rule>> dict = new Dictionary<RuleTypeEnum, List<Rule>>();
            foreach (Rule rule in rules)
            {
                foreach (RuleTypeEnum ruleType in rule.RuleType)
                {
                    // A type key is created even when no rule ends up under it, so ContainsKey in
                    // the pass methods can be true for an empty list.
                    if (!dict.ContainsKey(ruleType)) dict.Add(ruleType, new List<Rule>());
                    if (dicRules.Contains(ruleType) || 
                        (rule.LeftSet != null && !rule.LeftSet.IsEmpty() && (setRules.Contains(ruleType) || (rule.RightSet != null && !rule.RightSet.IsEmpty()))))
                        dict[ruleType].Add(rule);
                }
            }
            return dict;
        }

        /// <summary>
        /// Initialize the correct links between rules and sets in a list of rules.
        /// </summary>
        public static void ProcessRules(List<Rule> rules, EngineSupport engineSupport, Dictionary<int, Set> sets, out List<string> errors)
		{
            // Missing CodeTo concepts are collected here and written to the log file once, after
            // all rules are processed.
            StringBuilder sb = new StringBuilder();
            errors = new List<string>();
            foreach (Rule rule in rules)
            {
                // Any other failure in one rule is printed and that rule loses every type, as a
                // rule whose CodeTo is not found does, while the others still load.
                try
                {
                    #region Check rule expression (excluding rules with release filter)
                    if (rule.RuleExpression != null && rule.RuleExpression != "" && rule.RuleExpression.Contains("V('ReleaseYear')"))
                    {
                        Regex releaseYearCheck = new Regex(@"V\('ReleaseYear'\).+?(\d+)");
                        MatchCollection matches = releaseYearCheck.Matches(rule.RuleExpression);
                        if (matches.Count > 0 && matches[0].Groups.Count > 0)
                        {
                            // Groups[0] is the whole match, from V('ReleaseYear') to the first
                            // number after it, not only the captured number; that whole text is
                            // what gets evaluated.
                            string expression = matches[0].Groups[0].Value;
                            // The release filter is evaluated against an empty certificate and the
                            // classification year, so it must depend only on ReleaseYear; any
                            // other term would see no conditions.
                            DorisExpressionEvaluator evaluator = new DorisExpressionEvaluator(new DeathCertificate.Doris.DeathCertificateDoris(), expression, engineSupport.Classification.Ontology.Date.Year);
                            if (!evaluator.Evaluate())
                            {
                                // A rule whose release filter fails keeps its object but loses
                                // every type, so FromJson files it under no key and it is never
                                // evaluated.
                                rule.RuleType = new List<RuleTypeEnum>();
                                continue;
                            }
                        }
                    }
                    #endregion

                    // A set id in Left or Right takes precedence over an inline set; an inline set
                    // is resolved only when the id is absent or unknown.
                    if (rule.Left != null && sets.ContainsKey((int)rule.Left) && sets[(int)rule.Left] != null) rule.LeftSet = sets[(int)rule.Left];
                    else if (rule.LeftSet != null) Set.ProcessSets([rule.LeftSet], engineSupport, sets);
                    if (rule.Right != null && sets.ContainsKey((int)rule.Right) && sets[(int)rule.Right] != null) rule.RightSet = sets[(int)rule.Right];
                    else if (rule.RightSet != null) Set.ProcessSets([rule.RightSet], engineSupport, sets);

                    if (rule.CodeTo != null && rule.CodeTo != "")
                    {
                        rule.CodeToConcept = engineSupport!.Classification!.GetCondition(engineSupport!, rule.CodeTo, new List<string>());
                        if (rule.CodeToConcept == null || rule.CodeToConcept.Concept == null)
                        {
                            sb.Append($"Concepts not found for code to Rule: (RuleId: {rule.RuleId}, RuleName: {rule.Name}, id: {rule.CodeTo})\n");
                            // A rule whose CodeTo cannot be found is kept but given no types, so
                            // it is never registered.
                            rule.RuleType = new List<RuleTypeEnum>();
                            continue;
                        }
                        rule.CodeToConcept.Code = rule.CodeToConcept.GetFullCode();
                        rule.CodeToConcept.LinearizationURI = rule.CodeToConcept.GetFullId();
                        // A target code with children is replaced by its residual leaf so the rule
                        // always codes to a leaf.
                        if (rule.CodeToConcept != null && rule.CodeToConcept.Concept != null && rule.CodeToConcept.Concept.Children.Count() > 0) //fissa per codici che finiscono con .Z e .X
                        {
                            rule.CodeToConcept = rule.CodeToConcept.GetResidualLeaf();
                        }
                        if (rule.CodeToConcept == null)
                        {
                            // The log is flushed before throwing; the exception is then caught by
                            // the per-rule handler below, which disables the rule, so loading goes on.
                            File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), sb.ToString());
                            throw new NullContributableIdException("Concept not found for uri: " + rule.CodeTo);
                        }
                    }

                    if (rule.LeftDuration != null)
                    {
                        // The textual durations are parsed once here; RuleDurationPass reads only
                        // the parsed Duration values.
                        if (rule.LeftDuration.TheDuration != null && rule.LeftDuration.TheDuration != "")
                            rule.LeftDuration.Duration = new Duration(rule.LeftDuration.TheDuration);
                        if (rule.LeftDuration.TheDurationRightBoundary != null && rule.LeftDuration.TheDurationRightBoundary != "")
                            rule.LeftDuration.DurationRightBoundary = new Duration(rule.LeftDuration.TheDurationRightBoundary);
                    }
                    if (rule.RightDuration != null)
                    {
                        if (rule.RightDuration.TheDuration != null && rule.RightDuration.TheDuration != "")
                            rule.RightDuration.Duration = new Duration(rule.RightDuration.TheDuration);
                        if (rule.RightDuration.TheDurationRightBoundary != null && rule.RightDuration.TheDurationRightBoundary != "")
                            rule.RightDuration.DurationRightBoundary = new Duration(rule.RightDuration.TheDurationRightBoundary);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    rule.RuleType = new List<RuleTypeEnum>();
                }
            }
            File.AppendAllText(Path.Combine(Utils.Utils.Logger, "log.txt"), sb.ToString());
        }

        /// <summary>
        /// Check the correctness of a list of rules.
        /// </summary>
		public static void TestRules(List<Rule> rules)
        {
            // ruleChecker is filled but not read afterwards; only CheckRulesConsistency can make
            // this method fail.
            Dictionary<RuleTypeEnum, Dictionary<IConcept, Dictionary<IConcept, IConcept?>>> ruleChecker = new Dictionary<RuleTypeEnum, Dictionary<IConcept, Dictionary<IConcept, IConcept?>>>();
            foreach (Rule rule in rules)
            {
                // Every rule must have at least one type, so rules disabled during loading fail
                // this check.
                if (rule.RuleType == null || rule.RuleType.Count == 0) throw new ArgumentNullException("Rule type missing!");
                foreach (RuleTypeEnum type in rule.RuleType)
                {
                    if (rule.LeftSet != null && rule.RightSet != null)
                    {
                        if (!ruleChecker.ContainsKey(type)) ruleChecker[type] = new Dictionary<IConcept, Dictionary<IConcept, IConcept?>>();
                        foreach (IConcept leftCon in rule.LeftSet.OptimizedInclude.Keys)
                        {
                            if (!ruleChecker[type].ContainsKey(leftCon)) ruleChecker[type][leftCon] = new Dictionary<IConcept, IConcept?>();
                            foreach (IConcept rightCon in rule.RightSet.OptimizedInclude.Keys)
                            {
                                ruleChecker[type][leftCon][rightCon] = rule.CodeToConcept != null ? rule.CodeToConcept.Concept : null;
                            }
                        }
                    }
                }
            }
            CheckRulesConsistency(rules);
        }

        /// <summary>
        /// Check the consistency of all rules for deletion, searching for any loops. Applied only to rules with single level, not originated rules.
        /// </summary>
        public static void CheckRulesConsistency(List<Rule> rules)
        {
            Dictionary<IConcept, Dictionary<IConcept, Rule>> newSequences = new Dictionary<IConcept, Dictionary<IConcept, Rule>>();
            // LeftSet and RightSet are dereferenced without a check, so every PostModificationDic
            // rule must have both sets loaded by ProcessRules before this runs.
            foreach (Rule r in rules.Where(r => r.RuleType.Contains(RuleTypeEnum.PostModificationDic)))
            {
                foreach (IConcept leftProp in r.LeftSet!.OptimizedInclude.Keys)
                {
                    // Only leaf concepts take part in the loop check; a concept with children is
                    // left out on both sides.
                    if (!leftProp.Children.Any())
                        foreach (IConcept rightProp in r.RightSet!.OptimizedInclude.Keys)
                        {
                            if (!rightProp.Children.Any())
                            {
                                if (!newSequences.ContainsKey(rightProp))
                                    newSequences[rightProp] = new Dictionary<IConcept, Rule>();
                                // The map is keyed right-to-left: each leaf in RightSet points to
                                // each leaf in LeftSet, and a later rule with the same pair
                                // overwrites the earlier one.
                                newSequences[rightProp][leftProp] = r;
                            }
                        }
                }
            }
            foreach (IConcept origin in newSequences.Keys)
            {
                if (CheckLoop(origin, newSequences, new List<IConcept>()))
                {
                    // Any loop found among PostModificationDic leaf pairs aborts with an exception
                    // naming the starting concept.
                    throw new Exception("Loop exception in Sequences: " + origin.ConceptID);
                }
            }
        }

        /// <summary>
        /// Check the consistency of all rules for deletion, searching for any loops.
        /// </summary>
        /// <returns>True if loops are found.</returns>
        private static bool CheckLoop(IConcept c, Dictionary<IConcept, Dictionary<IConcept, Rule>> dict, List<IConcept> alreadyChecked, List<Rule>? path = null)
        {
            bool loop = false;
            if (path == null) path = new List<Rule>();
            // Each branch gets its own copy of the chain, so a concept reached by two separate
            // paths is not reported as a loop.
            alreadyChecked.Add(c);
            foreach (KeyValuePair<IConcept, Rule> pair in dict[c])
            {
                // A key equal to the concept just pushed is skipped, so a concept mapping to
                // itself does not count as a loop.
                if (alreadyChecked.Last() == pair.Key) continue;
                else if (alreadyChecked.Contains(pair.Key))
                {
                    // On a loop, the visited chain, the repeated concept and the rules on the path
                    // are printed before returning.
                    Console.WriteLine(string.Join(", ", alreadyChecked.Select(x => x.TheCode())) + "," + pair.Key.TheCode() + "\n" + string.Join("\n", path) + "\n" + pair.Value);
                    return true;
                }
                else if (!dict.ContainsKey(pair.Key)) continue;
                else if (CheckLoop(pair.Key, dict, alreadyChecked.ToList(), path.Concat(new List<Rule>() { pair.Value }).ToList()))
                    return true;
            }
            return loop;
        }

        /// <summary>
        /// Text form used when printing loop paths: reference, description and the include and
        /// exclude lists of each set.
        /// </summary>
        public override string ToString()
        {
            string result = "";
            if (RefGuideReference != null) result += "Ref: " + RefGuideReference + "\n";
            if (Description != null) result += "Description: " + Description + "\n";
            if (LeftSet != null)
            {
                result += "Left";
                result += "\nInclude: " + string.Join(", ", LeftSet.Include);
                result += "\nIncludeSets: " + string.Join(", ", LeftSet.IncludeSets);
                result += "\nExclude: " + string.Join(", ", LeftSet.Exclude);
                result += "\nExcludeSets: " + string.Join(", ", LeftSet.ExcludeSets);
            }
            if (RightSet != null)
            {
                result += "Right";
                result += "\nInclude: " + string.Join(", ", RightSet.Include);
                result += "\nIncludeSets: " + string.Join(", ", RightSet.IncludeSets);
                result += "\nExclude: " + string.Join(", ", RightSet.Exclude);
                result += "\nExcludeSets: " + string.Join(", ", RightSet.ExcludeSets);
            }

            return result;
        }
    }
}
