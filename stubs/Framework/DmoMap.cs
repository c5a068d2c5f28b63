// Stand-in for the vendor ORM (the real one can't be had): how a DMO class maps to a SQLite
// table, read from its attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Forks.Utils;

namespace Forks.EnterpriseServices.DomainObjects2
{
    internal class DmoReference
    {
        public PropertyInfo Property;
        public ReferenceToAttribute To;
        public JoinAttribute Join;
    }

    internal class DmoChildren
    {
        public PropertyInfo Property;
        public OneToManyAttribute Relation;
        public JoinAttribute Join;
    }

    /// <summary>The table of one DMO class: stored columns, key, references and children.</summary>
    internal class DmoMap
    {
        private static readonly Dictionary<Type, DmoMap> sMaps = new Dictionary<Type, DmoMap>();

        public Type Type;
        public string TableName;
        public bool IsView;
        public PropertyInfo Key;
        public bool KeyIsIdentity;
        public List<PropertyInfo> Columns = new List<PropertyInfo>();
        public Dictionary<string, DmoReference> References = new Dictionary<string, DmoReference>();
        public List<DmoChildren> Children = new List<DmoChildren>();
        public List<string> UniqueColumns = new List<string>();

        public static bool IsDmo(Type type)
        {
            return typeof(FendaVan.WPFFrameworks.Base).IsAssignableFrom(type)
                || type.GetCustomAttribute<KeyFieldAttribute>(true) != null
                || type.GetCustomAttribute<MapToViewAttribute>() != null;
        }

        public static DmoMap Get(Type type)
        {
            lock (sMaps)
            {
                DmoMap map;
                if (!sMaps.TryGetValue(type, out map))
                {
                    if (!IsDmo(type))
                        throw new Exception(string.Format("{0} is not a DMO class", type.FullName));
                    map = new DmoMap(type);
                    sMaps.Add(type, map);
                }
                return map;
            }
        }

        /// <summary>The namespace's second segment, '_', the class name.</summary>
        public static string GetTableName(Type type)
        {
            var parts = type.Namespace.Split('.');
            return (parts.Length > 1 ? parts[1] : parts[0]) + "_" + type.Name;
        }

        private DmoMap(Type type)
        {
            Type = type;
            TableName = GetTableName(type);
            IsView = type.GetCustomAttribute<MapToViewAttribute>() != null;
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0
                    || property.GetSetMethod() == null || property.IsDefined(typeof(NonDmoPropertyAttribute), true))
                    continue;
                var join = property.GetCustomAttribute<JoinAttribute>(true);
                var reference = property.GetCustomAttribute<ReferenceToAttribute>(true);
                var oneToMany = property.GetCustomAttribute<OneToManyAttribute>(true);
                if (reference != null)
                    References[property.Name] = new DmoReference { Property = property, To = reference, Join = join };
                else if (oneToMany != null)
                    Children.Add(new DmoChildren { Property = property, Relation = oneToMany, Join = join });
                else if (SqlType(property.PropertyType) != null)
                    Columns.Add(property);
            }
            var keyField = type.GetCustomAttribute<KeyFieldAttribute>(true);
            Key = GetColumn(keyField != null ? keyField.Name : "ID");
            KeyIsIdentity = keyField == null || keyField.GenType == KeyGenType.Identity;
            if (typeof(FendaVan.WPFFrameworks.BaseInfo).IsAssignableFrom(type))
            {
                var nameColumn = type.GetCustomAttributes<DBCColumnAttribute>(true).FirstOrDefault(a => a.Name == "Name");
                if (nameColumn == null || nameColumn.Unique)
                    UniqueColumns.Add("Name");
            }
        }

        public PropertyInfo GetColumn(string name)
        {
            return Columns.FirstOrDefault(c => c.Name == name);
        }

        /// <summary>The SQLite type of a stored property, or null for a type that isn't stored.</summary>
        public static string SqlType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string) || t == typeof(DateTime))
                return "TEXT";
            if (t == typeof(bool) || t.IsEnum || t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte))
                return "INTEGER";
            if (t == typeof(decimal) || Money.IsMoney(t))
                return "NUMERIC";
            if (t == typeof(double) || t == typeof(float))
                return "REAL";
            if (t == typeof(byte[]))
                return "BLOB";
            return null;
        }

        public string CreateTableSql()
        {
            var columns = Columns.Select(c => Quote(c.Name) + " " + SqlType(c.PropertyType)
                + (c == Key ? (KeyIsIdentity ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY") : ""));
            var sql = string.Format("CREATE TABLE {0} ({1});", Quote(TableName), string.Join(", ", columns));
            foreach (var unique in UniqueColumns)
                sql += string.Format(" CREATE UNIQUE INDEX {0} ON {1} ({2});",
                    Quote("UQ_" + TableName + "_" + unique), Quote(TableName), Quote(unique));
            return sql;
        }

        public static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        /// <summary>A value as SQLite binds it.</summary>
        public static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            var type = value.GetType();
            if (Money.IsMoney(type))
                return (decimal)type.GetProperty("Value").GetValue(value);
            if (type.IsEnum)
                return Convert.ToInt64(value);
            return value;
        }

        /// <summary>A value read from SQLite, in the CLR type it came from (null type: as read).</summary>
        public static object FromDb(object raw, Type type)
        {
            if (raw == null || raw is DBNull)
                return null;
            if (type == null)
                return raw;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            var culture = CultureInfo.InvariantCulture;
            if (Money.IsMoney(t))
                return Money.Create(t.GetGenericArguments()[0], Convert.ToDecimal(raw, culture));
            if (t == typeof(DateTime))
                return raw is DateTime ? raw : DateTime.Parse(Convert.ToString(raw, culture), culture);
            if (t == typeof(bool))
                return Convert.ToInt64(raw, culture) != 0;
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt64(raw, culture));
            if (t == typeof(byte[]) || t == typeof(object))
                return raw;
            return Convert.ChangeType(raw, t, culture);
        }
    }
}
