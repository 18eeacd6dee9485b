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
            // The dialog host comes first: a side dialog is placed where its host stands.
            builder.OpenComponent<RadzenDialog>(0);
            builder.CloseComponent();
            builder.OpenElement(1, "main");
            builder.AddContent(2, Body);
            builder.CloseElement();
        }
    }
}
