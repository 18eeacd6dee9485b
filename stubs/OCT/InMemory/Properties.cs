// Stand-in for the ontology library (OCT): properties and property values of in-memory concepts.
using OCT.Base;

namespace OCT.InMemory
{
    /// <summary>A property declared in an ontology file (or the built-in Title).</summary>
    internal class InMemoryProperty : IProperty
    {
        public InMemoryProperty(string id, PropertyTypeEnum type, PropertyCardinalities cardinality, string linearizationId, string description)
        {
            PropertyID = id;
            PropertyType = type;
            PropertyCardinality = cardinality;
            LinearizationId = linearizationId;
            PropertyDescription = description ?? id;
        }

        public string PropertyID { get; }

        public PropertyTypeEnum PropertyType { get; }

        public PropertyCardinalities PropertyCardinality { get; }

        public string PropertyDescription { get; }

        /// <summary>Set for a property that belongs to one linearization (e.g. MMS coding notes).</summary>
        public string LinearizationId { get; }

        public bool IsLinerizationSpecificProperty => LinearizationId != null;

        public string PlainLinerizationSpecificPropertyId => PropertyID;

        public PropertyTypeEnum GetPropertTypeEnum() => PropertyType;

        public string GetPropertyUri() => "http://id.who.int/icd/schema/" + char.ToLowerInvariant(PropertyID[0]) + PropertyID[1..];

        public override string ToString() => PropertyID;
    }

    public class TermValue : ITermValue
    {
        private readonly IOntology _ontology;

        public TermValue(string label, Language language, string referencedEntityId, IOntology ontology)
        {
            Label = label;
            TheLanguage = language;
            ReferencedEntityId = referencedEntityId;
            _ontology = ontology;
        }

        public string Label { get; }

        public Language TheLanguage { get; }

        public bool Deprecated => false;

        public string ReferencedEntityId { get; }

        /// <summary>The referenced entity in the ontology or linearization given, or null.</summary>
        public IResource GetReferencedEntity(IOntology ontology) =>
            ReferencedEntityId == null ? null : (ontology ?? _ontology)?.GetConcept(ReferencedEntityId);

        public override string ToString() => Label;
    }

    internal class PropertyValue : IPropertyValue
    {
        public PropertyValue(IProperty property, string conceptId, string conceptValueId, ITermValue termValue, StringValue stringValue)
        {
            TheProperty = property;
            TheConceptId = conceptId;
            ConceptValueId = conceptValueId;
            TermValue = termValue;
            StringValue = stringValue;
        }

        public IProperty TheProperty { get; }

        public string TheConceptId { get; }

        public string ConceptValueId { get; }

        public ITermValue TermValue { get; }

        public StringValue StringValue { get; }

        public override string ToString() => ConceptValueId ?? TermValue?.Label ?? StringValue?.TheString;
    }

    /// <summary>One stored value: a text in a language, or the id of a concept.</summary>
    internal sealed record StoredValue(InMemoryProperty Property, Language Language, string Text, string ConceptRef);
}
