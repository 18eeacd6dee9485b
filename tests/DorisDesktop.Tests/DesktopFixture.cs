using DorisConfig;
using DorisDesktop;
using DorisLocalDb;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;

namespace DorisDesktop.Tests;

/// <summary>
/// The desktop as its host starts it: Essentials over a temporary folder, then
/// MauiProgram.CreateMauiApp(), whose configuration loads the shipped start data.
/// </summary>
public sealed class DesktopFixture : IDisposable
{
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "doris-desktop-tests-" + Guid.NewGuid().ToString("N"));
    public string DatasetFolder => Path.Combine(Folder, "datasets");
    public string PickPath { get; set; }
    public MauiApp App { get; }
    public IDorisConfig Config { get; }
    public DbDeathCertificateProvider Provider { get; }

    public DesktopFixture()
    {
        Directory.CreateDirectory(DatasetFolder);
        DorisHost.Essentials.Register(Folder, () => PickPath);
        Preferences.Default.Set("defaultDatasetFolder", DatasetFolder);
        App = MauiProgram.CreateMauiApp();
        Config = App.Services.GetRequiredService<IDorisConfig>();
        Provider = App.Services.GetRequiredService<DbDeathCertificateProvider>();
        SpinWait.SpinUntil(() => Config.Initialized, TimeSpan.FromMinutes(2));
    }

    public static string Sample(string name) => Path.Combine(AppContext.BaseDirectory, "certificates", name);

    /// <summary>Imports the sample CSV into a new dataset of that name and processes it.</summary>
    public async Task ImportAndProcessCsvAsync(string datasetName)
    {
        await Provider.ImportFromCSVAsync(Sample("certificates.csv"), ",", datasetName);
        Provider.Process(false);
    }

    public void Dispose()
    {
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}

[CollectionDefinition("desktop")]
public class DesktopCollection : ICollectionFixture<DesktopFixture>
{
}
