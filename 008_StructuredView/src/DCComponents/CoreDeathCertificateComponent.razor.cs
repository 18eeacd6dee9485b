/*
 * Turns a flat death-certificate record into editable view state for a Blazor component and fills
 * in the computed underlying-cause results. On each parameter update, the private
 * OnParametersSetAsync overload first fires the optional auto-update hook and copies computed
 * results into the report entity. It then rebuilds the entered condition lists for lines A to E
 * and Part 2, and parses string fields into nullable ints and dates, using -1 where a select value
 * is missing. Finally it resolves the underlying-cause titles. After that, SetPreprocessedAsync
 * rebuilds the matching lists from the Processed* fields, so the entered and processed views are
 * always refreshed together.
 */
using DCComponent;
using DorisRuleEngine;
using DorisRuleEngine.DeathCertificate.Standard;
using DorisRuleEngine.Utils;
using Microsoft.AspNetCore.Components;
using System.Text.RegularExpressions;

namespace DCComponents
{
    public partial class CoreDeathCertificateComponent : ComponentBase
    {
        /// <summary>
        /// A public field rather than a parameter, so the component itself flips it; together with
        /// DisableEditing it drives IsSaveOrProcessingDisabled.
        /// </summary>
        public bool IsProcessing = false;
        [Parameter]
        public DeathCertificateFlat? TheDeathCertificateEntity { get; set; }
        [Parameter]
        public required IDCComponentDependency DCComponentDependency { get; set; }
        [Parameter]
        public bool DisableLockButton
        {
            get; set;
        }
        [Parameter]
        public bool DisableProcessButton
        {
            get; set;
        }
        [Parameter]
        public string? ExternalOutputTitle { get; set; }
        [Parameter]
        public string? ExternalDorisUCD { get; set; }
        [Parameter]
        public string? ExternalDorisUCDComplete { get; set; }
        [Parameter]
        public string? ExternalDorisUCDExplanation { get; set; }
        [Parameter]
        public string? ExternalDorisUCDErrors { get; set; }
        [Parameter]
        public string? ExternalDorisUCDWarnings { get; set; }
        /// <summary>
        /// Condition lists for the lines the user entered, one per certificate line A to E plus
        /// Part 2. They are rebuilt from the CauseOfDeath* fields on every parameter update.
        /// </summary>
        private List<Condition> ConditionsA = new List<Condition>();
        private List<Condition> ConditionsB = new List<Condition>();
        private List<Condition> ConditionsC = new List<Condition>();
        private List<Condition> ConditionsD = new List<Condition>();
        private List<Condition> ConditionsE = new List<Condition>();
        private List<Condition> ConditionsP2 = new List<Condition>();

        /// <summary>
        /// Counterparts filled by SetPreprocessedAsync from the Processed* fields. Their fourth
        /// argument is a match level, where the entered lists pass an interval.
        /// </summary>
        private List<Condition> ConditionsAutoA = new List<Condition>();
        private List<Condition> ConditionsAutoB = new List<Condition>();
        private List<Condition> ConditionsAutoC = new List<Condition>();
        private List<Condition> ConditionsAutoD = new List<Condition>();
        private List<Condition> ConditionsAutoE = new List<Condition>();
        private List<Condition> ConditionsAutoP2 = new List<Condition>();

        /// <summary>
        /// Starts true so that the first UIAutoUpdateOccurred call with auto-update on is used up
        /// without calling UpdateFlat. It is never set back to true here.
        /// </summary>
        private bool UIAutoUpdateFirstLoad = true;
        [Parameter]
        public bool UIAutoUpdateCertificate
        {
            get; set;
        }
        /// <summary>
        /// True when either editing is disabled or a processing run is flagged, so either condition
        /// alone disables save and process.
        /// </summary>
        public bool IsSaveOrProcessingDisabled
        {
            get
            {

                return DisableEditing || IsProcessing;
            }
        }
        public bool ShowSavedLabel
        {
            get; set;
        } = false;
        /// <summary>
        /// Copied from the record by UpdateComputed. UpdateUCTitle only looks up titles when this
        /// value is non-empty.
        /// </summary>
        public string? UnderlyingCauseOfDeathComputed { get; set; }
        public string? ClusterUnderlyingCauseOfDeathComputed { get; set; }
        public int? sexValue { get; set; }
        public DateTime? DateBirth { get; set; }
        public DateTime? DateDeath { get; set; }

