/*
 * Holds the state of one reasoning run: the rule set being evaluated, the steps and rules applied,
 * a log, and a record of UC changes. The constructor replaces each omitted collection with a new
 * empty one, so those properties are non-null after construction. A passed collection is stored by
 * reference and shared with the caller.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.MainSteps;
using DorisRuleEngine.Sets;
using DorisRuleEngine.Utils;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using Expressions.DurationNS;
using static DorisRuleEngine.Utils.Extension;

namespace DorisRuleEngine.Engine;

/// <summary>
/// Get Rule, Steps applied, UC transformation and rules engine logger
/// </summary>
public class ReasonerSupport
{
   public Dictionary<String, IConcept> StepTUC { get; set; }
   public HashSet<StepInstructions> StepApplied { get; set; }
   public HashSet<StepRule> RuleApplied { get; set; }
   public List<StepInstructions>? EvalRuleset { get; set; }

   public List<RuleLogger>? RuleLogger { get; set; }

   /// <summary>
   /// Each entry records the condition before, the step that caused the change, and the condition
   /// after.
   /// </summary>
   public List<(Condition UCFrom, StepInstructions Step, Condition UCTo)> UCChange { get; set; }


   /// <summary>
   /// Constructor for reasoner support
   /// </summary>
   /// <param name="evalRuleset"></param>
   /// <param name="stepTUC"></param>
   /// <param name="stepApplied"></param>
   /// <param name="ruleApplied"></param>
   /// <param name="ruleLogger"></param>
   public ReasonerSupport(List<StepInstructions> evalRuleset, Dictionary<String, IConcept>? stepTUC = null, HashSet<StepInstructions>? stepApplied = null,
       HashSet<StepRule>? ruleApplied = null, List<RuleLogger>? ruleLogger = null)
   {
      // The rule set is stored as given, with no empty default unlike the other collections.
      EvalRuleset = evalRuleset;
      UCChange = new List<(Condition UCFrom, StepInstructions Step, Condition UCTo)>();

      if (stepTUC == null)
         StepTUC = new Dictionary<string, IConcept>();
      else
         StepTUC = stepTUC;

      if (stepApplied == null)
         StepApplied = new HashSet<StepInstructions>();
      else
         StepApplied = stepApplied;

      if (ruleApplied == null)
         RuleApplied = new HashSet<StepRule>();
      else
         RuleApplied = ruleApplied;

      if (ruleLogger == null)
         RuleLogger = new List<RuleLogger>();
      else
         RuleLogger = ruleLogger;
   }

}
