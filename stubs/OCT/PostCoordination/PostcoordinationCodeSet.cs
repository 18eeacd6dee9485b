// Stand-in for the ontology library (OCT): postcoordinated code sets (stem codes with values on axes).
using OCT.Base;
using OCT.ICD11;
using OCT.LinearizationsNS;

namespace OCT.PostCoordination
{
    /// <summary>Outcome of parsing a code or URI string.</summary>
    public class PostcoordinationCodeSetResult
    {
        public bool Error { get; set; }

        public string ErrorMessage { get; set; }

        public PostcoordinationCodeSet PCCS { get; set; }

        internal static PostcoordinationCodeSetResult Fail(string message) => new() { Error = true, ErrorMessage = message };
    }

    /// <summary>
    /// A stem concept of a linearization with postcoordination values, each value itself a code set
    /// assigned to one axis of the stem. Code strings have the form "stem&amp;ext/stem2&amp;ext2":
    /// '&amp;' adds an extension code (chapter X) to the stem before it, '/' adds another stem code.
    /// Each value goes to the axis whose scale holds it.
    /// </summary>
    public class PostcoordinationCodeSet
    {
        private readonly Dictionary<string, List<PostcoordinationCodeSet>> _axisToValues = new();
        private readonly List<(string Axis, PostcoordinationCodeSet Value)> _values = new();

        /// <summary>
        /// A code set with a stem and no values. The stem id may be a linearization URI or id, or a
        /// foundation id (projected into the linearization). The source (where the stem was chosen)
        /// is not kept by the stand-in.
        /// </summary>
        public PostcoordinationCodeSet(ILinearization linearization, string stemId, PCCSSourceEnum? source = null)
        {
            TheLinearization = linearization ?? throw new ArgumentNullException(nameof(linearization));
            Stem = linearization.GetLinearizationConcept(stemId);
            if (Stem == null && linearization.TheOntology?.GetConcept(stemId) is InMemory.InMemoryConcept fc)
            {
                Stem = fc.GetLinearizationProjectionEntity(linearization.LinearizationID);
            }

            if (Stem == null)
            {
                throw new OCTException($"Entity not found in {linearization.LinearizationID}: {stemId}");
            }
        }

        private PostcoordinationCodeSet(ILinearization linearization, ILinearizationConcept stem)
        {
            TheLinearization = linearization;
            Stem = stem;
        }

        public ILinearization TheLinearization { get; }

        /// <summary>The foundation the linearization is drawn from.</summary>
        public IOntology TheOntology => TheLinearization.TheOntology;

        public ILinearizationConcept Stem { get; }

        /// <summary>Id of the stem (its linearization URI without release id).</summary>
        public string stemId => Stem.ConceptID;

        /// <summary>The stem as it is coded.</summary>
        public ILinearizationConcept CodableStem => Stem;

        /// <summary>The stem, or its "unspecified" residual when the stem has children.</summary>
        public ILinearizationConcept TerminalCodableStem => Terminal(CodableStem);

        /// <summary>Simplified axis name (e.g. "hasCausingCondition") → values on it.</summary>
        public Dictionary<string, List<PostcoordinationCodeSet>> AxisToValueIds => _axisToValues;

        /// <summary>All values, in the order they were added (those on no axis included).</summary>
        public IEnumerable<PostcoordinationCodeSet> PCValues => _values.Select(v => v.Value);

        public string TheCodeString => GetTheCodeString(false);

        public string SimplifiedCodeString => GetSimplifiedCodeString(false);

        public string TheURIString => GetTheURIString(false, false);

