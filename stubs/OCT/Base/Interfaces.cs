// Stand-in for the ontology library (OCT): the concept/ontology model interfaces of OCT.Base.
namespace OCT.Base
{
    /// <summary>Anything addressed by a URI.</summary>
    public interface IResource
    {
        string URI { get; }
    }

    /// <summary>A class of an ontology or classification.</summary>
    public interface IConcept : IResource
    {
        /// <summary>The id other parts use to find the concept again through <see cref="IOntology.GetConcept"/>.</summary>
        string ConceptID { get; }

        IOntology TheOntology { get; }

        IEnumerable<IConcept> Children { get; }

        IEnumerable<IConcept> Parents { get; }

        /// <summary>Title in the language, falling back to English; null when the concept has no title at all.</summary>
        string GetPreferredTerm(Language language);

        /// <summary>Values of a property (e.g. "RelatedEntitiesInMaternalChapter"), in every language.</summary>
        IEnumerable<IPropertyValue> GetPropertyValues(string propertyId);

        /// <summary>Values of a property; text values only in the given language.</summary>
        IEnumerable<IPropertyValue> GetPropertyValues(string propertyId, Language language);
    }

    /// <summary>An ontology, classification or linearization: a set of concepts.</summary>
    public interface IOntology : IResource
    {
        string OntologyID { get; }

        /// <summary>"11" for ICD-11, "10" for ICD-10, the list name for a simple text list.</summary>
        string MajorVersion { get; }

        DateTime Date { get; }

        /// <summary>The version part of URIs, e.g. the release id "2025-01".</summary>
        string UriPart { get; }

        /// <summary>Top-level concepts (those without parents).</summary>
        IEnumerable<IConcept> RootConcepts { get; }

        IEnumerable<Language> SupportedLanguages { get; }

        IEnumerable<IProperty> Properties { get; }

        /// <summary>The concept for an id or URI, or null.</summary>
        IConcept GetConcept(string id);

        string GetLocalizedLongName(Language language);

        string GetLocalizedShortName(Language language);

        string GetLocalizedDescription(Language language);

        /// <summary>Every concept, parents before children.</summary>
        IEnumerable<IConcept> TraversableConcepts();
    }

    public enum PropertyCardinalities
    {
        SINGLEVALUE,
        MULTIVALUE,
    }

    public enum PropertyTypeEnum
    {
        STRING,
        LITERAL,
        URI_CODE,
        LabelType,
        ConceptType,
    }

    /// <summary>A property that concepts carry values for (titles, index terms, related entities, ...).</summary>
    public interface IProperty
    {
        string PropertyID { get; }

        PropertyCardinalities PropertyCardinality { get; }

        string PropertyDescription { get; }

        bool IsLinerizationSpecificProperty { get; }

        string PlainLinerizationSpecificPropertyId { get; }

        PropertyTypeEnum GetPropertTypeEnum();

        string GetPropertyUri();
    }

    /// <summary>A text in one language.</summary>
    public interface ITermValue
    {
        string Label { get; }

        Language TheLanguage { get; }

        bool Deprecated { get; }

        /// <summary>Id of the entity the term points to (e.g. an exclusion), or null.</summary>
        string ReferencedEntityId { get; }

        /// <summary>The referenced entity in the ontology or linearization given, or null.</summary>
        IResource GetReferencedEntity(IOntology ontology);
    }

    /// <summary>A plain string value.</summary>
    public class StringValue
    {
        public StringValue(string theString)
        {
            TheString = theString;
        }

        public string TheString { get; }

        public override string ToString() => TheString;
    }

    /// <summary>One value of a property on a concept.</summary>
    public interface IPropertyValue
    {
        IProperty TheProperty { get; }

        /// <summary>Id of the concept the value belongs to.</summary>
        string TheConceptId { get; }

        /// <summary>For concept-valued properties: the id of the referenced concept (in the asking linearization when it is there).</summary>
        string ConceptValueId { get; }

        /// <summary>For text-valued properties.</summary>
        ITermValue TermValue { get; }

        /// <summary>For string-valued properties.</summary>
        StringValue StringValue { get; }
    }

    /// <summary>Text resources per language (user interface and messages).</summary>
    public interface ILanguageResource
    {
        string GetText(string key, Language language);

        string GetText(string key, string languageCode);
    }

    public class OCTException : Exception
    {
        public OCTException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Thrown where a concept id that must resolve does not.</summary>
    public class NullContributableIdException : OCTException
    {
        public NullContributableIdException(string message)
            : base(message)
        {
        }
    }
}
