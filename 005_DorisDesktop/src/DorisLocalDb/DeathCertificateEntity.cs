using DorisRuleEngine.DeathCertificate.Standard;
using OCT.NewIndex;

namespace DorisLocalDb
{
    /// <summary>
    /// One certificate of a dataset (.dorisdb) as a row: the flat certificate plus its row id, an
    /// edited mark and whether coding from the texts matched badly.
    /// </summary>
    public class DeathCertificateEntity : DeathCertificateFlat
    {
        public int Id { get; set; }

        public bool Edited { get; set; }

        public bool TextMatchHasIssues { get; set; }

        /// <summary>
        /// A line has an issue when a text of it was coded with less than a good match (the match
        /// levels of a line are joined with commas).
        /// </summary>
        public void SetTextMatchHasIssuesField()
        {
            var matchLevels = new[]
            {
                ProcessedCauseOfDeathMatchLevelA, ProcessedCauseOfDeathMatchLevelB, ProcessedCauseOfDeathMatchLevelC,
                ProcessedCauseOfDeathMatchLevelD, ProcessedCauseOfDeathMatchLevelE, ProcessedCauseOfDeathMatchLevelPart2
            };
            TextMatchHasIssues = matchLevels
                .Where(l => !string.IsNullOrEmpty(l))
                .SelectMany(l => l.Split(','))
                .Any(l => l == nameof(MatchLevelEnum.NoMatch) || l == nameof(MatchLevelEnum.PartialMatch));
        }
    }
}