        /// <summary>Parses a code string such as "1G40/CA40.Z" or "BA41.Z&amp;XS25".</summary>
        public static PostcoordinationCodeSetResult CreateFromCode(IOntology linearization, string code, bool validate)
        {
            if (linearization is not ILinearization lin)
            {
                return PostcoordinationCodeSetResult.Fail("Postcoordination needs a linearization, not " + linearization?.OntologyID);
            }

            if (string.IsNullOrWhiteSpace(code))
            {
                return PostcoordinationCodeSetResult.Fail("The code is empty");
            }

            var clusters = new List<List<ILinearizationConcept>>();
            foreach (var part in code.Replace(" ", "").Split('/'))
            {
                var cluster = new List<ILinearizationConcept>();
                foreach (var token in part.Split('&'))
                {
                    var t = token.Trim();
                    if (t.Length == 0)
                    {
                        return PostcoordinationCodeSetResult.Fail($"Invalid code string '{code}'");
                    }

                    var c = lin.GetLinearizationConceptByCode(t);
                    if (c == null)
                    {
                        return PostcoordinationCodeSetResult.Fail($"Code '{t}' not found in {lin.LinearizationID}");
                    }

                    cluster.Add(c);
                }

                clusters.Add(cluster);
            }

            return Assemble(lin, clusters, validate);
        }

        /// <summary>Parses a URI string: linearization URIs joined like a code string, e.g. ".../mms/123&amp;.../mms/456/http://.../mms/789".</summary>
        public static PostcoordinationCodeSetResult CreateFromLinUri(IOntology linearization, string uri, bool validate)
        {
            if (linearization is not ILinearization lin)
            {
                return PostcoordinationCodeSetResult.Fail("Postcoordination needs a linearization, not " + linearization?.OntologyID);
            }

            if (string.IsNullOrWhiteSpace(uri))
            {
                return PostcoordinationCodeSetResult.Fail("The URI is empty");
            }

            var clusters = new List<List<ILinearizationConcept>>();
            foreach (var part in uri.Replace(" ", "").Replace("/http", "$http").Split('$'))
            {
                var cluster = new List<ILinearizationConcept>();
                foreach (var token in part.Split('&'))
                {
                    var c = lin.GetLinearizationConcept(token.Trim());
                    if (c == null)
                    {
                        return PostcoordinationCodeSetResult.Fail($"URI '{token}' not found in {lin.LinearizationID}");
                    }

                    cluster.Add(c);
                }

                clusters.Add(cluster);
            }

            return Assemble(lin, clusters, validate);
        }

        public string GetTheCodeString(bool forceTerminal = false) =>
            Build(c => (forceTerminal ? Terminal(c) : c).TheCode ?? "", false);

        /// <summary>The code string with the values in code order, so equal code sets print alike.</summary>
        public string GetSimplifiedCodeString(bool forceTerminal = false) =>
            Build(c => (forceTerminal ? Terminal(c) : c).TheCode ?? "", true);

        /// <summary>The URI form; release-specific URIs unless withoutReleaseId.</summary>
        public string GetTheURIString(bool forceTerminal = false, bool withoutReleaseId = false) =>
            Build(c =>
            {
                var t = forceTerminal ? Terminal(c) : c;
                return withoutReleaseId ? t.UriWithoutMinorVersion : t.URI;
            }, false);

        /// <summary>The stem title followed by the value titles ("stem, ext / stem2"), optionally with the axis names.</summary>
        public string GetLabel(Language language, bool includeValues = true, bool includeAxisNames = false)
        {
            var s = Stem.GetPreferredTerm(language) ?? Stem.TheCode;
            if (!includeValues)
            {
                return s;
            }

            foreach (var (axis, v) in _values.Where(v => v.Value.Stem.IsInXChapter()).Concat(_values.Where(v => !v.Value.Stem.IsInXChapter())))
            {
                var sep = v.Stem.IsInXChapter() ? ", " : " / ";
                var axisName = includeAxisNames && axis != null
                    ? ((TheOntology as IPostcoordinationSupportingOntology)?.GetPostcoordinationAxisBySimplifiedName(axis)?.GetTitle(language) ?? axis) + ": "
                    : "";
                s += sep + axisName + v.GetLabel(language, true, includeAxisNames);
            }

            return s;
        }

        public string GetStemLabel(Language language, bool forceTerminal = false)
        {
            var c = forceTerminal ? TerminalCodableStem : CodableStem;
            return c.GetPreferredTerm(language);
        }