        public int? EstimatedAgeValue { get; set; }
        public string? EstimatedAgeType { get; set; }
        public bool IsDateBirthDeathSet { get; set; } = false;
        public bool isEstimatedAgeSet { get; set; } = false;
        public DateTime? Today { get; set; }
        /// <summary>
        /// This and the other int? select fields below hold -1 when no value was parsed, as the
        /// fallbacks in the private OnParametersSetAsync show.
        /// </summary>
        public int? MannerOfDeath { get; set; }
        public DateTime? MannerOfDeathDateOfExternalCauseOrPoisoning { get; set; }
        public string? MannerOfDeathDescriptionExternalCause { get; set; }
        public int? MannerOfDeathPlaceOfOccuranceExternalCause { get; set; }
        public int? SurgeryWasPerformed { get; set; }
        public DateTime? SurgeryDate { get; set; }

        public string? SurgeryReason { get; set; }
        public int? AutopsyWasRequested { get; set; }
        public int? AutopsyFindings { get; set; }
        public int? FetalOrInfantDeathMultiplePregnancy { get; set; }
        public int? FetalOrInfantDeathStillborn { get; set; }
        public int? FetalOrInfantDeathDeathWithin24h { get; set; }
        public int? FetalOrInfantDeathBirthWeight { get; set; }
        public int? FetalOrInfantDeathPregnancyWeeks { get; set; }
        public int? FetalOrInfantDeathAgeMother { get; set; }
        public string? FetalOrInfantDeathPerinatalDescription { get; set; }
        public int? MaternalDeathWasPregnant { get; set; }
        public int? MaternalDeathTimeFromPregnancy { get; set; }
        public int? MaternalDeathPregnancyContribute { get; set; }

        public bool Changed { get; private set; } = false;

        /// <summary>
        /// The entered data and computed results are loaded first, then the processed lists. Both
        /// steps return early on a null entity, although the auto-update hook still runs before the
        /// first null check.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {

            await OnParametersSetAsync(TheDeathCertificateEntity);


            await SetPreprocessedAsync(TheDeathCertificateEntity);
        }

