using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace DorisDesktop.Shared
{
    /// <summary>
    /// The layout of every page: the page itself and Radzen's dialog, notification, context-menu
    /// and tooltip hosts, which DialogService needs to show its dialogs.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            builder.AddContent(1, Body);
            builder.CloseElement();
            builder.OpenComponent<RadzenComponents>(2);
            builder.CloseComponent();
        }
    }
}
