// Stand-in for the ontology library (OCT): a classification read from a ClaML XML file (e.g. ICD-10).
using System.Globalization;
using System.Xml.Linq;
using OCT.Base;
using OCT.InMemory;

namespace OCT.ClaML
{
    /// <summary>How ClaML modifiers are handled. This reader supports files without modifiers only; any value ignores them.</summary>
    public enum ProcessModifiersEnum
    {
        Ignore,
        AsLinearization,
    }

    /// <summary>
    /// A classification read from a ClaML file: its Class elements (chapters, blocks, categories)
    /// with SuperClass/SubClass links and Rubrics (preferred → title; inclusion, exclusion,
    /// coding-hint, definition, note → properties Inclusion, Exclusion, CodingNote, Definition,
    /// Note). Concept ids are the codes ("A00.1"); the chapters are the roots.
    /// </summary>
    public class ClaMLClassification : IOntology
    {
        private static readonly XNamespace XmlNs = XNamespace.Xml;

        private static readonly Dictionary<string, string> RubricProperties = new(StringComparer.OrdinalIgnoreCase)
        {
            ["inclusion"] = "Inclusion",
            ["exclusion"] = "Exclusion",
            ["coding-hint"] = "CodingNote",
            ["definition"] = "Definition",
            ["note"] = "Note",
        };

        private readonly Dictionary<string, ClaMLClassItem> _byCode = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<ClaMLClassItem> _order = new();
        private readonly Dictionary<string, InMemoryProperty> _properties = new();
        private readonly Dictionary<Language, string> _longNames = new();
        private readonly Dictionary<Language, string> _shortNames = new();
        private readonly List<Language> _languages = new();

        public ClaMLClassification(string path, string ontologyId, string shortName, string majorVersion, string versionIdentifier, int level, ProcessModifiersEnum processModifiers, string cacheFolder = null)
            : this(cacheFolder != null && !File.Exists(path) ? Path.Combine(cacheFolder, path) : path, ontologyId, shortName, majorVersion, versionIdentifier, null)
        {
        }

        protected ClaMLClassification(string path, string ontologyId, string shortName, string majorVersion, string versionIdentifier, Language language)
        {
            OntologyID = ontologyId;
            MajorVersion = majorVersion;
            UriPart = versionIdentifier;
            URI = $"http://id.who.int/icd/release/{majorVersion}/{versionIdentifier}";
            foreach (var (id, _) in RubricProperties.Select(kv => (kv.Value, kv.Key)))
            {
                _properties[id] = new InMemoryProperty(id, PropertyTypeEnum.LabelType, PropertyCardinalities.MULTIVALUE, null, id);
            }

            _properties["Title"] = new InMemoryProperty("Title", PropertyTypeEnum.LabelType, PropertyCardinalities.SINGLEVALUE, null, "Title");
            Load(path, language);
            if (shortName != null)
            {
                foreach (var l in _languages)
                {
                    _shortNames.TryAdd(l, shortName);
                }
            }
        }

        public string OntologyID { get; }

        public string URI { get; }

        public string MajorVersion { get; }

        public string UriPart { get; }

        public DateTime Date { get; set; }

        public IEnumerable<Language> SupportedLanguages => _languages;

        public IEnumerable<IProperty> Properties => _properties.Values;

        public IEnumerable<IConcept> RootConcepts => _order.Where(c => c.SuperClass == null);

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

            return _byCode.GetValueOrDefault(id);
        }

        public IEnumerable<IConcept> TraversableConcepts() => _order;

        public string GetLocalizedLongName(Language language) => InMemoryOntology.Localized(_longNames, language);

        public string GetLocalizedShortName(Language language) => InMemoryOntology.Localized(_shortNames, language) ?? GetLocalizedLongName(language);

        public string GetLocalizedDescription(Language language) => GetLocalizedLongName(language);

        public void SetLocalizedLongName(Language language, string name) => _longNames[language] = name;

        public void SetLocalizedShortName(Language language, string name) => _shortNames[language] = name;

        internal InMemoryProperty Property(string id) => _properties[id];

        /// <summary>
        /// Adds the titles and rubrics of the classes of another ClaML file (another language of the
        /// same classification) to the classes of this one, with that language's names. Classes that
        /// this classification lacks are skipped. A file given by name alone is looked for in the
        /// cache folder.
        /// </summary>
        public void LoadOtherLanguageVersionFromFile(string path, string shortName, string longName, string cacheFolder = null)
        {
            if (cacheFolder != null && !File.Exists(path))
            {
                path = Path.Combine(cacheFolder, path);
            }

            var language = Load(path, null, true);
            _shortNames[language] = shortName;
            _longNames[language] = longName;
        }