        /// <summary>
        /// Whether every case this code set describes includes the other's: same stem or an ancestor
        /// of the other's stem, and each value here matched on the same axis by a value of the other
        /// that it is a superset of.
        /// </summary>
        public bool IsSupersetOf(PostcoordinationCodeSet other)
        {
            if (other == null)
            {
                return false;
            }

            if (Stem.ConceptID != other.Stem.ConceptID && !other.Stem.TraverseAncestors().Any(a => a.ConceptID == Stem.ConceptID))
            {
                return false;
            }

            foreach (var (axis, v) in _values)
            {
                var candidates = axis == null ? other.PCValues : other._axisToValues.GetValueOrDefault(axis) ?? [];
                if (!candidates.Any(v.IsSupersetOf))
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString() => TheCodeString;

        private static ILinearizationConcept Terminal(ILinearizationConcept c)
        {
            if (c.IsLeaf())
            {
                return c;
            }

            return c.Children.OfType<ILinearizationConcept>().FirstOrDefault(ch => ch.IsResidualUnspecified) ?? c;
        }

        private static PostcoordinationCodeSetResult Assemble(ILinearization lin, List<List<ILinearizationConcept>> clusters, bool validate)
        {
            var main = new PostcoordinationCodeSet(lin, clusters[0][0]);
            foreach (var ext in clusters[0].Skip(1))
            {
                var error = main.AddValue(new PostcoordinationCodeSet(lin, ext), validate);
                if (error != null)
                {
                    return PostcoordinationCodeSetResult.Fail(error);
                }
            }

            foreach (var cluster in clusters.Skip(1))
            {
                var value = new PostcoordinationCodeSet(lin, cluster[0]);
                foreach (var ext in cluster.Skip(1))
                {
                    var extValue = new PostcoordinationCodeSet(lin, ext);

                    // An extension that does not fit the stem it follows may still belong to the first stem.
                    if (value.AddValue(extValue, true) != null)
                    {
                        var error = main.AddValue(extValue, validate);
                        if (error != null)
                        {
                            return PostcoordinationCodeSetResult.Fail(error);
                        }
                    }
                }

                var err = main.AddValue(value, validate);
                if (err != null)
                {
                    return PostcoordinationCodeSetResult.Fail(err);
                }
            }

            return new PostcoordinationCodeSetResult { PCCS = main };
        }

        /// <summary>Puts the value on an axis of the stem; returns an error message when it fits none.</summary>
        private string AddValue(PostcoordinationCodeSet value, bool validate)
        {
            var linId = TheLinearization.LinearizationID;
            string fullAxis = null;
            if (Stem is IPostcoordinatableLinearizationConcept pstem)
            {
                foreach (var scale in pstem.GetAllPostcoordinationScales().Where(s => s.Contains(linId, value.Stem)))
                {
                    var name = scale.PcAxis.SimplifiedAxisName;
                    if (scale.AllowMultipleValues || !_axisToValues.ContainsKey(name))
                    {
                        Put(name, value);
                        return null;
                    }

                    fullAxis = name;
                }
            }

            if (!validate)
            {
                _values.Add((null, value));
                return null;
            }

            return fullAxis != null
                ? $"'{value.Stem.TheCode}' cannot be added to '{Stem.TheCode}': the axis {fullAxis} takes one value"
                : $"'{value.Stem.TheCode}' is not allowed on any postcoordination axis of '{Stem.TheCode}'";
        }

        private void Put(string axis, PostcoordinationCodeSet value)
        {
            if (!_axisToValues.TryGetValue(axis, out var list))
            {
                _axisToValues[axis] = list = new List<PostcoordinationCodeSet>();
            }

            list.Add(value);
            _values.Add((axis, value));
        }

        private string Build(Func<ILinearizationConcept, string> part, bool sorted)
        {
            IEnumerable<PostcoordinationCodeSet> ext = _values.Select(v => v.Value).Where(v => v.Stem.IsInXChapter());
            IEnumerable<PostcoordinationCodeSet> stems = _values.Select(v => v.Value).Where(v => !v.Stem.IsInXChapter());
            if (sorted)
            {
                ext = ext.OrderBy(v => v.Stem.TheCode, StringComparer.Ordinal);
                stems = stems.OrderBy(v => v.Stem.TheCode, StringComparer.Ordinal);
            }

            var s = part(Stem);
            foreach (var v in ext)
            {
                s += "&" + v.Build(part, sorted);
            }

            foreach (var v in stems)
            {
                s += "/" + v.Build(part, sorted);
            }

            return s;
        }
    }
}
