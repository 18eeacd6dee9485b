using System.Globalization;
using System.Text.RegularExpressions;
using DorisRuleEngine.DeathCertificate.Standard;
using Expressions.DurationNS;
using Microsoft.AspNetCore.Components;

namespace DCComponents
{
    /// <summary>
    /// The editor's value lists, change handlers and actions: lines to and from the certificate,
    /// title lookup, lock, save and compute.
    /// </summary>
    public partial class CoreDeathCertificateComponent
    {
        /// <summary>
        /// The editor opens locked; the lock button switches editing on and off.
        /// </summary>
        public bool DisableEditing { get; set; } = true;

        /// <summary>
        /// The computed results and reports shown in the output and report cards.
        /// </summary>
        public DeathCertificateFlat TheDeathCertificateEntityForReport { get; set; } = new();

        public string UnderlyingCause { get; set; } = "";
        public string UnderlyingCauseComplete { get; set; } = "";

        public string MessageSaved { get; set; } = "";
        public string MessageColor { get; set; } = "transparent";

        // Codes of the certificate's coded fields (as the engine checks them) with their label
        // keys; -1 is the empty choice.
        private readonly Dictionary<int, string> sexList = new()
        {
            { -1, "" }, { 1, "DORIS_DC_Sex_Male" }, { 2, "DORIS_DC_Sex_Female" }, { 9, "DORIS_DC_General_Unknown" },
        };

        private readonly Dictionary<int, string> booleanList = new()
        {
            { -1, "" }, { 0, "DORIS_DC_General_No" }, { 1, "DORIS_DC_General_Yes" }, { 9, "DORIS_DC_General_Unknown" },
        };

        private readonly Dictionary<int, string> mannerOfDeathList = new()
        {
            { -1, "" },
            { 0, "DORIS_DC_MOD_Disease" },
            { 1, "DORIS_DC_MOD_Assault" },
            { 2, "DORIS_DC_MOD_CouldNotBeDetermined" },
            { 3, "DORIS_DC_MOD_Accident" },
            { 4, "DORIS_DC_MOD_LegalIntervention" },
            { 5, "DORIS_DC_MOD_PendingInvestigation" },
            { 6, "DORIS_DC_MOD_IntentionalSelfHarm" },
            { 9, "DORIS_DC_General_Unknown" },
        };

        private readonly Dictionary<int, string> externalOccurenceList = new()
        {
            { -1, "" },
            { 0, "DORIS_DC_Place_Home" },
            { 1, "DORIS_DC_Place_ResidentialInstitution" },
            { 2, "DORIS_DC_Place_School" },
            { 3, "DORIS_DC_Place_OtherInstitution" },
            { 4, "DORIS_DC_Place_PublicAdministrativeArea" },
            { 5, "DORIS_DC_Place_SportsArea" },
            { 6, "DORIS_DC_Place_StreetHighway" },
            { 7, "DORIS_DC_Place_TradeServiceArea" },
            { 8, "DORIS_DC_Place_IndustrialConstructionArea" },
            { 9, "DORIS_DC_Place_Farm" },
            { 10, "DORIS_DC_Place_OtherPlace" },
            { 99, "DORIS_DC_General_Unknown" },
        };

        private readonly Dictionary<int, string> timePregnancyList = new()
        {
            { -1, "" },
            { 0, "DORIS_DC_MaternalDeathTimeAtDeath" },
            { 1, "DORIS_DC_MaternalDeathTimeWithin42Days" },
            { 2, "DORIS_DC_MaternalDeathTime43DaysTo1Year" },
            { 9, "DORIS_DC_General_Unknown" },
        };

