/*
 * Codes small certificates with the shared engine. A fracture without a stated external cause
 * should gain an added fall code. Old age should be chosen as the cause only for the older of the
 * two ages.
 */
namespace DorisRuleEngine.Tests;

/// <summary>Codes added by a rule (AddCodes.json) and causes limited to an age range (AgeRelated.csv).</summary>
[Collection("engine")]
public class AddCodeAndAgeRelatedTests
{
    private readonly EngineFixture _fx;

    public AddCodeAndAgeRelatedTests(EngineFixture fx) => _fx = fx;

    [Fact]
    public void AFractureWithoutExternalCauseIsCodedToTheAddedFall()
    {
        var dc = EngineFixture.Certificate("P84Y", ("NC72", "P2D"));
        Assert.Equal("PA60", _fx.Code(dc));
    }

    [Fact]
    public void AFractureWithItsExternalCauseKeepsTheReportedCause()
    {
        var dc = EngineFixture.Certificate("P84Y", ("NC72", "P2D"));
        // A Part 2 external cause stops the fall code from being added.
        dc.Part2 = new DeathCertificate.Standard.Line("PA61", null, "Fall from a ladder", null);
        Assert.Equal("NC72", _fx.Code(dc));
    }

    [Theory]
    [InlineData("P45Y", "CA40.Z")]
    [InlineData("P93Y", "MG2A")]
    public void OldAgeIsACauseOnlyFromSeventy(string age, string expected)
    {
        var dc = EngineFixture.Certificate(age, ("CA40.Z", "P5D"), ("MG2A", null));
        Assert.Equal(expected, _fx.Code(dc));
    }
}
