/*
 * Evaluates rule expressions against a small certificate and checks how rule loading and AddCode
 * reading use them. The evaluator takes the certificate, the expression and a release year: 2025
 * here, the value V('ReleaseYear') compares. RuleExpressionPass turns evaluation errors into a
 * failed rule. ProcessRules and AddCode.FromJson drop entries whose release filter fails.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Models;
using DorisRuleEngine.Rules;
using DorisRuleEngine.Utils;

namespace DorisRuleEngine.Tests;

/// <summary>Rule expressions over certificate fields: V() numbers, S() texts, IsSet().</summary>
[Collection("engine")]
public class ExpressionTests
{
    private readonly EngineFixture _fx;

    public ExpressionTests(EngineFixture fx) => _fx = fx;

    private static DeathCertificateDoris Woman(int age) => new DeathCertificateDoris
    {
        AdministrativeData = new AdministrativeData { Sex = 2, EstimatedAge = $"P{age}Y" },
    };

    [Fact]
    public void EvaluatesNumbersTextsAndPresenceOfFields()
    {
        var dc = Woman(34);
        Assert.True(new DorisExpressionEvaluator(dc, "V('AdministrativeDataSex') = 2 and V('ReleaseYear') >= 2024", 2025).Evaluate());
        Assert.True(new DorisExpressionEvaluator(dc, "S('EstimatedAge') = 'P34Y' and not IsSet('MaternalDeathWasPregnant')", 2025).Evaluate());
        // A missing section reads as -1.
        Assert.True(new DorisExpressionEvaluator(dc, "V('SurgeryWasPerformed') = -1", 2025).Evaluate());
        Assert.False(new DorisExpressionEvaluator(dc, "V('AdministrativeDataSex') = 1 or V('ReleaseYear') < 2000", 2025).Evaluate());
    }

    [Fact]
    public void AFaultyExpressionFailsTheRule()
    {
        var dc = Woman(34);
        // The evaluator throws on an unknown field. RuleExpressionPass returns false for that and
        // for a syntax error, and true for an empty expression.
        Assert.Throws<ArgumentException>(() => new DorisExpressionEvaluator(dc, "V('NoSuchField') > 1", 2025).Evaluate());
        Assert.False(Rule.RuleExpressionPass(dc, "V('NoSuchField') > 1", 2025));
        Assert.False(Rule.RuleExpressionPass(dc, "V('AdministrativeDataSex') +", 2025));
        Assert.True(Rule.RuleExpressionPass(dc, "", 2025));
    }

    [Fact]
    public void ALoadedRuleKeepsItsTypesOnlyWhenItsReleaseFilterPassesAndItLoadsWithoutError()
    {
        Rule Of(string expression) => new() { RuleType = [RuleTypeEnum.Stem], RuleExpression = expression };
        // Only the release filter is checked at load; the term after it is left to coding.
        var current = Of("V('ReleaseYear') >= 2022 and V('AdministrativeDataSex') = 2");
        var retired = Of("V('ReleaseYear') < 2022 and V('AdministrativeDataSex') = 2");
        var faulty = Of("V('ReleaseYear') >== 2022");

        // A rule that is filtered out or fails to load stays in the list with an empty RuleType.
        Rule.ProcessRules([current, retired, faulty], _fx.Engine.EngineSupport, new(), out _);

        Assert.Equal([RuleTypeEnum.Stem], current.RuleType);
        Assert.Empty(retired.RuleType);
        Assert.Empty(faulty.RuleType);
    }

    [Fact]
    public void AddCodesAreKeptOnlyForTheReleasesTheirExpressionAllows()
    {
        string json = "[{\"name\":\"Current\",\"value\":\"PA60\",\"ruleExpression\":\"V('ReleaseYear') >= 2022\"}," +
                      "{\"name\":\"Retired\",\"value\":\"PA61\",\"ruleExpression\":\"V('ReleaseYear') < 2022\"}]";
        var codes = AddCode.FromJson(json, _fx.Engine.EngineSupport);
        // Entries are keyed by name; the one whose filter fails for the current release is not
        // kept.
        Assert.Equal(new[] { "Current" }, codes.Keys);
        Assert.Equal("PA60", codes["Current"].TheCode());
    }
}
