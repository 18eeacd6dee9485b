/*
 * Carries three string results together: a report, a tabular report and issue ids.
 */
namespace ICDAPI.Models
{

    public class DeathCertificateCheckResult
    {
        public string Report { get; set; }
        public string TabularReport { get; set; }
        public string IssueIds { get; set; }
    }
}
