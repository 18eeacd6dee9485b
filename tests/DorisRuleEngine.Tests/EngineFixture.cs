using DorisRuleEngine;
using DorisRuleEngine.DeathCertificate.Standard;
using OCT.InMemory;

namespace DorisRuleEngine.Tests;

/// <summary>
/// The engine loaded once from the sample folder (data/rules) over the sample ontology; every
/// test that codes certificates shares it through the "engine" collection.
/// </summary>
public class EngineFixture : IDisposable
{
    public string DataFolder { get; }
    public string TempFolder { get; }
    public DorisEngine Engine { get; }

    public EngineFixture()
    {
        DataFolder = FindDataFolder();
        TempFolder = Path.Combine(Path.GetTempPath(), "doris-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(TempFolder);
        Utils.Utils.Logger = TempFolder;
        var ontology = InMemoryOntology.ProtoCreateFromSerialization(Path.Combine(DataFolder, "icd11", "icd11_2025-01_release-icf-mms_en-fr.txt"));
        Engine = new DorisEngine(Classification.ICD11, ontology);
        Engine.LoadFromFolderAsync(Path.Combine(DataFolder, "rules")).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        try { Directory.Delete(TempFolder, true); } catch (IOException) { }
    }

    private static string FindDataFolder()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "data");
            if (Directory.Exists(Path.Combine(candidate, "rules")))
                return candidate;
        }
        throw new DirectoryNotFoundException("data/rules not found above " + AppContext.BaseDirectory);
    }

    /// <summary>
    /// A certificate as read from a file: Part 1 lines as (code, interval), the age as an ISO 8601
    /// duration.
    /// </summary>
    public static DeathCertificateStandard Certificate(string age, params (string Code, string Interval)[] lines)
    {
        var dc = new DeathCertificateStandard { CertificateKey = "test" };
        dc.AdministrativeData.Sex = 1;
        dc.AdministrativeData.EstimatedAge = age;
        foreach (var (code, interval) in lines)
            dc.Part1.Add(new Line(code, null, null, interval));
        return dc;
    }

    /// <summary>Codes a certificate and returns the computed underlying cause code.</summary>
    public string Code(DeathCertificateStandard dc)
    {
        Engine.Compile(dc);
        Assert.True(string.IsNullOrEmpty(dc.UCComputed.Errors), dc.UCComputed.Errors);
        return dc.UCComputed.UC?.Code;
    }
}

[CollectionDefinition("engine")]
public class EngineCollection : ICollectionFixture<EngineFixture>
{
}
