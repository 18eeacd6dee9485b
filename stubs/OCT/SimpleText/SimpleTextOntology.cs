// Stand-in for the ontology library (OCT): a flat or shallow code list read from a text file (e.g. the SMoL list).
using OCT.Base;
using OCT.InMemory;

namespace OCT.SimpleText
{
    /// <summary>
    /// A code list read from a UTF-8 text file, one concept per line: code, a tab, the English
    /// title, and optionally a tab and the code of the parent. Blank lines and lines starting with
    /// '#' are skipped. Concept ids are the codes; the major version is the list's name.
    /// </summary>
    public class SimpleTextOntology : IOntology
    {
        private readonly Dictionary<string, SimpleTextConcept> _byCode = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<SimpleTextConcept> _order = new();
        private readonly InMemoryProperty _title = new("Title", PropertyTypeEnum.LabelType, PropertyCardinalities.SINGLEVALUE, null, "Title");

        private SimpleTextOntology(string name)
        {
            OntologyID = name;
            MajorVersion = name;
        }

        public string OntologyID { get; }

        public string URI => "urn:oct:" + OntologyID;

        public string MajorVersion { get; }

        public DateTime Date { get; private set; }

        public string UriPart => OntologyID;

        public IEnumerable<IConcept> RootConcepts => _order.Where(c => c.Parent == null);

        public IEnumerable<Language> SupportedLanguages => [Language.EN];

        public IEnumerable<IProperty> Properties => [_title];

        public static SimpleTextOntology LoadFromText(string path, string name)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Code list not found: " + path, path);
            }

            var ont = new SimpleTextOntology(name) { Date = File.GetLastWriteTimeUtc(path).Date };
            var parents = new List<(SimpleTextConcept Concept, string ParentCode, int Line)>();
            var lineNo = 0;
            foreach (var raw in File.ReadLines(path))
            {
                lineNo++;
                var line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
                {
                    continue;
                }

                var cols = line.Split('\t');
                if (cols.Length < 2 || cols[0].Trim().Length == 0)
                {
                    throw new OCTException($"{path}:{lineNo}: expected 'code<TAB>title[<TAB>parent]'");
                }

                var c = new SimpleTextConcept(ont, cols[0].Trim(), cols[1].Trim());
                if (!ont._byCode.TryAdd(c.ConceptID, c))
                {
                    throw new OCTException($"{path}:{lineNo}: code {c.ConceptID} listed twice");
                }

                ont._order.Add(c);
                if (cols.Length > 2 && cols[2].Trim().Length > 0)
                {
                    parents.Add((c, cols[2].Trim(), lineNo));
                }
            }

            foreach (var (c, parentCode, line) in parents)
            {
                var p = ont._byCode.GetValueOrDefault(parentCode) ?? throw new OCTException($"{path}:{line}: parent {parentCode} not found");
                c.Parent = p;
                p.ChildList.Add(c);
            }

            return ont;
        }

        public IConcept GetConcept(string id) => string.IsNullOrWhiteSpace(id) ? null : _byCode.GetValueOrDefault(id.Trim());

        public IEnumerable<IConcept> TraversableConcepts() => _order;

        public string GetLocalizedLongName(Language language) => OntologyID;

        public string GetLocalizedShortName(Language language) => OntologyID;

        public string GetLocalizedDescription(Language language) => OntologyID;

        private sealed class SimpleTextConcept : IConcept
        {
            internal readonly List<SimpleTextConcept> ChildList = new();
            private readonly SimpleTextOntology _ontology;
            private readonly string _title;

            public SimpleTextConcept(SimpleTextOntology ontology, string code, string title)
            {
                _ontology = ontology;
                ConceptID = code;
                _title = title;
            }

            public SimpleTextConcept Parent { get; set; }

            public string ConceptID { get; }

            public string URI => _ontology.URI + "/" + ConceptID;

            public IOntology TheOntology => _ontology;

            public IEnumerable<IConcept> Children => ChildList;

            public IEnumerable<IConcept> Parents => Parent == null ? [] : [Parent];

            public string GetPreferredTerm(Language language) => _title;

            public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId) => GetPropertyValues(propertyId, null);

            public IEnumerable<IPropertyValue> GetPropertyValues(string propertyId, Language language) =>
                string.Equals(propertyId, "Title", StringComparison.OrdinalIgnoreCase) && (language == null || language == Language.EN)
                    ? [new PropertyValue(_ontology._title, ConceptID, null, new TermValue(_title, Language.EN, null, _ontology), null)]
                    : [];

            public override string ToString() => ConceptID + " " + _title;
        }
    }
}
