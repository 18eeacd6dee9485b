// Stand-in for the ontology library (OCT): traversal helpers on concepts.
namespace OCT.Base
{
    public static class ConceptExtensions
    {
        /// <summary>Ancestors, nearest first (breadth first), each once; the concept itself is not included.</summary>
        public static IEnumerable<IConcept> TraverseAncestors(this IConcept concept)
        {
            var seen = new HashSet<IConcept>();
            var queue = new Queue<IConcept>(concept.Parents ?? []);
            while (queue.Count > 0)
            {
                var c = queue.Dequeue();
                if (!seen.Add(c))
                {
                    continue;
                }

                yield return c;
                foreach (var p in c.Parents ?? [])
                {
                    queue.Enqueue(p);
                }
            }
        }

        /// <summary>Descendants, depth first in child order, each once; the concept itself is not included.</summary>
        public static IEnumerable<IConcept> TraverseDescendants(this IConcept concept)
        {
            var seen = new HashSet<IConcept>();
            var stack = new Stack<IConcept>((concept.Children ?? []).Reverse());
            while (stack.Count > 0)
            {
                var c = stack.Pop();
                if (!seen.Add(c))
                {
                    continue;
                }

                yield return c;
                foreach (var ch in (c.Children ?? []).Reverse())
                {
                    stack.Push(ch);
                }
            }
        }

        public static IEnumerable<IConcept> AncestorsDistinct(this IConcept concept) => concept.TraverseAncestors().ToList();

        public static IEnumerable<IConcept> DescendantsDistinct(this IConcept concept) => concept.TraverseDescendants().ToList();

        /// <summary>The top-level ancestors (those without parents); empty for a top-level concept.</summary>
        public static IEnumerable<IConcept> Roots(this IConcept concept) =>
            concept.TraverseAncestors().Where(a => a.Parents == null || !a.Parents.Any()).ToList();

        public static bool IsLeaf(this IConcept concept) => concept.Children == null || !concept.Children.Any();
    }
}
