// Stand-in for the ontology library (OCT): searching a SingleIndex with the options of the search service.
using System.Text.RegularExpressions;
using OCT.Base;
using OCT.InMemory;
using OCT.LinearizationsNS;

namespace OCT.NewIndex
{
    /// <summary>The answer of a search.</summary>
    public interface ISearchResult
    {
        bool Error { get; }

        string ErrorMessage { get; }

        /// <summary>Whether more entities matched than are returned.</summary>
        bool ResultChopped { get; }

        Guid UniqueSearchId { get; }

        List<SearchResultEntity> DestinationEntities { get; }
    }

    public class SingleIndexSearchResult : ISearchResult
    {
        public bool Error { get; set; }

        public string ErrorMessage { get; set; }

        public bool ResultChopped { get; set; }

        public Guid UniqueSearchId { get; set; }

        public List<SearchResultEntity> DestinationEntities { get; set; } = new();
    }

    /// <summary>A search answer that only reports an error.</summary>
    public class ErrorSearchResult : ISearchResult
    {
        public bool Error { get; set; } = true;

        public string ErrorMessage { get; set; }

        public bool ResultChopped => false;

        public Guid UniqueSearchId => Guid.Empty;

        public List<SearchResultEntity> DestinationEntities { get; } = new();
    }

    /// <summary>A matched entity: its id, title (matched words marked when highlighting), code, chapter and score; with nested results, the matches below it.</summary>
    public class SearchResultEntity
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string TheCode { get; set; }

        public string Chapter { get; set; }

        public double Score { get; set; }

        public bool IsLeaf { get; set; }

        public List<MatchingPropertyValue> MatchingPVs { get; set; } = new();