        /// <summary>
        /// Rebuilds every ConditionsAuto* list from the processed code, URI and match level of each
        /// line. It passes null for the title.
        /// </summary>
        private async Task SetPreprocessedAsync(DeathCertificateFlat? dcf)
        {
            if (dcf == null)
            {
                return;
            }
            ConditionsAutoA = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeA, dcf.ProcessedCauseOfDeathURIA, null, dcf.ProcessedCauseOfDeathMatchLevelA);
            ConditionsAutoB = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeB, dcf.ProcessedCauseOfDeathURIB, null, dcf.ProcessedCauseOfDeathMatchLevelB);
            ConditionsAutoC = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeC, dcf.ProcessedCauseOfDeathURIC, null, dcf.ProcessedCauseOfDeathMatchLevelC);
            ConditionsAutoD = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeD, dcf.ProcessedCauseOfDeathURID, null, dcf.ProcessedCauseOfDeathMatchLevelD);
            ConditionsAutoE = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodeE, dcf.ProcessedCauseOfDeathURIE, null, dcf.ProcessedCauseOfDeathMatchLevelE);
            // For example, a processed value "X1(Y2)" becomes "X1". Every parenthesised group is
            // removed, including any text inside it, and the surrounding spaces are kept.
            var regex = @"\([^)]*\)";  // code contained within parenthesis may be added through processing and should be removed for input
            ConditionsAutoP2 = await GetConditionsAsync(dcf.ProcessedCauseOfDeathCodePart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathCodePart2, regex, "") : null, dcf.ProcessedCauseOfDeathURIPart2 != null ? Regex.Replace(dcf.ProcessedCauseOfDeathURIPart2, regex, "") : null, null, dcf.ProcessedCauseOfDeathMatchLevelPart2);
        }

        /// <summary>
        /// Copies computed results from the incoming record into
        /// TheDeathCertificateEntityForReport. Errors, Warnings and Report are always overwritten,
        /// even with null.
        /// </summary>
        private void UpdateComputed(DeathCertificateFlat? dcf)
        {
            if (dcf == null)
            {
                return;
            }
            UnderlyingCauseOfDeathComputed = dcf.UnderlyingCauseOfDeathComputed;
            ClusterUnderlyingCauseOfDeathComputed = dcf.ClusterUnderlyingCauseOfDeathComputed;
            TheDeathCertificateEntityForReport.Errors = dcf.Errors;
            TheDeathCertificateEntityForReport.Warnings = dcf.Warnings;
            TheDeathCertificateEntityForReport.Report = dcf.Report;
            // ExtraFields is created on demand so that the keyed assignments below cannot hit a
            // null dictionary.
            if (TheDeathCertificateEntityForReport.ExtraFields == null)
            {
                TheDeathCertificateEntityForReport.ExtraFields = new();
            }

            // Only the three report keys are copied, and only when the incoming record has them. A
            // key missing from dcf leaves any earlier value on the report entity in place, and
            // other keys are left untouched.
            if (dcf.ExtraFields != null)
            {
                if (dcf.ExtraFields.ContainsKey("ReportTabular"))
                {
                    TheDeathCertificateEntityForReport.ExtraFields["ReportTabular"] = dcf.ExtraFields["ReportTabular"];
                }

                if (dcf.ExtraFields.ContainsKey("ReportRuleFlow"))
                {
                    TheDeathCertificateEntityForReport.ExtraFields["ReportRuleFlow"] = dcf.ExtraFields["ReportRuleFlow"];
                }

                if (dcf.ExtraFields.ContainsKey("ReportRuleProgression"))
                {
                    TheDeathCertificateEntityForReport.ExtraFields["ReportRuleProgression"] = dcf.ExtraFields["ReportRuleProgression"];
                }
            }

        }

        /// <summary>
        /// Resolves display titles through DCComponentDependency, and only when an underlying cause
        /// was computed. The cluster code is passed as is, even if it is null.
        /// </summary>
        private async Task UpdateUCTitle()
        {
            if (!string.IsNullOrEmpty(UnderlyingCauseOfDeathComputed))
            {
                UnderlyingCause = await DCComponentDependency.GetTitleFromCode(UnderlyingCauseOfDeathComputed);
                UnderlyingCauseComplete = await DCComponentDependency.GetTitleFromCode(ClusterUnderlyingCauseOfDeathComputed);
            }
        }
        /// <summary>
        /// Acts only when the UIAutoUpdateCertificate parameter is on. The first qualifying call
        /// just clears the first-load flag. Every later call passes the current entity to
        /// UpdateFlat.
        /// </summary>
        public void UIAutoUpdateOccurred()
        {

            if (UIAutoUpdateCertificate)
            {
                // manages empty autoinput fields when its initialized
                if (UIAutoUpdateFirstLoad)
                {
                    UIAutoUpdateFirstLoad = false;
                    return;
                }
                UpdateFlat(TheDeathCertificateEntity);
            }

        }
        /// <summary>
        /// Loads the record into the component's editable properties. Each string field is parsed
        /// only when it is non-empty. An empty field leaves the property holding its earlier value,
        /// so the -1 fallbacks apply only while the property is still null.
        /// </summary>
        private async Task OnParametersSetAsync(DeathCertificateFlat? dcf)
        {
            UIAutoUpdateOccurred();
            if (dcf == null)
            {
                return;
            }
            UpdateComputed(dcf);
            // The processed title is reused only when its string length equals the entered code
            // string's length. For example, code "AB" with title "xy" passes the title, while code
            // "AB" with title "xyz" passes null. The last argument is the line's interval.
            ConditionsA = await GetConditionsAsync(dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.CauseOfDeathCodeA != null && dcf.ProcessedCauseOfDeathEntityTitleA != null && dcf.CauseOfDeathCodeA.Length == dcf.ProcessedCauseOfDeathEntityTitleA.Length ? dcf.ProcessedCauseOfDeathEntityTitleA : null, dcf.IntervalA);
            ConditionsA = await UpdateTitleAsync(ConditionsA);
            ConditionsB = await GetConditionsAsync(dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.CauseOfDeathCodeB != null && dcf.ProcessedCauseOfDeathEntityTitleB != null && dcf.CauseOfDeathCodeB.Length == dcf.ProcessedCauseOfDeathEntityTitleB.Length ? dcf.ProcessedCauseOfDeathEntityTitleB : null, dcf.IntervalB);
            ConditionsB = await UpdateTitleAsync(ConditionsB);
            ConditionsC = await GetConditionsAsync(dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.CauseOfDeathCodeC != null && dcf.ProcessedCauseOfDeathEntityTitleC != null && dcf.CauseOfDeathCodeC.Length == dcf.ProcessedCauseOfDeathEntityTitleC.Length ? dcf.ProcessedCauseOfDeathEntityTitleC : null, dcf.IntervalC);
            ConditionsC = await UpdateTitleAsync(ConditionsC);
            ConditionsD = await GetConditionsAsync(dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.CauseOfDeathCodeD != null && dcf.ProcessedCauseOfDeathEntityTitleD != null && dcf.CauseOfDeathCodeD.Length == dcf.ProcessedCauseOfDeathEntityTitleD.Length ? dcf.ProcessedCauseOfDeathEntityTitleD : null, dcf.IntervalD);
            ConditionsD = await UpdateTitleAsync(ConditionsD);
            ConditionsE = await GetConditionsAsync(dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.CauseOfDeathCodeE != null && dcf.ProcessedCauseOfDeathEntityTitleE != null && dcf.CauseOfDeathCodeE.Length == dcf.ProcessedCauseOfDeathEntityTitleE.Length ? dcf.ProcessedCauseOfDeathEntityTitleE : null, dcf.IntervalE);
            ConditionsE = await UpdateTitleAsync(ConditionsE);
            // Part 2 goes through GetConditionsP2Async, which takes no interval argument. The same
            // length check decides whether its title is reused.
            ConditionsP2 = await GetConditionsP2Async(dcf.CauseOfDeathCodePart2, dcf.CauseOfDeathURIPart2, dcf.CauseOfDeathCodePart2 != null && dcf.ProcessedCauseOfDeathEntityTitlePart2 != null && dcf.CauseOfDeathCodePart2.Length == dcf.ProcessedCauseOfDeathEntityTitlePart2.Length ? dcf.ProcessedCauseOfDeathEntityTitlePart2 : null);
            ConditionsP2 = await UpdateTitleAsync(ConditionsP2);
            // Refreshed to the local clock on every parameter update.
            Today = DateTime.Now;
            // -1 stands for an unparsed or unknown sex, in the same way as the other select
            // fields.
            sexValue = AdministrativeData.ParseSex(dcf.Sex);
            if (sexValue == null)
            {
                sexValue = -1;
            }
            // convert duration string to the corrsoponding enum option select index
            if (dcf.EstimatedAge != null && dcf.EstimatedAge != "")
            {
                EstimatedAgeValue = Utils.DurationFromStandardGetValue(dcf.EstimatedAge);
                EstimatedAgeType = Utils.DurationFromStandardGetType(dcf.EstimatedAge);
            }

            // DateTime.Parse reads the text using the current culture and throws FormatException
            // on text it cannot read. That exception would end the parameter update at this point.
            if (dcf.DateBirth != null && dcf.DateBirth != "")
            {
                DateBirth = DateTime.Parse(dcf.DateBirth);
            }
            if (dcf.DateDeath != null && dcf.DateDeath != "")
            {
                DateDeath = DateTime.Parse(dcf.DateDeath);
            }
            if (dcf.MannerOfDeath != null && dcf.MannerOfDeath != "")
            {
                // Whether the field was empty or ParseInt gave no value, a still-null result
                // becomes -1 on the next check.
                MannerOfDeath = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MannerOfDeath);
            }
            if (MannerOfDeath == null)
            {
                MannerOfDeath = -1;
            }

            if (dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != null && dcf.MannerOfDeathDateOfExternalCauseOrPoisoning != "")
            {
                MannerOfDeathDateOfExternalCauseOrPoisoning = DateTime.Parse(dcf.MannerOfDeathDateOfExternalCauseOrPoisoning);
            }

            MannerOfDeathDescriptionExternalCause = dcf.MannerOfDeathDescriptionExternalCause;
            if (dcf.MannerOfDeathPlaceOfOccuranceExternalCause != null && dcf.MannerOfDeathPlaceOfOccuranceExternalCause != "")
            {
                MannerOfDeathPlaceOfOccuranceExternalCause = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MannerOfDeathPlaceOfOccuranceExternalCause);
            }
            if (MannerOfDeathPlaceOfOccuranceExternalCause == null)
            {
                MannerOfDeathPlaceOfOccuranceExternalCause = -1;
            }
            if(dcf.SurgeryWasPerformed != null && dcf.SurgeryWasPerformed != "")
            {
                SurgeryWasPerformed = DorisRuleEngine.Utils.Utils.ParseInt(dcf.SurgeryWasPerformed);
            }
            if(SurgeryWasPerformed == null)
            {
                SurgeryWasPerformed = -1;
            }
            if (dcf.SurgeryDate != null && dcf.SurgeryDate != "")
            {
                SurgeryDate = DateTime.Parse(dcf.SurgeryDate);
            }

            SurgeryReason = dcf.SurgeryReason;
            if (dcf.AutopsyWasRequested != null && dcf.AutopsyWasRequested != "")
            {
                AutopsyWasRequested = DorisRuleEngine.Utils.Utils.ParseInt(dcf.AutopsyWasRequested);
            }
            if (AutopsyWasRequested == null)
            {
                AutopsyWasRequested = -1;
            }
            if (dcf.AutopsyFindings != null && dcf.AutopsyFindings != "")
            {
                AutopsyFindings = DorisRuleEngine.Utils.Utils.ParseInt(dcf.AutopsyFindings);
            }
            if (AutopsyFindings == null)
            {
                AutopsyFindings = -1;
            }
            if (dcf.FetalOrInfantDeathMultiplePregnancy != null && dcf.FetalOrInfantDeathMultiplePregnancy != "")
            {
                FetalOrInfantDeathMultiplePregnancy = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathMultiplePregnancy);
            }
            if (FetalOrInfantDeathMultiplePregnancy == null)
            {
                FetalOrInfantDeathMultiplePregnancy = -1;
            }
            if (dcf.FetalOrInfantDeathStillborn != null && dcf.FetalOrInfantDeathStillborn != "")
            {
                FetalOrInfantDeathStillborn = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathStillborn);
            }
            if (FetalOrInfantDeathStillborn == null)
            {
                FetalOrInfantDeathStillborn = -1;
            }
            // Unlike the select fields around them, this one and the birth weight, pregnancy weeks
            // and mother's age fields get no -1 fallback. They stay null when never set.
            if (dcf.FetalOrInfantDeathDeathWithin24h != null && dcf.FetalOrInfantDeathDeathWithin24h != "")
            {
                FetalOrInfantDeathDeathWithin24h = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathDeathWithin24h);
            }
            if (dcf.FetalOrInfantDeathBirthWeight != null && dcf.FetalOrInfantDeathBirthWeight != "")
            {
                FetalOrInfantDeathBirthWeight = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathBirthWeight);
            }
            if (dcf.FetalOrInfantDeathPregnancyWeeks != null && dcf.FetalOrInfantDeathPregnancyWeeks != "")
            {
                FetalOrInfantDeathPregnancyWeeks = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathPregnancyWeeks);
            }
            if (dcf.FetalOrInfantDeathAgeMother != null && dcf.FetalOrInfantDeathAgeMother != "")
            {
                FetalOrInfantDeathAgeMother = DorisRuleEngine.Utils.Utils.ParseInt(dcf.FetalOrInfantDeathAgeMother);
            }
            FetalOrInfantDeathPerinatalDescription = dcf.FetalOrInfantDeathPerinatalDescription;
            if (dcf.MaternalDeathWasPregnant != null && dcf.MaternalDeathWasPregnant != "")
            {
                MaternalDeathWasPregnant = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathWasPregnant);
            }
            if (MaternalDeathWasPregnant == null)
            {
                MaternalDeathWasPregnant = -1;
            }
            if (dcf.MaternalDeathTimeFromPregnancy != null && dcf.MaternalDeathTimeFromPregnancy != "")
            {
                MaternalDeathTimeFromPregnancy = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathTimeFromPregnancy);
            }
            if (MaternalDeathTimeFromPregnancy == null)
            {
                MaternalDeathTimeFromPregnancy = -1;
            }
            if (dcf.MaternalDeathPregnancyContribute != null && dcf.MaternalDeathPregnancyContribute != "")
            {
                MaternalDeathPregnancyContribute = DorisRuleEngine.Utils.Utils.ParseInt(dcf.MaternalDeathPregnancyContribute);
            }

            if (MaternalDeathPregnancyContribute == null)
            {
                MaternalDeathPregnancyContribute = -1;
            }
            // Runs last because it depends on UnderlyingCauseOfDeathComputed, which UpdateComputed
            // set at the start of this method.
            await UpdateUCTitle();

        }
    }
}
