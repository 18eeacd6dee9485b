/*
 * Renders the desktop's Blazor pages and components with bUnit over the one app, configuration and
 * death-certificate provider started by the shared desktop fixture. It checks start-up, import,
 * processing, export, editing and the import dialogs. The provider is shared, so each test imports
 * its own dataset first, and the open dataset is whichever was imported last. Dialog tests render
 * a RadzenDialog host before the page, so dialogs opened through DialogService appear where the
 * test can find them. They drive those dialogs with WaitForAssertion while the page's import task
 * runs.
 */
using Bunit;
using DorisDesktop.Components;
using DorisDesktop.Pages;
using DorisLocalDb;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using Radzen;
using Radzen.Blazor;

namespace DorisDesktop.Tests;

[Collection("desktop")]
public class DesktopTests : BunitContext
{
    private readonly DesktopFixture _fx;

    public DesktopTests(DesktopFixture fx)
    {
        _fx = fx;
        // These registrations reuse the fixture's instances, so components act on the same
        // provider the assertions read.
        Services.AddSingleton(fx.Config);
        Services.AddSingleton(fx.Provider);
        Services.AddSingleton(fx.App.Services.GetRequiredService<IFilePicker>());
        Services.AddScoped<DialogService>();
        // Loose mode answers JS interop calls with defaults instead of failing on calls not set
        // up.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // The other test assemblies run at the same time, so a dialog may take more than the
        // default second to render.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    [Fact]
    public void Start_loads_the_shipped_data_and_shows_the_main_page()
    {
        Assert.True(_fx.Config.TheDorisEngine.IsInitialized);
        Assert.NotNull(_fx.Config.MmsIndex);

        var page = Render<DorisMain>();

        Assert.Contains("Dataset information", page.Markup);
        Assert.DoesNotContain("loading.gif", page.Markup);
    }

    [Fact]
    public async Task Csv_and_json_imports_are_processed_to_underlying_causes()
    {
        await _fx.ImportAndProcessCsvAsync("csv-import");
        Assert.Equal(6, _fx.Provider.Count);
        Assert.Equal(ProcessingStatusEnum.Processed, _fx.Provider.ProcessingStatus);
        var causal = _fx.Provider.GetDeathCertificateEntities().Single(e => e.CertificateKey == "causal-sequence");
        Assert.Equal("2C25.Z", causal.UnderlyingCauseOfDeathComputed);

        await _fx.Provider.ImportFromJsonAsync(DesktopFixture.Sample("certificates.json"), "json-import");
        _fx.Provider.Process(false);
        // The database file takes the name given to the import, so the JSON dataset is now the
        // open one.
        Assert.Equal("json-import.dorisdb", _fx.Provider.DorisDbFileName);
        var json = _fx.Provider.GetDeathCertificateEntities().Single(e => e.CertificateKey == "json-causal-sequence");
        Assert.Equal("BA41.Z", json.UnderlyingCauseOfDeathComputed);
    }

    [Fact]
    public async Task Export_writes_csv_and_anacod_of_the_computed_causes()
    {
        await _fx.ImportAndProcessCsvAsync("export");

        // ExportToCsv returns the written path. Rows are read as dynamic dictionaries, so columns
        // are found by header name.
        using (var csv = new CsvHelper.CsvReader(File.OpenText(await _fx.Provider.ExportToCsv(_fx.Folder, "export")), System.Globalization.CultureInfo.InvariantCulture))
        {
            var rows = csv.GetRecords<dynamic>().Cast<IDictionary<string, object>>().ToList();
            Assert.Equal("2C25.Z", rows.Single(r => (string)r["CertificateKey"] == "causal-sequence")["UnderlyingCauseOfDeathComputed"]);
        }

        var anacod = File.ReadAllLines(_fx.Provider.ExportToAnacod(_fx.Folder, "export-anacod"));
        Assert.StartsWith("country_area,iso3_code,year4,data_type,icd_code", anacod[0]);
        Assert.Contains(anacod, l => l.StartsWith(",,,mortality,2C25.Z,1,"));
    }

    [Fact]
    public async Task Editor_adds_a_code_to_a_line_and_computes_and_only_Save_stores_it()
    {
        await _fx.ImportAndProcessCsvAsync("editor");
        var entity = _fx.Provider.GetDeathCertificateEntities().Single(e => e.CertificateKey == "add-code");
        // Stored() reads the provider again on each call, while entity is the in-memory object the
        // editor changes.
        DeathCertificateEntity Stored() => _fx.Provider.GetDeathCertificateEntities().Single(e => e.CertificateKey == "add-code");

        var editor = Render<DeathCertificateComponent>(p => p.Add(c => c.TheDeathCertificateEntity, entity));
        editor.Find("button.rz-toggle-button").Click();
        // The code is typed into the second input with class flex-grow-1 and committed with Enter;
        // the assertion below shows it lands in line B.
        editor.FindAll("input.flex-grow-1")[1].Input("CA40.Z");
        editor.FindAll("input.flex-grow-1")[1].KeyDown(new KeyboardEventArgs { Code = "Enter" });
        editor.FindAll("button").First(b => b.TextContent.Contains("Compute")).Click();

        // WaitForAssertion retries until the component has updated the entity after Compute.
        editor.WaitForAssertion(() => Assert.Equal("CA40.Z", entity.CauseOfDeathCodeB));
        Assert.False(string.IsNullOrEmpty(entity.UnderlyingCauseOfDeathComputed));

        // Closed without Save: processing the dataset leaves the stored certificate as it was.
        _fx.Provider.Process(false);
        Assert.NotEqual("CA40.Z", Stored().CauseOfDeathCodeB);

        editor.FindAll("button").First(b => b.TextContent.Contains("Save")).Click();
        // Save writes through the provider, and the later Process keeps the stored code.
        editor.WaitForAssertion(() => Assert.Equal("CA40.Z", Stored().CauseOfDeathCodeB));
        _fx.Provider.Process(false);
        Assert.Equal("CA40.Z", Stored().CauseOfDeathCodeB);
    }

    [Fact]
    public void Json_import_stores_the_dataset_under_the_name_given_in_the_dialog()
    {
        _fx.PickPath = DesktopFixture.Sample("certificates.json");
        var dialogs = Render<RadzenDialog>();
        var page = Render<DorisMain>();

        // The import task is not awaited: it waits on the dialogs, which the test fills in as they
        // render.
        _ = page.Instance.ImportFromFile();
        dialogs.WaitForAssertion(() => dialogs.Find("input").Change("named-json"));
        dialogs.FindAll("button").First(b => b.TextContent.Contains("OK")).Click();

        page.WaitForAssertion(() => Assert.Equal("named-json.dorisdb", _fx.Provider.DorisDbFileName));
    }

    [Fact]
    public async Task Language_change_is_refused_while_a_dataset_is_open()
    {
        await _fx.Provider.ImportFromCSVAsync(DesktopFixture.Sample("certificates.csv"), ",", "language");

        var panel = Render<LanguageChange>();

        Assert.Contains("The language can only be changed before a dataset is opened", panel.Markup);
        Assert.Empty(panel.FindAll("table"));
    }

    [Fact]
    public async Task Import_asks_again_for_a_dataset_name_that_is_taken()
    {
        // An empty file is created under the name the import will suggest, so the clash happens
        // even if no earlier test made it.
        var taken = Path.Combine(_fx.DatasetFolder, "certificates.dorisdb");
        if (!File.Exists(taken))
            File.WriteAllText(taken, "");
        _fx.PickPath = DesktopFixture.Sample("certificates.csv");
        var dialogs = Render<RadzenDialog>();
        var page = Render<DorisMain>();

        _ = page.Instance.ImportFromFile();
        // The first OK is retried until its dialog exists. The next dialog is expected to suggest
        // a name containing "certificates".
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").First(b => b.TextContent.Contains("OK")).Click());
        dialogs.WaitForAssertion(() => Assert.Contains("certificates", dialogs.Find("input").GetAttribute("value")));
        dialogs.FindAll("button").First(b => b.TextContent.Contains("OK")).Click();

        dialogs.WaitForAssertion(() => Assert.Contains("A file with this name already exists", dialogs.Markup));
    }
}
