// Stand-in for SQLiteNetExtensions (not served by any registry): the attributes that describe
// relationships between sqlite-net tables. A relationship property is no column, so each
// relationship attribute is an sqlite-net IgnoreAttribute.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>Marks the column that holds the primary key of a row of ForeignType.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        /// <summary>What reading, saving or deleting the owner also does to the related rows.</summary>
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>A list of the rows whose foreign key points at the owner.</summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    /// <summary>The row that the owner's foreign key points at.</summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    /// <summary>A list of rows linked to the owner through rows of IntermediateType.</summary>
    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType)
        {
            IntermediateType = intermediateType;
        }

        public Type IntermediateType { get; }
    }
}
