// Stand-in for the ontology library (OCT): reader of the stand-in's plain text ontology format.
using System.Globalization;
using System.IO.Compression;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;

namespace OCT.InMemory
{
    /// <summary>
    /// Reads an ontology file. The format is UTF-8 text made of records: a header line
    /// "@kind name", optionally followed on the same line by " | key: value" pairs, then
    /// "key: value" lines; "key@lang: text" is a text in a language. Blank lines and lines starting
    /// with '#' are skipped. A gzip-compressed file is unpacked first. Records:
    /// <list type="bullet">
    /// <item>@ontology id — uri (base of concept URIs), majorVersion, release (e.g. 2025-01), date, languages, Title@xx, ShortTitle@xx, Description@xx.</item>
    /// <item>@linearization ID (e.g. MMS; the first one holds the codes) — languages, prerelease, Title@xx, ShortTitle@xx.</item>
    /// <item>@axis simplifiedName — uri (default http://who.int/icd#name), multiple: yes|no, Title@xx.</item>
    /// <item>@property Id — type: label|concept|string|literal|uri, multiple: yes|no, linearization: ID (a linearization-specific property).</item>
    /// <item>@entity foundationId — parent: ids; code (the entity is in the linearization with this code); kind: chapter|block|category|window
    /// (a block has no code); linParent: id (else the nearest ancestor in the linearization); pc.axis: ids of the value roots of the
    /// postcoordination scale; required: axes; Title@xx; any declared property (texts as Name@xx: text, concepts as Name: ids).</item>
    /// <item>@entity foundationId/other and @entity foundationId/unspecified — the residual categories of that entity (code, Title@xx, properties).</item>
    /// </list>
    /// </summary>
    public static class OntologyFileReader
    {
        private sealed record Field(string Key, Language Language, string Value, int Line);

        private sealed class Rec
        {
            public string Kind;
            public string Name;
            public int Line;
            public readonly List<Field> Fields = new();

            public string Get(string key) => Fields.FirstOrDefault(f => f.Key.Equals(key, StringComparison.OrdinalIgnoreCase) && f.Language == null)?.Value;

            public IEnumerable<Field> Texts(string key) => Fields.Where(f => f.Key.Equals(key, StringComparison.OrdinalIgnoreCase) && f.Language != null);
        }

        public static InMemoryOntology Read(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Ontology file not found: " + path, path);
            }

            return Build(Parse(ReadAllText(path), path), path);
        }

        /// <summary>The text of a file, unpacking it when it is gzip-compressed.</summary>
        internal static string ReadAllText(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
            {
                using var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
                using var reader = new StreamReader(gz);
                return reader.ReadToEnd();
            }

            using var r = new StreamReader(new MemoryStream(bytes));
            return r.ReadToEnd();
        }

        private static List<Rec> Parse(string text, string path)
        {
            var records = new List<Rec>();
            Rec current = null;
            var lineNo = 0;
            foreach (var raw in text.Split('\n'))
            {
                lineNo++;
                var line = raw.TrimEnd('\r').Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }

                if (line.StartsWith('@'))
                {
                    var parts = line.Split(" | ");
                    var head = parts[0][1..].Trim();
                    var sp = head.IndexOf(' ');
                    current = new Rec
                    {
                        Kind = (sp < 0 ? head : head[..sp]).ToLowerInvariant(),
                        Name = sp < 0 ? "" : head[(sp + 1)..].Trim(),
                        Line = lineNo,
                    };
                    records.Add(current);
                    foreach (var p in parts.Skip(1))
                    {
                        current.Fields.Add(ParseField(p, path, lineNo));
                    }

                    continue;
                }

                if (current == null)
                {
                    throw new OCTException($"{path}:{lineNo}: a field outside a record");
                }

                current.Fields.Add(ParseField(line, path, lineNo));
            }

