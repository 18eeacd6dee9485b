/*
 * Runs the engine's file jobs end to end on sample data from the shared EngineFixture. One test
 * codes a certificate CSV and reads the computed causes back by key. Another checks a JSON
 * certificate through a CodEditEngine built on the same engine, and the last shows that a CSV
 * without the certificate columns is refused. Results go to the fixture's temporary folder and are
 * parsed again with CsvHelper or Newtonsoft.Json.
 */
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using DorisRuleEngine.DeathCertificate.Standard;
using Newtonsoft.Json;

namespace DorisRuleEngine.Tests;

/// <summary>The two jobs: coding certificates from a file, and checking them with CodEdit.</summary>
[Collection("engine")]
public class JobTests
{
    private readonly EngineFixture _fx;

    public JobTests(EngineFixture fx) => _fx = fx;

    [Fact]
    public void CodingACsvFileWritesTheUnderlyingCauseTheRulesSelect()
    {
        string output = Path.Combine(_fx.TempFolder, "coded.csv");
        _fx.Engine.CompileFromCSV(Path.Combine(_fx.DataFolder, "certificates", "certificates.csv"), output, runInParallel: false, generateAnacode3: false);

        var computed = new Dictionary<string, string>();
        // Setting MissingFieldFound to null lets CsvHelper read rows that lack a column instead of
        // throwing.
        using var reader = new CsvReader(File.OpenText(output), new CsvConfiguration(CultureInfo.InvariantCulture) { MissingFieldFound = null });
        // The first Read loads the header row, which ReadHeader then records so that GetField can
        // look columns up by name.
        reader.Read();
        reader.ReadHeader();
        while (reader.Read())
            computed[reader.GetField("CertificateKey")] = reader.GetField("UnderlyingCauseOfDeathComputed");

        // Lung cancer reported as due to pneumonia: the rejected sequence moves the cause up a line.
        Assert.Equal("2C25.Z", computed["rejected-sequence"]);
        // This counts distinct keys, because a later row with the same CertificateKey overwrites
        // the earlier entry in the dictionary.
        Assert.Equal(6, computed.Count);
    }

    [Fact]
    public async Task CodEditReportsTheErrorsOfAnInvalidCertificate()
    {
        // Wraps the fixture's already loaded engine, so CodEdit checks with the same rules and
        // ontology.
        var codEdit = new DorisRuleEngine.CodEditEngine.CodEditEngine(_fx.Engine);
        string output = Path.Combine(_fx.TempFolder, "checked.json");
        await codEdit.LoadAndCheckFromFileAsync(Path.Combine(_fx.DataFolder, "certificates", "invalid.json"), output, runInParallel: false);

        var checkedCertificate = JsonConvert.DeserializeObject<List<DeathCertificateStandard>>(File.ReadAllText(output)).Single();
        Assert.Contains("ZZ99", checkedCertificate.ExtraFields["CE-HighPriorityChecks"].ToString());
        // The ids are split on bare commas, so Contains matches only if they are written without
        // surrounding spaces.
        var ids = checkedCertificate.ExtraFields["CE-IssueIds"].ToString().Split(',');
        // The cardiac-arrest rule of Rules.json, the injury-without-external-cause check, the sex.
        Assert.Contains("FER-CE-100", ids);
        Assert.Contains("BER-CE-1", ids);
        Assert.Contains("CE-InvalidSex", ids);
    }

    [Fact]
    public async Task CodEditRefusesACsvFileWithoutTheCertificateColumns()
    {
        var codEdit = new DorisRuleEngine.CodEditEngine.CodEditEngine(_fx.Engine);
        string input = Path.Combine(_fx.TempFolder, "wrong.csv");
        File.WriteAllText(input, "Id,Code\n1,BA41.Z\n");

        // ThrowsAsync demands exactly InvalidDataException; an exception of a derived type would
        // fail the test.
        var error = await Assert.ThrowsAsync<InvalidDataException>(() => codEdit.LoadAndCheckFromFileAsync(input, Path.Combine(_fx.TempFolder, "wrong_out.csv"), runInParallel: false));
        Assert.Contains("CertificateKey", error.Message);
    }
}