        /// <summary>
        /// The same units as a line's interval; the key "null" is the empty choice.
        /// </summary>
        private readonly Dictionary<string, string> durationList = new()
        {
            { "null"   , ""},
            { "Years"  , "DORIS_DC_IntervalTypeYears"},
            { "Months" , "DORIS_DC_IntervalTypeMonths"},
            { "Weeks"  , "DORIS_DC_IntervalTypeWeeks"},
            { "Days"   , "DORIS_DC_IntervalTypeDays"},
            { "Hours"  , "DORIS_DC_IntervalTypeHours"},
            { "Minutes", "DORIS_DC_IntervalTypeMinutes"},
            { "Seconds", "DORIS_DC_IntervalTypeSeconds"},
            { "Unknown", "DORIS_DC_General_Unknown"},
        };

        public string L(string text, string add = "")
        {
            return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
        }

        /// <summary>
        /// Any edit hides the last save message and, with auto update on, goes to the certificate.
        /// </summary>
        private void FieldChanged()
        {
            Changed = true;
            ShowSavedLabel = false;
            UIAutoUpdateOccurred();
        }

        private void sexChanged(int? value) => FieldChanged();

        private void AgeChanged(DateTime? value)
        {
            IsDateBirthDeathSet = DateBirth.HasValue && DateDeath.HasValue;
            FieldChanged();
        }

        private void EstimatedAgeChanged()
        {
            isEstimatedAgeSet = EstimatedAgeValue.HasValue && EstimatedAgeType != null && EstimatedAgeType != "null";
            FieldChanged();
        }

        private void MannerOfDeathChanged() => FieldChanged();
        private void SurgeryChanged() => FieldChanged();
        private void AutopsyChanged() => FieldChanged();
        private void FetalOrInfantDeathChanged() => FieldChanged();
        private void MaternalDeathChanged() => FieldChanged();

        private void OnConditionsAChanged(List<Condition>? conditions) { ConditionsA = conditions ?? new(); FieldChanged(); }
        private void OnConditionsBChanged(List<Condition>? conditions) { ConditionsB = conditions ?? new(); FieldChanged(); }
        private void OnConditionsCChanged(List<Condition>? conditions) { ConditionsC = conditions ?? new(); FieldChanged(); }
        private void OnConditionsDChanged(List<Condition>? conditions) { ConditionsD = conditions ?? new(); FieldChanged(); }
        private void OnConditionsEChanged(List<Condition>? conditions) { ConditionsE = conditions ?? new(); FieldChanged(); }
        private void OnConditionsP2Changed(List<Condition>? conditions) { ConditionsP2 = conditions ?? new(); FieldChanged(); }

        /// <summary>
        /// The conditions of one line from its comma-separated columns, zipped by position as the
        /// engine reads them: a short interval list repeats its last value. Entries with neither
        /// code nor URI are no conditions; a condition with a URI and no code gets its code from
        /// the URI.
        /// </summary>
        private async Task<List<Condition>> GetConditionsAsync(string? codes, string? uris, string? titles, string? intervals)
        {
            var line = new Line(codes, uris, titles, intervals);
            foreach (var cond in line.Conditions)
            {
                cond.Code = cond.Code?.Trim();
                cond.LinearizationURI = cond.LinearizationURI?.Trim();
                cond.Interval = string.IsNullOrWhiteSpace(cond.Interval) ? null : cond.Interval.Trim();
                if (string.IsNullOrEmpty(cond.Code) && !string.IsNullOrEmpty(cond.LinearizationURI))
                {
                    cond.Code = await DCComponentDependency.GetCodeFromURI(cond.LinearizationURI);
                }
            }
            return line.Conditions.Where(c => !c.IsEmpty()).ToList();
        }

        /// <summary>
        /// Part 2 keeps each condition's interval in brackets after it, e.g. "BA00.Z(P5Y)".
        /// </summary>
        private async Task<List<Condition>> GetConditionsP2Async(string? codes, string? uris, string? titles)
        {
            var conditions = await GetConditionsAsync(codes, uris, titles, null);
            foreach (var cond in conditions)
            {
                cond.Interval = Duration.GetDurationFromPart2Condition(cond.Code) ?? Duration.GetDurationFromPart2Condition(cond.LinearizationURI);
                cond.Code = Duration.GetCleanConditionFromPart2ConditionDuration(cond.Code)?.Trim();
                cond.LinearizationURI = Duration.GetCleanConditionFromPart2ConditionDuration(cond.LinearizationURI)?.Trim();
            }
            return conditions;
        }

