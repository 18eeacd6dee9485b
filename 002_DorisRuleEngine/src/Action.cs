/*
 * Models one rule action read from JSON: an operation, a selection order, an optional value and
 * label, and match labels. ToString turns the action plus the conditions it acted on into a
 * readable report line, and GetPriority maps each operation to a fixed number.
 */
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using OCT.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorisRuleEngine
{
	public class Action
	{
		[JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
		public string Label { get; set; }
		[JsonProperty("operation")]
		public ActionOperation Operation { get; set; }
		[JsonProperty("select")]
		public SelectOrder Select { get; set; }
		[JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
		public string Value { get; set; }

		[JsonProperty("matchLabel")]
		public string MatchLabel { get; set; }

		[JsonProperty("matchLabelAdditional")]
		public string MatchLabelAdditional { get; set; }

		/// <summary>
		/// Builds text from the operation alone. AddCode yields addCode's concept ID, or "" when
		/// addCode is null. SetWarning, SetError, ResetUCOD, ResetPotUCOD and unknown operations
		/// yield "".
		/// </summary>
		public string ToString(List<Condition> conditions, IConcept addCode, Classification cls)
		{
			switch (this.Operation)
			{
				case ActionOperation.AddCode:
					return addCode?.ConceptID ?? "";

				case ActionOperation.Select:
					// Value exactly "UCOD" selects the "tentative" wording; any other value, null
					// included, selects "potential". Both list every condition.
					if (this.Value == "UCOD")
						return $"Select tentative underlying cause: {String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)))}";
					else
						return $"Select potential underlying cause: {String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)))}";

				case ActionOperation.SetWarning:
					return "";

				case ActionOperation.SetError:
					return "";

				case ActionOperation.IgnoreAllActive:
					return $"Delete codes from certificate: {String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)))}";

				case ActionOperation.IgnoreActive:
					// First names only conditions[0] and Last only the final element; an empty
					// list leaves the code blank rather than throwing. Any other order lists every
					// condition.
					if (this.Select == SelectOrder.First)
						return $"Delete code from certificate: {(conditions.Count > 0 ? conditions[0].Concept.GetReadableId(cls) : "")}";
					else if (this.Select == SelectOrder.Last)
						return $"Delete code from certificate: {(conditions.Count > 0 ? conditions[conditions.Count - 1].Concept.GetReadableId(cls) : "")}";
					else
						return $"Delete codes from certificate: {String.Join(", ", conditions.Select(x => x.Concept.GetReadableId(cls)))}";

				case ActionOperation.ReturnToStep:
					return $"Recompute from: {this.Value}";
				case ActionOperation.ResetUCOD:
					return "";
				case ActionOperation.ResetPotUCOD:
					return "";
				default:
					return "";
			}
		}

		/// <summary>
		/// AddCode and ReturnToStep give 1. ResetUCOD, ResetPotUCOD and unrecognised operations
		/// give 3. Every other operation gives 0.
		/// </summary>
		public int GetPriority()
		{
			switch (this.Operation)
			{
				case ActionOperation.AddCode:
					return 1;

				case ActionOperation.Select:
					return 0;

				case ActionOperation.SetWarning:
					return 0;

				case ActionOperation.SetError:
					return 0;

				case ActionOperation.IgnoreAllActive:
					return 0;

				case ActionOperation.IgnoreActive:
					return 0;

				case ActionOperation.ReturnToStep:
					return 1;
				case ActionOperation.ResetUCOD:
					return 3;
				case ActionOperation.ResetPotUCOD:
					return 3;
				default:

					return 3;
			}
		}
	}
}
