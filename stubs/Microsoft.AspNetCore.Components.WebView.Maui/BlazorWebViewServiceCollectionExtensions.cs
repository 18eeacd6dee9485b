// Stand-in for the service registrations of MAUI's BlazorWebView. The web view runs in the host
// stand-in, so these record what the host needs: the app's service collection (its components get
// their services from it) and whether developer tools (detailed errors) are on.

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    /// <summary>The services of the app that registered the web view.</summary>
    public static IServiceCollection? AppServices { get; private set; }

    public static bool DeveloperToolsEnabled { get; private set; }

    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        AppServices = services;
        return services;
    }

    public static IServiceCollection AddBlazorWebViewDeveloperTools(this IServiceCollection services)
    {
        DeveloperToolsEnabled = true;
        return services;
    }
}
