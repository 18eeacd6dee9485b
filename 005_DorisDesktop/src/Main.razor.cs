/*
 * Builds the Blazor root component in code. A Router scans this assembly for routable pages. A
 * matched route renders through RouteView with MainLayout as the default layout, and
 * FocusOnNavigate then moves focus to the first h1. An unmatched address shows an alert message
 * inside the same layout.
 */
using DorisDesktop.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace DorisDesktop;
public class Main : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(Main).Assembly);
        // Found is a RenderFragment of RouteData, so the lambda receives the route data and
        // returns the fragment that renders it.
        builder.AddAttribute(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            // Each sequence number is a fixed constant, which the renderer needs to compare trees
            // between renders.
            found.OpenComponent<RouteView>(3);
            found.AddComponentParameter(4, nameof(RouteView.RouteData), routeData);
            found.AddComponentParameter(5, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            found.CloseComponent();
            found.AddMarkupContent(6, "\n        ");
            found.OpenComponent<FocusOnNavigate>(7);
            found.AddComponentParameter(8, nameof(FocusOnNavigate.RouteData), routeData);
            found.AddComponentParameter(9, nameof(FocusOnNavigate.Selector), "h1");
            found.CloseComponent();
        }));
        builder.AddAttribute(10, nameof(Router.NotFound), (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<LayoutView>(11);
            notFound.AddComponentParameter(12, nameof(LayoutView.Layout), typeof(MainLayout));
            notFound.AddAttribute(13, nameof(LayoutView.ChildContent), (RenderFragment)(content =>
            {
                content.AddMarkupContent(14, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
            }));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
