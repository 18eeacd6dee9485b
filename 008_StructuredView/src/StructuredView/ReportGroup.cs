/*
 * Holds a MarkdownReport with a group id that may be null; the constructor sets both, and both
 * stay publicly settable.
 */
using DorisRuleEngine.DeathCertificate.Doris.Output;

namespace StructuredView;

public class ReportGroup
{
    public int? GroupId { get; set; }
    public MarkdownReport Report { get; set; }

    public ReportGroup(int? groupId, MarkdownReport report)
    {
        this.GroupId = groupId;
        this.Report = report;
    }
}
