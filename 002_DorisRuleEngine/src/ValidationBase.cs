/*
 * Checks a rule-set model in two ways per validator: reading IsValid returns a bool built from
 * Requirement, while Validate runs RequirementValidation, which throws ValidationException at the
 * first broken rule. RuleSetValidation walks the rules, and each RuleValidation owns a label
 * dictionary that it clears and then hands, in order, to its condition validators and then its
 * action validators. Labels registered by earlier conditions and by AddCode actions are the only
 * ones that later binary conditions and actions can match. Several Requirement getters write into
 * that shared dictionary, so reading them has side effects and the order of reads matters. The
 * file also declares the operation enums that rules refer to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine
{
	
	/// <summary>
	/// Offers two ways to check the same object: IsValid reports without throwing, Validate throws
	/// on failure, and Message describes the object for error output.
	/// </summary>
	public interface IValidation
	{
	    bool IsValid { get; }
	    void Validate();
		string Message { get; }
	}

	/// <summary>
	/// Decorator base for the Validation.
	/// Use this base to implement a specific 'contextuel' validation.
	/// </summary>
	/// <typeparam name="T">Type of the object to be validated</typeparam>
	public abstract class ValidationBase<T>:IValidation
		where T:class
    {
	    /// <summary>
	    /// Set once by the constructor and never null afterwards, so subclasses read Context
	    /// without null checks.
	    /// </summary>
	    protected T Context { get; private set; }
	    /// <summary>
	    /// The non-throwing check; several overrides also register labels in a shared dictionary
	    /// when read.
	    /// </summary>
	    public abstract bool Requirement { get; }
		/// <summary>
		/// The throwing counterpart of Requirement, run by Validate.
		/// </summary>
		public abstract void RequirementValidation();
		protected ValidationBase(T context)
		{
			// A null context is rejected here so that no subclass check can start on a missing
			// object.
			if (context == null) throw new ArgumentNullException("context");
			this.Context = context;
		}

 
		/// <summary>
		/// Only delegates and does not consult Condition, so the throwing checks run even where
		/// IsValid would treat the requirement as not applicable.
		/// </summary>
		public	void Validate()
		{
			this.RequirementValidation();
		}

        /// <summary>
        /// If true the requirement should be enforced
        /// </summary>
		public virtual bool Condition
		{
			// The default of true makes IsValid equal to Requirement; no class in this file
			// overrides it.
			get { return true; }
		}

		public bool IsValid
		{
			// Requirement is evaluated on every read, so any label registration it performs is
			// repeated on each read.
			get { return ValidationBase<T>.Implication(this.Condition, this.Requirement); }
		}

		static bool Implication(bool condition, bool requirement)
		{
			// Logical implication: the result is false only when condition is true and requirement
			// is false. Because the non-short-circuit | is used and both arguments are evaluated
			// before the call, Requirement always runs, even when the condition is false.
			return !condition | requirement;
		}

		public abstract string Message { get; }
    }


    #region ====================-!!! RULE SET VALIDATION !!!-====================
    /// <summary>
    /// Each rule is checked with its own new RuleValidation, and therefore its own dictionary, so a
    /// label used in one rule never clashes with the same label in another rule.
    /// </summary>
    public class RuleSetValidation : ValidationBase<RuleSet>
    {
        public RuleSetValidation(RuleSet context) : base(context)
        { 
        }

        public override bool Requirement
        {
            get
            {
                // TrueForAll stops at the first invalid rule and returns true for an empty array;
                // a null Rules array makes it throw ArgumentNullException.
                return Array.TrueForAll(Context.Rules, element => new RuleValidation(element).IsValid
                );
            }
        }

        public override void RequirementValidation()
        {
            // The first rule whose validation throws ends the loop, so later rules are not
            // checked.
            foreach (Rules rule in Context.Rules)
            {
                new RuleValidation(rule).Validate();
            }
        }

        public override string Message
        {
            get
            {
                // The text holds the overall bool followed by the messages of the invalid rules,
                // joined by commas. When every rule is valid it reads "Rules: True, .". Each
                // invalid rule is validated again from scratch to produce its message.
                return String.Format("Rules: {0}, {1}."
                    , Array.TrueForAll(Context.Rules, element => new RuleValidation(element).IsValid)
                    , String.Join(", ", Context.Rules.Where(x => !new RuleValidation(x).IsValid)
                            .Select(x => new RuleValidation(x).Message))); // using LINQ
            }
        }
    }
    #endregion

    public class RuleValidation : ValidationBase<Rules>
    {
        /// <summary>
        /// Maps each label declared so far in this rule to true; only the presence of a key is ever
        /// tested.
        /// </summary>
        public Dictionary<string, bool> _environment = new Dictionary<string, bool>();
        public RuleValidation(Rules context) : base(context)
        {
        }

        public override bool Requirement
        {
            get
            {
                // Only an empty Name fails here; a null Name passes.
                if (Context.Name != null && Context.Name.Length <= 0)
                    return false;

                // Reading Requirement rebuilds the labels in _environment, so repeated reads of
                // IsValid on the same instance agree.
                _environment.Clear();
                // Conditions run first so that their labels exist before actions look them up.
                // TrueForAll stops at the first failing condition, which leaves the labels of
                // later conditions unregistered.
                if (Context.RuleConditions != null && !Array.TrueForAll(Context.RuleConditions, element => CheckCondition(element, _environment)))
                    return false;

                if (Context.OtherCondition != null && !Array.TrueForAll(Context.OtherCondition, element => CheckOtherCondition(element)))
                    return false;

                // Actions receive the same dictionary, so a label added by an AddCode action is
                // visible to the actions after it.
                if (Context.Actions != null && !Array.TrueForAll(Context.Actions, element => new ActionValidation(element, _environment).IsValid))
                    return false;
                
                return true;
            }
        }
        public override void RequirementValidation()
        {
            // A null RuleConditions or Actions array is treated as empty, as in Requirement.
            _environment.Clear();
            // Conditions are matched with is, so subclasses are validated too; a condition of any
            // other type is skipped.
            foreach (RuleCondition cond in Context.RuleConditions ?? new RuleCondition[0])
            {
                if (cond is UnaryRuleCondition)
                {
                    new UnaryRuleConditionValidation((UnaryRuleCondition)cond, _environment).Validate();
                }
                else if (cond is BinaryRuleCondition)
                {
                    new BinaryRuleConditionValidation((BinaryRuleCondition)cond, _environment).Validate();
                }
            }
            if (Context.OtherCondition != null)
            {
                foreach (OtherCondition cond in Context.OtherCondition)
                {
                    if (cond is MultipleChoises)
                    {
                        new MultipleChoisesValidation((MultipleChoises)cond).Validate();
                    }
                    else if (cond is NumericalCompare)
                    {
                        new NumericalCompareValidation((NumericalCompare)cond).Validate();
                    }
                }
            }
            // Actions are checked after all conditions, in the same order Requirement uses, so
            // that the labels they match are already present.
            foreach (Action action in Context.Actions ?? new Action[0])
            {
                new ActionValidation(action, _environment).Validate();
            }
        }

        public override string Message
        {
            get
            {
                // Reading IsValid reruns Requirement, which clears and rebuilds _environment.
                if (IsValid)
                    return "";

                return String.Format("Error on RuleValidation: {0}", Context.Name);
            }
        }
        bool CheckCondition(RuleCondition element, Dictionary<string, bool> environment)
        {
            // Uses exact type equality, so a derived type or any other RuleCondition type counts
            // as valid without being checked.
            if (element.GetType() == typeof(UnaryRuleCondition))
            {
                return new UnaryRuleConditionValidation((UnaryRuleCondition)element, environment).IsValid;

            }
            if (element.GetType() == typeof(BinaryRuleCondition))
            {
                return new BinaryRuleConditionValidation((BinaryRuleCondition)element, environment).IsValid;

            }
            return true;
        }
        /// <summary>
        /// Same exact-type dispatch as CheckCondition; unknown types return true.
        /// </summary>
        bool CheckOtherCondition(OtherCondition element)
        {
            if (element.GetType() == typeof(MultipleChoises))
            {
                return new MultipleChoisesValidation((MultipleChoises)element).IsValid;

            }
            if (element.GetType() == typeof(NumericalCompare))
            {
                return new NumericalCompareValidation((NumericalCompare)element).IsValid;
            }
            return true;
        }
    }

    /// <summary>
    /// Holds a reference to the caller's dictionary rather than a copy, so labels registered here
    /// are seen by the owning RuleValidation and by every later validator. The base versions accept
    /// everything.
    /// </summary>
    public class ConstraintsValidation<T> : ValidationBase<T>
        where T : RuleCondition
    {
        public Dictionary<string, bool> _environment;
        public ConstraintsValidation(T context, Dictionary<string, bool> environment) : base(context)
        {
            this._environment = environment;
        }

        public override bool Requirement
        {
            get
            {
                return true;
            }
        }

        public override void RequirementValidation()
        {
        }
        private bool CheckURI(string uri)
        {
            return true;
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on ConditionValidation: {0}", Context);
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
            get
            {
                // The duplicate check comes before registration, so reading IsValid twice on the
                // same instance with the same dictionary gives false the second time. The label
                // stays registered even when the MatchSet check below fails.
                if (Context.Label == null || _environment.ContainsKey(Context.Label))
                    return false;
                _environment[Context.Label] = true;

                if (Context.MatchSet == null || Context.MatchSet.Length <= 0)
                    return false;

                return true;
            }
        }

        public override void RequirementValidation()
        {
            if (Context.Label == null || _environment.ContainsKey(Context.Label))
                throw new ValidationException(String.Format("Error on Label: {0}", Context.Label));

            // Only a non-null, empty MatchSet throws here; a null MatchSet passes.
            if (Context.MatchSet != null && Context.MatchSet.Length <= 0)
                throw new ValidationException(String.Format("Error on Match: {0}", Context.MatchSet));

            // The label is registered only after both checks pass, so a failed condition leaves
            // the dictionary unchanged.
            _environment[Context.Label] = true;
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on UnaryRuleConditionValidation: {0}", Context);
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
                // All of the new labels are tested before any of them is registered, so an early
                // return leaves the dictionary unchanged. LabelOpPairAddCode is optional and is
                // checked only when it is set.
                if (Context.LabelOp1 == null || _environment.ContainsKey(Context.LabelOp1)
                    || Context.LabelOp2 == null || _environment.ContainsKey(Context.LabelOp2)
                    || (Context.LabelOpPairAddCode != null && _environment.ContainsKey(Context.LabelOpPairAddCode)))
                    return false;

                // Computed before this condition's own labels are added, so it can match only
                // labels from earlier conditions. Example: with unary labels A and B already
                // present, MatchLabel1 A and MatchLabel2 B give true, and then C and D from
                // LabelOp1 and LabelOp2 are added.
                bool b = (Context.MatchLabel1 != null && _environment.ContainsKey(Context.MatchLabel1) && Context.MatchLabel2 != null && _environment.ContainsKey(Context.MatchLabel2));

                // Registration happens even when b is false, so later conditions still see these
                // labels.
                _environment[Context.LabelOp1] = true;
                _environment[Context.LabelOp2] = true;
                if (Context.LabelOpPairAddCode != null)
                    _environment[Context.LabelOpPairAddCode] = true;

                return b;
            }
        }

        public override void RequirementValidation()
        {
            if (Context.LabelOp1 == null || _environment.ContainsKey(Context.LabelOp1))
                throw new ValidationException(String.Format("Error on Label: {0}", Context.LabelOp1));

            if (Context.LabelOp2 == null || _environment.ContainsKey(Context.LabelOp2))
                throw new ValidationException(String.Format("Error on Label: {0}", Context.LabelOp2));

            if (Context.LabelOpPairAddCode != null && _environment.ContainsKey(Context.LabelOpPairAddCode))
                throw new ValidationException(String.Format("Error on Label: {0}", Context.LabelOpPairAddCode));
            
            // A pair label needs PairMatch as well.
            if (Context.LabelOpPairAddCode != null && Context.PairMatch == null)
                throw new ValidationException(String.Format("Error on LabelOpPairAddCode, checkPairInExternalFile is missing: {0}", Context.LabelOpPairAddCode));

            // Each match label must be non-empty and must already have been registered by an
            // earlier condition.
            if (Context.MatchLabel1 == null || Context.MatchLabel1.Length <= 0 || !_environment.ContainsKey(Context.MatchLabel1))
                throw new ValidationException(String.Format("Error on Match: {0}", Context.MatchLabel1));

            if (Context.MatchLabel2 == null || Context.MatchLabel2.Length <= 0 || !_environment.ContainsKey(Context.MatchLabel2))
                throw new ValidationException(String.Format("Error on Match: {0}", Context.MatchLabel2));
            

            // LabelOpPairAddCode is recorded here as in Requirement.
            _environment[Context.LabelOp1] = true;
            _environment[Context.LabelOp2] = true;
            if (Context.LabelOpPairAddCode != null)
                _environment[Context.LabelOpPairAddCode] = true;
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on UnaryRuleConditionValidation: {0}", Context);
            }
        }
    }
    /// <summary>
    /// Base for conditions that neither read nor write labels, so it takes no dictionary; by
    /// default it accepts everything.
    /// </summary>
    public class OtherConditionValidation<T> : ValidationBase<T>
        where T : OtherCondition
    {
        public OtherConditionValidation(T context) : base(context)
        {
        }

        public override bool Requirement
        {
            get
            {
                return true;
            }
        }

        public override void RequirementValidation()
        {
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on OtherConditionValidation: {0}", Context);
            }
        }
    }

    public class MultipleChoisesValidation : OtherConditionValidation<MultipleChoises>
    {
        public MultipleChoisesValidation(MultipleChoises context) : base(context)
        {
        }
        public override bool Requirement
        {
            get
            {
                // Type must equal "MultipleChoises" exactly, including case, and Value must hold
                // at least one element.
                if (Context.Name == null || Context.Name == ""
                    || Context.Type == null || Context.Type != "MultipleChoises" || Context.Value == null || Context.Value.Length == 0)
                    return false;

                return true;
            }
        }

        public override void RequirementValidation()
        {
            if (Context.Name == null || Context.Name == "")
                throw new ValidationException(String.Format("Error on Name: {0}", Context.Name));

            if (Context.Type == null || Context.Type != "MultipleChoises")
                throw new ValidationException(String.Format("Error on Type: {0}", Context.Type));

            if (Context.Value == null || Context.Value.Length == 0)
                throw new ValidationException(String.Format("Error on Value: {0}", (object)Context.Value));
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on MultipleChoisesValidation: {0}", Context);
            }
        }
    }
    public class NumericalCompareValidation : OtherConditionValidation<NumericalCompare>
    {
        public NumericalCompareValidation(NumericalCompare context) : base(context)
        {
        }
        public override bool Requirement
        {
            get
            {
                // Requirement also demands a positive Value, so zero or a negative Value fails
                // here.
                if (Context.Name == null || Context.Name == ""
                    || Context.Type == null || Context.Type != "Numerical" || Context.Value <= 0)
                    return false;

                return true;
            }
        }

        public override void RequirementValidation()
        {
            // Only Name and Type are checked here; Value is not checked, so a zero or negative
            // Value passes Validate.
            if (Context.Name == null || Context.Name == "")
                throw new ValidationException(String.Format("Error on Name: {0}", Context.Name));

            if (Context.Type == null || Context.Type != "Numerical")
                throw new ValidationException(String.Format("Error on Type: {0}", Context.Type));
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on NumericalCompareValidation: {0}", Context);
            }
        }
    }


    public class ActionValidation : ValidationBase<Action>
    {
        public Dictionary<string, bool> _environment;
        public ActionValidation(Action context, Dictionary<string, bool> environment) : base(context)
        {
            this._environment = environment;
        }

        public override bool Requirement
        {
            get
            {
                // An AddCode action must name the label it adds.
                if (Context.Operation == ActionOperation.AddCode && Context.Label == null)
                    return false;
                // An AddCode action registers its Label before its own MatchLabel is looked up.
                if (Context.Operation == ActionOperation.AddCode)
                    _environment[Context.Label] = true;

                // && binds tighter than ||, so this reads as (Select with Value potentialUCOD or
                // UCOD) or any operation that is not Select. A Select with any other Value gives
                // false. Every other operation, ReturnToStep included, needs a registered
                // MatchLabel here. Example: AddCode with Label X and MatchLabel X gives true,
                // because X was registered just above.
                if (Context.Operation == ActionOperation.Select && (Context.Value == "potentialUCOD" || Context.Value == "UCOD") || Context.Operation != ActionOperation.Select)
                {
                    if (Context.MatchLabel == null)
                    {
                        return false;
                    }
                    return _environment.ContainsKey(Context.MatchLabel);
                }
                return false;
            }
        }

        public override void RequirementValidation()
        {
            if (Context.Operation == ActionOperation.AddCode && Context.Label == null)
                throw new ValidationException(String.Format("Error on Operation: {0}", Context.Operation));

            // A Select whose Value is neither of the two accepted strings throws before its
            // MatchLabel is looked at.
            if (Context.Operation == ActionOperation.Select && Context.Value != "potentialUCOD" && Context.Value != "UCOD")
                throw new ValidationException(String.Format("Error on Value missing on \"Select\" Name: {0}", Context.Operation));

            if (Context.Operation == ActionOperation.AddCode)
                _environment[Context.Label] = true;
            // In Validate, only these three operations need a registered MatchLabel; every other
            // operation passes without one.
            if(Context.Operation == ActionOperation.Select || Context.Operation == ActionOperation.IgnoreActive || Context.Operation == ActionOperation.IgnoreAllActive)
                if (Context.MatchLabel == null || !_environment.ContainsKey(Context.MatchLabel))
                    throw new ValidationException(String.Format("Error on Match: {0}", Context.MatchLabel));
            // ReturnToStep needs a non-empty Value.
            if (Context.Operation == ActionOperation.ReturnToStep)
            {
                if (Context.Value == null || Context.Value == "")
                    throw new ValidationException(String.Format("Error on Value for \"ReturnToStep\": {0}", Context.Value));
            }
                
        }

        public override string Message
        {
            get
            {
                return String.Format("Error on ActionValidation: {0}", Context);
            }
        }
    }
    #region ====================-!!! ENUM DEFINITIONS !!!-====================
    /// <summary>
    /// ENUM definitions
    /// </summary>
    public enum SelectOrder
    {
        /// <summary>
        /// Each member carries an explicit number, so reordering the members does not change their
        /// numeric values.
        /// </summary>
        All = 0, Last = 1, First = 2, Priority = 3
    }
    
    public enum RuleSetEvSeq
    {
        /// <summary>
        /// Implicit values from 0 to 3 in declaration order, so inserting or reordering members
        /// changes their numbers.
        /// </summary>
        SingleSeq, SingleSeqOfPairs, MultipleSeq, MultipleSeqOfPairs
    }
    public enum CauseUnaryOperation
    {
        AllOfP1, AllOfP2, AllOfP1P2, IsFirstField, IsLastField, IsFirstConditionInTheField, IsLastConditionInTheField,
        OneOfP1, IsPotentialUCOD, IsNotPotentialUCOD, IsUCOD, IsNotUCOD, OneOfP2, OneOfP1P2, FirstColumn, NotFirstColumn,
        SameUCInOneOfTheSteps, NotSameUCInOneOfTheSteps, IsResidual, IsOtherSpecified, IsUnspecified, HasDurationSet, WithinDuration, AfterDuration, AgeInRange, AgeOutOfRange
    }

    public enum CauseBinaryOperation
    {
        Dueto, ReportedAsTheCauseOf, MoreGeneral, SupersetOf, AsAnObviousCauseOf, BeforeDiffLinesP1, BeforeSameOrDiffLinesP1P2,
        BeforeSameLine, BeforeDiffLinesOrSameLineP1P2, CausingCondition, Manifestation, SameID, DifferentFrom, DurationIsShorterOrEqual, DurationIsShorter, DurationIsEqual
    }

    public enum GlobalOperation
    {
        SingleCodeInTheCertificate, SingleUsedLineInPart1, NoCodeInPart1, OneOfTheStepsWasApplied, AllStepsWasApplied, 
        AllStepsWasNotApplied
    }

    public enum NCompare
    {
        Less = 0, Greater = 1, Equal = 2, LessEq = 3, GreaterEq = 4
    }

    public enum MCCompare
    {
        OneOf = 0, All = 1, Equivalent = 2
    }

    public enum ActionOperation
    {
        /// <summary>
        /// Members after SetError continue the numbering implicitly, IgnoreAllActive as 6,
        /// IgnoreActive as 7 and so on, so inserting a member there shifts every number that
        /// follows it.
        /// </summary>
        Select = 0, AddCode = 1, AddPostcoordination = 2, SetFlag = 3, SetWarning = 4, SetError = 5, IgnoreAllActive, IgnoreActive, GoToStep, ReturnToStep, RepeatSteps, DeleteSteps,
        DeleteAllSteps, ResetUCOD, ResetPotUCOD, SaveSequence, RecodeToMaternal, RecodeToPerinatal, 
    }
    public enum SpecialAction
    {
        SwithSequenceWithSaved
    }
    #endregion
}