            return records;
        }

        private static Field ParseField(string text, string path, int line)
        {
            var colon = text.IndexOf(':');
            if (colon <= 0)
            {
                throw new OCTException($"{path}:{line}: expected 'key: value' but found '{text}'");
            }

            var key = text[..colon].Trim();
            var value = text[(colon + 1)..].Trim();
            Language lang = null;
            var at = key.IndexOf('@');
            if (at > 0)
            {
                lang = Language.GetLanguage(key[(at + 1)..]) ?? throw new OCTException($"{path}:{line}: unknown language '{key[(at + 1)..]}'");
                key = key[..at];
            }

            return new Field(key, lang, value, line);
        }

        private static InMemoryOntology Build(List<Rec> records, string path)
        {
            foreach (var r in records.Where(r => r.Kind is not ("ontology" or "linearization" or "axis" or "property" or "entity")))
            {
                throw new OCTException($"{path}:{r.Line}: unknown record @{r.Kind}");
            }

            var head = records.FirstOrDefault(r => r.Kind == "ontology") ?? throw new OCTException(path + ": no @ontology record");
            var ontology = new InMemoryOntology(
                head.Name,
                head.Get("uri") ?? "http://id.who.int/icd/entity",
                head.Get("majorVersion") ?? "11",
                head.Get("release") ?? "",
                DateTime.Parse(head.Get("date") ?? "2000-01-01", CultureInfo.InvariantCulture),
                Languages(head.Get("languages"), path, head.Line).DefaultIfEmpty(Language.EN));
            SetTexts(head, "Title", ontology.LongNames);
            SetTexts(head, "ShortTitle", ontology.ShortNames);
            SetTexts(head, "Description", ontology.Descriptions);
            ontology.PropertiesById["Title"] = new InMemoryProperty("Title", PropertyTypeEnum.LabelType, PropertyCardinalities.SINGLEVALUE, null, "Title");

            foreach (var r in records.Where(r => r.Kind == "linearization"))
            {
                var lin = new InMemoryLinearization(ontology, r.Name);
                SetTexts(r, "Title", lin.LongNames);
                SetTexts(r, "ShortTitle", lin.ShortNames);
                lin.Languages.AddRange(Languages(r.Get("languages"), path, r.Line));
                lin.Prerelease.AddRange(Languages(r.Get("prerelease"), path, r.Line));
                ontology.LinearizationList.Add(lin);
            }

            foreach (var r in records.Where(r => r.Kind == "axis"))
            {
                var axis = new PostcoordinationAxis(r.Get("uri") ?? "http://who.int/icd#" + r.Name, r.Name, IsYes(r.Get("multiple")));
                foreach (var t in r.Texts("Title"))
                {
                    axis.SetTitle(t.Language, t.Value);
                }

                ontology.AxesByName[r.Name] = axis;
            }

            foreach (var r in records.Where(r => r.Kind == "property"))
            {
                var type = (r.Get("type") ?? "label").ToLowerInvariant() switch
                {
                    "label" => PropertyTypeEnum.LabelType,
                    "concept" => PropertyTypeEnum.ConceptType,
                    "string" => PropertyTypeEnum.STRING,
                    "literal" => PropertyTypeEnum.LITERAL,
                    "uri" => PropertyTypeEnum.URI_CODE,
                    var other => throw new OCTException($"{path}:{r.Line}: unknown property type '{other}'"),
                };
                var card = IsYes(r.Get("multiple")) ? PropertyCardinalities.MULTIVALUE : PropertyCardinalities.SINGLEVALUE;
                ontology.PropertiesById[r.Name] = new InMemoryProperty(r.Name, type, card, r.Get("linearization"), r.Texts("Description").FirstOrDefault()?.Value);
            }

            // Foundation concepts first, so that residual categories and references can find them.
            var entities = records.Where(r => r.Kind == "entity").ToList();
            foreach (var r in entities.Where(r => !r.Name.Contains('/')))
            {
                if (ontology.ConceptsById.ContainsKey(r.Name))
                {
                    throw new OCTException($"{path}:{r.Line}: entity {r.Name} defined twice");
                }

                var c = new InMemoryConcept(ontology, r.Name);
                c.ParentIds.AddRange(Ids(r.Get("parent")));
                ReadTexts(ontology, r, c.Titles, c.Values, path);
                ontology.ConceptsById[r.Name] = c;
                ontology.ConceptsInOrder.Add(c);
            }

            foreach (var c in ontology.ConceptsInOrder)
            {
                foreach (var pid in c.ParentIds)
                {
                    var p = ontology.ConceptsById.GetValueOrDefault(pid) ?? throw new OCTException($"{path}: parent {pid} of {c.Id} not found");
                    c.ParentList.Add(p);
                    p.ChildList.Add(c);
                }
            }

            CheckReferences(ontology, path);

            var lin0 = ontology.LinearizationList.FirstOrDefault();
            if (lin0 != null)
            {
                BuildLinearization(ontology, lin0, entities, path);
            }

            return ontology;
        }

        /// <summary>Entities with a code or a class kind are in the (first) linearization; residual categories are "@entity id/other" and "@entity id/unspecified".</summary>
        private static void BuildLinearization(InMemoryOntology ontology, InMemoryLinearization lin, List<Rec> entities, string path)
        {
            var members = new List<(InMemoryLinearizationConcept Concept, Rec Rec)>();
            foreach (var r in entities)
            {
                var code = r.Get("code");
                var kindText = r.Get("kind");
                var residual = r.Name.Contains('/');
                if (code == null && kindText == null && !residual)
                {
                    continue;
                }

                var kind = kindText == null ? ClassKind.category : Enum.Parse<ClassKind>(kindText, true);
                var fid = residual ? r.Name[..r.Name.IndexOf('/')] : r.Name;
                var suffix = residual ? r.Name[(r.Name.IndexOf('/') + 1)..].ToLowerInvariant() : null;
                if (suffix != null && suffix != "other" && suffix != "unspecified")
                {
                    throw new OCTException($"{path}:{r.Line}: a residual category ends in /other or /unspecified");
                }

                var fc = ontology.ConceptsById.GetValueOrDefault(fid) ?? throw new OCTException($"{path}:{r.Line}: entity {fid} not found");
                var key = residual ? fid + "/" + suffix : fid;
                var lc = new InMemoryLinearizationConcept(lin, fc, key, code, kind);
                if (residual)
                {
                    ReadTexts(ontology, r, lc.ResidualTitles, lc.ResidualValues, path);
                }
                else
                {
                    fc.Projections[lin.LinearizationID] = lc;
                }

                lin.ConceptsByKey[key] = lc;
                if (!string.IsNullOrEmpty(code))
                {
                    if (lin.ConceptsByCode.ContainsKey(code))
                    {
                        throw new OCTException($"{path}:{r.Line}: code {code} used twice");
                    }

                    lin.ConceptsByCode[code] = lc;
                }

                lin.ConceptsInOrder.Add(lc);
                members.Add((lc, r));
            }

            foreach (var (lc, r) in members)
            {
                InMemoryLinearizationConcept parent;
                var explicitParent = r.Get("linParent");
                if (lc.IsResidualOther || lc.IsResidualUnspecified)
                {
                    parent = lc.FoundationConcept.Projections.GetValueOrDefault(lin.LinearizationID)
                        ?? throw new OCTException($"{path}:{r.Line}: the parent of residual {lc.Key} is not in {lin.LinearizationID}");
                }
                else if (explicitParent != null)
                {
                    parent = lin.ConceptsByKey.GetValueOrDefault(explicitParent) ?? throw new OCTException($"{path}:{r.Line}: linParent {explicitParent} is not in {lin.LinearizationID}");
                }
                else
                {
                    // The nearest foundation ancestor that is in the linearization.
                    parent = lc.FoundationConcept.TraverseAncestors().OfType<InMemoryConcept>()
                        .Select(a => a.Projections.GetValueOrDefault(lin.LinearizationID)).FirstOrDefault(p => p != null);
                }

                lc.ParentConcept = parent;
                parent?.ChildList.Add(lc);

                foreach (var f in r.Fields.Where(f => f.Key.StartsWith("pc.", StringComparison.OrdinalIgnoreCase)))
                {
                    var axisName = f.Key[3..];
                    var axis = ontology.GetPostcoordinationAxisBySimplifiedName(axisName) ?? throw new OCTException($"{path}:{f.Line}: unknown axis '{axisName}'");
                    var ids = Ids(f.Value).ToList();
                    foreach (var id in ids.Where(id => !lin.ConceptsByKey.ContainsKey(id)))
                    {
                        throw new OCTException($"{path}:{f.Line}: scale value {id} is not in {lin.LinearizationID}");
                    }

                    var required = Ids(r.Get("required")).Contains(axisName, StringComparer.OrdinalIgnoreCase);
                    lc.Scales[axis.SimplifiedAxisName] = new PostcoordinationScale(axis, ontology, ids, required, axis.AllowMultipleValues);
                }
            }
        }

        /// <summary>Titles and declared property values of an entity record; any other key that is not an entity key is an error.</summary>
        private static void ReadTexts(InMemoryOntology ontology, Rec r, Dictionary<Language, string> titles, List<StoredValue> values, string path)
        {
            foreach (var f in r.Fields)
            {
                if (f.Key.Equals("Title", StringComparison.OrdinalIgnoreCase) && f.Language != null)
                {
                    titles[f.Language] = f.Value;
                }
                else if (ontology.PropertiesById.TryGetValue(f.Key, out var p) && p.PropertyID != "Title")
                {
                    if (p.PropertyType == PropertyTypeEnum.ConceptType)
                    {
                        values.AddRange(Ids(f.Value).Select(id => new StoredValue(p, null, null, id)));
                    }
                    else
                    {
                        values.Add(new StoredValue(p, f.Language, f.Value, null));
                    }
                }
                else if (!IsEntityKey(f.Key))
                {
                    throw new OCTException($"{path}:{f.Line}: unknown key '{f.Key}' (declare it with @property)");
                }
            }
        }

        private static void CheckReferences(InMemoryOntology ontology, string path)
        {
            foreach (var c in ontology.ConceptsInOrder)
            {
                foreach (var v in c.Values.Where(v => v.ConceptRef != null && !ontology.ConceptsById.ContainsKey(v.ConceptRef)))
                {
                    throw new OCTException($"{path}: {c.Id} {v.Property.PropertyID} refers to unknown entity {v.ConceptRef}");
                }
            }
        }

        private static bool IsEntityKey(string key) =>
            key.Equals("parent", StringComparison.OrdinalIgnoreCase) || key.Equals("code", StringComparison.OrdinalIgnoreCase)
            || key.Equals("kind", StringComparison.OrdinalIgnoreCase) || key.Equals("linParent", StringComparison.OrdinalIgnoreCase)
            || key.Equals("required", StringComparison.OrdinalIgnoreCase) || key.StartsWith("pc.", StringComparison.OrdinalIgnoreCase);

        private static IEnumerable<string> Ids(string value) =>
            (value ?? "").Split([' ', ',', '\t'], StringSplitOptions.RemoveEmptyEntries);

        private static IEnumerable<Language> Languages(string value, string path, int line) =>
            Ids(value).Select(code => Language.GetLanguage(code) ?? throw new OCTException($"{path}:{line}: unknown language '{code}'")).ToList();

        private static bool IsYes(string value) => value != null && (value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase));

        private static void SetTexts(Rec r, string key, Dictionary<Language, string> target)
        {
            foreach (var t in r.Texts(key))
            {
                target[t.Language] = t.Value;
            }
        }
    }
}
