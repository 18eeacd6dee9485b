// Stand-in for SQLiteNetExtensions (not served by any registry): finds the relationships of a
// type from its attributes and the foreign-key columns that carry them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    internal class Relationship
    {
        public PropertyInfo Property;
        public RelationshipAttribute Attribute;
        /// <summary>The type of the related rows (the list's item type for a list).</summary>
        public Type Related;

        public bool Has(CascadeOperation operation) => (Attribute.CascadeOperations & operation) == operation;

        public static IEnumerable<Relationship> Of(Type type) =>
            from p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            let a = p.GetCustomAttribute<RelationshipAttribute>(true)
            where a != null
            select new Relationship
            {
                Property = p,
                Attribute = a,
                Related = a is ManyToOneAttribute ? p.PropertyType : p.PropertyType.IsArray ? p.PropertyType.GetElementType() : p.PropertyType.GetGenericArguments()[0]
            };

        /// <summary>The property of <paramref name="owner"/> marked as foreign key to <paramref name="target"/>.</summary>
        public static PropertyInfo ForeignKey(Type owner, Type target) =>
            owner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target)
            ?? throw new InvalidOperationException($"{owner.Name} has no [ForeignKey(typeof({target.Name}))] property");

        public static string Column(SQLiteConnection connection, Type owner, PropertyInfo property) =>
            connection.GetMapping(owner).FindColumnWithPropertyName(property.Name).Name;

        public static object Key(SQLiteConnection connection, object element) =>
            connection.GetMapping(element.GetType()).PK.GetValue(element);

        /// <summary>A list of the property's type (List&lt;T&gt; or T[]) holding the items.</summary>
        public static object MakeList(Type listType, Type itemType, IEnumerable<object> items)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (var item in items) list.Add(item);
            if (!listType.IsArray) return list;
            var array = Array.CreateInstance(itemType, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }
}
