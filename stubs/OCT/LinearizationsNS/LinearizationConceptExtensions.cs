// Stand-in for the ontology library (OCT): more helpers on linearization concepts (window entities, blocks, foundation children placed elsewhere) and linearization-specific property ids.
using OCT.Base;
using OCT.InMemory;

namespace OCT.LinearizationsNS
{
    public static partial class LinearizationConceptExtensions
    {
        /// <summary>Whether the entity is a window: shown here while its parent in the linearization is not its foundation parent.</summary>
        public static bool IsWindowEntity(this ILinearizationConcept concept) =>
            concept.TheClassKind == ClassKind.window;

        /// <summary>The id (URI) of the block the entity is in, or null when no block is above it.</summary>
        public static string GroupingId(this ILinearizationConcept concept)
        {
            var c = concept.Parent;
            while (c != null && c.TheClassKind != ClassKind.block)
            {
                c = c.Parent;
            }

            return c?.URI;
        }

        /// <summary>Foundation children that the linearization places under another parent: each with the entity where it is placed.</summary>
        public static IEnumerable<(ILinearizableConcept, ILinearizationConcept)> FoundationChildElsewhere(this ILinearizationConcept concept)
        {
            if (concept.IsResidualOther || concept.IsResidualUnspecified || concept.TheConcept is not InMemoryConcept fc)
            {
                yield break;
            }

            foreach (var child in fc.ChildList)
            {
                var placed = child.GetLinearizationProjectionEntity(concept.TheLinearization.LinearizationID);
                if (placed != null && child.Projections.ContainsKey(concept.TheLinearization.LinearizationID) && placed.Parent != concept)
                {
                    yield return (child, placed);
                }
            }
        }

        /// <summary>"MMS.CodingNote" → "CodingNote"; an id without a linearization part comes back as it is.</summary>
        public static string GetPlainLinerizationSpecificPropertyId(this string propertyId) =>
            propertyId?.Contains('.') == true ? propertyId[(propertyId.IndexOf('.') + 1)..] : propertyId;

        /// <summary>"MMS.CodingNote" → "MMS"; null for an id without a linearization part.</summary>
        public static string GetLinIdForLinearizationSpecificProperty(this string propertyId) =>
            propertyId?.Contains('.') == true ? propertyId[..propertyId.IndexOf('.')] : null;
    }
}
