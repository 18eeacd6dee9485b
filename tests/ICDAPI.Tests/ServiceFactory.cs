using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;

namespace ICDAPI.Tests;

/// <summary>
/// The web service as Program and Startup build it, on the sample data of appsettings.json, with
/// the analytics folder in a temporary directory. The sample paths are relative to the project
/// folder, where `dotnet run` starts the service, so that folder is the working directory.
/// </summary>
public class ServiceFactory : WebApplicationFactory<Program>
{
    public static readonly string ProjectFolder = FindProjectFolder();

    public string AnalyticsFolder { get; } = Path.Combine(Path.GetTempPath(), "icdapi-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>Settings that replace those of appsettings.json.</summary>
    public Dictionary<string, string?> Settings { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        Directory.SetCurrentDirectory(ProjectFolder);
        Settings["analyticsFolderName"] = AnalyticsFolder;
        builder.UseContentRoot(ProjectFolder);
        builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(Settings));
    }

    public HttpClient Client(string? language = "en", string? apiVersion = "v2", string? accept = "application/json")
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        if (language != null) client.DefaultRequestHeaders.Add("Accept-Language", language);
        if (apiVersion != null) client.DefaultRequestHeaders.Add("API-Version", apiVersion);
        if (accept != null) client.DefaultRequestHeaders.Add("Accept", accept);
        return client;
    }

    private static string FindProjectFolder()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Parts.slnx")))
        {
            dir = dir.Parent;
        }

        return Path.Combine(dir!.FullName, "009_ICDAPI");
    }
}
