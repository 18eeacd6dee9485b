using System;

namespace DorisRuleEngine.DeathCertificate.Doris
{
    /// <summary>
    /// Receives the value from json operation
    /// substitution will always have a Code > SubCode, the code to be substituted on the left and the code to substitute on the right.
    /// Line is the line position where the substitution will occur
    /// </summary>
    public class CodeModification
    {
        /// <summary>
        /// When the modification type is add, the Code will be added at the end of the first field of part1
        /// When the modificaiton type is substitution, the Code will be replace by SubCode
        /// When the modificaiton type is remove, the Code will be removed from the certificate
        /// </summary>
        public const char TupleSep = ':';
        /// <summary>
        /// Text form is "Operation:Line:Code" with an optional "&gt;SubCode" for substitutions,
        /// e.g. "Substitution:2:A&gt;B".
        /// </summary>
        public const char SubstitutionSep = '>';
        public Condition Condition { get; set; }
        public string Code { get; set; }
        public string SubCode { get; set; }
        public OperationType Operation { get; set; }
        public int Line { get; set; }

        public CodeModification()
        {

        }
        public CodeModification(Condition condition, string code, string subCode, OperationType operation, int line)
        {
            Condition = condition;
            Code = code;
            SubCode = subCode;
            Operation = operation;
            Line = line;
        }

        public override string ToString()
        {
            return Serialize();
        }

        public string Serialize(Boolean isMarckdown = false)
        {
            if (isMarckdown)
            {
                // SubCode is written only for substitutions with a non-blank SubCode.
                return Operation.ToString() + TupleSep + Line.ToString() + TupleSep + Code + (Operation == OperationType.Substitution && SubCode != null && SubCode.Trim() != "" ? SubstitutionSep + SubCode : "");
            }
            return Code + (Operation == OperationType.Substitution && SubCode != null && SubCode.Trim() != "" ? SubstitutionSep + SubCode : "");
        }

        /// <summary>
        /// Human-readable form used by ToString; None and unknown operations give just the code.
        /// </summary>
        public string Serialize()
        {
            switch (Operation)
            {
                case OperationType.Substitution:
                    return "Substitute " + Code + (SubCode != null && SubCode.Trim() != "" ? SubstitutionSep + SubCode : "");

                case OperationType.Add:
                    return "Add " + Code;
                case OperationType.Remove:
                    return "Disregard " + Code;
            }
            return Code;
        }

        /// <summary>
        /// Expects at least three ':'-separated parts and an integer line, otherwise it throws; an
        /// unknown operation name leaves the default Operation.
        /// </summary>
        public static CodeModification GetCauseCondition(String input)
        {
            String[] parts = input.Split(TupleSep);
            CodeModification modification = new CodeModification();
            modification.Line = int.Parse(parts[1]);
            switch (parts[0])
            {
                case "None":
                    modification.Operation = OperationType.None;
                    break;
                case "Substitution":
                    modification.Operation = OperationType.Substitution;
                    break;
                case "Add":
                    modification.Operation = OperationType.Add;
                    break;
                case "Remove":
                    modification.Operation = OperationType.Remove;
                    break;
            }
            if (parts[2].Contains(SubstitutionSep))
            {
                // Only the text on each side of the first '>' is kept as Code and SubCode.
                String[] codes = parts[2].Split(SubstitutionSep);
                modification.Code = codes[0];
                modification.SubCode = codes[1];
            }
            else
            {
                modification.Code = parts[2];
            }
            return modification;
        }
    }
}
