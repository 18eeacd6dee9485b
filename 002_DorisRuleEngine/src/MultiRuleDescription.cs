/*
 * Holds up to four rule description templates (overview, short, full, markdown), each with
 * separate satisfied and not-satisfied text. AddToReport picks the text for the outcome and fills
 * placeholders through the Utils helpers. It then appends the result to the matching report string
 * on a UCComputed. GetShort and GetFull return raw template text with the $UCOD and $SEQ markers
 * stripped.
 */
using DorisRuleEngine.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection.Emit;

namespace DorisRuleEngine
{
	[Serializable]
	public class MultiRuleDescription
	{
		[JsonProperty("overview", NullValueHandling = NullValueHandling.Ignore)]
		public RuleDescription Overview { get; set; }
		[JsonProperty("short", NullValueHandling = NullValueHandling.Ignore)]
		public RuleDescription Short { get; set; }
		[JsonProperty("full", NullValueHandling = NullValueHandling.Ignore)]
		public RuleDescription Full { get; set; }
		[JsonProperty("markdown", NullValueHandling = NullValueHandling.Ignore)]
		public RuleDescription Markdown { get; set; }

		/// <summary>
		/// A null ucComputed means nothing is written. Each non-null template is handled on its
		/// own, in the order overview, short, full, markdown; a null template leaves its report
		/// untouched.
		/// </summary>
		public void AddToReport(UCComputed ucComputed, Condition ucod, List<Field> seq,
			Dictionary<Field, Dictionary<Condition, HashSet<string>>> fieldsLabel = null, bool satisfied = true, Condition ucodOld = null)
		{
			if (ucComputed == null) return;

			string description;
			if (this.Overview != null)
			{
				// A missing text for the chosen outcome becomes "", so the append below still
				// runs.
				if (satisfied)
					description = this.Overview.Satisfied ?? "";
				else
					description = this.Overview.NotSatisfied ?? "";

				// Substitution order: field labels only when fieldsLabel is given, then $UCOD from
				// ucod, then $SEQ from seq and ucod, and $OLD_UCOD only when ucodOld is supplied.
				if (fieldsLabel != null)
					description = Utils.Utils.ConvertStringDescriptionFileds(description, fieldsLabel);
				description = Utils.Utils.ConvertStringCode(description, ucod, "$UCOD");
				description = Utils.Utils.ConvertStringSequence(description, seq, ucod, "$SEQ");
				if (ucodOld != null)
					description = Utils.Utils.ConvertStringCode(description, ucodOld, "$OLD_UCOD");

				// A space is inserted only when the existing report ends with '.'. "A." plus "B"
				// gives "A. B", and "A" plus "B" gives "AB". A null report plus "B" gives "B". An
				// empty description after "A." still adds a trailing space.
				ucComputed.ReportOverview += ucComputed.ReportOverview != null && ucComputed.ReportOverview.EndsWith('.') ? " " + description : description;
			}
			// Same steps as the overview block, written to ReportShort.
			if (this.Short != null)
			{
				if (satisfied)
					description = this.Short.Satisfied ?? "";
				else
					description = this.Short.NotSatisfied ?? "";

				if (fieldsLabel != null)
					description = Utils.Utils.ConvertStringDescriptionFileds(description, fieldsLabel);
				description = Utils.Utils.ConvertStringCode(description, ucod, "$UCOD");
				description = Utils.Utils.ConvertStringSequence(description, seq, ucod, "$SEQ");
				if (ucodOld != null)
					description = Utils.Utils.ConvertStringCode(description, ucodOld, "$OLD_UCOD");

				ucComputed.ReportShort += ucComputed.ReportShort != null && ucComputed.ReportShort.EndsWith('.') ? " " + description : description;
			}
			// Same steps, written to ReportFull.
			if (this.Full != null)
			{
				if (satisfied)
					description = this.Full.Satisfied ?? "";
				else
					description = this.Full.NotSatisfied ?? "";

				if (fieldsLabel != null)
					description = Utils.Utils.ConvertStringDescriptionFileds(description, fieldsLabel);
				description = Utils.Utils.ConvertStringCode(description, ucod, "$UCOD");
				description = Utils.Utils.ConvertStringSequence(description, seq, ucod, "$SEQ");
				if (ucodOld != null)
					description = Utils.Utils.ConvertStringCode(description, ucodOld, "$OLD_UCOD");

				ucComputed.ReportFull += ucComputed.ReportFull != null && ucComputed.ReportFull.EndsWith('.') ? " " + description : description;
			}
			// Same steps, written to ReportMarkdown.
			if (this.Markdown != null)
			{
				if (satisfied)
					description = this.Markdown.Satisfied ?? "";
				else
					description = this.Markdown.NotSatisfied ?? "";

				if (fieldsLabel != null)
					description = Utils.Utils.ConvertStringDescriptionFileds(description, fieldsLabel);
				description = Utils.Utils.ConvertStringCode(description, ucod, "$UCOD");
				description = Utils.Utils.ConvertStringSequence(description, seq, ucod, "$SEQ");
				if (ucodOld != null)
					description = Utils.Utils.ConvertStringCode(description, ucodOld, "$OLD_UCOD");

				ucComputed.ReportMarkdown += ucComputed.ReportMarkdown != null && ucComputed.ReportMarkdown.EndsWith('.') ? " " + description : description;
			}
		}

		/// <summary>
		/// Removes $UCOD and $SEQ instead of substituting them. Other placeholders, such as
		/// $OLD_UCOD, stay as written. A null Short or null text yields "".
		/// </summary>
		public string GetShort(bool satisfied = true)
		{
			if (this.Short != null)
			{
				if (satisfied)
					return this.Short.Satisfied?.Replace("$UCOD", "").Replace("$SEQ", "") ?? "";
				else
					return this.Short.NotSatisfied?.Replace("$UCOD", "").Replace("$SEQ", "") ?? "";
			}
			return "";
		}

		/// <summary>
		/// Same as GetShort, but reads the Full template.
		/// </summary>
		public string GetFull(bool satisfied = true)
		{
			if (this.Full != null)
			{
				if (satisfied)
					return this.Full.Satisfied?.Replace("$UCOD", "").Replace("$SEQ", "") ?? "";
				else
					return this.Full.NotSatisfied?.Replace("$UCOD", "").Replace("$SEQ", "") ?? "";
			}
			return "";
		}
	}

	/// <summary>
	/// One satisfied/not-satisfied text pair. The second text is read from the hyphenated JSON key
	/// "not-satisfied".
	/// </summary>
	[Serializable]
	public class RuleDescription
	{
		[JsonProperty("satisfied", NullValueHandling = NullValueHandling.Ignore)]
		public string Satisfied { get; set; }
		[JsonProperty("not-satisfied", NullValueHandling = NullValueHandling.Ignore)]
		public string NotSatisfied { get; set; }
	}
}
