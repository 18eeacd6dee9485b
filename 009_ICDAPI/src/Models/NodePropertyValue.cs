/*
 * Implements IServicePropertyValue by pairing a property name and cardinality with a SimpleNode;
 * Language is always null.
 */
using OCT.Base;
using OCT.PostCoordination;

namespace ICDAPI.Models
{

    public class NodePropertyValue : IServicePropertyValue
    {
        public string Property { get; set; }
        public SimpleNode TheNode { get; set; }
        public OCT.Base.Language Language => null;

        public PropertyCardinalities PropertyCardinality { get; set; }
    }
}
