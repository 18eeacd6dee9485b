/*
 * Codes sample certificates with the fixture's engine and checks the computed underlying cause
 * along with the step codes read back from the ReportTabular extra field. Two tests copy the
 * sample rules folder to a temporary directory, patch Rules.json or MainSteps.json as text, and
 * load a fresh DorisEngine over the fixture's ontology, so the shared engine's rules stay as
 * loaded. The remaining tests call helpers directly: code formatting, step deletion and the
 * consistency check of dictionary rules.
 */
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace DorisRuleEngine.Tests;

/// <summary>The steps of MainSteps.json run in order, each on the cause the earlier ones left.</summary>
[Collection("engine")]
public class StepSequencingTests
{
    private readonly EngineFixture _fx;

    public StepSequencingTests(EngineFixture fx) => _fx = fx;

    /// <summary>
    /// Lists the step codes of the tabular report in their recorded order; the certificate must be
    /// coded first, since the report is read from its extra fields.
    /// </summary>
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
        // These are the same two conditions as in the previous test, in the other line order: SP2
        // now picks CA40.Z, and SP3 then replaces it with 2C25.Z.
        var dc = EngineFixture.Certificate("P71Y", ("2C25.Z", "P2Y"), ("CA40.Z", "P3D"));
        Assert.Equal("2C25.Z", _fx.Code(dc));
        var reports = MarkdownReport.DeserializeList(dc.ExtraFields["ReportTabular"].ToString());
        Assert.Equal(new[] { "SP2", "SP3" }, reports.Select(r => r.Stepcode));
        Assert.Equal("CA40.Z", reports[0].NewTentative);
        Assert.Equal("2C25.Z", reports[1].NewTentative);
    }

    [Fact]
    public async Task DurationBoundsReadBothEndsAndASavedSequenceKeepsEveryLine()
    {
        // The sample rules with rule 2 bounded on both ends and a step that saves the sequence.
        string folder = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(_fx.DataFolder, "rules")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        string rules = Path.Combine(folder, "Rules.json"), steps = Path.Combine(folder, "MainSteps.json");
        // Rewrites rule 2's upper bound into a range from P1M to P1Y. Replace silently changes
        // nothing if the quoted text differs, so a reformatted Rules.json would break the
        // assertions below rather than this line.
        File.WriteAllText(rules, File.ReadAllText(rules).Replace("\"LessThan\", \"theDuration\": \"P1Y\"", "\"InBetween\", \"theDuration\": \"P1M\", \"theDurationRightBoundary\": \"P1Y\""));
        // Trimming the whitespace and the closing ']' of the step array lets one more step object
        // be appended and the array closed again.
        File.WriteAllText(steps, File.ReadAllText(steps).TrimEnd().TrimEnd(']') + """
            , { "name": "Save", "step": "SAVE", "type": "SingleSeq", "breakAfterSatisfied": true, "saveSequence": false,
                "rules": [ { "name": "SAVE", "description": { "short": { "satisfied": "RE_SHORT_SP2" } },
                  "ruleConditions": [ { "label": "TUC", "operation": [ "APartOfATimeLine", "UnderlyingCause" ] } ],
                  "actions": [ { "operation": "SaveSequence", "matchLabel": "TUC", "select": "First" } ] } ] } ]
            """);
        var engine = new DorisEngine(Classification.ICD11, _fx.Engine.Ontology);
        await engine.LoadFromFolderAsync(folder);

        // Diabetes of six months lies between one month and one year: the sequence is rejected.
        var dc = new DeathCertificate.Doris.DeathCertificateDoris(EngineFixture.Certificate("P66Y", ("BD11", ""), ("BA41.Z", ""), ("GB61.Z", "P3Y"), ("5A11", "P6M")));
        engine.Compile(dc);
        Assert.Equal("GB61.Z", dc.UCComputed.UC.Code);
        // Three of the four lines come back as saved sequences, each holding a single condition,
        // in line order.
        Assert.Equal(new[] { "BD11", "BA41.Z", "GB61.Z" }, dc.SavedSequences.Select(f => f.Conditions.Single().Code));

        var bounds = engine.EngineSupport.Rules[Rules.RuleTypeEnum.RejectedSequences].Single(r => r.RuleId == 2).RightDuration;
        // Mutates the loaded rule of this test's engine only, turning the same P1M to P1Y range
        // into its complement.
        bounds.DurationCheckOperator = Rules.DurationCheckEnum.NotInBetween;
        // P2Y lies above the one-year end, so it passes NotInBetween; P6M lies inside the range,
        // so it fails.
        Assert.True(Rules.Rule.RuleDurationPass(bounds, new DeathCertificate.Doris.Condition { Dur = new Expressions.DurationNS.Duration("P2Y") }));
        Assert.False(Rules.Rule.RuleDurationPass(bounds, new DeathCertificate.Doris.Condition { Dur = new Expressions.DurationNS.Duration("P6M") }));
    }

    [Fact]
    public void TheComputedCauseIsWrittenWithTheDotOfItsClassification()
    {
        // Both the undotted and the already dotted form give the dotted code, so formatting twice
        // changes nothing.
        Assert.Equal("BA41.Z", _fx.Engine.EngineSupport.Classification.GetFormatedCode("BA41Z"));
        Assert.Equal("BA41.Z", _fx.Engine.EngineSupport.Classification.GetFormatedCode("BA41.Z"));
    }

    [Fact]
    public async Task AMultipleSequenceStepReplacesTheCauseAndLeavesTheLinesCodes()
    {
        // The sample rules and a last step over every sequence that takes the end of the longest.
        string folder = Directory.CreateTempSubdirectory().FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(_fx.DataFolder, "rules")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        string steps = Path.Combine(folder, "MainSteps.json");
        // Appends a MultipleSeq step that has no rules of its own and is driven only by its two
        // flags.
        File.WriteAllText(steps, File.ReadAllText(steps).TrimEnd().TrimEnd(']') + """
            , { "name": "Longest", "step": "LONG", "type": "MultipleSeq", "breakAfterSatisfied": true, "saveSequence": false,
                "setPotUCODLastElementIfNoneBefore": true, "setUCODLongestSequenceFromPotUCOD": true, "rules": [] } ]
            """);
        var engine = new DorisEngine(Classification.ICD11, _fx.Engine.Ontology);
        await engine.LoadFromFolderAsync(folder);

        var dc = new DeathCertificate.Doris.DeathCertificateDoris(EngineFixture.Certificate("P71Y", ("2C25.Z", "P2Y"), ("CA40.Z", "P3D")));
        engine.Compile(dc);

        // The fixture's engine gives 2C25.Z for this same certificate, so the new last step
        // replaces the cause with CA40.Z.
        Assert.Equal("CA40.Z", dc.UCComputed.UC.Code);
        Assert.Equal(new[] { "2C25.Z", "CA40.Z" }, dc.Part1.Select(l => l.Conditions.Single().Code));
    }

    [Fact]
    public void DeletingStepsLeavesAStepWhoseNameIsPartOfAnother()
    {
        var support = new Engine.ReasonerSupport(new List<MainSteps.StepInstructions> { new() { Step = "M1" }, new() { Step = "M10" }, new() { Step = "M2" } });

        Engine.PerformActions.DeleteSteps(_fx.Engine.EngineSupport, support, "M10, M2");

        // M1 survives even though it is a prefix of M10, so step names are matched whole, not as
        // substrings.
        Assert.Equal(new[] { "M1" }, support.EvalRuleset.Select(s => s.Step));
    }

    [Fact]
    public void OnlyACycleOfDictionaryRulesIsALoop()
    {
        // Takes up to five distinct leaf codes from all sets; indices 0 to 4 are used below, so
        // the sample sets must supply five.
        var leaves = _fx.Engine.EngineSupport.Sets.Values.SelectMany(s => s.OptimizedInclude.Keys).Where(c => !c.Children.Any()).Distinct().Take(5).ToList();
        Sets.Set Of(int leaf) => new() { Include = [], IncludeSets = [], Exclude = [], ExcludeSets = [], OptimizedInclude = new() { [leaves[leaf]] = null } };
        // Pair(x, y) reads as an edge from y to x.
        Rules.Rule Pair(int left, int right) => new() { RuleType = [Rules.RuleTypeEnum.PostModificationDic], LeftSet = Of(left), RightSet = Of(right) };

        // 0 reaches 3 through 1 and through 2, and 3 goes on to 4: no cycle.
        Rules.Rule.CheckRulesConsistency(new() { Pair(1, 0), Pair(2, 0), Pair(3, 1), Pair(3, 2), Pair(4, 3) });
        // 0 leads first to 4, which leads nowhere, then to 1, which leads back to 0.
        Assert.Throws<Exception>(() => Rules.Rule.CheckRulesConsistency(new() { Pair(4, 0), Pair(1, 0), Pair(0, 1) }));
    }
}
