namespace StructuredView
{
    using System.Threading.Tasks;
    using DCComponent;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;
    using Radzen;
    using Radzen.Blazor;
    
    /// <summary>
    ///  The page for showing the rule tree flow diagram.
    /// </summary>
    public class RuleFlow : ComponentBase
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
        /// After the page has been rendered a JS function to initialize Mermaid should be called.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Module loading runs only once; until it finishes the module field is still null,
            // which the parameter handler relies on to skip rendering.
            if (firstRender)
            {
                // Lazy-load JS module
                mermaidModule = await JSRuntime.InvokeAsync<IJSObjectReference>(
                    "import", "/_content/CyroVik.DCComponent/js/mermaidmodule.js");

                await mermaidModule.InvokeVoidAsync("Initialize");
                
                // A render is forced and then a short pause given so the container div exists in
                // the DOM before the script draws into it.
                await InvokeAsync(StateHasChanged);
                await Task.Delay(100); // Wait a bit to make sure DOM renders updated diagram
                
                // An empty or whitespace definition is never sent to the script, so the container
                // stays blank instead of receiving an invalid diagram.
                if (!string.IsNullOrWhiteSpace(DiagramDef))
                {
                   await RenderDiagram();
                }
            }
        }

        /// <summary>
        /// In addition, the actual render of the diagram should be called if there are any updates to the diagram definition.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Parameters can arrive before the first render has loaded the module; the null check
            // skips those calls, and the first-render path draws the diagram once loading
            // completes.
            if (mermaidModule != null && !string.IsNullOrWhiteSpace(DiagramDef))
            {
                await RenderDiagram();
            }
        }

        /// <summary>
        /// Rendering to the (hidden) diagram DIV via JS function call.
        /// </summary>
        private async Task RenderDiagram()
        {
            // This path logs to the browser console rather than throwing, so a missing module
            // never breaks the component.
            if (mermaidModule != null)
            {
                await JSRuntime.InvokeVoidAsync("console.log", "Rendering updated diagram...");
                await mermaidModule.InvokeVoidAsync("RenderAll", DiagramDef);
            }
            else
            {
                await JSRuntime.InvokeVoidAsync("console.log", "Mermaid module is not loaded!");
            }
        }

        /// <summary>
        /// Symbols to explain the diagram.
        /// </summary>
        private bool showLegend;
        
        /// <summary>
        /// For legend explanations.
        /// </summary>
        private void ToggleLegend() => showLegend = !showLegend;
        
        /// <summary>
        /// Translate a text.
        /// </summary>
        public string L(string text, string add = "")
        {
            return DCComponentDependency.GetTranslation(text, DCComponentDependency.LanguageCode) + add;
        }

        /// <summary>
        /// The diagram container, the legend button and, when toggled, the legend.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"_content/CyroVik.DCComponent/css/style.css\">\n\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "position: relative;");
            // The diagram container is plain markup that Blazor does not track, leaving its
            // content to the script; the sequence must stay stable so diffing keeps the drawn
            // diagram.
            builder.AddMarkupContent(3, "<div class=\"mermaid\" style=\"min-width: 600px; min-height: 400px;\"></div>\n\n    \n    ");

            builder.OpenComponent<RadzenButton>(4);
            builder.AddComponentParameter(5, "Icon", "info_outline");
            builder.AddComponentParameter(6, "Style", "position: absolute; top: 8px; right: 8px; z-index: 10;");
            builder.AddComponentParameter(7, "ButtonStyle", ButtonStyle.Light);
            // Toggling only flips the flag; the event callback triggers the re-render that shows
            // or hides the legend.
            builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleLegend));
            builder.CloseComponent();

            if (showLegend)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "legend-menu");
                // The legend sits above the button (z-index 20 over 10) and 48px from the top so
                // it opens just below it.
                builder.AddAttribute(11, "style", "position: absolute; top: 48px; right: 8px; z-index: 20; background: white; padding: 8px; border: 1px solid #ccc; border-radius: 4px; box-shadow: 0 2px 6px rgba(0,0,0,0.15);");

                builder.OpenElement(12, "p");
                builder.AddContent(13, L("DORIS_UI_LegendRuleFlowGeneral"));
                builder.CloseElement();

                builder.OpenElement(14, "ul");
                builder.AddAttribute(15, "class", "legend-list");
                builder.AddAttribute(16, "style", "list-style: none; padding-left: 0;");
                RenderLegendItem(builder, 17, "trip_origin", "arrow-color", "DORIS_UI_LegendRuleFlowRounded");
                // This entry uses class arrow-colorn, unlike the other three, so its icon styling
                // differs.
                RenderLegendItem(builder, 18, "crop_16_9", "arrow-colorn", "DORIS_UI_LegendRuleFlowRectangular");
                RenderLegendItem(builder, 19, "mouse", "arrow-color", "DORIS_UI_LegendRuleFlowHovering");
                RenderLegendItem(builder, 20, "sync_alt", "arrow-color", "DORIS_UI_LegendRuleFlowArrows");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One legend entry: an icon followed by its translated explanation.
        /// </summary>
        private void RenderLegendItem(RenderTreeBuilder builder, int sequence, string icon, string cssClass, string textKey)
        {
            // The region lets each legend item reuse sequence numbers 0 to 5 without colliding
            // with the caller's numbers 17 to 20.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "li");
            builder.OpenComponent<RadzenIcon>(1);
            builder.AddComponentParameter(2, "Icon", icon);
            builder.AddComponentParameter(3, "class", cssClass);
            builder.CloseComponent();
            builder.AddMarkupContent(4, "\n                    ");
            builder.AddContent(5, L(textKey));
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The actual rule diagram definition.
        /// </summary>
        [Parameter]
        public string DiagramDef { get; set; } = string.Empty;
    }
}
