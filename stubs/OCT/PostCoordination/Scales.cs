// Stand-in for the ontology library (OCT): postcoordination axes and scales.
using OCT.Base;
using OCT.LinearizationsNS;

namespace OCT.PostCoordination
{
    public enum PostcoordinationAvailabilityEnum
    {
        NotAllowed,
        Allowed,
        Required,
    }

    /// <summary>Where a code set came from.</summary>
    public enum PCCSSourceEnum
    {
        ReuseFoundation,
        UserSelection,
    }

    /// <summary>A postcoordination axis, e.g. http://who.int/icd#hasCausingCondition.</summary>
    public class PostcoordinationAxis
    {
        private readonly Dictionary<Language, string> _titles = new();

        public PostcoordinationAxis(string axisUri, string simplifiedAxisName, bool allowMultipleValues)
        {
            AxisUri = axisUri;
            SimplifiedAxisName = simplifiedAxisName;
            AllowMultipleValues = allowMultipleValues;
        }

        internal string AxisUri { get; }

        /// <summary>e.g. "hasCausingCondition".</summary>
        public string SimplifiedAxisName { get; }

        public bool AllowMultipleValues { get; }

        /// <summary>English title, e.g. "Has causing condition".</summary>
        public string ReadableAxisName => GetTitle(Language.EN) ?? SimplifiedAxisName;

        internal string GetTitle(Language language) =>
            language != null && _titles.TryGetValue(language, out var t) ? t : _titles.GetValueOrDefault(Language.EN);

        internal void SetTitle(Language language, string title) => _titles[language] = title;

        public override string ToString() => SimplifiedAxisName;
    }

    /// <summary>A value of a scale: its concept in the linearization that hosts the scale.</summary>
    public class ScaleEntity
    {
        internal ScaleEntity(ILinearizationConcept entityInHostingLinearization)
        {
            EntityInHostingLinearization = entityInHostingLinearization;
        }

        public ILinearizationConcept EntityInHostingLinearization { get; }
    }

    /// <summary>
    /// The values a linearization concept allows on one axis: a list of value roots; each root
    /// and all its descendants are allowed.
    /// </summary>
    public class PostcoordinationScale
    {
        private readonly ILinearizableOntology _ontology;

        public PostcoordinationScale(PostcoordinationAxis axis, ILinearizableOntology ontology, IEnumerable<string> valueRootIds, bool required, bool allowMultipleValues)
        {
            PcAxis = axis;
            _ontology = ontology;
            ValueRootIds = valueRootIds.ToList();
            Required = required;
            AllowMultipleValues = allowMultipleValues;
        }

        public PostcoordinationAxis PcAxis { get; }

        /// <summary>Foundation ids of the value roots.</summary>
        internal IReadOnlyList<string> ValueRootIds { get; }

        public bool Required { get; }

        public bool AllowMultipleValues { get; }

        /// <summary>The value roots, as concepts of the linearization.</summary>
        public IEnumerable<ScaleEntity> GetLinearizationScaleEntities(string linearizationId)
        {
            var lin = _ontology.GetLinearization(linearizationId);
            foreach (var id in ValueRootIds)
            {
                var lc = lin?.GetLinearizationConcept(id);
                if (lc != null)
                {
                    yield return new ScaleEntity(lc);
                }
            }
        }

        /// <summary>The value roots and all their descendants in the linearization.</summary>
        public IEnumerable<ScaleEntity> DescendantLinearizationScaleEntities(string linearizationId)
        {
            var seen = new HashSet<IConcept>();
            foreach (var root in GetLinearizationScaleEntities(linearizationId))
            {
                if (seen.Add(root.EntityInHostingLinearization))
                {
                    yield return root;
                }

                foreach (var d in root.EntityInHostingLinearization.TraverseDescendants().OfType<ILinearizationConcept>())
                {
                    if (seen.Add(d))
                    {
                        yield return new ScaleEntity(d);
                    }
                }
            }
        }

        /// <summary>Whether the concept is a value root or below one.</summary>
        public bool Contains(string linearizationId, ILinearizationConcept concept)
        {
            if (concept == null)
            {
                return false;
            }

            var roots = GetLinearizationScaleEntities(linearizationId).Select(s => (IConcept)s.EntityInHostingLinearization).ToList();
            return roots.Contains(concept) || concept.TraverseAncestors().Any(roots.Contains);
        }
    }

    /// <summary>An ontology that defines postcoordination axes.</summary>
    public interface IPostcoordinationSupportingOntology
    {
        /// <summary>By axis URI (e.g. http://who.int/icd#hasCausingCondition) or simplified name; null if unknown.</summary>
        PostcoordinationAxis GetPostcoordinationAxis(string axisUri);

        PostcoordinationAxis GetPostcoordinationAxisBySimplifiedName(string simplifiedName);
    }

    /// <summary>A linearization concept that carries postcoordination scales.</summary>
    public interface IPostcoordinatableLinearizationConcept : ILinearizationConcept
    {
        /// <summary>The scale for the axis, or null when the concept has none on it.</summary>
        PostcoordinationScale GetPostcoordinationScale(PostcoordinationAxis axis);

        IEnumerable<PostcoordinationScale> GetAllPostcoordinationScales();

        IEnumerable<PostcoordinationAxis> GetAllowedAxes();

        IEnumerable<PostcoordinationAxis> GetRequiredAxes();

        PostcoordinationAvailabilityEnum GetPostCoordinationAvailability(PostcoordinationAxis axis);
    }
}
