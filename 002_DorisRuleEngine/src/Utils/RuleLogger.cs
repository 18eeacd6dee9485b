using DorisRuleEngine.MainSteps;
using OCT.Base;

namespace DorisRuleEngine.Utils
{
    /// <summary>
    /// Log entry of one step rule evaluated on a certificate: whether it held, the cause it left
    /// as candidate and the operations it ran.
    /// </summary>
    public class RuleLogger
    {
        // Name of the step (StepInstructions.Name) the rule belongs to.
        public string RuleSequenceName { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string DescriptionShort { get; set; }
        public string DescriptionLong { get; set; }
        public bool Satisfied { get; set; }

        // Index of the Part 1 sequence the rule was evaluated on.
        public int Sequence { get; set; }

        // Indexes of the field pairs on which a pairwise rule held.
        public List<int> SequencePairEval { get; set; }

        // Code of the cause selected when the rule ran, "" when none.
        public string Candidate { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public IConcept CandidateConcept { get; set; }

        public List<OperationLogger> Operations { get; set; }

        public RuleLogger() : this("", new List<OperationLogger>())
        {
        }

        public RuleLogger(string candidate, List<OperationLogger> operations)
        {
            RuleSequenceName = "";
            Name = "";
            Title = "";
            Message = "";
            DescriptionShort = "";
            DescriptionLong = "";
            Candidate = candidate;
            SequencePairEval = new List<int>();
            Operations = operations ?? new List<OperationLogger>();
        }

        /// <summary>
        /// For each step, in order, the last satisfied rule of that step: three blocks of
        /// ruleSet.Length entries (rule names, their candidates, their sequences), "" where no rule
        /// of the step held.
        /// </summary>
        public static string[] GetDecisiveRule(List<RuleLogger> loggers, StepInstructions[] ruleSet)
        {
            int n = ruleSet.Length;
            var result = Enumerable.Repeat("", 3 * n).ToArray();
            if (loggers == null) return result;
            for (int i = 0; i < n; i++)
            {
                var decisive = loggers.LastOrDefault(l => l.Satisfied && l.RuleSequenceName == ruleSet[i].Name);
                if (decisive == null) continue;
                result[i] = decisive.Name ?? "";
                result[n + i] = decisive.Candidate ?? "";
                result[2 * n + i] = decisive.Sequence.ToString();
            }
            return result;
        }
    }

    /// <summary>
    /// One operation logged under a rule (a condition tested or an action run) with the priority
    /// its message is shown with.
    /// </summary>
    public class OperationLogger
    {
        public string Message { get; set; }
        public int Priority { get; set; }

        public OperationLogger(string message, int priority)
        {
            Message = message;
            Priority = priority;
        }
    }
}
