/*
 * Builds MarkdownReport lists in memory and checks three things. A report line must survive
 * Serialize and Deserialize, and MergeReports must fold consecutive reports of one step into the
 * report that sets the cause. MermaidStructureHandler, which picks a generator by name, must draw
 * its flowchart and sequence diagram only from satisfied reports, passing labels through an
 * optional translation function.
 */
using DorisRuleEngine.DeathCertificate.Doris;
using DorisRuleEngine.DeathCertificate.Doris.Output;
using DorisRuleEngine.DeathCertificate.Doris.Output.Visualization;

namespace DorisRuleEngine.Tests;

/// <summary>The tabular (Markdown) report lines and the Mermaid diagrams drawn from them.</summary>
public class ReportTests
{
    /// <summary>
    /// Makes a satisfied report that moves the tentative cause from `from` to `to`. It carries one
    /// line text joining the two codes with "due to", and its rule id is "BER-" plus the step code.
    /// </summary>
    private static MarkdownReport Step(string step, string from, string to, string message) =>
        new MarkdownReport(step, true, from, to, null, null, new List<string> { from + " due to " + to }, 0, message, "", null, null, "BER-" + step);

    [Fact]
    public void AReportLineReadsBackAsWritten()
    {
        // Every optional part is filled, and the messages hold ';' and '|', so the round trip is
        // exercised on text containing those characters.
        var report = new MarkdownReport("M1", true, "NC72", "PA60", new List<string> { "NC72", "PA60" },
            new List<MultipleCodeModification> { new(new CodeModification(null, "NC72", "PA60", OperationType.Substitution, 1), null) },
            new List<string> { "NC72" }, 1, "Text; with separators | inside", "RG 4.2", new List<string> { "PA61" },
            new List<MessageStructure> { new MessageStructure(2, "Second; message", "X1") }) { RuleId = "BER-M1" };

        var back = MarkdownReport.Deserialize(report.Serialize());

        // Comparing the serialized forms checks every field at once, including the ones not
        // asserted one by one below.
        Assert.Equal(report.Serialize(), back.Serialize());
        Assert.Equal("Text; with separators | inside", back.Message);
        Assert.Equal("PA60", back.MultipleCodeModifications[0].Target.SubCode);
        Assert.Equal(OperationType.Substitution, back.MultipleCodeModifications[0].Target.Operation);
        Assert.Equal("Second; message", back.OtherMessages[0].Message);
        Assert.Equal("BER-M1", back.RuleId);
    }

    [Fact]
    public void ConsecutiveLinkageReportsMergeIntoTheOneThatSetsTheCause()
    {
        var reports = new List<MarkdownReport>
        {
            Step("SP2", "", "CA40.Z", "start"),
            Step("M1", "CA40.Z", "", "first"),
            Step("M1", "CA40.Z", "2C25.Z", "second"),
        };

        var merged = MarkdownReport.MergeReports(reports);

        // The first M1 report sets no new cause, so it is folded into the following M1 report that
        // sets 2C25.Z; its message comes first, joined to the second by a space.
        Assert.Equal(new[] { "SP2", "M1" }, merged.Select(r => r.Stepcode));
        Assert.Equal("2C25.Z", merged[1].NewTentative);
        Assert.Equal("first second", merged[1].Message);

        // A following report of another step is not taken into the linkage reports.
        reports[2] = Step("M1", "CA40.Z", "", "second");
        reports.Add(Step("M2", "CA40.Z", "2C25.Z", "other"));
        // Now no M1 report sets a cause, and the M2 report that does belongs to another step, so
        // all four reports stay apart.
        Assert.Equal(new[] { "SP2", "M1", "M1", "M2" }, MarkdownReport.MergeReports(reports).Select(r => r.Stepcode));
    }

    [Fact]
    public void TheRuleFlowLinksTheSatisfiedStepsFromStartToTheCause()
    {
        var reports = new List<MarkdownReport> { Step("SP2", "", "CA40.Z", "start"), Step("SP3", "CA40.Z", "2C25.Z", "rejected") };
        reports.Add(new MarkdownReport("AGE", false));

        // The translation wraps each key in brackets, which is why the END node's label shows
        // doubled brackets.
        string flow = new MermaidStructureHandler(new MermaidStructureGeneratorFactory()).GenerateStructure("RuleFlow", reports, t => "[" + t + "]");

        var lines = flow.Split('\n');
        Assert.Equal("graph TD;", lines[0]);
        Assert.Contains("START -.-> SP2", lines);
        Assert.Contains("SP2[\"SP2\"] -- \"TSP: CA40.Z\" --> SP3", lines);
        Assert.Contains("SP3[\"SP3\"] -- \"TSP: 2C25.Z\" --> END([[RE_R_MS_RuleFlow_UCOD]])", lines);
        // The unsatisfied AGE report adds no node or edge.
        Assert.DoesNotContain("AGE", flow);

        // Without a translation function the labels stay as they are.
        string untranslated = new MermaidStructureHandler(new MermaidStructureGeneratorFactory()).GenerateStructure("RuleFlow", reports, null);
        Assert.Contains("SP3[\"SP3\"] -- \"TSP: 2C25.Z\" --> END([RE_R_MS_RuleFlow_UCOD])", untranslated.Split('\n'));
    }

    [Fact]
    public void TheRuleProgressionHasOneParticipantPerSatisfiedStep()
    {
        var reports = new List<MarkdownReport> { Step("SP2", "", "CA40.Z", "start"), Step("SP3", "CA40.Z", "2C25.Z", "age < \"1\"") };

        string progression = new MermaidStructureHandler(new MermaidStructureGeneratorFactory()).GenerateStructure("RuleProgression", reports, t => t, true);

        Assert.StartsWith("sequenceDiagram\n", progression);
        Assert.Contains("participant SP2", progression);
        Assert.Contains("participant SP3", progression);
        Assert.Contains("SP3->>UCOD: TSP: 2C25.Z", progression);
        Assert.Contains("DORIS_RE_R_MS_RuleFlow_UCOD", progression);
        // The '<' and the double quotes of the message are written as Mermaid entity codes, so the
        // note cannot break the diagram text.
        Assert.Contains("Note over SP3: age #60; #34;1#34;\n", progression);
    }
}
