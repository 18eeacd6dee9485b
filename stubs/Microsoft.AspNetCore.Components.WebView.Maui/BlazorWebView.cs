// Stand-in for MAUI's BlazorWebView control. It only holds what the page declares (host page and
// root components); the host stand-in (stubs/DorisHost) serves them in a browser.
using System.Collections.ObjectModel;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    /// <summary>Path of the page, relative to the app's web root, that holds the root components.</summary>
    public string? HostPage { get; set; }

    public ObservableCollection<RootComponent> RootComponents { get; } = new();
}

public class RootComponent
{
    /// <summary>CSS selector of the element the component is mounted at.</summary>
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
