using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace DorisDesktop.Shared
{
    /// <summary>
    /// The layout of every page: the page itself and Radzen's dialog host, through which the
    /// program's DialogService (the one Radzen service MauiProgram registers) shows its dialogs.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "main");
            builder.AddContent(1, Body);
            builder.CloseElement();
            builder.OpenComponent<RadzenDialog>(2);
            builder.CloseComponent();
        }
    }
}
