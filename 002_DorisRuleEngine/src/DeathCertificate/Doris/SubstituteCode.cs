/*
 * A plain holder for a substitution: the target condition, the condition it relates to, the
 * substitute code and an optional rule type, all set positionally by the constructor.
 */
using Expressions;
using DorisRuleEngine.Rules;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    public class SubstituteCode
    {
		public Condition Target { get; set; }
		public Condition InRelationOf { get; set; }    // the case related to target
		public Condition SubCode { get; set; }
		public RuleTypeEnum? Relation { get; set; }

        public SubstituteCode(Condition t, Condition i, Condition s, RuleTypeEnum? r)
        {
			Target = t;
			InRelationOf = i;
			SubCode = s;
			Relation = r;
		}
    }
}
