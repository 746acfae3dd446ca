// Stand-in for SQLiteNetExtensions: the relationship attributes (OneToMany, ManyToOne, ForeignKey with
// CascadeOperation) and the WithChildren operations the app calls, working for real on sqlite-net's
// SQLiteConnection by following the attributes through reflection.
//
// - A [OneToMany] property is a List<TChild>; TChild has a [ForeignKey(typeof(Owner))] property holding
//   the owner's primary key, and may have a [ManyToOne] property of the owner's type, which is pointed
//   back at the owner.
// - A [ManyToOne] property's key is the owner's [ForeignKey(typeof(Target))] property.
// - Both relationship attributes derive from SQLite.IgnoreAttribute, so sqlite-net stores no column for
//   them; the ForeignKey property is an ordinary column.
// - Reading loads every relationship of the object asked for; with recursive it goes on through the
//   relationships marked CascadeRead. Writing stores the object; with recursive it also stores the
//   children of relationships marked CascadeInsert, pointed at it (the app always writes recursively).
//   Children that pointed at the object before but are no longer in its list get their foreign key
//   cleared.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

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

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : RelationshipAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ManyToOneAttribute : RelationshipAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    /// <summary>One relationship property of a table class, with the properties it works through.</summary>
    internal sealed class Relation
    {
        public PropertyInfo Property;
        public bool IsOneToMany;
        public CascadeOperation Cascade;
        /// <summary>The child type (OneToMany) or the referenced type (ManyToOne).</summary>
        public Type Target;
        /// <summary>OneToMany: the child's key property. ManyToOne: the owner's key property.</summary>
        public PropertyInfo ForeignKey;
        /// <summary>OneToMany: the child's property pointing back at the owner, if any.</summary>
        public PropertyInfo Inverse;

        private static readonly ConcurrentDictionary<Type, IReadOnlyList<Relation>> Cache =
            new ConcurrentDictionary<Type, IReadOnlyList<Relation>>();

        public static IReadOnlyList<Relation> Of(Type type) => Cache.GetOrAdd(type, Find);

        private static IReadOnlyList<Relation> Find(Type owner)
        {
            var relations = new List<Relation>();
            foreach (var property in owner.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var attribute = property.GetCustomAttribute<RelationshipAttribute>(true);
                if (attribute is OneToManyAttribute)
                {
                    var child = ElementType(property.PropertyType)
                                ?? throw new InvalidOperationException($"{owner.Name}.{property.Name}: [OneToMany] needs a List<T> property");
                    var foreignKey = child.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(owner) == true);
                    if (foreignKey == null)
                        throw new InvalidOperationException($"{owner.Name}.{property.Name}: {child.Name} has no [ForeignKey(typeof({owner.Name}))] property");
                    var inverse = child.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ManyToOneAttribute>(true) != null && p.PropertyType.IsAssignableFrom(owner));
                    relations.Add(new Relation
                    {
                        Property = property, IsOneToMany = true, Cascade = attribute.CascadeOperations,
                        Target = child, ForeignKey = foreignKey, Inverse = inverse
                    });
                }
                else if (attribute is ManyToOneAttribute)
                {
                    var target = property.PropertyType;
                    var foreignKey = owner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);
                    if (foreignKey == null)
                        throw new InvalidOperationException($"{owner.Name}.{property.Name}: no [ForeignKey(typeof({target.Name}))] property");
                    relations.Add(new Relation
                    {
                        Property = property, IsOneToMany = false, Cascade = attribute.CascadeOperations,
                        Target = target, ForeignKey = foreignKey
                    });
                }
            }
            return relations;
        }

        private static Type ElementType(Type listType)
        {
            if (!listType.IsGenericType) return null;
            var element = listType.GetGenericArguments()[0];
            return listType.IsAssignableFrom(typeof(List<>).MakeGenericType(element)) ? element : null;
        }
    }

    internal static class Keys
    {
        public static object PrimaryKey(SQLiteConnection connection, object element)
        {
            var map = connection.GetMapping(element.GetType());
            if (map.PK == null) throw new InvalidOperationException(map.MappedType.Name + " has no [PrimaryKey]");
            return map.PK.GetValue(element);
        }

        public static string Text(object key) => Convert.ToString(key, CultureInfo.InvariantCulture);

        public static object As(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            return value == null ? null : Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        public static string SelectByColumn(TableMapping map, string column) =>
            $"select * from \"{map.TableName}\" where \"{column}\" = ?";
    }

    public static class ReadOperations
    {
        /// <summary>The row with primary key <paramref name="primaryKey"/>, with its relationships loaded.</summary>
        public static T GetWithChildren<T>(this SQLiteConnection connection, object primaryKey, bool recursive = false) where T : new()
        {
            var element = connection.Get<T>(primaryKey);
            new Reader(connection, recursive).Load(element);
            return element;
        }

        /// <summary>Every row, with relationships loaded (the app passes no <paramref name="filter"/>).</summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection connection, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var elements = connection.Table<T>().ToList();
            var reader = new Reader(connection, recursive);
            foreach (var element in elements) reader.Load(element);
            return elements;
        }

        private sealed class Reader
        {
            private readonly SQLiteConnection _connection;
            private readonly bool _recursive;
            // One object per row within one read, so relationships that lead back share instances.
            private readonly Dictionary<(Type, string), object> _rows = new Dictionary<(Type, string), object>();
            private readonly HashSet<object> _loaded = new HashSet<object>(ReferenceEqualityComparer.Instance);

            public Reader(SQLiteConnection connection, bool recursive)
            {
                _connection = connection;
                _recursive = recursive;
            }

            private object Known(object row)
            {
                var key = (row.GetType(), Keys.Text(Keys.PrimaryKey(_connection, row)));
                if (_rows.TryGetValue(key, out var known)) return known;
                _rows[key] = row;
                return row;
            }

            public void Load(object element)
            {
                if (element == null || !_loaded.Add(element)) return;
                Known(element);
                foreach (var relation in Relation.Of(element.GetType()))
                {
                    var goOn = _recursive && relation.Cascade.HasFlag(CascadeOperation.CascadeRead);
                    if (relation.IsOneToMany)
                    {
                        var map = _connection.GetMapping(relation.Target);
                        var column = map.FindColumnWithPropertyName(relation.ForeignKey.Name).Name;
                        var key = Keys.As(Keys.PrimaryKey(_connection, element), relation.ForeignKey.PropertyType);
                        var children = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(relation.Target));
                        foreach (var row in _connection.Query(map, Keys.SelectByColumn(map, column), key))
                        {
                            var child = Known(row);
                            relation.Inverse?.SetValue(child, element);
                            children.Add(child);
                        }
                        relation.Property.SetValue(element, children);
                        if (goOn)
                            foreach (var child in children) Load(child);
                    }
                    else
                    {
                        var key = relation.ForeignKey.GetValue(element);
                        object target = null;
                        if (key != null)
                        {
                            var map = _connection.GetMapping(relation.Target);
                            if (!_rows.TryGetValue((relation.Target, Keys.Text(key)), out target))
                            {
                                target = _connection.Find(Keys.As(key, map.PK.ColumnType), map);
                                if (target != null) target = Known(target);
                            }
                        }
                        relation.Property.SetValue(element, target);
                        if (goOn) Load(target);
                    }
                }
            }
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Inserts or replaces <paramref name="element"/> and points its relationships at it; with
        /// <paramref name="recursive"/> the children of CascadeInsert relationships are stored too.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection connection, object element, bool recursive = false)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            var written = new HashSet<object>(ReferenceEqualityComparer.Instance);
            connection.RunInTransaction(() => Write(connection, element, recursive, written));
        }

        private static void Write(SQLiteConnection connection, object element, bool recursive, HashSet<object> written)
        {
            if (!written.Add(element)) return;
            var relations = Relation.Of(element.GetType());

            // What this row refers to comes first, so its key is known.
            foreach (var relation in relations.Where(r => !r.IsOneToMany))
            {
                var target = relation.Property.GetValue(element);
                if (target == null) continue;
                if (recursive && relation.Cascade.HasFlag(CascadeOperation.CascadeInsert))
                    Write(connection, target, recursive, written);
                relation.ForeignKey.SetValue(element, Keys.As(Keys.PrimaryKey(connection, target), relation.ForeignKey.PropertyType));
            }

            Save(connection, element);

            foreach (var relation in relations.Where(r => r.IsOneToMany))
            {
                var key = Keys.PrimaryKey(connection, element);
                var foreignKey = Keys.As(key, relation.ForeignKey.PropertyType);
                var kept = new HashSet<string>();
                var children = (IEnumerable)relation.Property.GetValue(element) ?? Array.Empty<object>();
                foreach (var child in children.Cast<object>().Where(c => c != null).ToList())
                {
                    relation.ForeignKey.SetValue(child, foreignKey);
                    relation.Inverse?.SetValue(child, element);
                    if (recursive && relation.Cascade.HasFlag(CascadeOperation.CascadeInsert))
                        Write(connection, child, recursive, written);
                    kept.Add(Keys.Text(Keys.PrimaryKey(connection, child)));
                }

                var map = connection.GetMapping(relation.Target);
                var column = map.FindColumnWithPropertyName(relation.ForeignKey.Name).Name;
                foreach (var old in connection.Query(map, Keys.SelectByColumn(map, column), foreignKey))
                {
                    if (kept.Contains(Keys.Text(Keys.PrimaryKey(connection, old)))) continue;
                    relation.ForeignKey.SetValue(old, Keys.DefaultOf(relation.ForeignKey.PropertyType));
                    connection.Update(old);
                }
            }
        }

        // A new row of an auto-increment table (key still 0) is inserted so that it gets its key;
        // anything else is inserted or replaced by its key.
        private static void Save(SQLiteConnection connection, object element)
        {
            var pk = connection.GetMapping(element.GetType()).PK;
            var value = pk?.GetValue(element);
            if (pk != null && pk.IsAutoInc && (value == null || value.Equals(Keys.DefaultOf(pk.ColumnType))))
                connection.Insert(element);
            else
                connection.InsertOrReplace(element);
        }
    }
}
