/*
 * Starts the web service through ServiceFactory and calls its routes with the default headers of
 * Client: English, API version v2 and JSON. The ICDAPITests cover entity JSON-LD with includes,
 * languages and releases, search and its filters, autocode scores, the coding-tool and browser
 * pages, refresh, and the status codes of refused requests. AnalyticsTests build their own factory
 * per test, so each gets a fresh analytics folder, and they stop the host before reading what it
 * wrote; the push test uploads to a blob container instead.
 */
using System.Net;
using System.Text.Json;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using Xunit;
using Xunit.Abstractions;

namespace ICDAPI.Tests;

/// <summary>The routes of the web service, through its own Startup, answered from the sample ontology.</summary>
/// <remarks>Program sets Serilog's one-time bootstrap logger for each host, so the hosts of the tests start one after the other.</remarks>
[Collection("service")]
public class ICDAPITests : IClassFixture<ServiceFactory>
{
    private readonly ServiceFactory _factory;

    public ICDAPITests(ServiceFactory factory) => _factory = factory;

    /// <summary>
    /// Asserts 200 before parsing, so a refused request fails here with its status rather than on a
    /// JSON error.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    [Fact]
    public async Task Entity_is_served_as_json_ld_with_and_without_include()
    {
        var client = _factory.Client();
        var cholera = await Json(await client.GetAsync("icd/entity/257068234"));
        Assert.Equal("http://id.who.int/icd/entity/257068234", cholera.GetProperty("@id").GetString());
        Assert.Equal("Cholera", cholera.GetProperty("title").GetProperty("@value").GetString());
        Assert.Equal("Asiatic cholera", cholera.GetProperty("indexTerm")[0].GetProperty("label").GetProperty("@value").GetString());
        // Without include, the ancestor list is left out of the answer entirely.
        Assert.False(cholera.TryGetProperty("ancestor", out _));

        // include takes a comma-separated list, and both named parts appear together.
        var withAncestors = await Json(await client.GetAsync("icd/entity/257068234?include=ancestor,diagnosticCriteria"));
        Assert.Contains(withAncestors.GetProperty("ancestor").EnumerateArray(), a => a.GetString() == "http://id.who.int/icd/entity/1435254666");
        Assert.StartsWith("Acute watery diarrhoea", withAncestors.GetProperty("diagnosticCriteria").GetProperty("@value").GetString());

        // German is refused for this entity (see the refusals below), so "de, fr-CA" falls through
        // to the next language, which is answered as plain fr.
        var french = await Json(await _factory.Client("de, fr-CA").GetAsync("icd/entity/257068234"));
        Assert.Equal("fr", french.GetProperty("title").GetProperty("@language").GetString());

        var older = await Json(await client.GetAsync("icd/entity?releaseId=2024-01"));
        Assert.Equal("2024-01", older.GetProperty("releaseId").GetString());
    }

    [Fact]
    public async Task Search_finds_entities_with_their_codes_and_honours_its_filters()
    {
        var client = _factory.Client();
        // flatResults=false groups matches under their block; the descendants are sorted before
        // comparison because their order is not asserted.
        var sepsis = await Json(await client.GetAsync("icd/entity/search?q=sepsis&flatResults=false"));
        var block = Assert.Single(sepsis.GetProperty("destinationEntities").EnumerateArray());
        Assert.Equal(["1G40", "1G41"], block.GetProperty("descendants").EnumerateArray().Select(e => e.GetProperty("theCode").GetString()).Order());

        // With highlighting off, the title comes back as plain text, so it can be compared
        // exactly.
        var heart = await Json(await client.GetAsync("icd/entity/search?q=myocardial%20infarction&chapterFilter=11&highlightingEnabled=false"));
        var first = heart.GetProperty("destinationEntities")[0];
        Assert.Equal("BA41", first.GetProperty("theCode").GetString());
        Assert.Equal("Acute myocardial infarction", first.GetProperty("title").GetString());

        // The same kind of query limited to chapter 01 finds nothing.
        var filtered = await Json(await client.GetAsync("icd/entity/search?q=infarction&chapterFilter=01"));
        Assert.Empty(filtered.GetProperty("destinationEntities").EnumerateArray());

        // Flexisearch tolerates the misspelt word and still returns 1A00.
        var misspelt = await Json(await client.GetAsync("icd/entity/search?q=cholerra&useFlexisearch=true"));
        Assert.Contains(misspelt.GetProperty("destinationEntities").EnumerateArray(), e => e.GetProperty("theCode").GetString() == "1A00");
    }

    [Fact]
    public async Task Autocode_gives_the_best_code_with_its_score()
    {
        var result = await Json(await _factory.Client().GetAsync("icd/entity/autocode?searchText=acute%20myocardial%20infarction"));
        Assert.Equal("BA41", result.GetProperty("theCode").GetString());
        // Using the entity's full title as search text scores exactly 1.0.
        Assert.Equal(1.0, result.GetProperty("matchScore").GetDouble());

        var none = await Json(await _factory.Client().GetAsync("icd/entity/autocode?searchText=cholera%20infection%20of%20goats&matchThreshold=0.9"));
        // No candidate reaches the 0.9 threshold, so the code comes back null rather than as the
        // best weak match.
        Assert.Null(none.GetProperty("theCode").GetString());
    }

