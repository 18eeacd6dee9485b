// Stand-in for SQLiteNetExtensions (not served by any registry): reads rows together with their
// related rows. Recursive reads follow only relationships marked CascadeRead; a row met twice
// in one read is the same object, so cycles end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection connection, object primaryKey, bool recursive = false) where T : new()
        {
            T element = connection.Get<T>(primaryKey);
            connection.GetChildren(element, recursive);
            return element;
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection connection, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var table = connection.Table<T>();
            List<T> elements = (filter == null ? table : table.Where(filter)).ToList();
            var loaded = new Dictionary<(Type, object), object>();
            foreach (T element in elements) Remember(connection, loaded, element);
            foreach (T element in elements) LoadChildren(connection, element, recursive, loaded, new HashSet<object>());
            return elements;
        }

        /// <summary>Fills every relationship property of the element from the database.</summary>
        public static void GetChildren<T>(this SQLiteConnection connection, T element, bool recursive = false)
        {
            var loaded = new Dictionary<(Type, object), object>();
            Remember(connection, loaded, element);
            LoadChildren(connection, element, recursive, loaded, new HashSet<object>());
        }

        private static void Remember(SQLiteConnection connection, Dictionary<(Type, object), object> loaded, object element) =>
            loaded[(element.GetType(), Relationship.Key(connection, element))] = element;

        /// <summary>The rows of a query, replaced by the objects already read for the same rows.</summary>
        private static List<object> Rows(SQLiteConnection connection, Type type, Dictionary<(Type, object), object> loaded, string where, object argument)
        {
            var map = connection.GetMapping(type);
            var rows = connection.Query(map, $"select * from \"{map.TableName}\" where {where}", argument);
            return rows.Select(row =>
            {
                var key = (type, map.PK.GetValue(row));
                if (loaded.TryGetValue(key, out var known)) return known;
                loaded[key] = row;
                return row;
            }).ToList();
        }

        private static void LoadChildren(SQLiteConnection connection, object element, bool recursive, Dictionary<(Type, object), object> loaded, HashSet<object> visited)
        {
            if (!visited.Add(element)) return;
            Type type = element.GetType();
            object key = Relationship.Key(connection, element);
            foreach (var relation in Relationship.Of(type))
            {
                var relatedMap = connection.GetMapping(relation.Related);
                List<object> children;
                switch (relation.Attribute)
                {
                    case OneToManyAttribute _:
                        string foreignKey = Relationship.Column(connection, relation.Related, Relationship.ForeignKey(relation.Related, type));
                        children = Rows(connection, relation.Related, loaded, $"\"{foreignKey}\" = ?", key);
                        relation.Property.SetValue(element, Relationship.MakeList(relation.Property.PropertyType, relation.Related, children));
                        break;
                    case ManyToOneAttribute _:
                        object parentKey = Relationship.ForeignKey(type, relation.Related).GetValue(element);
                        children = Rows(connection, relation.Related, loaded, $"\"{relatedMap.PK.Name}\" = ?", parentKey);
                        relation.Property.SetValue(element, children.FirstOrDefault());
                        break;
                    case ManyToManyAttribute manyToMany:
                        Type link = manyToMany.IntermediateType;
                        string toOwner = Relationship.Column(connection, link, Relationship.ForeignKey(link, type));
                        string toRelated = Relationship.Column(connection, link, Relationship.ForeignKey(link, relation.Related));
                        children = Rows(connection, relation.Related, loaded,
                            $"\"{relatedMap.PK.Name}\" in (select \"{toRelated}\" from \"{connection.GetMapping(link).TableName}\" where \"{toOwner}\" = ?)", key);
                        relation.Property.SetValue(element, Relationship.MakeList(relation.Property.PropertyType, relation.Related, children));
                        break;
                    // Any other relationship attribute leaves its property untouched and is never
                    // followed; SQLiteNetExtensions itself also reads OneToOne and TextBlob
                    // properties, which this stub does not fill.
                    default:
                        continue;
                }
                if (recursive && relation.Has(CascadeOperation.CascadeRead))
                    foreach (var child in children) LoadChildren(connection, child, true, loaded, visited);
            }
        }
    }
}
