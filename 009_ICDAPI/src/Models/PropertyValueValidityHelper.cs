/*
 * Checks a comma-separated request value against a fixed list of allowed names chosen by property
 * kind, and returns the trimmed parts when every part is allowed. Three public static arrays hold
 * the allowed names, and GetValidValues picks one of them from the enum value it is given.
 */
namespace ICDAPI.Models;

public class PropertyValueValidityHelper
{
     private static char _delim = ',';

        public enum PropertyTypeEnumForValidity
        {
            IncludeProperty,
            PropertiesToBeSearchedLinearization,
            PropertiesToBeSearchedFoundation
        }
        public static (bool IsValid, string[] ValidValues) GetValidValues(string inputValue, PropertyTypeEnumForValidity propertyTypeForValidty)
        {
            string[] validValues;
            switch (propertyTypeForValidty)
            {
                case PropertyTypeEnumForValidity.IncludeProperty:
                    validValues = ValidValuesForIncludeProperty;
                    break;
                case PropertyTypeEnumForValidity.PropertiesToBeSearchedFoundation:
                    validValues = ValidValuesForPropertiesToBeSearchedFoundation;
                    break;
                case PropertyTypeEnumForValidity.PropertiesToBeSearchedLinearization:
                    validValues = ValidValuesForPropertiesToBeSearchedLinearization;
                    break;
                default:
                    // Any enum value outside the three known members is rejected without being
                    // matched against a list.
                    return (false, null);
            }

            // Parts are trimmed but empty parts are kept, so "ancestor, descendant" gives two
            // parts, and "ancestor," gives an empty second part that fails the check below.
            var inputValueSplit = inputValue.Split(_delim, StringSplitOptions.TrimEntries);
            if (inputValueSplit.Length == 0) return (false, null);
            
            foreach (var valueToBeChecked in inputValueSplit)
            {
                // Matching is case-sensitive and all-or-nothing: for example, "Title,title"
                // against the foundation list is invalid as a whole because of the second part.
                if (!validValues.Contains(valueToBeChecked)) return (false, null);
            }

            // The returned array holds the trimmed parts in input order, with duplicates kept.
            return (true, inputValueSplit);
        }
        public static string[] ValidValuesForIncludeProperty = new string[]
        {
            "ancestor",
             "descendant",
             "diagnosticCriteria"
        };
        public static string[] ValidValuesForPropertiesToBeSearchedLinearization = new string[]
        {
            "Title",
            "FullySpecifiedName",
            "Definition",
            "Exclusion",
            "IndexTerm",
            "RelatedImpairment",
            "CodingNote"
        };
        public static string[] ValidValuesForPropertiesToBeSearchedFoundation = new string[]
        {
            "Title",
            "Synonym",
            "NarrowerTerm",
            "FullySpecifiedName",
            "RelatedImpairment",
            "Definition",
            "Exclusion"
        };
}
