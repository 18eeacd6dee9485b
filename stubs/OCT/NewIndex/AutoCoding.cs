// Stand-in for the ontology library (OCT): automatic coding of a diagnostic text through a SingleIndex.
using OCT.Base;
using OCT.ICD11;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace OCT.NewIndex
{
    /// <summary>The best code for a text.</summary>
    public class AutoCodingSearchResult
    {
        public string SearchText { get; set; }

        public MatchLevelEnum MatchLevel { get; set; }

        /// <summary>0..1: how well the matched words cover the text and the indexed text.</summary>
        public double MatchScore { get; set; }

        /// <summary>The code (a postcoordinated code string when extension codes were added).</summary>
        public string TheCode { get; set; }

        /// <summary>The release-specific linearization URI (URI string when postcoordinated).</summary>
        public string LinearizationURI { get; set; }

        public string FoundationURI { get; set; }

        /// <summary>The indexed text that matched.</summary>
        public string MatchingText { get; set; }
    }

    /// <summary>
    /// Finds the category whose title or index text best matches a text: the Dice score of their
    /// normalized words (1 for equal texts). With free postcoordination, words left over may add
    /// extension codes allowed on the category's scales whose titles they contain.
    /// </summary>
    public class AutoCoding
    {
        private readonly SingleIndex _index;

        public AutoCoding(SingleIndex index)
        {
            _index = index ?? throw new ArgumentNullException(nameof(index));
        }

        /// <summary>A score at least this high is a good match.</summary>
        internal static double GoodMatchThreshold { get; set; } = 0.75;

        public AutoCodingSearchResult GetBestMatch(string text, IEnumerable<string> subtreeFilter, bool useFreePostcoordination, int maxPostcoordinationValues = 3, double? matchThreshold = null)
        {
            var result = new AutoCodingSearchResult { SearchText = text, MatchLevel = MatchLevelEnum.NoMatch };
            var query = SingleIndex.Words(text).Distinct().ToList();
            if (query.Count == 0)
            {
                return result;
            }

            var filter = subtreeFilter?.ToList();
            (IndexEntry Entry, double Score) best = (null, 0);
            foreach (var e in _index.Entries)
            {
                var lc = Coded(e.Concept);
                if (lc == null || lc.TheClassKind != ClassKind.category || string.IsNullOrEmpty(lc.TheCode))
                {
                    continue;
                }

                var score = Score(query, e.Words);
                if (score <= 0 || (best.Entry != null && !Better(e, score, best.Entry, best.Score)))
                {
                    continue;
                }

                if (filter != null && !SingleIndex.InSubtrees(e.Concept, filter))
                {
                    continue;
                }

                best = (e, score);
            }

            if (best.Entry == null || (matchThreshold.HasValue && best.Score < matchThreshold.Value))
            {
                return result;
            }

            var concept = Coded(best.Entry.Concept);
            result.MatchingText = best.Entry.Text;
            result.MatchScore = best.Score;
            result.TheCode = concept.TheCode;
            result.LinearizationURI = concept.URI;
            result.FoundationURI = concept.TheConcept?.URI ?? best.Entry.Concept.URI;

            if (useFreePostcoordination && concept is IPostcoordinatableLinearizationConcept pc)
            {
                AddExtensions(pc, query, best.Entry.Words, maxPostcoordinationValues, result);
            }

            result.MatchLevel = result.MatchScore >= GoodMatchThreshold ? MatchLevelEnum.GoodMatch : MatchLevelEnum.PartialMatch;
            return result;
        }

        /// <summary>The linearization entity that codes an indexed entity: itself, or for a foundation entity its own entity in the (first) linearization; null when it has none.</summary>
        internal static ILinearizationConcept Coded(IConcept concept) =>
            concept as ILinearizationConcept ?? (concept as InMemory.InMemoryConcept)?.Projections.Values.FirstOrDefault();

        private static double Score(IReadOnlyCollection<string> query, IReadOnlyList<string> words)
        {
            var set = words.Distinct().ToList();
            if (set.Count == 0)
            {
                return 0;
            }

            var common = query.Count(set.Contains);
            return 2.0 * common / (query.Count + set.Count);
        }

        /// <summary>Higher score wins; on a tie a title beats other texts, then the shorter text.</summary>
        private static bool Better(IndexEntry e, double score, IndexEntry other, double otherScore)
        {
            if (Math.Abs(score - otherScore) > 1e-9)
            {
                return score > otherScore;
            }

            var isTitle = e.PropertyId == "Title";
            var otherIsTitle = other.PropertyId == "Title";
            if (isTitle != otherIsTitle)
            {
                return isTitle;
            }

            return e.Words.Count < other.Words.Count;
        }

        private void AddExtensions(IPostcoordinatableLinearizationConcept stem, List<string> query, IReadOnlyList<string> matched, int max, AutoCodingSearchResult result)
        {
            var linId = stem.TheLinearization.LinearizationID;
            var left = query.Except(matched).ToList();
            var used = matched.Distinct().ToList();
            var code = stem.TheCode;
            var added = 0;
            while (left.Count > 0 && added < max)
            {
                var candidate = stem.GetAllPostcoordinationScales()
                    .SelectMany(s => s.DescendantLinearizationScaleEntities(linId))
                    .Select(se => se.EntityInHostingLinearization)
                    .Where(c => c.IsInXChapter() && !string.IsNullOrEmpty(c.TheCode))
                    .Select(c => (Concept: c, Words: SingleIndex.Words(c.GetPreferredTerm(_index.TheLanguage)).Distinct().ToList()))
                    .Where(c => c.Words.Count > 0 && c.Words.All(left.Contains))
                    .OrderByDescending(c => c.Words.Count)
                    .FirstOrDefault();
                if (candidate.Concept == null)
                {
                    break;
                }

                var res = PostcoordinationCodeSet.CreateFromCode(stem.TheLinearization, code + "&" + candidate.Concept.TheCode, true);
                if (res.Error)
                {
                    break;
                }

                code = res.PCCS.GetTheCodeString();
                result.TheCode = code;
                result.LinearizationURI = res.PCCS.GetTheURIString();
                left = left.Except(candidate.Words).ToList();
                used.AddRange(candidate.Words);
                result.MatchScore = Score(query, used);
                added++;
            }
        }
    }
}
