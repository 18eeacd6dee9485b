/*
 * Drives the service's FHIR terminology routes with an application/fhir+json Accept header and
 * reads the answers as raw JSON. The tests cover the capability statements of metadata, CodeSystem
 * lookup and validate-code, ValueSet expansion, and paged searches of both resource types.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace ICDAPI.Tests;

/// <summary>The FHIR terminology endpoints, through the package's FHIR controller on ICDAPIFhirService.</summary>
[Collection("service")]
public class FhirTests : IClassFixture<ServiceFactory>
{
    /// <summary>
    /// The MMS code system URI that metadata, lookup and validate-code are checked against.
    /// </summary>
    private const string Mms = "http://id.who.int/icd/release/11/mms";
    private readonly HttpClient _client;

    public FhirTests(ServiceFactory factory) => _client = factory.Client(accept: "application/fhir+json");

    /// <summary>
    /// Fails the test on any status other than 200 before parsing, so every caller works on a
    /// successful body.
    /// </summary>
    private async Task<JsonElement> Fhir(string url)
    {
        var response = await _client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    /// <summary>
    /// Picks the first FHIR parameter with the given name; First throws when the name is absent,
    /// which fails the test.
    /// </summary>
    private static JsonElement Parameter(JsonElement parameters, string name) =>
        parameters.GetProperty("parameter").EnumerateArray().First(p => p.GetProperty("name").GetString() == name);

    [Fact]
    public async Task Metadata_gives_the_capability_statement_and_in_terminology_mode_the_terminology_capabilities()
    {
        var capabilities = await Fhir("metadata");
        Assert.Equal("CapabilityStatement", capabilities.GetProperty("resourceType").GetString());
        Assert.Equal("4.3.0", capabilities.GetProperty("fhirVersion").GetString());
        var terminology = await Fhir("metadata?mode=terminology");
        Assert.Equal("TerminologyCapabilities", terminology.GetProperty("resourceType").GetString());
        Assert.Contains(terminology.GetProperty("codeSystem").EnumerateArray(), c => c.GetProperty("uri").GetString() == Mms);
    }

    [Fact]
    public async Task Lookup_gives_the_title_of_a_code_of_the_release()
    {
        var cholera = await Fhir("CodeSystem/$lookup?system=" + Mms + "&code=1A00");
        Assert.Equal("Cholera", Parameter(cholera, "display").GetProperty("valueString").GetString());
        var older = await Fhir("CodeSystem/$lookup?system=" + Mms + "&code=BA41&version=2024-01");
        // A version query answers for that older release and echoes it in the version parameter.
        Assert.Equal("2024-01", Parameter(older, "version").GetProperty("valueString").GetString());
    }

    [Theory]
    [InlineData("1A00", true)]
    [InlineData("ZZ99", false)]
    public async Task Validate_code_tells_known_from_unknown_codes(string code, bool known)
    {
        var result = await Fhir("CodeSystem/$validate-code?url=" + Mms + "&code=" + code);
        // Because Fhir asserts 200, an unknown code must come back as a successful answer with
        // result false, not as an error status.
        Assert.Equal(known, Parameter(result, "result").GetProperty("valueBoolean").GetBoolean());
    }

    [Fact]
    public async Task Expand_lists_the_codes_under_the_is_a_filter_of_a_scale()
    {
        var valueSet = await Fhir("ValueSet/$expand?url=http://id.who.int/icd/release/11/2025-01/mms/1500022111/postcoordinationScale/hasSeverity");
        var filter = valueSet.GetProperty("compose").GetProperty("include")[0].GetProperty("filter")[0];
        Assert.Equal("is-a", filter.GetProperty("op").GetString());
        var codes = valueSet.GetProperty("expansion").GetProperty("contains").EnumerateArray().Select(c => c.GetProperty("code").GetString()).ToList();
        // The expected list, including its empty first code, is compared in order.
        Assert.Equal(["", "XS5W", "XS0T", "XS25"], codes);
    }

    [Fact]
    public async Task Code_system_search_pages_with_a_next_link()
    {
        var page = await Fhir("CodeSystem?_count=2");
        // With _count=2 and a total of four, a next link is expected.
        Assert.Equal(4, page.GetProperty("total").GetInt32());
        Assert.Contains(page.GetProperty("link").EnumerateArray(), l => l.GetProperty("relation").GetString() == "next");
        // The status filter keeps all four.
        Assert.Equal(4, (await Fhir("CodeSystem?status=active")).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task Value_set_search_narrows_by_each_filter_given()
    {
        var page = await Fhir("ValueSet?title=Postcoordination%20scale%20Has%20severity&name=VS.11.2025-01.mms.1500022111");
        // Both query parameters must hold for the single entry to remain.
        var valueSet = Assert.Single(page.GetProperty("entry").EnumerateArray()).GetProperty("resource");
        Assert.Equal("VS.11.2025-01.mms.1500022111.pcs.hasSeverity", valueSet.GetProperty("id").GetString());
    }
}
