/*
 * Validates rule sets, rules and their conditions. Every validator offers two paths: a boolean
 * Requirement read through IsValid, and RequirementValidation, which throws a ValidationException
 * at the first failing check, reached through Validate. Within one rule, a single label dictionary
 * is shared by its conditions and actions. Each condition must declare labels not yet seen, binary
 * conditions must match labels declared earlier, and actions are checked against the labels
 * collected so far, so the order of conditions in a rule matters. Other conditions are checked
 * only for their name, type and value and do not touch the labels.
 */
using System.ComponentModel.DataAnnotations;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.MainSteps
{

    public class RuleSetValidation : ValidationBase<StepInstructions>
    {
        public RuleSetValidation(StepInstructions context): base(context)
        {
        }

        /// <summary>
        /// A new RuleValidation is built for each rule, so every rule starts with an empty label
        /// dictionary and labels never carry from one rule to the next.
        /// </summary>
        public override bool Requirement => Array.TrueForAll(this.Context.Rules, element => new RuleValidation(element).IsValid);

        /// <summary>
        /// Throws at the first rule that fails, so later rules are not checked.
        /// </summary>
        public override void RequirementValidation()
        {
            foreach (var rule in this.Context.Rules)
            {
                new RuleValidation(rule).Validate();
            }
        }

        public override string Message
        {
            get
            {
                // Each rule's validity is worked out again here. With a valid rule A and an
                // invalid rule B, the result is "Rules valid: False, errors: Error on
                // RuleValidation: B.".
                return string.Format("Rules valid: {0}, errors: {1}.",
                        Array.TrueForAll(this.Context.Rules, element => new RuleValidation(element).IsValid),
                        string.Join(", ", this.Context.Rules.Where(x => !new RuleValidation(x).IsValid).Select(x => new RuleValidation(x).Message))
                    );
            }
        }
    }

    public class RuleValidation : ValidationBase<StepRule>
    {
        /// <summary>
        /// Labels declared so far in this rule. Only the keys are read; every value stored is true.
        /// </summary>
        public Dictionary<string, bool> _environment = new Dictionary<string, bool>();
        public RuleValidation(StepRule context)
         : base(context)
        {
        }

        public override bool Requirement { 
            get {
                // An absent name counts as valid, but an empty name does not. The labels are
                // recorded afresh on each read, so repeated reads agree.
                this._environment.Clear();
                // The && chain and TrueForAll stop at the first failure. Once a condition fails,
                // later labels are not recorded and the actions are not checked at all.
                return  (this.Context.Name == null || this.Context.Name.Length > 0) &&
                        (this.Context.RuleConditions == null || Array.TrueForAll(this.Context.RuleConditions, element => CheckCondition(element, this._environment))) &&
                        (this.Context.OtherCondition == null || Array.TrueForAll(this.Context.OtherCondition, element => CheckOtherCondition(element))) &&
                        (this.Context.Actions == null || Array.TrueForAll(this.Context.Actions, element => new ActionValidation(element, this._environment).IsValid));
            }
        }

        public override void RequirementValidation()
        {
            // Conditions are visited in array order, so each one sees only the labels declared
            // before it.
            this._environment.Clear();
            foreach (var ruleCondition in this.Context.RuleConditions ?? Enumerable.Empty<StepRuleCondition>())
            {
                // The is test also accepts subclasses, while CheckCondition compares exact types.
                // Conditions of any other kind are skipped.
                if (ruleCondition is UnaryRuleCondition)
                {
                    new UnaryRuleConditionValidation((UnaryRuleCondition)ruleCondition, this._environment).Validate();
                }
                else if (ruleCondition is BinaryRuleCondition)
                {
                    new BinaryRuleConditionValidation((BinaryRuleCondition)ruleCondition, this._environment).Validate();
                }
            }

            // Other conditions are validated without the label dictionary, and a null array is
            // simply skipped.
            if (this.Context.OtherCondition != null)
            {
                foreach (var otherCondition in this.Context.OtherCondition)
                {
                    if (otherCondition is MultipleChoises)
                    {
                        new MultipleChoisesValidation((MultipleChoises)otherCondition).Validate();
                    }
                    else if (otherCondition is NumericalCompare)
                    {
                        new NumericalCompareValidation((NumericalCompare)otherCondition).Validate();
                    }
                }
            }

            // Actions come after every condition, so they can refer to any label declared in the
            // rule.
            foreach (var action in this.Context.Actions ?? Enumerable.Empty<Action>())
            {
                new ActionValidation(action, this._environment).Validate();
            }
        }

        public override string Message
        {
            get
            {
                // Gives an empty string for a valid rule. A null name gives the prefix alone.
                if (this.IsValid)
                    return "";
                return string.Format("Error on RuleValidation: {0}", this.Context.Name);
            }
        }

        private bool CheckCondition(StepRuleCondition element, Dictionary<string, bool> environment)
        {
            // Uses exact type matching: a subclass, or any other condition type, counts as valid.
            if (element.GetType() == typeof(UnaryRuleCondition))
            {
                return new UnaryRuleConditionValidation((UnaryRuleCondition)element, environment).IsValid;
            } else if (element.GetType() == typeof(BinaryRuleCondition))
            {
                return new BinaryRuleConditionValidation((BinaryRuleCondition)element, environment).IsValid;
            }
            return true;
        }

         private bool CheckOtherCondition(OtherCondition element)
        {
            if (element.GetType() == typeof(MultipleChoises))
            {
                return new MultipleChoisesValidation((MultipleChoises)element).IsValid;
            } else if (element.GetType() == typeof(NumericalCompare))
            {
                return new NumericalCompareValidation((NumericalCompare)element).IsValid;
            }
            return true;
        }
    }

    /// <summary>
    /// Base for condition validators. It holds the owning rule's dictionary by reference, so labels
    /// written here are seen by later validators in the same rule.
    /// </summary>
    public class ConstraintsValidation<T> : ValidationBase<T> where T : StepRuleCondition
    {
        public Dictionary<string, bool> _environment;
        public ConstraintsValidation(T context, Dictionary<string, bool> environment) : base(context)
        {
            _environment = environment;
        }

        public override bool Requirement => true;

        public override void RequirementValidation(){}

        private bool CheckURI(string uri)
        {
            return true;
        }

        public override string Message
        {
            get
            {
                return string.Format("Error on ConditionValidation: {0}", this.Context);
            }
        }
    }

    public class UnaryRuleConditionValidation : ConstraintsValidation<UnaryRuleCondition> 
    {
        public UnaryRuleConditionValidation(UnaryRuleCondition context, Dictionary<string, bool> environment) : base(context, environment)
        {
            this._environment = environment;
        }
        
        public override bool Requirement 
        {
            get {
                // Requires a non-null label not yet declared. The label is recorded before the
                // match set is checked, so it stays declared even when the check fails. A null or
                // empty match set returns false. If two conditions are both labelled "x", the
                // first records "x" and the second returns false.
                if (this.Context.Label != null && !this._environment.ContainsKey(this.Context.Label))
                {
                    this._environment[Context.Label] = true;
                    return this.Context.MatchSet != null && this.Context.MatchSet.Length > 0;
                }
                return false;
            }
         }

        public override void RequirementValidation()
        {
           // The checks run in this order, and the label is recorded only after both pass.
           if (this.Context.Label == null || this._environment.ContainsKey(this.Context.Label))
                throw new ValidationException(string.Format("Error on Label: {0}", this.Context.Label));
            if (this.Context.MatchSet != null && this.Context.MatchSet.Length <= 0)
                throw new ValidationException(string.Format("Error on Match: {0}", this.Context.MatchSet));
            this._environment[Context.Label] = true;
        }

        public override string Message
        {
            get
            {
                return string.Format("Error on UnaryRuleConditionValidation: {0}", this.Context);
            }
        }
    }

    public class BinaryRuleConditionValidation : ConstraintsValidation<BinaryRuleCondition> 
    {
        public BinaryRuleConditionValidation(BinaryRuleCondition context, Dictionary<string, bool> environment) : base(context, environment)
        {
            this._environment = environment;
        }

        public override bool Requirement 
        {
            get 
            {
                // Both operand labels must be new, and both match labels must already be declared.
                // With {a, b} declared, operands c and d matching a and b pass and leave {a, b, c,
                // d}. The operands are recorded even when the match check fails.
                if (this.Context.LabelOp1 != null && !this._environment.ContainsKey(this.Context.LabelOp1) && 
                    this.Context.LabelOp2 != null && !this._environment.ContainsKey(this.Context.LabelOp2))
                {
                    bool ok = this.Context.MatchLabel1 != null && this._environment.ContainsKey(this.Context.MatchLabel1) && 
                        this.Context.MatchLabel2 != null && this._environment.ContainsKey(this.Context.MatchLabel2);
                    this._environment[this.Context.LabelOp1] = true;
                    this._environment[this.Context.LabelOp2] = true;
                    return ok;
                }
                return false;
            }
        }

        public override void RequirementValidation()
        {
            // Throws on the first failing check in this order: operand 1, operand 2, match 1,
            // match 2. The operands are recorded only if all four pass.
            if (this.Context.LabelOp1 == null || this._environment.ContainsKey(this.Context.LabelOp1))
                throw new ValidationException(string.Format("Error on Label: {0}", this.Context.LabelOp1));
            if (this.Context.LabelOp2 == null || this._environment.ContainsKey(this.Context.LabelOp2))
                throw new ValidationException(string.Format("Error on Label: {0}", this.Context.LabelOp2));
            if (this.Context.MatchLabel1 == null || !this._environment.ContainsKey(this.Context.MatchLabel1))
                throw new ValidationException(string.Format("Error on Match: {0}", this.Context.MatchLabel1));
            if (this.Context.MatchLabel2 == null || !this._environment.ContainsKey(this.Context.MatchLabel2))
                throw new ValidationException(string.Format("Error on Match: {0}", this.Context.MatchLabel2));
            this._environment[this.Context.LabelOp1] = true;
            this._environment[this.Context.LabelOp2] = true;
        }
        public override string Message
        {
            get
            {
                return string.Format("Error on UnaryRuleConditionValidation: {0}", this.Context);
            }
        }
    }

    /// <summary>
    /// Base for other condition validators. It accepts everything until a subclass overrides the
    /// checks.
    /// </summary>
    public class OtherConditionValidation<T> : ValidationBase<T> where T : OtherCondition
    {
        public OtherConditionValidation(T context) : base(context)
        {
        }

        public override bool Requirement => true;

        public override void RequirementValidation(){}

        public override string Message
        {
            get
            {
                return string.Format("Error on OtherConditionValidation: {0}", this.Context);
            }
        }
    }

    public class MultipleChoisesValidation : OtherConditionValidation<MultipleChoises> 
    {
        public MultipleChoisesValidation(MultipleChoises context) : base(context)
        {
        }

        /// <summary>
        /// Requires a non-empty name, a Type of exactly "MultipleChoises" (case-sensitive) and a
        /// non-empty Value array.
        /// </summary>
        public override bool Requirement => 
            this.Context.Name != null && this.Context.Name != "" && 
            this.Context.Type != null && this.Context.Type == "MultipleChoises" &&
            this.Context.Value != null && this.Context.Value.Length != 0;
        

        /// <summary>
        /// Checks name, type and value in the same order as Requirement, throwing on the first that
        /// fails.
        /// </summary>
        public override void RequirementValidation()
        {
            if (this.Context.Name == null || this.Context.Name == "")
                throw new ValidationException(string.Format("Error on Name: {0}", this.Context.Name));
            if (this.Context.Type == null || this.Context.Type != "MultipleChoises")
                throw new ValidationException(string.Format("Error on Type: {0}", this.Context.Type));
            if (this.Context.Value == null || this.Context.Value.Length == 0)
                throw new ValidationException(string.Format("Error on Value: {0}", this.Context.Value));
        }

        public override string Message
        {
            get
            {
                return string.Format("Error on MultipleChoisesValidation: {0}", this.Context);
            }
        }
    }

    public class NumericalCompareValidation : OtherConditionValidation<NumericalCompare> 
    {
        public NumericalCompareValidation(NumericalCompare context) : base(context)
        {
        }

        /// <summary>
        /// Requires a non-empty name and a Type of exactly "Numerical". Value must be strictly
        /// positive, so 0 or a negative number fails.
        /// </summary>
        public override bool Requirement => 
            this.Context.Name != null && this.Context.Name != "" && 
            this.Context.Type != null && this.Context.Type == "Numerical" &&
            this.Context.Value > 0;
        

        /// <summary>
        /// Checks the name, then the type, throwing on the first that fails.
        /// </summary>
        public override void RequirementValidation()
        {
            if (this.Context.Name == null || this.Context.Name == "")
                throw new ValidationException(string.Format("Error on Name: {0}", this.Context.Name));
            if (this.Context.Type == null || this.Context.Type != "Numerical")
                throw new ValidationException(string.Format("Error on Type: {0}", this.Context.Type));
        }

        public override string Message
        {
            get
            {
                return string.Format("Error on NumericalCompareValidation: {0}", this.Context);
            }
        }
    }
}
