/*
 * Gives an expression evaluator its variables from one death certificate record. The constructor
 * stores three lookups in members inherited from ExpressionEvaluator: whether a named variable is
 * set, its numeric value, and its string value. Each lookup switches on a fixed list of variable
 * names and throws ArgumentException for any other name. A missing section or empty field reads as
 * not set, -1 or an empty string. A null certificate gives those same answers for every name, even
 * unknown ones.
 */
using System;
using Expressions;
using DorisRuleEngine.DeathCertificate.Doris;

namespace DorisRuleEngine.Utils
{
    /// <summary>
    /// Evaluator whose variable names map onto fields of a DeathCertificateDoris; the expression
    /// text goes straight to the base constructor, and the lookups are set afterwards in the body.
    /// </summary>
    public class DorisExpressionEvaluator : ExpressionEvaluator
    {

        /// <summary>
        /// Always reports false to the base evaluator; the class has no state that could change
        /// this answer.
        /// </summary>
        public override bool CheckVariables { get { return false; } }

        /// <summary>
        /// The lambdas capture dc and releaseYear, so each lookup reads the certificate's sections
        /// when it is called, not when the evaluator is built. Changes made to the record after
        /// construction are therefore seen during evaluation.
        /// </summary>
        public DorisExpressionEvaluator(DeathCertificateDoris dc, string expressionString, int releaseYear) : base(expressionString)
        {
            // Set-ness rule used in every case below: a nullable field counts as set only when its
            // section exists and HasValue is true, and a string field only when its section exists
            // and the string is neither null nor empty.
            IsSetValueDelegate = (s) =>
            {
                // The null check comes before the switch, so with no certificate any name,
                // including an undefined one, yields false instead of throwing.
                if (dc == null)
                {
                    return false;
                }
                switch (s)
                {
                    // Two-level guard: the section object is tested first, so a certificate
                    // without AdministrativeData reports the field unset instead of raising a null
                    // dereference.
                    case "AdministrativeDataSex":
                        if (dc.AdministrativeData == null || !dc.AdministrativeData.Sex.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "AdministrativeDataDateBirth":
                        // Date fields are strings, so an empty string counts as unset just like
                        // null; "" and a missing section both give false.
                        if (dc.AdministrativeData == null || string.IsNullOrEmpty(dc.AdministrativeData.DateBirth))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "AdministrativeDataDateDeath":
                        if (dc.AdministrativeData == null || string.IsNullOrEmpty(dc.AdministrativeData.DateDeath))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    // Surgery, Autopsy, MannerOfDeath, FetalOrInfantDeath and MaternalDeath
                    // sections are each optional; every case tests its own section for null before
                    // touching the field.
                    case "SurgeryWasPerformed":
                        if (dc.Surgery == null || !dc.Surgery.WasPerformed.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "AutopsyWasRequested":
                        if (dc.Autopsy == null || !dc.Autopsy.WasRequested.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "AutopsyFindings":
                        if (dc.Autopsy == null || !dc.Autopsy.Findings.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MannerOfDeath":
                        if (dc.MannerOfDeath == null || !dc.MannerOfDeath.MannerOfDeath.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MannerOfDeathPlaceOfOccuranceExternalCause":
                        if (dc.MannerOfDeath == null || !dc.MannerOfDeath.PlaceOfOccuranceExternalCause.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    // All FetalOrInfantDeath fields share the same section check, so one missing
                    // section makes all seven of its variables report unset together.
                    case "FetalOrInfantDeathMultiplePregnancy":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.MultiplePregnancy.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathStillborn":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.Stillborn.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathDeathWithin24h":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.DeathWithin24h.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathBirthWeight":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.BirthWeight.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathPregnancyWeeks":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.PregnancyWeeks.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathAgeMother":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.AgeMother.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MaternalDeathWasPregnant":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.WasPregnant.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MaternalDeathTimeFromPregnancy":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.TimeFromPregnancy.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MaternalDeathPregnancyContribute":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.PregnancyContribute.HasValue)
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    // EstimatedAge is read from AdministrativeData even though its variable name
                    // has no section prefix.
                    case "EstimatedAge":
                        if (dc.AdministrativeData == null || string.IsNullOrEmpty(dc.AdministrativeData.EstimatedAge)) {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    // SurgeryDate and SurgeryReason are text fields of the Surgery section and
                    // follow the null-or-empty rule, unlike SurgeryWasPerformed above, which uses
                    // HasValue.
                    case "SurgeryDate": 
                        if (dc.Surgery == null || string.IsNullOrEmpty(dc.Surgery.Date)) {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "SurgeryReason": 
                        if (dc.Surgery == null || string.IsNullOrEmpty(dc.Surgery.Reason)) {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MannerOfDeathDateOfExternalCauseOrPoisoning":
                        if (dc.MannerOfDeath == null || string.IsNullOrEmpty(dc.MannerOfDeath.DateOfExternalCauseOrPoisoning))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "MannerOfDeathDescriptionExternalCause":
                        if (dc.MannerOfDeath == null || string.IsNullOrEmpty(dc.MannerOfDeath.DescriptionExternalCause))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    case "FetalOrInfantDeathPerinatalDescription":
                        if (dc.FetalOrInfantDeath == null || string.IsNullOrEmpty(dc.FetalOrInfantDeath.PerinatalDescription))
                        {
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    // Any name without a case throws, including ReleaseYear, which only the
                    // numeric lookup knows.
                    default:
                        throw new ArgumentException("Variable " + s + " is not defined. ");
                }
            };
            // Numeric lookup: returns the field's value when it is present and -1 otherwise. A
            // missing certificate, a missing section and an empty nullable all give the same -1. A
            // field that really holds -1 cannot be told apart from a missing one here, so callers
            // that must separate them use the set-ness lookup.
            GetValueDelegate = (s) =>
            {
                // Checked before the switch, so a null certificate gives -1 for every name,
                // ReleaseYear included, and never throws.
                if (dc == null)
                {
                    return -1;
                }
                // Only the nullable numeric fields and ReleaseYear appear below. Date and text
                // variables such as AdministrativeDataDateBirth or SurgeryReason have no case
                // here, so asking for them numerically throws.
                switch (s)
                {               
                    // Example: a record with AdministrativeData whose Sex holds 2 returns 2; the
                    // same record with Sex unset returns -1.
                    case "AdministrativeDataSex":
                        if (dc.AdministrativeData == null || !dc.AdministrativeData.Sex.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.AdministrativeData.Sex.Value;
                        }
                    case "SurgeryWasPerformed":
                        if (dc.Surgery == null || !dc.Surgery.WasPerformed.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.Surgery.WasPerformed.Value;
                        }
                    case "AutopsyWasRequested":
                        if (dc.Autopsy == null || !dc.Autopsy.WasRequested.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.Autopsy.WasRequested.Value;
                        }
                    case "AutopsyFindings":
                        if (dc.Autopsy == null || !dc.Autopsy.Findings.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.Autopsy.Findings.Value;
                        }
                    case "MannerOfDeath":
                        if (dc.MannerOfDeath == null || !dc.MannerOfDeath.MannerOfDeath.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.MannerOfDeath.MannerOfDeath.Value;
                        }
                    case "MannerOfDeathPlaceOfOccuranceExternalCause":
                        if (dc.MannerOfDeath == null || !dc.MannerOfDeath.PlaceOfOccuranceExternalCause.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.MannerOfDeath.PlaceOfOccuranceExternalCause.Value;
                        }
                    case "FetalOrInfantDeathMultiplePregnancy":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.MultiplePregnancy.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.MultiplePregnancy.Value;
                        }
                    case "FetalOrInfantDeathStillborn":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.Stillborn.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.Stillborn.Value;
                        }
                    case "FetalOrInfantDeathDeathWithin24h":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.DeathWithin24h.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.DeathWithin24h.Value;
                        }
                    // BirthWeight, PregnancyWeeks and AgeMother are returned as stored; no unit
                    // conversion or range check is applied here.
                    case "FetalOrInfantDeathBirthWeight":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.BirthWeight.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.BirthWeight.Value;
                        }
                    case "FetalOrInfantDeathPregnancyWeeks":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.PregnancyWeeks.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.PregnancyWeeks.Value;
                        }
                    case "FetalOrInfantDeathAgeMother":
                        if (dc.FetalOrInfantDeath == null || !dc.FetalOrInfantDeath.AgeMother.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.FetalOrInfantDeath.AgeMother.Value;
                        }                       
                    // The MaternalDeath cases repeat the section-then-HasValue guard, so one
                    // missing MaternalDeath section makes all three return -1.
                    case "MaternalDeathWasPregnant":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.WasPregnant.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.MaternalDeath.WasPregnant.Value;
                        }
                    case "MaternalDeathTimeFromPregnancy":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.TimeFromPregnancy.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.MaternalDeath.TimeFromPregnancy.Value;
                        }
                    case "MaternalDeathPregnancyContribute":
                        if (dc.MaternalDeath == null || !dc.MaternalDeath.PregnancyContribute.HasValue)
                        {
                            return -1;
                        }
                        else
                        {
                            return dc.MaternalDeath.PregnancyContribute.Value;
                        }
                    // ReleaseYear ignores the certificate's contents and returns the constructor
                    // argument. It is reached only when dc is non-null, so with dc null it still
                    // yields -1 from the guard above.
                    case "ReleaseYear":
                        return releaseYear;
                    default:
                        throw new ArgumentException("Variable " + s + " is not defined. ");
                }
            };
            // String lookup for the date and text variables. A null certificate gives "" for any
            // name before the switch runs.
            GetStringValueDelegate = (s) =>
            {
                if (dc == null)
                {
                    return "";
                }
                // Two behaviours below: the birth and death date cases turn a null or empty field
                // into "". The other cases check only their section and return the field as
                // stored, which can be null when the section exists but the field was never
                // filled.
                switch (s)
                {
                    // Returns EstimatedAge unchanged once AdministrativeData exists, so the result
                    // can be null or empty.
                    case "EstimatedAge": 
                        if (dc.AdministrativeData == null) {
                            return "";
                        }
                        return dc.AdministrativeData.EstimatedAge;
                    // DateBirth and DateDeath go through the same null-or-empty test as the
                    // set-ness lookup, so a caller always gets a non-null string for them.
                    case "AdministrativeDataDateBirth":
                        if (dc.AdministrativeData == null || string.IsNullOrEmpty(dc.AdministrativeData.DateBirth))
                        {
                            return "";
                        }
                        else
                        {
                            return dc.AdministrativeData.DateBirth;
                        }
                    case "AdministrativeDataDateDeath":
                        if (dc.AdministrativeData == null || string.IsNullOrEmpty(dc.AdministrativeData.DateDeath))
                        {
                            return "";
                        }
                        else
                        {
                            return dc.AdministrativeData.DateDeath;
                        }
                    // Only the Surgery section is tested; Date is passed through as is.
                    case "SurgeryDate": 
                        if (dc.Surgery == null) {
                            return "";
                        }
                        return dc.Surgery.Date;
                    case "SurgeryReason": 
                        if (dc.Surgery == null) {
                            return "";
                        }
                        return dc.Surgery.Reason;
                    // Both MannerOfDeath text cases check only the section, then return the raw
                    // field.
                    case "MannerOfDeathDateOfExternalCauseOrPoisoning":
                        if (dc.MannerOfDeath == null) {
                            return "";
                        }
                        return dc.MannerOfDeath.DateOfExternalCauseOrPoisoning;
                    case "MannerOfDeathDescriptionExternalCause":
                        if (dc.MannerOfDeath == null)
                        {
                            return "";
                        }
                        return dc.MannerOfDeath.DescriptionExternalCause;
                    case "FetalOrInfantDeathPerinatalDescription":
                        if (dc.FetalOrInfantDeath == null)
                        {
                            return "";
                        }
                        return dc.FetalOrInfantDeath.PerinatalDescription;
                    // Numeric variables such as AdministrativeDataSex have no string case, so
                    // requesting them here throws with the variable name in the message.
                    default:
                        throw new ArgumentException("Variable " + s + " is not defined. ");
                }
            };
        }


    }
}