    [Fact]
    public async Task Coding_tool_and_browser_pages_are_served()
    {
        var client = _factory.Client();
        // These clients do not follow redirects, so the redirect's own Location header is visible.
        var redirect = await client.GetAsync("ct");
        Assert.Equal("/ct/2025-01/mms/en", redirect.Headers.Location!.OriginalString);
        var ct = await client.GetStringAsync("ct/2025-01/mms/en");
        Assert.Contains("id=\"ct-search\"", ct);
        // A language the coding tool does not offer gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("ct/2025-01/mms/de")).StatusCode);

        // The entity URI is passed as an escaped query value.
        var browse = await client.GetStringAsync("browse/2025-01/mms/en?id=" + Uri.EscapeDataString("http://id.who.int/icd/release/11/mms/1500021110"));
        Assert.Contains("BA41</span> Acute myocardial infarction", browse);
        // An unknown release gives 404 instead of a page.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("browse/1999-01/mms/en")).StatusCode);
    }

    [Fact]
    public async Task Refresh_answers_with_its_message()
    {
        Assert.Contains("Refresh Completed", await _factory.Client().GetStringAsync("refresh"));
    }

    /// <summary>
    /// The rows in order are: an include value the service rejects, a missing Accept header, an
    /// unserved language, a missing API-Version, an unknown API version, and a blank search query.
    /// </summary>
    [Theory]
    [InlineData("icd/entity/257068234?include=parents", "en", "v2", "application/json", HttpStatusCode.BadRequest)]
    [InlineData("icd/entity/257068234", "en", "v2", null, HttpStatusCode.PreconditionFailed)]
    [InlineData("icd/entity/257068234", "de", "v2", "application/json", HttpStatusCode.NotFound)]
    [InlineData("icd/entity/257068234", "en", null, "application/json", HttpStatusCode.BadRequest)]
    [InlineData("icd/entity/257068234", "en", "v9", "application/json", HttpStatusCode.BadRequest)]
    [InlineData("icd/entity/search?q=%20", "en", "v2", "application/json", HttpStatusCode.BadRequest)]
    public async Task Requests_the_controllers_refuse(string url, string language, string? apiVersion, string? accept, HttpStatusCode expected)
    {
        // Client takes null to leave a header out entirely.
        Assert.Equal(expected, (await _factory.Client(language, apiVersion, accept).GetAsync(url)).StatusCode);
    }
}

/// <summary>Analytics: server-side search records and client records go to the analytics folder as text.</summary>
[Collection("service")]
public class AnalyticsTests
{
    private readonly ITestOutputHelper _output;

    public AnalyticsTests(ITestOutputHelper output) => _output = output;

    [Fact]
    public async Task Search_and_client_records_are_written_and_adisk_lists_them()
    {
        // Its own factory gives this test a fresh analytics folder that no other host writes to.
        var factory = new ServiceFactory();
        try
        {
            var client = factory.Client();
            // A client record carrying a search id, posted before any search is made.
            var post = await client.PostAsync("analytics/ClientAnalytics", new StringContent(
                "{\"uniqueSearchId\":\"7d1e8e5e-0000-4000-8000-000000000001\",\"selectedId\":\"http://id.who.int/icd/entity/257068234\"}",
                System.Text.Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, post.StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("icd/entity/search?q=pneumonia")).StatusCode);

            var listed = await client.GetStringAsync("adisk");
            // The client record and the search record land in a single file, which adisk names.
            var file = Assert.Single(Directory.GetFiles(factory.AnalyticsFolder));
            Assert.Contains(file, listed);
            // The host is stopped before the file is read, so the test reads what the service left
            // behind after shutdown.
            factory.Dispose();

            var text = File.ReadAllText(file);
            Assert.Contains("\tpneumonia\t", text);
            Assert.Contains("7d1e8e5e-0000-4000-8000-000000000001", text);
        }
        finally
        {
            factory.Dispose();
            Directory.Delete(factory.AnalyticsFolder, true);
        }
    }

    /// <summary>
    /// With a SAS URI for a blob container, the cloud pusher uploads the record file when the
    /// service stops. The storage emulator azurite stands in for the storage server; .ci/run starts
    /// it and sets AZURITE_CONNECTION_STRING, without which the test has nothing to push to.
    /// </summary>
    [Fact]
    public async Task Push_uploads_the_search_records_to_the_blob_container()
    {
        var connection = Environment.GetEnvironmentVariable("AZURITE_CONNECTION_STRING");
        if (string.IsNullOrEmpty(connection))
        {
            _output.WriteLine("AZURITE_CONNECTION_STRING is not set: no storage emulator to push to (bash .ci/run starts one).");
            // When no emulator is configured, the test returns as passed and leaves a note in the
            // test output.
            return;
        }

        // Each run gets a uniquely named container, so leftovers of other runs cannot satisfy
        // Assert.Single.
        var container = new BlobContainerClient(connection, "analytics-" + Guid.NewGuid().ToString("N"));
        await container.CreateAsync();
        var factory = new ServiceFactory();
        // This is set before the first Client call, because ConfigureWebHost copies Settings into
        // configuration when the host is built.
        factory.Settings["analyticsAzureBlobSASURI"] = container.GenerateSasUri(BlobContainerSasPermissions.All, DateTimeOffset.UtcNow.AddHours(1)).ToString();
        try
        {
            Assert.Equal(HttpStatusCode.OK, (await factory.Client().GetAsync("icd/entity/search?q=pneumonia")).StatusCode);
            factory.Dispose();

            var blob = Assert.Single(container.GetBlobs());
            var text = (await container.GetBlobClient(blob.Name).DownloadContentAsync()).Value.Content.ToString();
            Assert.Contains("\tpneumonia\t", text);
            // After the push, the local copy is gone from the analytics folder.
            Assert.Empty(Directory.GetFiles(factory.AnalyticsFolder));
        }
        finally
        {
            factory.Dispose();
            await container.DeleteAsync();
            Directory.Delete(factory.AnalyticsFolder, true);
        }
    }
}
