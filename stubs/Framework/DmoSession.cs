// Stand-in for the vendor ORM's session (the real one can't be had), on one SQLite file through
// Microsoft.Data.Sqlite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Microsoft.Data.Sqlite;

namespace Forks.EnterpriseServices.DomainObjects2
{
    [Serializable]
    public class DmoCollection<T> : List<T> { }

    public class PropertyHash : Dictionary<string, object>
    {
        public PropertyHash(int capacity) : base(capacity) { }
    }

    /// <summary>A DMO's type and key values.</summary>
    public class DmoIdentity
    {
        public DmoIdentity(Type type, long id) : this(type, new PropertyHash(1) { { "ID", id } }) { }

        public DmoIdentity(Type type, PropertyHash keys) { Type = type; Keys = keys; }

        public Type Type { get; private set; }
        public PropertyHash Keys { get; private set; }
    }

    public interface IDmoSession : IDisposable
    {
        object Load(DmoIdentity id);
        void Insert(object dmo);
        void Update(object dmo);
        void Delete(object dmo);
        /// <summary>Queues an insert until Go, the next query or the commit.</summary>
        void AddNew(object dmo);
        /// <summary>Queues a delete until Go, the next query or the commit.</summary>
        void AddDelete(object dmo);
        void Go();
        IList ExecuteList(DmoQuery query);
        IDQDataReader ExecuteReader(DQueryDom query);
        object ExecuteScalar(DQueryDom query);
        int ExecuteNonQuery(DQNonQueryDom dom);
        int ExecuteSqlNonQuery(string sql, string parameterNames = null, params object[] values);
        object ExecuteSqlScalar(string sql, string parameterNames = null, params object[] values);
    }

    /// <summary>The database the host names, and new sessions on it.</summary>
    public static class Dmo
    {
        public static string Database { get; set; }

        public static IDmoSession NewSession()
        {
            if (Database == null)
                throw new Exception("No database is set (Dmo.Database)");
            return new DmoSession(Database);
        }
    }

    internal class DmoSession : IDmoSession
    {
        private readonly SqliteConnection mConnection;
        private SqliteTransaction mTransaction;
        private readonly List<Action> mPending = new List<Action>();

