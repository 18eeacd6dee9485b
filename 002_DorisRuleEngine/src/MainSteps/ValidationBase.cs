/*
 * A generic validator base. Validate runs the throwing checks, and IsValid returns Condition
 * implies Requirement. Condition defaults to true, so IsValid equals Requirement unless it is
 * overridden. A null context is rejected when the validator is built.
 */
using DorisRuleEngine.Utils;
using OCT.Base;

namespace DorisRuleEngine.MainSteps
{

    // base class for validation
    public abstract class ValidationBase<T> : IValidation where T : class
    {
        public abstract bool Requirement { get; }
        protected T Context { get; private set; }

        protected ValidationBase(T context)
        {
            if (context == null) 
            {
                throw new ArgumentNullException(nameof(context));
            }

            this.Context = context;
        }

        public void Validate()
        {
            RequirementValidation();
        }

        public abstract void RequirementValidation();

        public virtual bool Condition => true;

        public bool IsValid => Implication(this.Condition, this.Requirement);

        private static bool Implication(bool condition, bool requirement)
        {
          // The non-short-circuit | always evaluates Requirement, so side effects inside it, such
          // as recording labels, happen even when Condition is false.
          return !condition | requirement;
        }

        public abstract string Message { get; }
    }
}
