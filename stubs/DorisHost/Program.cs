// Stand-in for the MAUI platform host of the death-certificate desktop (005). MAUI's BlazorWebView
// cannot run on Linux, so this app does the host's part and no more: it builds the desktop with
// MauiProgram.CreateMauiApp(), takes App, its MainPage and that page's BlazorWebView, and serves
// the view's host page and root component as interactive server components on 127.0.0.1, with the
// MAUI app's services. Settings (command line, environment or appsettings.json):
//   PickPath  the paths the file and folder pickers answer with (separated by ':'; see Essentials)
//   DataFolder  the host's own folder for app data and preferences
//   urls  where it listens (default http://127.0.0.1:5080)
using System.Text.RegularExpressions;
using DorisHost;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebView.Maui;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");

Essentials.Register(
    builder.Configuration["DataFolder"] ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorisHost"),
    () => builder.Configuration["PickPath"]);

var mauiApp = DorisDesktop.MauiProgram.CreateMauiApp();
var application = (Application)mauiApp.Services.GetRequiredService<IApplication>();
var webView = (BlazorWebView)((ContentPage)application.MainPage!).Content;
var root = webView.RootComponents.Single();
// The view's files are the desktop's web root, a static web asset folder of its assembly here.
var appContent = "/_content/" + root.ComponentType!.Assembly.GetName().Name;
var hostPage = appContent + "/" + Regex.Replace(webView.HostPage!, "^wwwroot/", "");

builder.Services.AddServerSideBlazor(options => options.DetailedErrors = BlazorWebViewServiceCollectionExtensions.DeveloperToolsEnabled)
    .AddCircuitOptions(options => options.RootComponents.RegisterForJavaScript(root.ComponentType, "root"));
// The MAUI app's services that the web host has not: its singletons are the app's own instances.
foreach (var service in BlazorWebViewServiceCollectionExtensions.AppServices!.ToList())
{
    if (builder.Services.Any(s => s.ServiceType == service.ServiceType))
        continue;
    builder.Services.Add(service.Lifetime == ServiceLifetime.Singleton && !service.IsKeyedService && !service.ServiceType.IsGenericTypeDefinition
        ? ServiceDescriptor.Singleton(service.ServiceType, _ => mauiApp.Services.GetRequiredService(service.ServiceType))
        : service);
}

var app = builder.Build();
var webRoot = app.Environment.WebRootFileProvider;

// Requests for the view's own files (css/app.css, …) are served from the desktop's web root.
app.Use((context, next) =>
{
    var path = context.Request.Path.Value ?? "/";
    if (path != "/" && webRoot.GetFileInfo(appContent + path).Exists)
        context.Request.Path = appContent + path;
    return next();
});
app.UseStaticFiles();
app.UseRouting();
app.MapBlazorHub();

// The host page, with the web view's script swapped for Blazor Server's, which then mounts the
// root component at its selector.
var page = await new StreamReader(webRoot.GetFileInfo(hostPage).CreateReadStream()).ReadToEndAsync();
page = Regex.Replace(page, @"<script[^>]*_framework/blazor\.webview\.js[^>]*>\s*</script>",
    "<script src=\"_framework/blazor.server.js\" autostart=\"false\"></script>\n" +
    $"<script>Blazor.start().then(() => Blazor.rootComponents.add(document.querySelector('{root.Selector}'), 'root', {{}}));</script>");
app.MapFallback(() => Results.Content(page, "text/html"));

app.Run();
