namespace StructuredView
{
    using DCComponent;
    using DorisRuleEngine.DeathCertificate.Standard;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Radzen;
    using Radzen.Blazor;
    
    /// <summary>
    ///  For showing a narrative text coding report.
    /// </summary>
    public class NarrativeReport : ComponentBase
    {
        /// <summary>
        /// The component dependency instance.
        /// </summary>
        [Parameter]
        public required IDCComponentDependency DCComponentDependency { get; set; }
        
        /// <summary>
        /// How the Blazor components can use JS functions.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Where the JS functions can be found at.
        /// </summary>
        private IJSObjectReference mermaidModule = null!;
        
        /// <summary>
        /// To show the death certificate.
        /// </summary>
        [Parameter]
        public DeathCertificateFlat TheDeathCertificateEntity
        {
            get;
            set;
        }
        
        /// <summary>
        /// To pass an explanation generated elsewhere.
        /// </summary>
        [Parameter]
        public string? ExternalDorisUCDExplanation
        {
            get;
            set;
        }

        /// <summary>
        /// To pass an error text generated elsewhere.
        /// </summary>
        [Parameter]
        public string? ExternalDorisUCDErrors
        {
            get;
            set;
        }

        /// <summary>
        /// To pass an warning text generated elsewhere.
        /// </summary>
        [Parameter]
        public string? ExternalDorisUCDWarnings
        {
            get;
            set;
        }
        
        /// <summary>
        /// Translation for a specific language; with an additional optional string (e.g. a full stop).
        /// </summary>
        public string L(string text, string add="")
        {
            return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode)+add;
        }

        /// <summary>
        /// Builds the report: errors, warnings and the coding report, each preferring the externally passed text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is emitted as markup each render, so the component carries its
            // own styles wherever it is placed.
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"_content/CyroVik.DCComponent/css/style.css\">\n\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "min-width: 600px; width: 100%; height: 100%; overflow: auto; flex-grow: 1; display: flex; flex-direction: column;");

            // With no certificate nothing but the empty outer div is rendered, even when external
            // texts are passed.
            if (TheDeathCertificateEntity != null)
            {
                // An external text wins whenever it is non-null, even if empty or whitespace; only
                // the certificate's own text is checked for blank content.
                if (ExternalDorisUCDErrors != null)
                {
                    // Each branch uses its own region sequence (3 to 8) so the diffing can tell
                    // which source produced a section when the choice flips between renders.
                    RenderSection(builder, 3, "list-item rz-p-4 alert-bg", "DORIS_Web_WS_ReportErrors", ExternalDorisUCDErrors);
                }
                else if (!string.IsNullOrWhiteSpace(TheDeathCertificateEntity.Errors))
                {
                    RenderSection(builder, 4, "list-item rz-p-4 alert-bg", "DORIS_Web_WS_ReportErrors", TheDeathCertificateEntity.Errors);
                }

                if (ExternalDorisUCDWarnings != null)
                {
                    RenderSection(builder, 5, "list-item rz-p-4 warning-bg", "DORIS_Web_WS_ReportWarnings", ExternalDorisUCDWarnings);
                }
                else if (!string.IsNullOrWhiteSpace(TheDeathCertificateEntity.Warnings))
                {
                    RenderSection(builder, 6, "list-item rz-p-4 warning-bg", "DORIS_Web_WS_ReportWarnings", TheDeathCertificateEntity.Warnings);
                }

                // Order on screen is errors, warnings, then the coding report, regardless of which
                // source supplies each.
                if (ExternalDorisUCDExplanation != null)
                {
                    RenderSection(builder, 7, "list-item rz-p-4", "DORIS_Web_WS_ReportCodingReport", ExternalDorisUCDExplanation);
                }
                else if (!string.IsNullOrWhiteSpace(TheDeathCertificateEntity.Report))
                {
                    RenderSection(builder, 8, "list-item rz-p-4", "DORIS_Web_WS_ReportCodingReport", TheDeathCertificateEntity.Report);
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One block with a bold translated title and a pre-wrapped text.
        /// </summary>
        private void RenderSection(RenderTreeBuilder builder, int sequence, string cssClass, string titleKey, string? text)
        {
            // The region gives the section its own sequence space, so the numbers 0 to 10 inside
            // it can repeat across calls without clashing.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);

            builder.OpenComponent<RadzenText>(2);
            builder.AddComponentParameter(3, "TextStyle", TextStyle.Body1);
            // The title text goes through the translation lookup; the body text below is shown as
            // passed, untranslated.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenElement(0, "strong");
                title.AddContent(1, L(titleKey));
                title.CloseElement();
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(5, "\n");

            builder.OpenComponent<RadzenText>(6);
            builder.AddComponentParameter(7, "TextStyle", TextStyle.Body1);
            builder.AddComponentParameter(8, "class", "rz-ml-2");
            // pre-wrap keeps the line breaks and spacing of the report text while still wrapping
            // long lines.
            builder.AddComponentParameter(9, "Style", "white-space: pre-wrap;");
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
