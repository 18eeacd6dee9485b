/*
 * A plain holder with public properties and no behavior of its own. It carries a target condition,
 * output and instruction texts, rule identifiers, and an expression with left and right
 * conditions, optional unary checks and a set, all for other code to fill in and read.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Web;
using DorisRuleEngine.DeathCertificate.Doris;
using Expressions;
using DorisRuleEngine.Sets;
using DorisRuleEngine.MainSteps;
using Newtonsoft.Json;
using OCT;
using OCT.Base;


using DorisRuleEngine.Utils;
using Condition = DorisRuleEngine.DeathCertificate.Doris.Condition;
using IConcept = OCT.Base.IConcept;

namespace DorisRuleEngine.Rules
{
    public class RuleCallBack
    {
        public Condition CodeTo { get; set; }
        public string OutputFormatting { get; set; }
        public RuleInstructionMessageType? AdditionalInstructionType { get; set; }
        public string AdditionalInstructionMessage { get; set; }
        public string RuleId { get; set; }
        public string RefGuide { get; set; }

        public string RuleExpression { get; set; }
        public Condition Left { get; set; }
        public Condition Right { get; set; }
        public CauseUnaryOperation? AdditionalConditionCheckLeft { get; set; }
        public CauseUnaryOperation? AdditionalConditionCheckRight { get; set; }
        public Sets.Set CheckSet { get; set; }

    }
}
