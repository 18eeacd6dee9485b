/*
 * Renders the provider's current dataset as a two-column table of localized labels and values,
 * each row a th label beside a td holding a RadzenText. The provider is read afresh on each
 * render, so the values follow the dataset whenever the component re-renders.
 */
using DorisConfig;
using DorisLocalDb;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace DorisDesktop.Components
{
    /// <summary>
    /// Side panel with the facts of the open dataset: its file, source, size and how far it has
    /// been processed.
    /// </summary>
    public class DatabaseInfo : ComponentBase
    {
        [Inject] private IDorisConfig TheDorisConfig { get; set; }

        [Inject] public DbDeathCertificateProvider DbDCProvider { get; set; }

        /// <summary>
        /// Looks up a resource key in the configured language; it is used for both the row labels
        /// and the Yes/No answers.
        /// </summary>
        public string L(string text)
        {
            return TheDorisConfig.TheLanguageResource.GetText(text, TheDorisConfig.TheLanguage);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The provider never returns a null DatasetInfo, so before a dataset is opened the
            // rows show empty or default values instead of failing.
            var info = DbDCProvider.DatasetInfo;
            // A default Created date shows as empty rather than as the year 1 date, and N0 groups
            // digits in the current culture, so 12345 shows as 12,345 in English.
            var rows = new (string Label, string Value)[]
            {
                (L("DORIS_UI_FileName"), DbDCProvider.DorisDbFileName),
                (L("DORIS_UI_DatasetLocation"), DbDCProvider.DorisDbFilePath),
                (L("DORIS_UI_ImportedFrom"), info.ImportedFrom),
                (L("DORIS_UI_Created"), info.Created == default ? "" : info.Created.ToString("yyyy-MM-dd HH:mm")),
                (L("DORIS_UI_NumberOfCertificates"), DbDCProvider.Count.ToString("N0")),
                (L("DORIS_UI_ProcessingStatus"), DbDCProvider.ProcessingStatus.ToString()),
                (L("DORIS_UI_ContainsTextualData"), L(DbDCProvider.ContainsTextualData ? "DORIS_DC_General_Yes" : "DORIS_DC_General_No")),
                (L("DORIS_UI_ContainsCodedData"), L(DbDCProvider.ContainsCodedData ? "DORIS_DC_General_Yes" : "DORIS_DC_General_No")),
                (L("DORIS_UI_DataPreprocessed"), L(DbDCProvider.DataPreprocessed ? "DORIS_DC_General_Yes" : "DORIS_DC_General_No")),
            };
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "datasetinfo");
            // Each pass of the loop reuses sequence numbers 2 to 7, because Blazor's diffing keys
            // them to the source position rather than to the row.
            foreach (var row in rows)
            {
                builder.OpenElement(2, "tr");
                builder.OpenElement(3, "th");
                builder.AddContent(4, row.Label);
                builder.CloseElement();
                builder.OpenElement(5, "td");
                builder.OpenComponent<RadzenText>(6);
                // The lambda captures the loop's row, so each RadzenText shows its own row's
                // value, and a null value renders nothing.
                builder.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(0, row.Value)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
