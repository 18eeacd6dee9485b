/*
 * Renders Part 1 lines and Part 2 as one multiple-cause string from each condition's full code.
 * Codes within a line are joined by a comma, lines are joined by a bar, and Part 2 follows an
 * asterisk. Lines [A, B] and [C] with Part 2 [D] give "A, B | C * D".
 */
using OCT.Base;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    public static class MultipleCauseCoding
    {
        public static string GetMultipleCauseCoding(this Field field)
        {
            if (field != null && field.Conditions.Count > 0)
                return string.Join(", ", field.Conditions.Where(c => !c.IsEmpty()).Select(c => c.GetFullCode()));
            return string.Empty;
        }

        public static string GetMultipleCauseCoding(this List<Field> part1, Field part2)
        {
            string theCode = string.Empty;

            if (part1 != null && part1.Count > 0)
                theCode += string.Join(" | ", part1.Where(f => !f.IsEmpty()).Select(f => f.GetMultipleCauseCoding()));

            // The asterisk is added only when Part 1 produced text, so a certificate with only
            // Part 2 yields just its codes.
            if (theCode != string.Empty && part2 != null && !part2.IsEmpty())
            {
                theCode += " * ";
            }

            if (part2 != null && !part2.IsEmpty())
                theCode += part2.GetMultipleCauseCoding();

            return theCode;
        }
    }
}