        public List<SearchResultEntity> Descendants { get; set; } = new();
    }

    public class MatchingPropertyValue
    {
        public string PropertyId { get; set; }

        public string Label { get; set; }

        public double Score { get; set; }
    }

    public static class IndexingHelper
    {
        /// <summary>Whether every id of the filter is an entity of the ontology (id or URI).</summary>
        public static bool IsValidSubtreeFilter(IEnumerable<string> subtreeFilter, IOntology ontology) =>
            subtreeFilter.All(id => ontology.GetConcept(id.Trim()) != null);
    }

    public partial class SingleIndex
    {
        /// <summary>At most this many entities are returned.</summary>
        internal static int MaxResults { get; set; } = 100;

        /// <summary>
        /// Finds the entities whose texts in the searched properties hold the words of q: every
        /// word (any word with useOrOperator; the words in sequence with exactSearch), a word
        /// matching a word of the text or its beginning. Flexisearch (useFSsegmentation or
        /// useFSForWordBreak) also lets a word match one spelled with one letter more, less or
        /// different, or a part of a longer word. Results are best first unless keepMatchOrder;
        /// without flatResults an entity below another match is listed under it.
        /// </summary>
        public SingleIndexSearchResult Search(string q, bool exactSearch, IEnumerable<string> propertiesToBeSearched, string chapterFilter,
            IEnumerable<string> subtreeFilter, bool constrainToLinearizationMembers, bool useOrOperator, bool useFSsegmentation,
            bool useFSForWordBreak, bool flatResults, bool highlightingEnabled, bool keepMatchOrder)
        {
            var result = new SingleIndexSearchResult();
            var query = Words(q);
            if (query.Count == 0)
            {
                return Fail(result, "BadRequest:The search text is empty");
            }

            var subtrees = subtreeFilter?.Where(s => s.Length > 0).ToList();
            if (subtrees != null && !IndexingHelper.IsValidSubtreeFilter(subtrees, TheOntology))
            {
                return Fail(result, "BadRequest:Invalid subtree filter");
            }

            var chapters = chapterFilter?.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
            var properties = (propertiesToBeSearched ?? ["Title"]).ToList();
            var flexi = useFSsegmentation || useFSForWordBreak;
            var matches = new List<(IConcept Concept, SearchResultEntity Entity)>();
            foreach (var c in TheOntology.TraversableConcepts())
            {
                var projection = AutoCoding.Coded(c);
                if ((constrainToLinearizationMembers && projection == null) || (subtrees != null && !InSubtrees(c, subtrees)))
                {
                    continue;
                }

                var chapter = ChapterOf(c);
                if (chapters != null && chapters.Count > 0 && !chapters.Contains(chapter ?? ""))
                {
                    continue;
                }

                var pvs = new List<MatchingPropertyValue>();
                foreach (var (property, text) in Texts(c, properties))
                {
                    var score = Match(query, Words(text), exactSearch, useOrOperator, flexi);
                    if (score > 0)
                    {
                        pvs.Add(new MatchingPropertyValue { PropertyId = property, Label = Highlight(text, query, highlightingEnabled, flexi), Score = score });
                    }
                }

                if (pvs.Count == 0)
                {
                    continue;
                }

                var title = c.GetPreferredTerm(TheLanguage) ?? "";
                matches.Add((c, new SearchResultEntity
                {
                    Id = c.URI,
                    Title = Highlight(title, query, highlightingEnabled, flexi),
                    TheCode = projection?.TheCode,
                    Chapter = chapter,
                    Score = pvs.Max(p => p.Score),
                    IsLeaf = c.IsLeaf(),
                    MatchingPVs = pvs.OrderByDescending(p => p.Score).ToList(),
                }));
            }

            if (!keepMatchOrder)
            {
                matches = matches.OrderByDescending(m => m.Entity.Score).ToList();
            }

            result.ResultChopped = matches.Count > MaxResults;
            matches = matches.Take(MaxResults).ToList();
            if (flatResults)
            {
                result.DestinationEntities = matches.Select(m => m.Entity).ToList();
                return result;
            }

            // Nested: an entity goes under its nearest matched ancestor.
            var byConcept = matches.ToDictionary(m => m.Concept, m => m.Entity);
            foreach (var (concept, entity) in matches)
            {
                var parent = concept.TraverseAncestors().FirstOrDefault(byConcept.ContainsKey);
                if (parent == null)
                {
                    result.DestinationEntities.Add(entity);
                }
                else
                {
                    byConcept[parent].Descendants.Add(entity);
                }
            }

            return result;
        }

        private static SingleIndexSearchResult Fail(SingleIndexSearchResult result, string message)
        {
            result.Error = true;
            result.ErrorMessage = message;
            return result;
        }

        /// <summary>The texts of the searched properties; IndexTerm of a linearization comes from its IndexPropertyValues when set.</summary>
        private IEnumerable<(string Property, string Text)> Texts(IConcept c, List<string> properties)
        {
            foreach (var p in properties)
            {
                IEnumerable<IPropertyValue> values = p == "IndexTerm" && c is ILinearizationConcept lc && lc.TheLinearization is InMemoryLinearization { IndexPropertyValues: { } all }
                    ? all(lc, TheLanguage)
                    : c.GetPropertyValues(p, TheLanguage);
                foreach (var v in values)
                {
                    var text = v.TermValue?.Label ?? v.StringValue?.TheString;
                    if (!string.IsNullOrEmpty(text))
                    {
                        yield return (p, text);
                    }
                }
            }
        }

        /// <summary>The code of the chapter of the entity (for a foundation entity: of its place in the linearization), or null.</summary>
        private static string ChapterOf(IConcept c)
        {
            var lc = c as ILinearizationConcept ?? (c as InMemoryConcept)?.GetLinearizationProjectionEntity((c.TheOntology as ILinearizableOntology)?.Linearizations.FirstOrDefault()?.LinearizationID ?? "");
            return lc?.GetChapter()?.TheCode;
        }

        /// <summary>0 when the text does not match, else how well: the share of the text's words that the query covers.</summary>
        private static double Match(List<string> query, List<string> words, bool exact, bool any, bool flexi)
        {
            if (words.Count == 0)
            {
                return 0;
            }

            if (exact)
            {
                var found = Enumerable.Range(0, words.Count - query.Count + 1).Any(i => query.Select((w, j) => words[i + j] == w).All(b => b));
                return found ? (double)query.Count / words.Count : 0;
            }

            var hits = query.Count(w => words.Any(t => WordMatches(w, t, flexi)));
            if (hits == 0 || (!any && hits < query.Count))
            {
                return 0;
            }

            return Math.Min(1.0, (double)hits / Math.Max(words.Count, query.Count));
        }

        private static bool WordMatches(string query, string word, bool flexi)
        {
            if (word == query || word.StartsWith(query, StringComparison.Ordinal))
            {
                return true;
            }

            return flexi && ((query.Length >= 3 && word.Contains(query, StringComparison.Ordinal)) || (query.Length >= 4 && EditDistanceAtMostOne(query, word)));
        }

        private static bool EditDistanceAtMostOne(string a, string b)
        {
            if (Math.Abs(a.Length - b.Length) > 1)
            {
                return false;
            }

            int i = 0, j = 0, edits = 0;
            while (i < a.Length && j < b.Length)
            {
                if (a[i] == b[j])
                {
                    i++;
                    j++;
                    continue;
                }

                if (++edits > 1)
                {
                    return false;
                }

                if (a.Length > b.Length)
                {
                    i++;
                }
                else if (a.Length < b.Length)
                {
                    j++;
                }
                else
                {
                    i++;
                    j++;
                }
            }

            return edits + (a.Length - i) + (b.Length - j) <= 1;
        }

        /// <summary>The text with the words that match the query marked as &lt;em class='found'&gt;…&lt;/em&gt;.</summary>
        private static string Highlight(string text, List<string> query, bool enabled, bool flexi)
        {
            if (!enabled)
            {
                return text;
            }

            return Regex.Replace(text, @"[\p{L}\p{Nd}]+", m =>
            {
                var w = Words(m.Value);
                return w.Count == 1 && query.Any(q => WordMatches(q, w[0], flexi)) ? "<em class='found'>" + m.Value + "</em>" : m.Value;
            });
        }
    }
}
