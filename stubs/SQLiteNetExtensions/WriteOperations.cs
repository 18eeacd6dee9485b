// Stand-in for SQLiteNetExtensions (not served by any registry): saves and deletes rows together
// with their related rows. Saving writes the foreign keys and link rows of every relationship
// and saves the related rows of relationships marked CascadeInsert (recursive: their own
// related rows too). A recursive delete also deletes the loaded related rows of relationships
// marked CascadeDelete. A row with an unset auto-increment key is always inserted as new.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class WriteOperations
    {
        public static void InsertOrReplaceWithChildren(this SQLiteConnection connection, object element, bool recursive = false) =>
            connection.RunInTransaction(() => Save(connection, element, true, recursive, new HashSet<object>()));

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection connection, IEnumerable elements, bool recursive = false) =>
            connection.RunInTransaction(() =>
            {
                var visited = new HashSet<object>();
                foreach (var element in elements) Save(connection, element, true, recursive, visited);
            });

        public static void InsertAllWithChildren(this SQLiteConnection connection, IEnumerable elements, bool recursive = false) =>
            connection.RunInTransaction(() =>
            {
                var visited = new HashSet<object>();
                foreach (var element in elements) Save(connection, element, false, recursive, visited);
            });

        public static void Delete(this SQLiteConnection connection, object element, bool recursive) =>
            connection.RunInTransaction(() => Remove(connection, element, recursive, new HashSet<object>()));

        public static void DeleteAll(this SQLiteConnection connection, IEnumerable elements, bool recursive) =>
            connection.RunInTransaction(() =>
            {
                var visited = new HashSet<object>();
                foreach (var element in elements) Remove(connection, element, recursive, visited);
            });

        private static void Store(SQLiteConnection connection, object element, bool replace)
        {
            var pk = connection.GetMapping(element.GetType()).PK;
            object key = pk?.GetValue(element);
            bool unset = key == null || key.Equals(Activator.CreateInstance(key.GetType()));
            if (pk != null && pk.IsAutoInc && unset) connection.Insert(element);
            else if (replace) connection.InsertOrReplace(element);
            else connection.Insert(element);
        }

        private static IEnumerable<object> Items(object list) => ((IEnumerable)list)?.Cast<object>() ?? Enumerable.Empty<object>();

        private static void Save(SQLiteConnection connection, object element, bool replace, bool cascade, HashSet<object> visited)
        {
            if (!visited.Add(element)) return;
            Type type = element.GetType();
            var relations = Relationship.Of(type).ToList();
            // A parent must have its key before the element's foreign key can take it.
            foreach (var relation in relations.Where(r => r.Attribute is ManyToOneAttribute))
            {
                object parent = relation.Property.GetValue(element);
                if (parent == null) continue;
                if (relation.Has(CascadeOperation.CascadeInsert)) SaveRelated(connection, parent, replace, cascade, visited);
                var foreignKey = Relationship.ForeignKey(type, relation.Related);
                foreignKey.SetValue(element, Convert.ChangeType(Relationship.Key(connection, parent), foreignKey.PropertyType));
            }
            Store(connection, element, replace);
            object key = Relationship.Key(connection, element);
            foreach (var relation in relations)
            {
                object value = relation.Property.GetValue(element);
                if (value == null || relation.Attribute is ManyToOneAttribute) continue;
                var children = Items(value).ToList();
                if (relation.Attribute is OneToManyAttribute)
                {
                    var foreignKey = Relationship.ForeignKey(relation.Related, type);
                    foreach (var child in children)
                    {
                        foreignKey.SetValue(child, Convert.ChangeType(key, foreignKey.PropertyType));
                        if (relation.Has(CascadeOperation.CascadeInsert)) SaveRelated(connection, child, replace, cascade, visited);
                        else connection.Update(child);
                    }
                }
                else if (relation.Attribute is ManyToManyAttribute manyToMany)
                {
                    if (relation.Has(CascadeOperation.CascadeInsert))
                        foreach (var child in children) SaveRelated(connection, child, replace, cascade, visited);
                    Type link = manyToMany.IntermediateType;
                    var toOwner = Relationship.ForeignKey(link, type);
                    var toRelated = Relationship.ForeignKey(link, relation.Related);
                    connection.Execute($"delete from \"{connection.GetMapping(link).TableName}\" where \"{Relationship.Column(connection, link, toOwner)}\" = ?", key);
                    foreach (var child in children)
                    {
                        object row = Activator.CreateInstance(link);
                        toOwner.SetValue(row, Convert.ChangeType(key, toOwner.PropertyType));
                        toRelated.SetValue(row, Convert.ChangeType(Relationship.Key(connection, child), toRelated.PropertyType));
                        connection.Insert(row);
                    }
                }
            }
        }

        /// <summary>A related row: with its own relationships when recursive, else on its own.</summary>
        private static void SaveRelated(SQLiteConnection connection, object child, bool replace, bool cascade, HashSet<object> visited)
        {
            if (cascade) Save(connection, child, replace, true, visited);
            else if (!visited.Contains(child)) Store(connection, child, replace);
        }

        private static void Remove(SQLiteConnection connection, object element, bool recursive, HashSet<object> visited)
        {
            if (!visited.Add(element)) return;
            Type type = element.GetType();
            object key = Relationship.Key(connection, element);
            foreach (var relation in Relationship.Of(type))
            {
                if (relation.Attribute is ManyToManyAttribute manyToMany)
                {
                    Type link = manyToMany.IntermediateType;
                    connection.Execute($"delete from \"{connection.GetMapping(link).TableName}\" where \"{Relationship.Column(connection, link, Relationship.ForeignKey(link, type))}\" = ?", key);
                }
                if (recursive && relation.Has(CascadeOperation.CascadeDelete) && !(relation.Attribute is ManyToOneAttribute))
                    foreach (var child in Items(relation.Property.GetValue(element)).ToList())
                        Remove(connection, child, true, visited);
            }
            connection.Delete(element);
        }
    }
}
