// Codes the sample death certificates with the rule engine and checks them with CodEdit.
// Usage: dotnet run --project examples/DorisExample -- [dataFolder] [outputFolder]
// (defaults: data and out, relative to the working directory).
using System.Globalization;
using CsvHelper;
using CsvHelper.Configuration;
using DorisRuleEngine;
using DorisRuleEngine.DeathCertificate.Standard;
using Newtonsoft.Json;
using OCT.InMemory;

string dataFolder = args.Length > 0 ? args[0] : "data";
string outFolder = args.Length > 1 ? args[1] : "out";
Directory.CreateDirectory(outFolder);
DorisRuleEngine.Utils.Utils.Logger = outFolder;

// The sample ontology and the sample rule folder.
var ontology = InMemoryOntology.ProtoCreateFromSerialization(Path.Combine(dataFolder, "icd11", "icd11_2025-01_release-icf-mms_en-fr.txt"));
var engine = new DorisEngine(Classification.ICD11, ontology);
await engine.LoadFromFolderAsync(Path.Combine(dataFolder, "rules"));

// Coding: CSV in, CSV out; JSON in, JSON out.
string csvOut = Path.Combine(outFolder, "coded_certificates.csv");
engine.CompileFromCSV(Path.Combine(dataFolder, "certificates", "certificates.csv"), csvOut, runInParallel: false, generateAnacode3: false);
string jsonOut = Path.Combine(outFolder, "coded_certificates.json");
engine.CompileFromFile(Path.Combine(dataFolder, "certificates", "certificates.json"), jsonOut, runInParallel: false, generateAnacode3: false);

Console.WriteLine();
Console.WriteLine("Coded underlying causes");
var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) { MissingFieldFound = null };
using (var reader = new CsvReader(File.OpenText(csvOut), csvConfig))
{
    reader.Read();
    reader.ReadHeader();
    while (reader.Read())
    {
        Console.WriteLine($"  {reader.GetField("CertificateKey"),-22} {reader.GetField("UnderlyingCauseOfDeathComputed"),-8} (stated {reader.GetField("UnderlyingCauseOfDeath")})");
    }
}
foreach (var certificate in JsonConvert.DeserializeObject<List<DeathCertificateStandard>>(File.ReadAllText(jsonOut)))
{
    Console.WriteLine($"  {certificate.CertificateKey,-22} {certificate.UCComputed?.UC?.Code,-8} {certificate.UCComputed?.UC?.Text}");
}

// CodEdit: the checks on a certificate with errors.
var codEdit = new DorisRuleEngine.CodEditEngine.CodEditEngine(engine);
string checkedOut = Path.Combine(outFolder, "checked_invalid.json");
await codEdit.LoadAndCheckFromFileAsync(Path.Combine(dataFolder, "certificates", "invalid.json"), checkedOut, runInParallel: false);
Console.WriteLine();
Console.WriteLine("CodEdit reports");
foreach (var certificate in JsonConvert.DeserializeObject<List<DeathCertificateStandard>>(File.ReadAllText(checkedOut)))
{
    foreach (var key in new[] { "CE-HighPriorityChecks", "CE-ImportantChecks", "CE-Checks" })
    {
        foreach (var line in (certificate.ExtraFields.TryGetValue(key, out var v) ? v?.ToString() ?? "" : "").Split('\n', StringSplitOptions.RemoveEmptyEntries))
            Console.WriteLine($"  {certificate.CertificateKey} [{key}] {line}");
    }
}