        private Language Load(string path, Language defaultLanguage, bool merge = false)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("ClaML file not found: " + path, path);
            }

            var root = XDocument.Load(path).Root ?? throw new OCTException("Empty ClaML file: " + path);
            var fileLanguage = Language.GetLanguage(root.Elements("Meta").FirstOrDefault(m => (string)m.Attribute("name") == "lang")?.Attribute("value")?.Value)
                ?? defaultLanguage ?? Language.EN;
            if (!_languages.Contains(fileLanguage))
            {
                _languages.Add(fileLanguage);
            }

            var title = root.Element("Title");
            if (title != null && !merge)
            {
                _longNames[fileLanguage] = title.Value.Trim();
                if (DateTime.TryParse((string)title.Attribute("date"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                {
                    Date = d;
                }
            }

            foreach (var cls in root.Descendants("Class"))
            {
                var code = (string)cls.Attribute("code") ?? throw new OCTException("ClaML Class without code in " + path);
                var item = merge ? _byCode.GetValueOrDefault(code) : new ClaMLClassItem(this, code)
                {
                    SuperClassCode = (string)cls.Element("SuperClass")?.Attribute("code"),
                };
                if (item == null)
                {
                    continue;
                }

                item.SubClassCodes.AddRange(merge ? [] : cls.Elements("SubClass").Select(s => (string)s.Attribute("code")));
                foreach (var rubric in cls.Elements("Rubric"))
                {
                    var kind = (string)rubric.Attribute("kind");
                    foreach (var label in rubric.Elements("Label"))
                    {
                        var lang = Language.GetLanguage((string)label.Attribute(XmlNs + "lang")) ?? fileLanguage;
                        var text = string.Join(" ", label.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                        if (kind == "preferred")
                        {
                            item.Titles[lang] = text;
                        }
                        else if (kind != null && RubricProperties.TryGetValue(kind, out var propId))
                        {
                            var reference = (string)label.Element("Reference")?.Attribute("code") ?? label.Element("Reference")?.Value.Trim();
                            item.Values.Add((propId, lang, text, reference));
                        }
                    }
                }

                if (!merge)
                {
                    _byCode[code] = item;
                    _order.Add(item);
                }
            }

            if (merge)
            {
                return fileLanguage;
            }

            foreach (var item in _order)
            {
                if (item.SuperClassCode != null)
                {
                    item.SuperClass = _byCode.GetValueOrDefault(item.SuperClassCode) ?? throw new OCTException($"{path}: superclass {item.SuperClassCode} of {item.Code} not found");
                }
            }

            foreach (var item in _order)
            {
                // Children in SubClass order where given, then any others that name the item as their superclass.
                var children = item.SubClassCodes.Select(c => _byCode.GetValueOrDefault(c)).Where(c => c != null && c.SuperClass == item).ToList();
                children.AddRange(_order.Where(c => c.SuperClass == item && !children.Contains(c)));
                item.ChildList.AddRange(children);
            }

            return fileLanguage;
        }
    }

    /// <summary>A class of a ClaML classification.</summary>
    public class ClaMLClassItem : IConcept
    {
        internal readonly Dictionary<Language, string> Titles = new();
        internal readonly List<(string PropertyId, Language Language, string Text, string Reference)> Values = new();
        internal readonly List<string> SubClassCodes = new();
        internal readonly List<ClaMLClassItem> ChildList = new();

        internal ClaMLClassItem(ClaMLClassification classification, string code)
        {
            TheClassification = classification;
            Code = code;
        }

        public ClaMLClassification TheClassification { get; }

        internal string Code { get; }

        internal string SuperClassCode { get; set; }

        internal ClaMLClassItem SuperClass { get; set; }

        public string ConceptID => Code;

        public string URI => TheClassification.URI + "/" + Code;

        public IOntology TheOntology => TheClassification;

        public IEnumerable<IConcept> Children => ChildList;

        public IEnumerable<IConcept> Parents => SuperClass == null ? [] : [SuperClass];

        public string GetPreferredTerm(Language language) => InMemoryOntology.Localized(Titles, language);

        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId) => GetPropertyValues(propertyId, null);

        public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId, Language language)
        {
            if (string.Equals(propertyId, "Title", StringComparison.OrdinalIgnoreCase))
            {
                return Titles.Where(t => language == null || t.Key == language)
                    .Select(t => new PropertyValue(TheClassification.Property("Title"), Code, null, new TermValue(t.Value, t.Key, null, TheClassification), null))
                    .ToList();
            }

            return Values.Where(v => string.Equals(v.PropertyId, propertyId, StringComparison.OrdinalIgnoreCase) && (language == null || v.Language == language))
                .Select(v => new PropertyValue(TheClassification.Property(v.PropertyId), Code, null, new TermValue(v.Text, v.Language, v.Reference, TheClassification), null))
                .ToList();
        }

        public override string ToString() => Code + " " + GetPreferredTerm(Language.EN);
    }
}
