/*
 * Checks one rule Action against a label map shared with other validations: AddCode actions
 * register their Label in it, and Select, IgnoreActive and IgnoreAllActive actions must name a
 * MatchLabel that is already registered. Requirement gives the answer as a bool, while
 * RequirementValidation throws a ValidationException for the first rule that fails. Both methods
 * write to the map, so actions have to be checked in order, with each AddCode before any action
 * that matches its label.
 */
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine.MainSteps
{
    public class ActionValidation : ValidationBase<Action>
    {
        /// <summary>
        /// Labels registered so far; only the keys are read, and every stored value is true. The
        /// dictionary comes from the caller, so each addition is seen by every validation that
        /// shares it.
        /// </summary>
        public Dictionary<string, bool> _environment;
        public ActionValidation(Action context, Dictionary<string, bool> environment) : base(context)
        {
            _environment = environment;
        }

        /// <summary>
        /// True only when MatchLabel is set and already registered, and for Select only when Value
        /// is "UCOD" or "potentialUCOD"; an action with no MatchLabel yields false whatever its
        /// operation. Example: AddCode with Label "A" and MatchLabel "A" returns true, because "A"
        /// is added before the lookup.
        /// </summary>
        public override bool Requirement {
            get
            {
                if (Context.Operation == ActionOperation.AddCode && Context.Label == null)
                {
                    return false;
                }
                else
                {
                    if (Context.Operation == ActionOperation.AddCode)
                    {
                        // Registers the label even when the Value check below fails, so this
                        // getter changes the map as well as reading it. An AddCode label is never
                        // null here.
                        _environment[Context.Label] = true;
                    }
                    if((Context.Operation == ActionOperation.Select &&  (Context.Value == "potentialUCOD" || Context.Value == "UCOD")) || Context.Operation != ActionOperation.Select)
                    {
                        if(Context.MatchLabel != null)
                        {
                            return _environment.ContainsKey(Context.MatchLabel);
                        }
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// The checks run in a fixed order and the first failure throws, so an AddCode with a null
        /// Label stops before anything is registered.
        /// </summary>
        public override void RequirementValidation()
        {
            if(Context.Operation == ActionOperation.AddCode && Context.Label == null)
            {
                throw new ValidationException($"Error on Operation: {Context.Operation}");
            }
            if (Context.Operation == ActionOperation.Select && (Context.Value != "potentialUCOD" && Context.Value != "UCOD"))
            {
                throw new ValidationException($"Error on Value missing on \"Select\" Name: {Context.Operation}");
            }
            // Only AddCode adds a label here, as in the getter above.
            if (Context.Operation == ActionOperation.AddCode)
            {
                _environment[Context.Label] = true;
            }
            if (Context.Operation == ActionOperation.Select || Context.Operation == ActionOperation.IgnoreActive || Context.Operation == ActionOperation.IgnoreAllActive)
            {
                if (Context.MatchLabel == null || !_environment.ContainsKey(Context.MatchLabel))
                {
                    throw new ValidationException($"Error on Match: {Context.MatchLabel}");
                }
            }
            // An empty string counts as missing here, the same as null.
            if (Context.Operation == ActionOperation.ReturnToStep)
            {
                if (Context.Value == null || Context.Value == "")
                {
                    throw new ValidationException($"Error on Value for \"ReturnToStep\": {Context.Value}");
                }
            }
        }

        public override string Message
        {
            get
            {
                return $"Error on ActionValidation: {Context}";
            }
        }
    }
}
