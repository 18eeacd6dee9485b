using OCT.Base;

namespace ICDAPI.Models
{
    /// <summary>One plain value of a node: a string (a text when it has a language) or a boolean. A label its callers give (e.g. a release's id) is not written.</summary>
    public class SimplePropertyValue : IServicePropertyValue
    {
        public SimplePropertyValue(string property, object? value, PropertyCardinalities cardinality = PropertyCardinalities.SINGLEVALUE, Language? language = null, string? label = null)
        {
            Property = property;
            Value = value;
            PropertyCardinality = cardinality;
            Language = language;
            Type = value is bool ? SimplePropertyTypeEnum.Boolean : SimplePropertyTypeEnum.String;
        }

        public string Property { get; set; }

        public object? Value { get; }

        public PropertyCardinalities PropertyCardinality { get; set; }

        public Language? Language { get; }

        public SimplePropertyTypeEnum Type { get; }
    }
}
