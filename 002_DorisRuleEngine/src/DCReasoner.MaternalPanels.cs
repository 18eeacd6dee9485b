/*
 * Handles maternal-death cases for a computed underlying cause (UC) by sorting each case into one
 * of three bands. The band comes from the duration on the UC's first condition, or, when that
 * duration is empty, from the certificate's MaternalDeath.TimeFromPregnancy: within 42 days, from
 * 42 days to 1 year, or 1 year and more. MaternalPanel2 recodes the UC, either to a certificate
 * condition from a set tied to the band or to a code from _addCodes, and then post-coordinates the
 * new UC with the old one. MaternalPanel3 keeps the UC and post-coordinates it with matching
 * conditions or an added code. MaternalPanel4 either post-coordinates with a pregnancy code or
 * recodes. The methods share this partial class's _certificate and _addCodes, and most branches
 * append one identical sentence to both ReportShort and ReportFull.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OCT.Base;
using OCT.PostCoordination;
using DorisRuleEngine.Utils;

using Newtonsoft.Json;

namespace DorisRuleEngine
{
    /// <summary>
    /// Class to hold reasoning fields (to avoid having to pass them along function calls)
    /// </summary>
    public partial class DCReasoner
    {
		/// <summary>
		/// Recodes the UC when it must move into a maternal category. The first branch takes a
		/// non-empty duration within P42D (e.g. P30D), or an empty duration with no MaternalDeath
		/// record or a TimeFromPregnancy of null, 0, 1 or 9. The second takes a duration after P42D
		/// and within P1Y (e.g. P90D), or an empty duration with TimeFromPregnancy 2. The third
		/// takes a duration after P1Y (e.g. P2Y). Anything else falls to a plain PregnancyCondition
		/// selection. The first matching branch wins.
		/// </summary>
		public void MaternalPanel2()
		{
			/* UC is pregnat, and delay with pregnancy is < 42 days, there is maternal death information that indicates questionable delay with pregnancy or <42 days
			 * Routine procedure.
			 * Use information for maternal death in UCOD if not already in UCOD
			 * In addition, enter UC in intermediary field.
			 * Map it in appropriate list depending on concept
			 */
			if ((!this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() &&
				this._certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P42D"))) ||
				(this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && (
					this._certificate.MaternalDeath == null ||
					this._certificate.MaternalDeath.TimeFromPregnancy == null ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 0 ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 1 ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 9)))
			{
				// The old first condition is kept by reference so that, after recoding, the code
				// can tell whether the UC changed and can use the old condition as the stem for
				// post-coordination.
				var temp = this._certificate.UCComputed.UC.GetFirstCondition();
				// Infectious and parasitic UCs are checked before the general case because they
				// use their own target set and fallback code.
				if (IsUcInSet("CertainInfectiousOrParasiticDiseases"))
				{
					// A condition on the certificate that is in the set is preferred over a
					// generic code from _addCodes.
					if (this.AnyP1P2Set("MaternalInfectiousDiseasesClassifiableElsewhereButComplicatingPregnancy"))
					{
						// Builds the field condition that Select uses to pick a condition from the
						// set for the new UCOD.
						var fieldConceptCondition = this.InitFieldsWithCondition("MaternalInfectiousDiseasesClassifiableElsewhereButComplicatingPregnancy", "newUCOD");
						// Select picks from Part1 only, in priority order, so the first condition
						// of the UC may now be a different object than temp.
						this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
						// The report is written after Select so that TheCode() shows the new UC
						// code, not the old one.
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC in Chapter 1.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC in Chapter 1.");
					}
					else if (_addCodes.ContainsKey("MaternalInfectiousDiseasesClassifiableElsewhereButComplicatingPregnancyUnspecified")){
						// Builds a fresh condition with a null second argument from the configured
						// fallback code when no certificate condition matched.
						var c = new Condition(_addCodes["MaternalInfectiousDiseasesClassifiableElsewhereButComplicatingPregnancyUnspecified"], null);
						// AddNewConditionAndSetUCOD makes this new condition the UC, so the
						// reference check below sees a change and post-coordinates it with temp.
						AddNewConditionAndSetUCOD(c);
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter in Chapter 1.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter in Chapter 1.");
					}
					else
					{
						// Reached only when the UC is infectious, no certificate condition is in
						// the set and the fallback key is absent from _addCodes; the rest of the
						// method is then skipped.
						throw new Exception("Maternal case cannot be handled.");
					}
				}
				else if (!IsUcInSet("CertainInfectiousOrParasiticDiseases") && 
					!IsUcInSet("PregnancyChildbirthAndThePuerperium"))
				{
					// A UC that is already in the pregnancy chapter set matches neither this
					// branch nor the one above, so it is left unchanged and no post-coordination
					// happens.
					if (this.AnyP1P2Set("CertainMaternalDiseasesClassifiableElsewhereButComplicatingPregnancy"))
					{
						var fieldConceptCondition = this.InitFieldsWithCondition("CertainMaternalDiseasesClassifiableElsewhereButComplicatingPregnancy", "newUCOD");
						this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 1 and 18.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 1 and 18.");
					} else if (_addCodes.ContainsKey("CertainMaternalDiseasesClassifiableElsewhereButComplicatingPregnancyUnspecified")){
						// Same fallback pattern as the infectious case, but with the general
						// maternal code.
						var c = new Condition(_addCodes["CertainMaternalDiseasesClassifiableElsewhereButComplicatingPregnancyUnspecified"], null);
						AddNewConditionAndSetUCOD(c);
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 1 and 18.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 1 and 18.");
					}
					else
					{
						throw new Exception("Maternal case cannot be handled.");
					}
				}

				// Post-coordinates only when the first UC condition is a different object from the
				// saved one. If the UC was unchanged, or Select returned the same condition, this
				// is skipped, so a condition is never post-coordinated with itself.
				if (!Object.ReferenceEquals(this._certificate.UCComputed.UC.GetFirstCondition(), temp))
				{
					// The new UC is the stem and the previous UC is attached to it; each call gets
					// its own empty list.
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), temp, new List<String>());
				}
			}
			else if ((
					!this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() &&
					this._certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P42D")) &&
					this._certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P1Y"))
					)|| (
					this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() &&
					this._certificate.MaternalDeath != null &&
					this._certificate.MaternalDeath.TimeFromPregnancy == 2))
			{
				// Saved for the same reference comparison as in the first band.
				var st = this._certificate.UCComputed.UC.GetFirstCondition();
				// In this band only UCs outside the pregnancy chapter set are recoded; an
				// infectious UC follows the same path as any other.
				if (!IsUcInSet("PregnancyChildbirthAndThePuerperium"))
				{
					if (this.AnyP1P2Set("MaternalBetween_43_DaysUpTo_1_Year"))
					{
						var fieldConceptCondition = this.InitFieldsWithCondition("MaternalBetween_43_DaysUpTo_1_Year", "newUCOD");
						this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant between 42 days and 1 year. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 18.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant between 42 days and 1 year. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 18.");
					}
					else if (_addCodes.ContainsKey("DeathFromAnyObstetricCauseOccurringMoreThan42Days")){
						// Fallback code for deaths from an obstetric cause occurring more than 42
						// days after pregnancy, used when no certificate condition is in the
						// band's set.
						var c = new Condition(_addCodes["DeathFromAnyObstetricCauseOccurringMoreThan42Days"], null);
						AddNewConditionAndSetUCOD(c);
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant between 42 days and 1 year. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 18.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant between 42 days and 1 year. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} -. " +
							"It has been post coordinated with precedent TUC outside Chapter 18.");
					}
					else
					{
						throw new Exception("Maternal case cannot be handled.");
					}
				}

				// Same rule as in the first band: post-coordinate only if the UC object was
				// replaced.
				if (!Object.ReferenceEquals(this._certificate.UCComputed.UC.GetFirstCondition(), st))
				{
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), st, new List<String>());
				}
			}
			else if (this._certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P1Y")))
			{
				// Saved so that the sequelae code can later be post-coordinated with the UC it
				// replaces.
				var sequelaeStem = this._certificate.UCComputed.UC.GetFirstCondition();
				// UCs already in the pregnancy chapter set are kept as they are in this band.
				if (!IsUcInSet("PregnancyChildbirthAndThePuerperium"))
				{
					if (this.AnyP1P2Set("Maternal_1_YearAndMore"))
					{
						var fieldConceptCondition = this.InitFieldsWithCondition("Maternal_1_YearAndMore", "newUCOD");
						this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant for 1 year or more. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant for 1 year or more. " +
							$"The TUC was recoded with a condition reported on the certificate - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
					}
					else if (_addCodes.ContainsKey("DeathFromSequelaeOfObstetricCauses"))
					{
						// Fallback to the sequelae-of-obstetric-causes code when no certificate
						// condition is in the one-year-and-more set.
						var c = new Condition(_addCodes["DeathFromSequelaeOfObstetricCauses"], null);
						AddNewConditionAndSetUCOD(c);
						this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
							"The deceased was pregnant for 1 year or more. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - " +
							"and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
						this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
							"The deceased was pregnant for 1 year or more. " +
							$"The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - " +
							"and post coordinated with all the conditions JA00 to JB4Z, 1C14 reported.");
					}
					else
					{
						throw new Exception("Maternal case cannot be handled.");
					}
				}

				if (!Object.ReferenceEquals(this._certificate.UCComputed.UC.GetFirstCondition(), sequelaeStem))
				{
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), sequelaeStem, new List<String>());
				}
			}
			else
			{
				// Reached when no band matched, for example an empty duration with a
				// TimeFromPregnancy other than null, 0, 1, 2 or 9. Selection then falls back to
				// the PregnancyCondition set, and no report line is added.
				var fieldConceptCondition = this.InitFieldsWithCondition("PregnancyCondition", "newUCOD");
				// Taken before Select so that the change check below can compare against it.
				var stem = this._certificate.UCComputed.UC.GetFirstCondition();
				this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
				// Post-coordinates only when Select actually replaced the first condition of the
				// UC.
				if (!Object.ReferenceEquals(this._certificate.UCComputed.UC.GetFirstCondition(), stem))
				{
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), stem, new List<String>());
				}
			}
		}

		/// <summary>
		/// Uses the same three bands as MaternalPanel2 but never recodes from a band. The UC stays,
		/// and only the post-coordination is added, either with each matching certificate condition
		/// or with a fallback code from _addCodes. Unlike MaternalPanel2, the third band also needs
		/// a non-empty duration, so an empty duration with an unmatched TimeFromPregnancy goes to
		/// the final selection.
		/// </summary>
		public void MaternalPanel3()
		{
			/* UC is pregnat, and delay with pregnancy is < 42 days (or = unknown), but not maternal death information that indicates questionable delay with pregnancy or <42 days.
			 * check if condition in list of conditions that indicate possible maternal link: "ObstetricDeathOfUnspecifiedCause" (JG60) (+ XT0S-Pregnancy child), if yes post coordinated UC with "ObstetricDeathOfUnspecifiedCause".
			 * if no, use pregnany outside chapter 18 with JB60
			 */
			if ((!this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty()
				&& this._certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P42D")))
				|| (this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && (
					this._certificate.MaternalDeath == null ||
					this._certificate.MaternalDeath.TimeFromPregnancy == null ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 0 ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 1 ||
					this._certificate.MaternalDeath.TimeFromPregnancy == 9)))
			{
				// If any certificate condition is in the set, the UC is post-coordinated with
				// every such condition through AddPostcoordination, not just with one.
				if (this.AnyP1P2Set("ObstetricDeathOfUnspecifiedCause"))
				{
					// Walks Part1 and Part2 and tries each condition in the set against the
					// current UC.
					this.AddPostcoordination(this._certificate.UCComputed.UC.GetFirstCondition(), "ObstetricDeathOfUnspecifiedCause");
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB60 reported.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB60 reported.");
				}
				else if (_addCodes.ContainsKey("ObstetricDeathOfUnspecifiedCause")){
					// With no matching condition, a new condition is built from the fallback code.
					var c = new Condition(_addCodes["ObstetricDeathOfUnspecifiedCause"], null);
					// AddNewCondition is used here instead of AddNewConditionAndSetUCOD, so the UC
					// stays the same and the new condition only becomes something to attach to it.
					AddNewCondition(c);
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), c, new List<String>());
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB60.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB60.");
				}
				else
				{
					throw new Exception("Maternal case cannot be handled.");
				}
			}

			else if ((!this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() 
				&& this._certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P42D")) 
				&& this._certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P1Y")))
				|| (
					this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() &&
					this._certificate.MaternalDeath != null &&
					this._certificate.MaternalDeath.TimeFromPregnancy == 2))
			{
				// In this band the set used for post-coordination is the same one that
				// MaternalPanel2 uses to recode in the matching band.
				if (this.AnyP1P2Set("MaternalBetween_43_DaysUpTo_1_Year"))
				{
					this.AddPostcoordination(this._certificate.UCComputed.UC.GetFirstCondition(), "MaternalBetween_43_DaysUpTo_1_Year");
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB61 reported.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB61 reported.");
				}
				else if (_addCodes.ContainsKey("DeathFromAnyObstetricCauseOccurringMoreThan42Days"))
				{
					// Fallback for deaths from an obstetric cause after 42 days; the condition is
					// added and then attached to the unchanged UC.
					var c = new Condition(_addCodes["DeathFromAnyObstetricCauseOccurringMoreThan42Days"], null);
					AddNewCondition(c);
					this.TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), c, new List<String>());
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB61.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB61.");
				}
				else
				{
					throw new Exception("Maternal case cannot be handled.");
				}
			}

			else if (!this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() 
				&& this._certificate.UCComputed.UC.GetFirstCondition().Dur.AfterDuration(new Duration("P1Y")))
			{
				// The one-year-and-more band; reached only when the duration is present and after
				// P1Y.
				if (this.AnyP1P2Set("Maternal_1_YearAndMore"))
				{
					this.AddPostcoordination(this._certificate.UCComputed.UC.GetFirstCondition(), "Maternal_1_YearAndMore");
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB62 reported.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB62 reported.");
				}
				else if (_addCodes.ContainsKey("DeathFromSequelaeOfObstetricCauses"))
				{
					// Fallback for sequelae; it is added as a condition, not as the UC, and
					// post-coordinated with the current UC.
					var c = new Condition(_addCodes["DeathFromSequelaeOfObstetricCauses"], null);
					AddNewCondition(c);
					TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), c, new List<String>());
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB62.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant between 42 days and 1 year. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()} - but is post coordinated with JB62.");
				}
				else
				{
					throw new Exception("Maternal case cannot be handled.");
				}
			}

			else
			{
				// Fallback when no band matched: selects a new UCOD from the PregnancyCondition
				// set in Part1. No post-coordination with the old UC follows, and no report line
				// is added.
				var fieldConceptCondition = this.InitFieldsWithCondition("PregnancyCondition", "newUCOD");
				this.Select(this._certificate.Part1, this._certificate.UCComputed, "UCOD", "newUCOD", fieldConceptCondition, SelectOrder.Priority, new RuleLogger());
			}
		}

		/// <summary>
		/// Handles the case where pregnancy did not contribute to death. If there is no computed UC
		/// concept, or the timing does not fit a pregnancy within range, the UC is replaced by the
		/// defined_and_unspecified_causes_of_mortality code; otherwise the UC is kept and
		/// post-coordinated with a pregnancy code.
		/// </summary>
		public void MaternalPanel4()
		{
			// Checked first because the branches below read the UC's first condition and its
			// duration.
			if (this._certificate.HasUCConceptComputed())
			{
				// The pregnancy-chapter test only applies to the non-empty-duration case. An empty
				// duration with no MaternalDeath record or a TimeFromPregnancy of null, 0, 1, 2 or
				// 9 takes this branch even when the UC is in the pregnancy chapter set. A
				// non-empty duration beyond P42D (e.g. P90D) always goes to the else branch.
				if ((!this.IsUcInSet("PregnancyChildbirthAndThePuerperium") && !this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() &&
					this._certificate.UCComputed.UC.GetFirstCondition().Dur.WithinDuration(new Duration("P42D"))) ||
					(this._certificate.UCComputed.UC.GetFirstCondition().Dur.IsEmpty() && (
						this._certificate.MaternalDeath == null ||
						this._certificate.MaternalDeath.TimeFromPregnancy == null ||
						this._certificate.MaternalDeath.TimeFromPregnancy == 0 ||
						this._certificate.MaternalDeath.TimeFromPregnancy == 1 ||
						this._certificate.MaternalDeath.TimeFromPregnancy == 2 ||
						this._certificate.MaternalDeath.TimeFromPregnancy == 9)))
				{
					// The key is read without a ContainsKey check, unlike in the other panels, so
					// this path depends on PostCoordinationPregnancy being present in _addCodes.
					var postCoordPregnancy = new Condition(_addCodes["PostCoordinationPregnancy"], null);
					TryPostcoordinate(this._certificate.UCComputed.UC.GetFirstCondition(), postCoordPregnancy, new List<String>());
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}" +
						" - but is post coordinated with XT0S-Pregnancy.");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						"The deceased was pregnant at the time of death, within 42 days, or duration unknown. " +
						$"The TUC is in the table of possible obstetric causes excluded from Chapter 18 and does not change - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}" +
						" - but is post coordinated with XT0S-Pregnancy.");
				}
				else
				{
					// Replaces the UC with the defined-and-unspecified code, and the report states
					// the new code. This branch also takes a UC in the pregnancy chapter set whose
					// duration is present.
					var c = new Condition(_addCodes["defined_and_unspecified_causes_of_mortality"], null);
					AddNewConditionAndSetUCOD(c);
					this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
						$"The certifier report that pregnancy, childbirth or puerperium did Not contributed to death but TUC is in Chapter 18! The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
					this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
						$"The certifier report that pregnancy, childbirth or puerperium did Not contributed to death but TUC is in Chapter 18! The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
				}
			}
			else
			{
				// Without a computed UC concept, the same replacement is made, so the method still
				// leaves a UC in place.
				var c = new Condition(_addCodes["defined_and_unspecified_causes_of_mortality"], null);
				AddNewConditionAndSetUCOD(c);
				this._certificate.UCComputed.ReportShort = this._certificate.UCComputed.ReportShort.AddNextLine(
					$"The certifier report that pregnancy, childbirth or puerperium did Not contributed to death but TUC is in Chapter 18! The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
				this._certificate.UCComputed.ReportFull = this._certificate.UCComputed.ReportFull.AddNextLine(
					$"The certifier report that pregnancy, childbirth or puerperium did Not contributed to death but TUC is in Chapter 18! The TUC was recoded to - {this._certificate.UCComputed.UC.GetFirstConcept().TheCode()}");
			}
		}

        /**
     * Given a stem, will try to post coordinate with all of the concepts in a given set
     * @param stem the stem selection to try to postcoordinate with
     * @param set the set of concepts to apply postcoordination with
     * @throws Exception
     */
		public void AddPostcoordination(Condition stem, string set)
		{
			// Part2 is a single field, so it is wrapped in a one-element list to be appended after
			// all Part1 fields; Part1 conditions are tried first.
			var fields = this._certificate.Part1.Concat(new List<Field> { this._certificate.Part2 });

			// The stem is tried against each qualifying condition in turn, so one stem can receive
			// several post-coordinations.
			foreach (var f in fields)
			{
				// Only conditions that IsConditionInSet accepts for the named set are tried; an
				// empty or non-matching field adds nothing.
				foreach (var concept in f.Conditions.Where(ci => IsConditionInSet(ci, set)))
				{
					// A fresh empty list is passed for each pair, so no list carries over between
					// attempts.
					TryPostcoordinate(stem, concept, new List<String>());
				}
			}
		}
	}
}
