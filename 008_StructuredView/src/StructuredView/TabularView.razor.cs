/*
 * Code-behind for a Razor component that shows rule-engine markdown reports in a Radzen data grid.
 * Each time parameters are set, every report is wrapped in a ReportGroup. Consecutive unsatisfied
 * reports share a positive id, and every other report gets its own negative id. On first render
 * the grid is grouped by that id, and headers of negative groups are hidden, so only runs of
 * unsatisfied reports show as groups. Clicking a row toggles the selection that row styling
 * highlights, and the L method translates text through the injected dependency's language code.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using DCComponent;
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using DorisRuleEngine.Utils;

namespace StructuredView
{
    public partial class TabularView : ComponentBase
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        private IJSObjectReference mermaidModule;

        [Parameter]
        public required IDCComponentDependency DCComponentDependency { get; set; }

        private List<DorisRuleEngine.DeathCertificate.Doris.Output.MarkdownReport> _markdownReports = new List<DorisRuleEngine.DeathCertificate.Doris.Output.MarkdownReport>();

        [Parameter]
        public List<DorisRuleEngine.DeathCertificate.Doris.Output.MarkdownReport> MarkdownReports
        {
            get { return _markdownReports; }
            set
            {
                _markdownReports = value;

            }
        }

        private List<ReportGroup> GroupedMarkdownReports;

        private RadzenDataGrid<ReportGroup> reportsGrid;
        private ReportGroup selectedReportGroup;

        private MarkdownReport selectedReport;

        /// <summary>
        /// Clicking the selected row again clears the selection. With nothing selected, or with a
        /// different group whose report differs from the selected one, the clicked group becomes
        /// selected. Group and report are set and cleared together.
        /// </summary>
        private void OnRowSelect(ReportGroup group)
        {
            if (selectedReport == null || (selectedReportGroup != null && selectedReportGroup != group && selectedReport != null && selectedReport != group?.Report))
            {
                selectedReportGroup = group;
                selectedReport = group?.Report;
                return;
            }

            selectedReportGroup = null;
            selectedReport = null;
        }

        protected override void OnParametersSet()
        {
            // Regrouping on every parameter set keeps the grid in step with the current list.
            // MarkdownReports must not be null, since the grouping reads its Count.
            GroupedMarkdownReports = GroupConsecutiveFalseReports(MarkdownReports);
        }

        void OnRender(DataGridRenderEventArgs<ReportGroup> args)
        {
            if (args.FirstRender)
            {
                // Grouping is configured only once. StateHasChanged makes the grid render again
                // with the group descriptor applied.
                args.Grid.Groups.Clear();
                args.Grid.Groups.Add(new GroupDescriptor()
                {
                    Title = "Grouped Satisfied = false",
                    Property = "GroupId"
                });

                StateHasChanged();
            }
        }

        void OnGroupRowRender(GroupRowRenderEventArgs args)
        {
            // A negative key belongs to a single report outside any unsatisfied run, so its header
            // is hidden and the report looks like an ungrouped row.
            if (args.Group.Data.Key != null && (int)args.Group.Data.Key < 0)
            {
                args.Attributes.Add("class", "hide-group-header");

            }

        }

        void OnRowRender(RowRenderEventArgs<ReportGroup> args)
        {
            // Assigning through the indexer replaces any class already set, and returning skips
            // the CodeMessage styling, so selection wins over severity.
            if (selectedReportGroup != null && args.Data == selectedReportGroup)
            {
                args.Attributes["class"] = "selected-row";
                return;
            }


            // A CodeMessage of 1 is styled as a warning and 2 as an alert. Any other value gets
            // the normal style.
            if (args.Data.Report.CodeMessage == 1)
            {
                args.Attributes.Add("class", "info-warning");

            }
            else if (args.Data.Report.CodeMessage == 2)
            {
                args.Attributes.Add("class", "info-alert");

            }
            else
            {
                args.Attributes.Add("class", "info-normal");
            }

        }

        /// <summary>
        /// Output keeps input order, with one ReportGroup per report. For example, Satisfied values
        /// false, false, true, false, true get ids 1, 1, -1, 2, -2.
        /// </summary>
        public List<ReportGroup> GroupConsecutiveFalseReports(List<DorisRuleEngine.DeathCertificate.Doris.Output.MarkdownReport> reports)
        {
            List<ReportGroup> groupedItems = new List<ReportGroup>();

            // Track a single group ID, reset when we encounter non-false items
            int? currentGroupId = null;
            bool inFalseGroup = false;

            int negativeCounter = 0;

            for (int i = 0; i < reports.Count; i++)
            {
                var item = reports[i];

                if (item.Satisfied == false)
                {
                    // If this is a new group, generate a new group ID
                    if (!inFalseGroup)
                    {
                        // Positive ids start at 1 and keep rising across runs, so two separate
                        // unsatisfied runs never share an id.
                        currentGroupId = (currentGroupId ?? 0) + 1;
                    }

                    // Add item with the current group ID
                    groupedItems.Add(new ReportGroup(currentGroupId, item));
                    inFalseGroup = true;
                }
                else
                {
                    // For non-false items, use negative numbers incremented by one
                    groupedItems.Add(new ReportGroup((-1) * (negativeCounter = negativeCounter + 1), item));
                    inFalseGroup = false;
                }
            }

            return groupedItems;
        }

        public string L(string text, string add = "")
        {
            // The suffix is appended after translation, so it is never translated itself.
            return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
        }

        private bool showLegend = false;

        private void ToggleLegend()
        {
            showLegend = !showLegend;
        }

        public string PrintTentative(MarkdownReport report)
        {
            // Only satisfied SP7 reports with at least one modification replace Tentative with the
            // formatted modification list.
            if (report.Satisfied == true && report.Stepcode == "SP7" && report.MultipleCodeModifications.Count > 0)
            {
                return ToStringMultipleCodeModifications(report.MultipleCodeModifications);
            }

            return report.Tentative;
        }

        public string ToStringMultipleCodeModifications(List<MultipleCodeModification> mcmList)
        {
            // Entries are joined with ", ", so an empty list yields an empty string.
            return string.Join(", ", mcmList.Select(m => ToStringMultipleCodeModification(m)));
        }

        public string ToStringMultipleCodeModification(MultipleCodeModification mcm)
        {
            // A target with a related code prints as "Code + RelatedCode -> SubCode". Without one,
            // a non-empty SubCode prints as "Code -> SubCode".
            if (mcm.Target != null && mcm.InRelationOf != null)
            {
                return $"{mcm.Target.Code} + {mcm.InRelationOf.Code} -> {mcm.Target.SubCode}";
            }
            else if (mcm.Target != null && !string.IsNullOrEmpty(mcm.Target.SubCode))
            {
                return $"{mcm.Target.Code} -> {mcm.Target.SubCode}";
            }
            else if (mcm.Target?.Operation != null)
            {
                switch (mcm.Target?.Operation)
                {
                    case OperationType.Substitution:
                        return $"({L("DORIS_UI_ReplaceCondition")}) {mcm.Target.Code}";
                    case OperationType.Remove:
                        return $"({L("DORIS_UI_DisregardCondition")}) {mcm.Target.Code}";
                }

                // Operations other than Substitution and Remove fall back to their untranslated enum
                // name.
                return $"{mcm.Target?.Operation} {mcm.Target?.Code}";
            }
            else
            {
                // A missing target, or one with no SubCode and no operation, contributes an empty
                // entry.
                return "";
            }
        }
    }
}
