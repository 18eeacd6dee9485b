// Stand-in for the ontology library (OCT): a linearization (e.g. ICD-11 MMS) held in memory.
using System.Text.RegularExpressions;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace OCT.InMemory
{
    /// <summary>
    /// A linearization of an <see cref="InMemoryOntology"/>. Its concepts are addressed by
    /// http://id.who.int/icd/release/11/{release}/{linid}/{foundation id}[/other|/unspecified],
    /// the same without the release, the bare key, or their code.
    /// </summary>
    public class InMemoryLinearization : ILinearization
    {
        internal readonly List<InMemoryLinearizationConcept> ConceptsInOrder = new();
        internal readonly Dictionary<string, InMemoryLinearizationConcept> ConceptsByKey = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, InMemoryLinearizationConcept> ConceptsByCode = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<Language, string> LongNames = new();
        internal readonly Dictionary<Language, string> ShortNames = new();
        internal readonly List<Language> Languages = new();
        internal readonly List<Language> Prerelease = new();

        internal InMemoryLinearization(InMemoryOntology ontology, string linearizationId)
        {
            Ontology = ontology;
            LinearizationID = linearizationId;
            MinorVersion = ontology.ReleaseId;
        }

        internal InMemoryOntology Ontology { get; }

        public string LinearizationID { get; }

        public string MinorVersion { get; set; }

        public string URIWithoutMinorVersion => $"http://id.who.int/icd/release/{Ontology.MajorVersion}/{LinearizationID.ToLowerInvariant()}";

        public string URI => $"http://id.who.int/icd/release/{Ontology.MajorVersion}/{MinorVersion}/{LinearizationID.ToLowerInvariant()}";

        public IOntology TheOntology => Ontology;

        public string OntologyID => Ontology.OntologyID + "-" + LinearizationID;

        public string MajorVersion => Ontology.MajorVersion;

        public DateTime Date => Ontology.Date;

        public string UriPart => MinorVersion;

        public IEnumerable<Language> SupportedLanguages => Languages.Count > 0 ? Languages : Ontology.SupportedLanguages;

        public IEnumerable<Language> PrereleaseLanguages => Prerelease;

        /// <summary>The chapters.</summary>
        public IEnumerable<IConcept> RootConcepts => ConceptsInOrder.Where(c => c.Parent == null);

        /// <summary>Properties specific to this linearization.</summary>
        public IEnumerable<IProperty> Properties =>
            Ontology.PropertiesById.Values.Where(p => string.Equals(p.LinearizationId, LinearizationID, StringComparison.OrdinalIgnoreCase));

        public IConcept GetConcept(string id) => GetLinearizationConcept(id) ?? GetLinearizationConceptByCode(id);

        public ILinearizationConcept GetLinearizationConcept(string id)
        {
            var key = KeyOf(id, true, true);
            return key == null ? null : ConceptsByKey.GetValueOrDefault(key);
        }

        public ILinearizationConcept GetLinearizationConceptByLinUri(string uri)
        {
            var key = KeyOf(uri, true, false);
            return key == null ? null : ConceptsByKey.GetValueOrDefault(key);
        }

        public ILinearizationConcept GetLinearizationConceptByVersionlessLinUri(string uri)
        {
            var key = KeyOf(uri, false, true);
            return key == null ? null : ConceptsByKey.GetValueOrDefault(key);
        }

        /// <summary>By code; a missing dot is inserted after the fourth character (not for extension codes, which have none).</summary>
        public ILinearizationConcept GetLinearizationConceptByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            code = code.Trim();
            if (ConceptsByCode.TryGetValue(code, out var c))
            {
                return c;
            }

            if (code.Length > 4 && code[4] != '.' && !code.Contains('.'))
            {
                return ConceptsByCode.GetValueOrDefault(code.Insert(4, "."));
            }

            return null;
        }

        /// <summary>The stem code of a (postcoordinated) code string: the part before the first '&amp;' or '/'.</summary>
        public string GetStemCode(string codeString) => codeString?.Split('&', '/')[0];

        /// <summary>Where the index texts of an entity come from (e.g. IndexAndRelatedExtensions.GetAllIndexTerms); null: its own values.</summary>
        public Func<ILinearizationConcept, Language, IEnumerable<IPropertyValue>> IndexPropertyValues { get; set; }

        public string GetLocalizedLongName(Language language) => InMemoryOntology.Localized(LongNames, language);

        public string GetLocalizedShortName(Language language) => InMemoryOntology.Localized(ShortNames, language) ?? GetLocalizedLongName(language);

        public string GetLocalizedDescription(Language language) => GetLocalizedLongName(language);

        public IEnumerable<IConcept> TraversableConcepts() => ConceptsInOrder;

        public override string ToString() => URI;

        /// <summary>The key ("123" or "123/other") of an id: a bare key, or a URI of this linearization (with or without a release id, as allowed).</summary>
        private string KeyOf(string id, bool withRelease, bool withoutRelease)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            id = id.Trim().TrimEnd('/');
            if (!id.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                return withRelease && withoutRelease ? id : null;
            }

            var m = Regex.Match(id, $@"^https?://id\.who\.int/icd/release/{Regex.Escape(MajorVersion)}/(?:(\d{{4}}-\d{{2}}(?:-\d{{2}})?)/)?{Regex.Escape(LinearizationID)}/(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                return null;
            }

            var hasRelease = m.Groups[1].Success;
            if ((hasRelease && !withRelease) || (!hasRelease && !withoutRelease))
            {
                return null;
            }

            return m.Groups[2].Value;
        }
    }

    /// <summary>A concept of a linearization: a chapter, block or (residual) category with its code and postcoordination scales.</summary>
    public class InMemoryLinearizationConcept : IPostcoordinatableLinearizationConcept
    {
        internal readonly List<InMemoryLinearizationConcept> ChildList = new();
        internal readonly Dictionary<Language, string> ResidualTitles = new();
        internal readonly List<StoredValue> ResidualValues = new();
        internal readonly Dictionary<string, PostcoordinationScale> Scales = new(StringComparer.OrdinalIgnoreCase);

        internal InMemoryLinearizationConcept(InMemoryLinearization linearization, InMemoryConcept foundationConcept, string key, string code, ClassKind kind)
        {
            Linearization = linearization;
            FoundationConcept = foundationConcept;
            Key = key;
            TheCode = code ?? "";
            TheClassKind = kind;
            IsResidualOther = key.EndsWith("/other", StringComparison.OrdinalIgnoreCase);
            IsResidualUnspecified = key.EndsWith("/unspecified", StringComparison.OrdinalIgnoreCase);
        }

        internal InMemoryLinearization Linearization { get; }

        internal InMemoryConcept FoundationConcept { get; }

        /// <summary>Foundation id, with "/other" or "/unspecified" for residual categories.</summary>
        public string Key { get; }

        internal InMemoryLinearizationConcept ParentConcept { get; set; }

        public string TheCode { get; }

        public ClassKind TheClassKind { get; }

        public bool IsResidualOther { get; }

        public bool IsResidualUnspecified { get; }

        public ILinearization TheLinearization => Linearization;

        public IOntology TheOntology => Linearization;

        public IConcept TheConcept => FoundationConcept;

        public ILinearizationConcept Parent => ParentConcept;

        /// <summary>The linearization URI without release id, e.g. http://id.who.int/icd/release/11/mms/257068234.</summary>
        public string ConceptID => UriWithoutMinorVersion;

        public string URI => Linearization.URI + "/" + Key;

        public string UriWithoutMinorVersion => Linearization.URIWithoutMinorVersion + "/" + Key;

        public IEnumerable<IConcept> Children => ChildList;

        public IEnumerable<IConcept> Parents => ParentConcept == null ? [] : [ParentConcept];

        public IEnumerable<IConcept> SubclassInclusions =>
            IsResidualOther || IsResidualUnspecified ? [] : FoundationConcept.ChildList.Where(c => !c.Projections.ContainsKey(Linearization.LinearizationID));

        public string GetPreferredTerm(Language language) =>
            IsResidualOther || IsResidualUnspecified ? InMemoryOntology.Localized(ResidualTitles, language) : FoundationConcept.GetPreferredTerm(language);

        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId) => GetPropertyValues(propertyId, null);

        /// <summary>The foundation concept's values (a residual category's own); concept references point into this linearization where the entity is in it.</summary>
        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId, Language language)
        {
            if (IsResidualOther || IsResidualUnspecified)
            {
                return InMemoryConcept.MakeValues(Linearization.Ontology, ResidualTitles, ResidualValues, propertyId, language, ConceptID, MapReference, Linearization);
            }

            return FoundationConcept.MakeValues(propertyId, language, ConceptID, MapReference, Linearization);
        }

        public string GetRangeString()
        {
            if (TheClassKind == ClassKind.category)
            {
                return TheCode;
            }

            var codes = this.TraverseDescendants().OfType<ILinearizationConcept>()
                .Where(c => c.TheClassKind == ClassKind.category && !string.IsNullOrEmpty(c.TheCode))
                .Select(c => c.TheCode).OrderBy(c => c, StringComparer.Ordinal).ToList();
            return codes.Count == 0 ? TheCode : codes[0] + "-" + codes[^1];
        }

        public string GetCodingNote(Language language) =>
            GetPropertyValues("CodingNote", language).Select(v => v.TermValue?.Label).FirstOrDefault()
            ?? (language != Language.EN ? GetCodingNote(Language.EN) : null);

        public PostcoordinationScale GetPostcoordinationScale(PostcoordinationAxis axis) =>
            axis == null ? null : Scales.GetValueOrDefault(axis.SimplifiedAxisName);

        public IEnumerable<PostcoordinationScale> GetAllPostcoordinationScales() => Scales.Values;

        public IEnumerable<PostcoordinationAxis> GetAllowedAxes() => Scales.Values.Select(s => s.PcAxis);

        public IEnumerable<PostcoordinationAxis> GetRequiredAxes() => Scales.Values.Where(s => s.Required).Select(s => s.PcAxis);

        public PostcoordinationAvailabilityEnum GetPostCoordinationAvailability(PostcoordinationAxis axis)
        {
            var s = GetPostcoordinationScale(axis);
            return s == null ? PostcoordinationAvailabilityEnum.NotAllowed : s.Required ? PostcoordinationAvailabilityEnum.Required : PostcoordinationAvailabilityEnum.Allowed;
        }

        public override string ToString() => $"{TheCode} {GetPreferredTerm(Language.EN)}";

        private string MapReference(string foundationId)
        {
            var fc = Linearization.Ontology.GetConcept(foundationId) as InMemoryConcept;
            if (fc == null)
            {
                return foundationId;
            }

            return fc.Projections.TryGetValue(Linearization.LinearizationID, out var lc) ? lc.ConceptID : fc.ConceptID;
        }
    }
}
