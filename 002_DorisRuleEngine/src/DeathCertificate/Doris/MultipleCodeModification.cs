/*
 * Pairs a target CodeModification with an optional related one and writes the pair as one string
 * joined by '-', or parses that string back; with no related item only the target is written.
 */
namespace DorisRuleEngine.DeathCertificate.Doris
{
    public class MultipleCodeModification
	{
		public const char PairSep = '-';
		public CodeModification Target { get; set; }

		public CodeModification InRelationOf { get; set; }
		
		public MultipleCodeModification() {  }

		public MultipleCodeModification(CodeModification target, CodeModification inRelationOf)
		{
			Target = target;
			InRelationOf = inRelationOf;
		}

		public string Serialize(bool isMarckdown = false)
		{
			return Target.Serialize(isMarckdown) + (InRelationOf != null ? PairSep + InRelationOf.Serialize(isMarckdown) : "");
		}

        public override string ToString()
        {
			return Target.ToString() + (InRelationOf != null ? PairSep + InRelationOf.ToString() : "");
        }

		// Deserialize from string to MultipleCodeModification object
		public static MultipleCodeModification Deserialize(string input)
		{
			MultipleCodeModification multiple = new MultipleCodeModification();
			// With a '-' present, the first piece becomes Target and the second InRelationOf, and
			// any further pieces are ignored. Without one, the whole input is the target and
			// InRelationOf stays null.
			if (input.Contains(PairSep))
			{
				string[] parts = input.Split(PairSep);
				multiple.Target = CodeModification.GetCauseCondition(parts[0]);
				multiple.InRelationOf = CodeModification.GetCauseCondition(parts[1]);
			}
			else
			{
				multiple.Target = CodeModification.GetCauseCondition(input);
			}
			return multiple;
		}
	}
}