        /// <summary>
        /// Fills the title of every condition that has a code and no title.
        /// </summary>
        private async Task<List<Condition>> UpdateTitleAsync(List<Condition> conditions)
        {
            foreach (var cond in conditions.Where(c => string.IsNullOrEmpty(c.Text) && !string.IsNullOrEmpty(c.Code)))
            {
                cond.Text = await DCComponentDependency.GetTitleFromCode(cond.Code);
            }
            return conditions;
        }

        /// <summary>
        /// The auto-coded chips are shown when the certificate has cause-of-death text to code.
        /// </summary>
        private bool ShowTextualData()
        {
            var dcf = TheDeathCertificateEntity;
            return dcf != null && new[] { dcf.CauseOfDeathTextA, dcf.CauseOfDeathTextB, dcf.CauseOfDeathTextC, dcf.CauseOfDeathTextD, dcf.CauseOfDeathTextE, dcf.CauseOfDeathTextPart2 }
                .Any(t => !string.IsNullOrWhiteSpace(t));
        }

        private static MarkupString ConvertBoldMarkdownToHtml(string text)
        {
            var encoded = System.Net.WebUtility.HtmlEncode(text ?? "");
            return new MarkupString(Regex.Replace(encoded, @"\*\*(.+?)\*\*", "<strong>$1</strong>"));
        }

        /// <summary>
        /// Writes the editor's values into the certificate: the lines as comma-separated code, URI
        /// and interval columns, dates as yyyy-MM-dd and the coded fields as their numbers (the
        /// empty choice -1 as no value).
        /// </summary>
        public void UpdateFlat(DeathCertificateFlat? dcf)
        {
            if (dcf == null)
            {
                return;
            }
            (dcf.CauseOfDeathCodeA, dcf.CauseOfDeathURIA, dcf.IntervalA) = LineColumns(ConditionsA);
            (dcf.CauseOfDeathCodeB, dcf.CauseOfDeathURIB, dcf.IntervalB) = LineColumns(ConditionsB);
            (dcf.CauseOfDeathCodeC, dcf.CauseOfDeathURIC, dcf.IntervalC) = LineColumns(ConditionsC);
            (dcf.CauseOfDeathCodeD, dcf.CauseOfDeathURID, dcf.IntervalD) = LineColumns(ConditionsD);
            (dcf.CauseOfDeathCodeE, dcf.CauseOfDeathURIE, dcf.IntervalE) = LineColumns(ConditionsE);
            dcf.CauseOfDeathCodePart2 = string.Join(",", ConditionsP2.Select(c => Duration.GetConditionWithDuration(c.Code, c.Interval)));
            dcf.CauseOfDeathURIPart2 = string.Join(",", ConditionsP2.Select(c => Duration.GetConditionWithDuration(c.LinearizationURI, c.Interval)));

            dcf.Sex = Coded(sexValue);
            dcf.DateBirth = Date(DateBirth);
            dcf.DateDeath = Date(DateDeath);
            dcf.EstimatedAge = EstimatedAgeValue.HasValue && EstimatedAgeType != null && EstimatedAgeType != "null"
                ? Utils.DurationToStandard(EstimatedAgeValue.Value, EstimatedAgeType)
                : null;
            dcf.MannerOfDeath = Coded(MannerOfDeath);
            dcf.MannerOfDeathDateOfExternalCauseOrPoisoning = Date(MannerOfDeathDateOfExternalCauseOrPoisoning);
            dcf.MannerOfDeathDescriptionExternalCause = MannerOfDeathDescriptionExternalCause;
            dcf.MannerOfDeathPlaceOfOccuranceExternalCause = Coded(MannerOfDeathPlaceOfOccuranceExternalCause);
            dcf.SurgeryWasPerformed = Coded(SurgeryWasPerformed);
            dcf.SurgeryDate = Date(SurgeryDate);
            dcf.SurgeryReason = SurgeryReason;
            dcf.AutopsyWasRequested = Coded(AutopsyWasRequested);
            dcf.AutopsyFindings = Coded(AutopsyFindings);
            dcf.FetalOrInfantDeathMultiplePregnancy = Coded(FetalOrInfantDeathMultiplePregnancy);
            dcf.FetalOrInfantDeathStillborn = Coded(FetalOrInfantDeathStillborn);
            dcf.FetalOrInfantDeathDeathWithin24h = Coded(FetalOrInfantDeathDeathWithin24h);
            dcf.FetalOrInfantDeathBirthWeight = Coded(FetalOrInfantDeathBirthWeight);
            dcf.FetalOrInfantDeathPregnancyWeeks = Coded(FetalOrInfantDeathPregnancyWeeks);
            dcf.FetalOrInfantDeathAgeMother = Coded(FetalOrInfantDeathAgeMother);
            dcf.FetalOrInfantDeathPerinatalDescription = FetalOrInfantDeathPerinatalDescription;
            dcf.MaternalDeathWasPregnant = Coded(MaternalDeathWasPregnant);
            dcf.MaternalDeathTimeFromPregnancy = Coded(MaternalDeathTimeFromPregnancy);
            dcf.MaternalDeathPregnancyContribute = Coded(MaternalDeathPregnancyContribute);
        }

