/*
 * Exercises the Duration type and the interval checks built on it: ISO 8601 parsing and writing,
 * comparisons, and ages from dates. It also covers intervals carried in Part 2 condition text and
 * RuleDuration operators read from JSON. The last test codes certificates with the shared engine
 * to show a loaded rule depending on the diabetes interval.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.Rules;
using Expressions.DurationNS;
using Newtonsoft.Json;

namespace DorisRuleEngine.Tests;

/// <summary>Intervals: ISO 8601 durations, the comparisons rules use, and the duration checks of Rules.json.</summary>
[Collection("engine")]
public class DurationTests
{
    private readonly EngineFixture _fx;

    public DurationTests(EngineFixture fx) => _fx = fx;

    [Fact]
    public void ParsesAndWritesIso8601Durations()
    {
        // A bad string is reported through the out parameter, without throwing.
        var d = new Duration("P1Y2M10DT2H30M", out FormatException error);
        Assert.Null(error);
        Assert.Equal((1, 2, 10, 2, 30), (d.Years, d.Months, d.Days, d.Hours, d.Minutes));
        Assert.Equal("P1Y2M10DT2H30M", d.ToString());

        new Duration("2 years", out error);
        Assert.NotNull(error);
    }

    [Fact]
    public void ComparesFieldByFieldAndByLength()
    {
        var month = new Duration("P1M");
        var fortyDays = new Duration("P40D");
        // Field by field without carrying: a month is longer than forty days ...
        Assert.Equal(1, Duration.Compare(month, fortyDays));
        Assert.True(fortyDays.BeforeDuration(month));
        // ... while the lengths in seconds say otherwise.
        Assert.True(fortyDays.ToTotalSeconds() > month.ToTotalSeconds());
        Assert.True(new Duration("P42D").BeforeOrEqualDuration(new Duration("P42D")));
        Assert.False(new Duration("P42D").AfterDuration(new Duration("P42D")));
        Assert.True(new Duration("P1Y").AfterOrEqualDuration(new Duration("P1Y")));
        // An empty duration is neither before nor after anything.
        Assert.False(new Duration().BeforeOrEqualDuration(month));
    }

    [Fact]
    public void ComputesTheAgeFromTheDates()
    {
        Assert.True(Duration.IsValidInterval("2020-01-01", "2021-02-04"));
        // 400 days: a year of 365.25 days leaves 35, a month of 30.4375 days leaves 5.
        Assert.Equal("P1Y1M5D", Duration.GetInterval("2020-01-01", "2021-02-04"));
        // An end date before the start gives no valid interval, as does text that is not a date.
        Assert.False(Duration.IsValidInterval("2021-02-04", "2020-01-01"));
        Assert.False(Duration.IsValidInterval("not a date", "2020-01-01"));
    }

    [Fact]
    public void CarriesAPart2IntervalInBracketsAfterTheCode()
    {
        // The interval goes in brackets straight after the code, with no space.
        string written = Duration.GetConditionWithDuration("5A11", "P12Y");
        Assert.Equal("5A11(P12Y)", written);
        Assert.True(Duration.HasConditionDuration(written));
        Assert.Equal("P12Y", Duration.GetDurationFromPart2Condition(written));
        Assert.Equal("5A11", Duration.GetCleanConditionFromPart2ConditionDuration(written));
        // Text in brackets that is not a duration stays part of the condition.
        Assert.False(Duration.HasConditionDuration("Pneumonia (bacterial)"));
    }

    [Fact]
    public void ReadsTheRuleFileOperatorsAsTheChecksTheyName()
    {
        var rd = JsonConvert.DeserializeObject<RuleDuration>("{\"durationCheckOperator\":\"LessThanOrMissing\",\"theDuration\":\"P1Y\"}", Utils.Converter.SettingsRS);
        // The Duration the check uses is built from TheDuration after deserializing.
        rd.Duration = new Duration(rd.TheDuration);
        // Against P1Y, LessThanOrMissing passes P6M and an empty interval and fails P2Y.
        Assert.True(Rule.RuleDurationPass(rd, new Condition { Dur = new Duration("P6M") }));
        Assert.True(Rule.RuleDurationPass(rd, new Condition { Dur = new Duration() }));
        Assert.False(Rule.RuleDurationPass(rd, new Condition { Dur = new Duration("P2Y") }));
    }

    [Theory]
    [InlineData("P6M", "GB61.Z")]
    [InlineData("P10Y", "5A11")]
    public void RejectsDiabeticKidneyDiseaseWhenTheDiabetesIsRecent(string diabetesInterval, string expected)
    {
        // Kidney disease of three years with diabetes of six months codes to GB61.Z; with diabetes
        // of ten years, to 5A11.
        var dc = EngineFixture.Certificate("P66Y", ("GB61.Z", "P3Y"), ("5A11", diabetesInterval));
        Assert.Equal(expected, _fx.Code(dc));
    }
}
