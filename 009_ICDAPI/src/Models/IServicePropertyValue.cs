/*
 * Describes a service property value with its cardinality and read-only language, plus a
 * string-or-boolean type enum.
 */
namespace ICDAPI.Models
{
    public interface IServicePropertyValue
    {
        string Property { get; set; }
        OCT.Base.PropertyCardinalities PropertyCardinality { get; set; }
        OCT.Base.Language Language { get; }
    }

    public enum SimplePropertyTypeEnum
    {
        String,
        Boolean
    }
}