        /// <summary>
        /// One interval stands for the whole line when all conditions share it.
        /// </summary>
        private static (string Codes, string URIs, string? Interval) LineColumns(List<Condition> conditions)
        {
            var intervals = conditions.Select(c => c.Interval ?? "").ToList();
            string? interval = intervals.Distinct().Count() == 1 ? intervals[0] : string.Join(",", intervals);
            return (string.Join(",", conditions.Select(c => c.Code)), string.Join(",", conditions.Select(c => c.LinearizationURI)), interval == "" ? null : interval);
        }

        private static string? Coded(int? value) => value == null || value == -1 ? null : value.Value.ToString(CultureInfo.InvariantCulture);

        private static string? Date(DateTime? value) => value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The lock button: editing on or off.
        /// </summary>
        private void SwitchModify()
        {
            DisableEditing = !DisableEditing;
            ShowSavedLabel = false;
        }

        /// <summary>
        /// Stores the edited certificate through the program (OnSaving) and shows the outcome.
        /// </summary>
        private async Task Save()
        {
            try
            {
                UpdateFlat(TheDeathCertificateEntity);
                await DCComponentDependency.OnSaving();
                Changed = false;
                MessageSaved = L("DORIS_UI_CertificateSaved");
                MessageColor = "var(--rz-success-lighter)";
            }
            catch (Exception ex)
            {
                MessageSaved = L("DORIS_UI_CertificateNotSaved") + " " + ex.Message;
                MessageColor = "var(--rz-danger-lighter)";
            }
            ShowSavedLabel = true;
        }

        /// <summary>
        /// Codes the certificate's text, computes its underlying cause with the program's engine and
        /// shows the results and reports.
        /// </summary>
        private async Task Process()
        {
            var dcf = TheDeathCertificateEntity;
            if (dcf == null)
            {
                return;
            }
            IsProcessing = true;
            ShowSavedLabel = false;
            StateHasChanged();
            await Task.Yield();
            try
            {
                UpdateFlat(dcf);
                DCComponentDependency.Preprocess(dcf);
                DCComponentDependency.Process(dcf);
                UpdateComputed(dcf);
                await SetPreprocessedAsync(dcf);
                await UpdateUCTitle();
            }
            catch (Exception ex)
            {
                MessageSaved = ex.Message;
                MessageColor = "var(--rz-danger-lighter)";
                ShowSavedLabel = true;
            }
            finally
            {
                IsProcessing = false;
            }
        }
    }
}