        public DmoSession(string database)
        {
            mConnection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = database,
                DefaultTimeout = 60,
                Pooling = false,
            }.ToString());
            mConnection.Open();
            // getdate() and OBJECT_ID() stand in for SQL Server's in the given SQL.
            mConnection.CreateFunction("getdate", () => DateTime.Now);
            mConnection.CreateFunction("OBJECT_ID", (string name) => name == null ? null : name.Trim('[', ']'));
            // SUM adds decimals exactly, as SQL Server does, where SQLite's would add doubles.
            mConnection.CreateAggregate("SUM", (decimal?)null, (decimal? sum, decimal? value) => value == null ? sum : (sum ?? 0) + value, sum => (double?)sum);
            Run("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=60000;", null);
        }

        internal void BeginTransaction() { mTransaction = mConnection.BeginTransaction(); }

        internal void Commit()
        {
            Go();
            mTransaction.Commit();
            mTransaction = null;
        }

        public void Dispose()
        {
            if (mTransaction != null)
                mTransaction.Rollback();
            else
                Go();
            mConnection.Dispose();
        }

        private SqliteCommand Command(string sql, IDictionary<string, object> parameters)
        {
            var command = mConnection.CreateCommand();
            command.Transaction = mTransaction;
            command.CommandText = sql;
            if (parameters != null)
                foreach (var p in parameters)
                    command.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return command;
        }

        internal int Run(string sql, IDictionary<string, object> parameters)
        {
            using (var command = Command(sql, parameters))
                return command.ExecuteNonQuery();
        }

        internal object Scalar(string sql, IDictionary<string, object> parameters)
        {
            using (var command = Command(sql, parameters))
            {
                var value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        public void AddNew(object dmo) { mPending.Add(() => Insert(dmo)); }

        public void AddDelete(object dmo) { mPending.Add(() => Delete(dmo)); }

        public void Go()
        {
            while (mPending.Count > 0)
            {
                var action = mPending[0];
                mPending.RemoveAt(0);
                action();
            }
        }

        public object Load(DmoIdentity id)
        {
            var query = new DmoQuery(id.Type);
            foreach (var key in id.Keys)
                query.Where.Conditions.Add(DQCondition.EQ(key.Key, key.Value));
            var list = ExecuteList(query);
            return list.Count == 0 ? null : list[0];
        }

        public IList ExecuteList(DmoQuery query)
        {
            List<PropertyInfo> properties;
            var dom = query.ToQueryDom(out properties);
            var map = DmoMap.Get(query.Type);
            var result = new ArrayList();
            using (var reader = ExecuteReader(dom))
            {
                while (reader.Read())
                {
                    var dmo = Activator.CreateInstance(query.Type);
                    for (int i = 0; i < properties.Count; i++)
                        properties[i].SetValue(dmo, reader[i]);
                    result.Add(dmo);
                }
            }
            foreach (var dmo in result)
                foreach (var children in map.Children)
                    LoadChildren(dmo, children);
            return result;
        }

        private void LoadChildren(object parent, DmoChildren children)
        {
            var childMap = DmoMap.Get(children.Relation.Type);
            var query = new DmoQuery(childMap.Type);
            query.Where.Conditions.Add(DQCondition.EQ(children.Join.Remote, GetValue(parent, children.Join.Local)));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create(children.Relation.OrderBy ?? childMap.Key.Name, children.Relation.Desc));
            var collection = (IList)Activator.CreateInstance(children.Property.PropertyType);
            foreach (var child in ExecuteList(query))
                collection.Add(child);
            children.Property.SetValue(parent, collection);
        }

        private static object GetValue(object dmo, string property)
        {
            return dmo.GetType().GetProperty(property).GetValue(dmo);
        }

        private IEnumerable<object> ChildrenOf(object parent, DmoChildren children)
        {
            var collection = (IEnumerable)children.Property.GetValue(parent);
            var list = collection == null ? new List<object>() : collection.Cast<object>().ToList();
            var childMap = DmoMap.Get(children.Relation.Type);
            var value = GetValue(parent, children.Join.Local);
            var remote = childMap.GetColumn(children.Join.Remote);
            foreach (var child in list)
                remote.SetValue(child, DmoMap.FromDb(DmoMap.ToDb(value), remote.PropertyType));
            return list;
        }

        public void Insert(object dmo)
        {
            Go();
            var map = DmoMap.Get(dmo.GetType());
            var columns = map.Columns.Where(c => !(map.KeyIsIdentity && c == map.Key)).ToList();
            var parameters = columns.ToDictionary(c => "@" + c.Name, c => DmoMap.ToDb(c.GetValue(dmo)));
            Run(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", DmoMap.Quote(map.TableName),
                string.Join(", ", columns.Select(c => DmoMap.Quote(c.Name))), string.Join(", ", parameters.Keys)), parameters);
            if (map.KeyIsIdentity)
                map.Key.SetValue(dmo, DmoMap.FromDb(Scalar("SELECT last_insert_rowid()", null), map.Key.PropertyType));
            foreach (var children in map.Children)
                foreach (var child in ChildrenOf(dmo, children))
                    Insert(child);
        }

        public void Update(object dmo)
        {
            Go();
            var map = DmoMap.Get(dmo.GetType());
            var parameters = map.Columns.ToDictionary(c => "@" + c.Name, c => DmoMap.ToDb(c.GetValue(dmo)));
            Run(string.Format("UPDATE {0} SET {1} WHERE {2} = @{3}", DmoMap.Quote(map.TableName),
                string.Join(", ", map.Columns.Where(c => c != map.Key).Select(c => DmoMap.Quote(c.Name) + " = @" + c.Name)),
                DmoMap.Quote(map.Key.Name), map.Key.Name), parameters);
            foreach (var children in map.Children)
            {
                var childMap = DmoMap.Get(children.Relation.Type);
                var stored = new List<object>();
                var select = new DQueryDom(new JoinAlias(childMap.Type));
                select.Columns.Add(DQSelectColumn.Field(childMap.Key.Name));
                select.Where.Conditions.Add(DQCondition.EQ(children.Join.Remote, GetValue(dmo, children.Join.Local)));
                using (var reader = ExecuteReader(select))
                    while (reader.Read())
                        stored.Add(reader[0]);
                var kept = new List<object>();
                foreach (var child in ChildrenOf(dmo, children))
                {
                    var key = childMap.Key.GetValue(child);
                    if (stored.Contains(key))
                    {
                        Update(child);
                        kept.Add(key);
                    }
                    else
                        Insert(child);
                }
                foreach (var key in stored.Except(kept))
                    DeleteRow(childMap, key);
            }
        }

        public void Delete(object dmo)
        {
            Go();
            var map = DmoMap.Get(dmo.GetType());
            foreach (var children in map.Children)
            {
                var delete = new DQDeleteDom(children.Relation.Type);
                delete.Where.Conditions.Add(DQCondition.EQ(children.Join.Remote, GetValue(dmo, children.Join.Local)));
                ExecuteNonQuery(delete);
            }
            DeleteRow(map, map.Key.GetValue(dmo));
        }

        private void DeleteRow(DmoMap map, object key)
        {
            var delete = new DQDeleteDom(map.Type);
            delete.Where.Conditions.Add(DQCondition.EQ(map.Key.Name, key));
            ExecuteNonQuery(delete);
        }

        public IDQDataReader ExecuteReader(DQueryDom query)
        {
            Go();
            var b = query.Render();
            // Outside a transaction a read waits for open writers, as SQL Server's readers wait for
            // rows that are not committed yet.
            var transaction = mTransaction == null ? mConnection.BeginTransaction() : null;
            var command = Command(b.CommandText, b.Parameters);
            command.Transaction = transaction ?? mTransaction;
            return new DataReader(command, b.ColumnTypes, transaction);
        }

        public object ExecuteScalar(DQueryDom query)
        {
            using (var reader = ExecuteReader(query))
                return reader.Read() ? reader[0] : null;
        }

        public int ExecuteNonQuery(DQNonQueryDom dom)
        {
            Go();
            var b = dom.Render();
            return Run(b.CommandText, b.Parameters);
        }

        public int ExecuteSqlNonQuery(string sql, string parameterNames = null, params object[] values)
        {
            int count = 0;
            RunTSql(sql, parameterNames, values, (text, parameters) => count += Run(text, parameters));
            return count;
        }

        public object ExecuteSqlScalar(string sql, string parameterNames = null, params object[] values)
        {
            object result = null;
            RunTSql(sql, parameterNames, values, (text, parameters) => result = Scalar(text, parameters));
            return result;
        }

        /// <summary>Runs T-SQL as SQLite: each statement as TSqlTranslator turns it, an if by its condition.</summary>
        private void RunTSql(string sql, string parameterNames, object[] values, Action<string, IDictionary<string, object>> run)
        {
            Go();
            var parameters = new Dictionary<string, object>();
            var names = string.IsNullOrEmpty(parameterNames) ? new string[0] : parameterNames.Split(';');
            for (int i = 0; i < names.Length; i++)
                parameters[names[i]] = DmoMap.ToDb(values[i]);
            foreach (var statement in TSqlTranslator.Translate(sql))
            {
                var current = statement;
                while (current.Condition != null)
                {
                    bool exists = Convert.ToInt64(Scalar("SELECT EXISTS (" + current.Condition + ")", parameters)) != 0;
                    if (exists == current.Negate)
                        break;
                    current = current.Body;
                }
                if (current.Condition == null)
                    run(current.Sql, parameters);
            }
        }

        private class DataReader : IDQDataReader
        {
            private readonly SqliteCommand mCommand;
            private readonly SqliteDataReader mReader;
            private readonly List<Type> mTypes;
            private readonly SqliteTransaction mTransaction;

            public DataReader(SqliteCommand command, List<Type> types, SqliteTransaction transaction)
            {
                mCommand = command;
                mReader = command.ExecuteReader();
                mTypes = types;
                mTransaction = transaction;
            }

            public bool Read() { return mReader.Read(); }

            public object this[int index] { get { return DmoMap.FromDb(mReader.GetValue(index), mTypes[index]); } }

            public void Dispose()
            {
                mReader.Dispose();
                mCommand.Dispose();
                if (mTransaction != null)
                    mTransaction.Commit();
            }
        }
    }
}
