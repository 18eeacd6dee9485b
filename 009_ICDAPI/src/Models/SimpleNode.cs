using System.Text.Json;
using System.Text.Json.Serialization;
using OCT.Base;
using OCT.LinearizationsNS;
using OCT.PostCoordination;
using OCT.Versioning;

namespace ICDAPI.Models
{
    /// <summary>
    /// A node of the JSON-LD answer: "@context" (for a top-level node), "@id", then each property
    /// under its camelCase name, a single value as it is and a multivalue property as an array. A
    /// text in a language is written as {"@language": "en", "@value": "..."}, a nested node as an
    /// object.
    /// </summary>
    /// <remarks>The id, language, settings and API version its callers hand in are not needed to write it: the id is among the values.</remarks>
    [JsonConverter(typeof(SimpleNodeJsonConverter))]
    public class SimpleNode
    {
        public SimpleNode(IEnumerable<IServicePropertyValue> values, string? id, Language? lang, object? source, ServiceConfig serviceConfig, APIVersion apiVersion)
        {
            Values = values.ToList();
            Source = source;
        }

        public List<IServicePropertyValue> Values { get; }

        /// <summary>The object the node describes (concept, ontology, code set, axis), or null for a term.</summary>
        public object? Source { get; }

        /// <summary>The JSON-LD context of a top-level node, chosen by what it describes.</summary>
        public string? Context => Source switch
        {
            ILinearizationConcept => "http://id.who.int/icd/contexts/contextForLinearizationEntity.json",
            IConcept => "http://id.who.int/icd/contexts/contextForFoundationEntity.json",
            ILinearization => "http://id.who.int/icd/contexts/contextForTopLevel.json",
            IOntology => "http://id.who.int/icd/contexts/contextForTopLevel.json",
            IMultiVersionOntology or IMultiVersionConcept => "http://id.who.int/icd/contexts/contextForMultiVersion.json",
            PostcoordinationCodeSetResult => "http://id.who.int/icd/contexts/contextForCodeInfo.json",
            _ => null,
        };
    }

    public class SimpleNodeJsonConverter : JsonConverter<SimpleNode>
    {
        public override SimpleNode Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            throw new NotSupportedException();

        public override void Write(Utf8JsonWriter writer, SimpleNode node, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            if (node.Context != null)
            {
                writer.WriteString("@context", node.Context);
            }

            foreach (var group in node.Values.GroupBy(v => v.Property))
            {
                writer.WritePropertyName(group.Key == "id" ? "@id" : char.ToLowerInvariant(group.Key[0]) + group.Key[1..]);
                if (group.First().PropertyCardinality == PropertyCardinalities.MULTIVALUE)
                {
                    writer.WriteStartArray();
                    foreach (var v in group)
                    {
                        WriteValue(writer, v, options);
                    }
                    writer.WriteEndArray();
                }
                else
                {
                    WriteValue(writer, group.First(), options);
                }
            }
            writer.WriteEndObject();
        }

        private void WriteValue(Utf8JsonWriter writer, IServicePropertyValue v, JsonSerializerOptions options)
        {
            if (v is NodePropertyValue npv)
            {
                Write(writer, npv.TheNode, options);
            }
            else if (v is SimplePropertyValue spv && spv.Type == SimplePropertyTypeEnum.Boolean)
            {
                writer.WriteBooleanValue((bool)spv.Value!);
            }
            else if (v.Language != null)
            {
                writer.WriteStartObject();
                writer.WriteString("@language", v.Language.LanguageCode);
                writer.WriteString("@value", ((SimplePropertyValue)v).Value?.ToString());
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteStringValue(((SimplePropertyValue)v).Value?.ToString());
            }
        }
    }
}
