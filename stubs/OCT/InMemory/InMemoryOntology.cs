// Stand-in for the ontology library (OCT): an ontology (ICD-11 foundation) held in memory, loaded from the stand-in's text format.
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace OCT.InMemory
{
    /// <summary>
    /// An ontology with its concepts, linearizations, postcoordination axes and properties, read from
    /// the stand-in's plain text file (see <see cref="OntologyFileReader"/>).
    /// </summary>
    public class InMemoryOntology : ILinearizableOntology, IPostcoordinationSupportingOntology
    {
        internal readonly Dictionary<string, InMemoryConcept> ConceptsById = new(StringComparer.OrdinalIgnoreCase);
        internal readonly List<InMemoryConcept> ConceptsInOrder = new();
        internal readonly List<InMemoryLinearization> LinearizationList = new();
        internal readonly Dictionary<string, PostcoordinationAxis> AxesByName = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, InMemoryProperty> PropertiesById = new(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<Language, string> LongNames = new();
        internal readonly Dictionary<Language, string> ShortNames = new();
        internal readonly Dictionary<Language, string> Descriptions = new();

        internal InMemoryOntology(string ontologyId, string uri, string majorVersion, string releaseId, DateTime date, IEnumerable<Language> languages)
        {
            OntologyID = ontologyId;
            URI = uri.TrimEnd('/');
            MajorVersion = majorVersion;
            ReleaseId = releaseId;
            Date = date;
            SupportedLanguages = languages.ToList();
        }

        public string OntologyID { get; }

        /// <summary>Base URI of the concepts, e.g. http://id.who.int/icd/entity.</summary>
        public string URI { get; }

        public string MajorVersion { get; }

        /// <summary>The release, e.g. "2025-01".</summary>
        public string ReleaseId { get; }

        public string UriPart => ReleaseId;

        public DateTime Date { get; set; }

        public IEnumerable<Language> SupportedLanguages { get; }

        public IEnumerable<IConcept> RootConcepts => ConceptsInOrder.Where(c => c.ParentList.Count == 0);

        public IEnumerable<IProperty> Properties => PropertiesById.Values.Where(p => !p.IsLinerizationSpecificProperty);

        public IEnumerable<ILinearization> Linearizations => LinearizationList;

        /// <summary>Reads an ontology file of the stand-in's format; gzip-compressed files (e.g. *.pbf.gz) are unpacked on the fly.</summary>
        public static InMemoryOntology ProtoCreateFromSerialization(string path) => OntologyFileReader.Read(path);

        /// <summary>By id ("257068234") or URI ("http://id.who.int/icd/entity/257068234"); null when unknown.</summary>
        public IConcept GetConcept(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            id = id.Trim();
            if (id.StartsWith(URI + "/", StringComparison.OrdinalIgnoreCase))
            {
                id = id[(URI.Length + 1)..];
            }

            return ConceptsById.GetValueOrDefault(id);
        }

        public ILinearization GetLinearization(string linearizationId) =>
            LinearizationList.FirstOrDefault(l => string.Equals(l.LinearizationID, linearizationId, StringComparison.OrdinalIgnoreCase));

        /// <summary>By axis URI (http://who.int/icd#hasCausingCondition) or simplified name.</summary>
        public PostcoordinationAxis GetPostcoordinationAxis(string axisUri)
        {
            if (string.IsNullOrWhiteSpace(axisUri))
            {
                return null;
            }

            return AxesByName.Values.FirstOrDefault(a => string.Equals(a.AxisUri, axisUri, StringComparison.OrdinalIgnoreCase))
                ?? AxesByName.GetValueOrDefault(axisUri.Split('#', '/').Last());
        }

        public PostcoordinationAxis GetPostcoordinationAxisBySimplifiedName(string simplifiedName) =>
            simplifiedName == null ? null : AxesByName.GetValueOrDefault(simplifiedName);

        public string GetLocalizedLongName(Language language) => Localized(LongNames, language);

        public string GetLocalizedShortName(Language language) => Localized(ShortNames, language) ?? GetLocalizedLongName(language);

        public string GetLocalizedDescription(Language language) => Localized(Descriptions, language);

        public IEnumerable<IConcept> TraversableConcepts() => ConceptsInOrder;

        public override string ToString() => $"{OntologyID} {ReleaseId}";

        internal static string Localized(Dictionary<Language, string> texts, Language language) =>
            language != null && texts.TryGetValue(language, out var t) ? t : texts.GetValueOrDefault(Language.EN);
    }

    /// <summary>A foundation concept.</summary>
    public class InMemoryConcept : ILinearizableConcept
    {
        internal readonly List<string> ParentIds = new();
        internal readonly List<InMemoryConcept> ParentList = new();
        internal readonly List<InMemoryConcept> ChildList = new();
        internal readonly Dictionary<Language, string> Titles = new();
        internal readonly List<StoredValue> Values = new();
        internal readonly Dictionary<string, InMemoryLinearizationConcept> Projections = new(StringComparer.OrdinalIgnoreCase);

        internal InMemoryConcept(InMemoryOntology ontology, string id)
        {
            Ontology = ontology;
            Id = id;
        }

        internal InMemoryOntology Ontology { get; }

        /// <summary>The bare id, e.g. "257068234".</summary>
        public string Id { get; }

        public string ConceptID => URI;

        public string URI => Ontology.URI + "/" + Id;

        public IOntology TheOntology => Ontology;

        public IEnumerable<IConcept> Children => ChildList;

        public IEnumerable<IConcept> Parents => ParentList;

        public string GetPreferredTerm(Language language) => InMemoryOntology.Localized(Titles, language);

        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId) => GetPropertyValues(propertyId, null);

        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId, Language language) =>
            MakeValues(propertyId, language, ConceptID, id => Ontology.GetConcept(id)?.ConceptID ?? id, Ontology);

        /// <summary>The concept in the linearization: its own, or else the one of its nearest ancestor there.</summary>
        public ILinearizationConcept GetLinearizationProjectionEntity(string linearizationId)
        {
            if (Projections.TryGetValue(linearizationId, out var own))
            {
                return own;
            }

            foreach (var a in this.TraverseAncestors().OfType<InMemoryConcept>())
            {
                if (a.Projections.TryGetValue(linearizationId, out var lc))
                {
                    return lc;
                }
            }

            return null;
        }

        public override string ToString() => Id + " " + GetPreferredTerm(Language.EN);

        internal IEnumerable<IPropertyValue> MakeValues(string propertyId, Language language, string conceptId, Func<string, string> mapRef, IOntology referenceOntology) =>
            MakeValues(Ontology, Titles, Values, propertyId, language, conceptId, mapRef, referenceOntology);

        /// <summary>The values of a property from stored titles and values; concept references mapped through mapRef.</summary>
        internal static IEnumerable<IPropertyValue> MakeValues(InMemoryOntology ontology, Dictionary<Language, string> titles, List<StoredValue> values, string propertyId, Language language, string conceptId, Func<string, string> mapRef, IOntology referenceOntology)
        {
            if (string.Equals(propertyId, "Title", StringComparison.OrdinalIgnoreCase))
            {
                var title = ontology.PropertiesById["Title"];
                return titles.Where(t => language == null || t.Key == language)
                    .Select(t => new PropertyValue(title, conceptId, null, new TermValue(t.Value, t.Key, null, referenceOntology), null))
                    .ToList();
            }

            return values.Where(v => string.Equals(v.Property.PropertyID, propertyId, StringComparison.OrdinalIgnoreCase)
                                     && (language == null || v.Language == null || v.Language == language))
                .Select(v => v.ConceptRef != null
                    ? new PropertyValue(v.Property, conceptId, mapRef(v.ConceptRef), null, null)
                    : v.Property.PropertyType == PropertyTypeEnum.LabelType
                        ? new PropertyValue(v.Property, conceptId, null, new TermValue(v.Text, v.Language, null, referenceOntology), null)
                        : v.Property.PropertyType == PropertyTypeEnum.LITERAL
                            ? new PropertyValue(v.Property, conceptId, null, new TermValue(v.Text, v.Language ?? Language.EN, null, referenceOntology), new StringValue(v.Text))
                            : new PropertyValue(v.Property, conceptId, null, null, new StringValue(v.Text)))
                .ToList();
        }
    }
}
