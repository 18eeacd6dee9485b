using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace DorisRuleEngine.Tests;

/// <summary>The steps of MainSteps.json run in order, each on the cause the earlier ones left.</summary>
[Collection("engine")]
public class StepSequencingTests
{
    private readonly EngineFixture _fx;

    public StepSequencingTests(EngineFixture fx) => _fx = fx;

    private static List<string> Steps(DeathCertificate.Standard.DeathCertificateStandard dc) =>
        MarkdownReport.DeserializeList(dc.ExtraFields["ReportTabular"].ToString()).Select(r => r.Stepcode).ToList();

    [Fact]
    public void AnAcceptedSequenceKeepsTheFirstConditionOfTheLowestLine()
    {
        var dc = EngineFixture.Certificate("P74Y", ("CA40.Z", "P3D"), ("2C25.Z", "P2Y"));
        Assert.Equal("2C25.Z", _fx.Code(dc));
        Assert.Equal(new[] { "SP2" }, Steps(dc));
    }

    [Fact]
    public void ARejectedSequenceMovesTheCauseToTheLineAbove()
    {
        var dc = EngineFixture.Certificate("P71Y", ("2C25.Z", "P2Y"), ("CA40.Z", "P3D"));
        Assert.Equal("2C25.Z", _fx.Code(dc));
        var reports = MarkdownReport.DeserializeList(dc.ExtraFields["ReportTabular"].ToString());
        Assert.Equal(new[] { "SP2", "SP3" }, reports.Select(r => r.Stepcode));
        Assert.Equal("CA40.Z", reports[0].NewTentative);
        Assert.Equal("2C25.Z", reports[1].NewTentative);
    }

    [Fact]
    public void TheComputedCauseIsWrittenWithTheDotOfItsClassification()
    {
        Assert.Equal("BA41.Z", _fx.Engine.EngineSupport.Classification.GetFormatedCode("BA41Z"));
        Assert.Equal("BA41.Z", _fx.Engine.EngineSupport.Classification.GetFormatedCode("BA41.Z"));
    }
}
