// Stand-in for the vendor ORM's query model (the real one can't be had): queries are built as
// objects and rendered to SQLite SQL with their values as parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using Forks.EnterpriseServices.SqlDoms;
using Forks.Utils.Data;

namespace Forks.EnterpriseServices.SqlDoms
{
    public enum JoinType { Inner, Left }

    public class SelectRange
    {
        public int Count { get; private set; }

        public static SelectRange Top(int count) { return new SelectRange { Count = count }; }
    }

    /// <summary>Rendered SQL and its parameters.</summary>
    public interface ISqlDom
    {
        string CommandText { get; }
        IDictionary<string, object> Parameters { get; }
    }
}

namespace Forks.EnterpriseServices.DomainObjects2
{
    using Forks.EnterpriseServices.DomainObjects2.DQuery;

    /// <summary>A DMO type in a query, under an alias.</summary>
    public class JoinAlias
    {
        public JoinAlias(Type type) : this(null, type) { }

        public JoinAlias(string name, Type type) { Name = name; Type = type; }

        public string Name { get; private set; }
        public Type Type { get; private set; }
    }

    /// <summary>Renders query objects to SQL; references become LEFT JOINs as they are named.</summary>
    internal class SqlBuilder : ISqlDom
    {
        private readonly Dictionary<JoinAlias, string> mAliases = new Dictionary<JoinAlias, string>();
        private readonly Dictionary<string, string> mReferenceJoins = new Dictionary<string, string>();
        private readonly List<string> mJoinSql = new List<string>();
        private readonly bool mAllowJoins;

        public SqlBuilder(JoinAlias root, bool allowJoins)
        {
            Root = root;
            mAllowJoins = allowJoins;
            Parameters = new Dictionary<string, object>();
            mAliases[root] = allowJoins ? (root.Name ?? "t0") : DmoMap.GetTableName(root.Type);
        }

        public JoinAlias Root { get; private set; }
        public string CommandText { get; set; }
        public IDictionary<string, object> Parameters { get; private set; }
        public List<Type> ColumnTypes = new List<Type>();
        public string ReferenceJoins { get { return string.Concat(mJoinSql); } }

        public string AddParameter(object value)
        {
            var name = "@p" + Parameters.Count;
            Parameters[name] = DmoMap.ToDb(value);
            return name;
        }

        public string Alias(JoinAlias alias)
        {
            string name;
            if (!mAliases.TryGetValue(alias, out name))
            {
                name = alias.Name ?? "t" + mAliases.Count;
                mAliases[alias] = name;
            }
            return name;
        }

        public string Table(JoinAlias alias)
        {
            return DmoMap.Quote(DmoMap.GetTableName(alias.Type)) + " " + DmoMap.Quote(Alias(alias));
        }

        /// <summary>A property of the aliased DMO as SQL, following references through joins.</summary>
        public string Field(JoinAlias alias, string name, out Type type)
        {
            return Field(alias.Type, Alias(alias), name, out type);
        }

        private string Field(Type dmoType, string alias, string name, out Type type)
        {
            var map = DmoMap.Get(dmoType);
            var column = map.GetColumn(name);
            if (column != null)
            {
                type = column.PropertyType;
                return DmoMap.Quote(alias) + "." + DmoMap.Quote(name);
            }
            DmoReference reference;
            if (!map.References.TryGetValue(name, out reference) || reference.Join == null)
                throw new Exception(string.Format("{0} has no field {1}", dmoType.FullName, name));
            if (!mAllowJoins)
                throw new Exception(string.Format("{0}.{1} needs a join, which this statement can't have", dmoType.Name, name));
            Type localType;
            var local = Field(dmoType, alias, reference.Join.Local, out localType);
            var key = local + "|" + reference.To.Type.FullName + "|" + reference.Join.Remote;
            string joinAlias;
            if (!mReferenceJoins.TryGetValue(key, out joinAlias))
            {
                joinAlias = "r" + mReferenceJoins.Count;
                mReferenceJoins[key] = joinAlias;
                mJoinSql.Add(string.Format(" LEFT JOIN {0} {1} ON {1}.{2} = {3}",
                    DmoMap.Quote(DmoMap.GetTableName(reference.To.Type)), DmoMap.Quote(joinAlias),
                    DmoMap.Quote(reference.Join.Remote), local));
            }
            Type remoteType;
            var sql = Field(reference.To.Type, joinAlias, reference.To.Property, out remoteType);
            type = reference.Property.PropertyType;
            return sql;
        }

        public string Expression(IDQExpression expression)
        {
            return ((DQExpression)expression).Render(this);
        }

        public Type TypeOf(IDQExpression expression)
        {
            return ((DQExpression)expression).ClrType(this);
        }

        public string Where(DQGroupCondition where, string keyword)
        {
            return where.Conditions.Count == 0 ? "" : " " + keyword + " " + Expression(where);
        }
    }
}

namespace Forks.EnterpriseServices.DomainObjects2.DQuery
{
    public interface IDQExpression { }

    public interface IDQValueExpression : IDQExpression { }

    /// <summary>An expression of a query; the static members build them.</summary>
    public abstract class DQExpression : IDQValueExpression
    {
        internal abstract string Render(SqlBuilder b);

        /// <summary>The CLR type its value reads back as; null when it has none.</summary>
        internal abstract Type ClrType(SqlBuilder b);

        public static IDQValueExpression Field(string name) { return new FieldExpression(null, name); }

        public static IDQValueExpression Field(JoinAlias alias, string name) { return new FieldExpression(alias, name); }

        public static IDQValueExpression Value(object value) { return new ValueExpression(value); }

        public static IDQValueExpression NULL { get { return new ValueExpression(null); } }

        public static IDQValueExpression Snippet(string sql) { return new SnippetExpression(sql); }

        public static IDQValueExpression Sum(IDQExpression expression)
        {
            return new FunctionExpression("SUM({0})", expression);
        }

        public static IDQValueExpression Multiply(IDQExpression left, IDQExpression right)
        {
            return new FunctionExpression("({0} * {1})", left, right);
        }

        public static IDQValueExpression LogicCase(IDQExpression condition, IDQExpression then, IDQExpression otherwise)
        {
            return new CaseExpression(condition, then, otherwise);
        }

        public static DQCondition EQ(IDQExpression left, IDQExpression right) { return new CompareCondition(left, "=", right); }

        public static DQCondition InEQ(IDQExpression left, IDQExpression right) { return new CompareCondition(left, "<>", right); }

        private class FieldExpression : DQExpression
        {
            private readonly JoinAlias mAlias;
            private readonly string mName;

            public FieldExpression(JoinAlias alias, string name) { mAlias = alias; mName = name; }

            internal override string Render(SqlBuilder b) { Type type; return b.Field(mAlias ?? b.Root, mName, out type); }

            internal override Type ClrType(SqlBuilder b) { Type type; b.Field(mAlias ?? b.Root, mName, out type); return type; }
        }

        private class ValueExpression : DQExpression
        {
            private readonly object mValue;

            public ValueExpression(object value) { mValue = value; }

            internal override string Render(SqlBuilder b) { return mValue == null ? "NULL" : b.AddParameter(mValue); }

            internal override Type ClrType(SqlBuilder b) { return mValue == null ? null : mValue.GetType(); }
        }

        private class SnippetExpression : DQExpression
        {
            private readonly string mSql;

            public SnippetExpression(string sql) { mSql = sql; }

            internal override string Render(SqlBuilder b) { return mSql; }

            internal override Type ClrType(SqlBuilder b) { return null; }
        }

        /// <summary>Takes the type of its first typed operand.</summary>
        private class FunctionExpression : DQExpression
        {
            private readonly string mFormat;
            private readonly IDQExpression[] mOperands;

            public FunctionExpression(string format, params IDQExpression[] operands) { mFormat = format; mOperands = operands; }

            internal override string Render(SqlBuilder b) { return string.Format(mFormat, mOperands.Select(b.Expression).ToArray()); }

            internal override Type ClrType(SqlBuilder b) { return mOperands.Select(b.TypeOf).FirstOrDefault(t => t != null); }
        }

        private class CaseExpression : DQExpression
        {
            private readonly IDQExpression mCondition, mThen, mOtherwise;

            public CaseExpression(IDQExpression condition, IDQExpression then, IDQExpression otherwise)
            {
                mCondition = condition; mThen = then; mOtherwise = otherwise;
            }

            internal override string Render(SqlBuilder b)
            {
                return string.Format("(CASE WHEN {0} THEN {1} ELSE {2} END)",
                    b.Expression(mCondition), b.Expression(mThen), b.Expression(mOtherwise));
            }

            internal override Type ClrType(SqlBuilder b) { return b.TypeOf(mThen) ?? b.TypeOf(mOtherwise); }
        }
    }

    /// <summary>A condition; the static members build them.</summary>
    public abstract class DQCondition : DQExpression
    {
        internal override Type ClrType(SqlBuilder b) { return typeof(bool); }

        public static DQCondition EQ(string field, object value) { return Compare(null, field, "=", value); }

        public static DQCondition EQ(JoinAlias alias, string field, object value) { return Compare(alias, field, "=", value); }

        public static DQCondition EQ(JoinAlias leftAlias, string leftField, JoinAlias rightAlias, string rightField)
        {
            return new CompareCondition(Field(leftAlias, leftField), "=", Field(rightAlias, rightField));
        }

        public static DQCondition InEQ(string field, object value) { return Compare(null, field, "<>", value); }

        public static DQCondition GreaterThan(string field, object value) { return Compare(null, field, ">", value); }

        public static DQCondition GreaterThanOrEqual(JoinAlias alias, string field, object value) { return Compare(alias, field, ">=", value); }

        public static DQCondition LessThan(JoinAlias alias, string field, object value) { return Compare(alias, field, "<", value); }

        public static DQCondition LessThanOrEqual(string field, object value) { return Compare(null, field, "<=", value); }

        public static DQCondition IsNull(IDQExpression expression) { return new IsNullCondition(expression); }

        public static DQCondition And(params DQCondition[] conditions) { return new DQGroupCondition(false, conditions); }

        public static DQCondition Or(params DQCondition[] conditions) { return new DQGroupCondition(true, conditions); }

        private static DQCondition Compare(JoinAlias alias, string field, string op, object value)
        {
            return new CompareCondition(alias == null ? Field(field) : Field(alias, field), op, Value(value));
        }

        private class IsNullCondition : DQCondition
        {
            private readonly IDQExpression mExpression;

            public IsNullCondition(IDQExpression expression) { mExpression = expression; }

            internal override string Render(SqlBuilder b) { return "(" + b.Expression(mExpression) + " IS NULL)"; }
        }
    }

    internal class CompareCondition : DQCondition
    {
        private readonly IDQExpression mLeft, mRight;
        private readonly string mOperator;

        public CompareCondition(IDQExpression left, string op, IDQExpression right) { mLeft = left; mOperator = op; mRight = right; }

        internal override string Render(SqlBuilder b)
        {
            return "(" + b.Expression(mLeft) + " " + mOperator + " " + b.Expression(mRight) + ")";
        }
    }

    /// <summary>Conditions joined by AND (a query's Where and Having) or by OR.</summary>
    public class DQGroupCondition : DQCondition
    {
        private readonly bool mOr;

        internal DQGroupCondition(bool or, IEnumerable<DQCondition> conditions)
        {
            mOr = or;
            Conditions = new List<DQCondition>(conditions);
        }

        public List<DQCondition> Conditions { get; private set; }

        internal override string Render(SqlBuilder b)
        {
            if (Conditions.Count == 0)
                return mOr ? "(1 = 0)" : "(1 = 1)";
            return "(" + string.Join(mOr ? " OR " : " AND ", Conditions.Select(b.Expression)) + ")";
        }
    }

    public class DQSelectColumn
    {
        internal IDQExpression Expression;
        internal string Name;

        public static DQSelectColumn Field(string field) { return Field(field, null, field); }

        public static DQSelectColumn Field(string field, JoinAlias alias) { return Field(field, alias, field); }

        public static DQSelectColumn Field(string field, JoinAlias alias, string name)
        {
            return Create(alias == null ? DQExpression.Field(field) : DQExpression.Field(alias, field), name);
        }

        public static DQSelectColumn Create(IDQExpression expression, string name)
        {
            return new DQSelectColumn { Expression = expression, Name = name };
        }
    }

    public class DQOrderByExpression
    {
        internal string Field;
        internal bool Desc;

        public static DQOrderByExpression Create(string field, bool desc = false)
        {
            return new DQOrderByExpression { Field = field, Desc = desc };
        }
    }

    public class DQExpressionList
    {
        public List<IDQExpression> Expressions { get; private set; } = new List<IDQExpression>();
    }

    public class DQOrderByList
    {
        public List<DQOrderByExpression> Expressions { get; private set; } = new List<DQOrderByExpression>();
    }

    public class DQDmoSource
    {
        public DQDmoSource(JoinAlias alias) { Alias = alias; }

        public JoinAlias Alias { get; private set; }
    }

    public class DQFrom
    {
        internal readonly List<Tuple<JoinType, DQDmoSource, DQCondition>> Joins = new List<Tuple<JoinType, DQDmoSource, DQCondition>>();

        public void AddJoin(JoinType type, DQDmoSource source, DQCondition on)
        {
            Joins.Add(Tuple.Create(type, source, on));
        }
    }

    /// <summary>A SELECT over one DMO type and its joins.</summary>
    public class DQueryDom
    {
        public DQueryDom(JoinAlias root) { Root = root; }

        internal JoinAlias Root;
        public DQFrom From { get; private set; } = new DQFrom();
        public List<DQSelectColumn> Columns { get; private set; } = new List<DQSelectColumn>();
        public DQGroupCondition Where { get; private set; } = new DQGroupCondition(false, new DQCondition[0]);
        public DQExpressionList GroupBy { get; private set; } = new DQExpressionList();
        public DQGroupCondition Having { get; private set; } = new DQGroupCondition(false, new DQCondition[0]);
        public DQOrderByList OrderBy { get; private set; } = new DQOrderByList();
        public SelectRange Range { get; set; }

        public ISqlDom Build(DbProviderType provider, DbmsType dbms)
        {
            return Render();
        }

        internal SqlBuilder Render()
        {
            var b = new SqlBuilder(Root, true);
            var columns = new List<string>();
            foreach (var column in Columns)
            {
                columns.Add(b.Expression(column.Expression) + " AS " + DmoMap.Quote(column.Name));
                b.ColumnTypes.Add(b.TypeOf(column.Expression));
            }
            var joins = From.Joins.Select(j => string.Format(" {0} JOIN {1} ON {2}",
                j.Item1 == JoinType.Inner ? "INNER" : "LEFT", b.Table(j.Item2.Alias), b.Expression(j.Item3))).ToList();
            var where = b.Where(Where, "WHERE");
            var groupBy = GroupBy.Expressions.Count == 0 ? "" : " GROUP BY " + string.Join(", ", GroupBy.Expressions.Select(b.Expression));
            var having = b.Where(Having, "HAVING");
            var orderBy = OrderBy.Expressions.Count == 0 ? "" : " ORDER BY " + string.Join(", ",
                OrderBy.Expressions.Select(o => b.Expression(DQExpression.Field(o.Field)) + (o.Desc ? " DESC" : "")));
            b.CommandText = "SELECT " + string.Join(", ", columns) + " FROM " + b.Table(Root) + string.Concat(joins)
                + b.ReferenceJoins + where + groupBy + having + orderBy + (Range == null ? "" : " LIMIT " + Range.Count);
            return b;
        }
    }

    /// <summary>A query that loads whole DMOs, with their references and children.</summary>
    public class DmoQuery
    {
        public DmoQuery(Type type) { Type = type; }

        public Type Type { get; private set; }
        public DQGroupCondition Where { get; private set; } = new DQGroupCondition(false, new DQCondition[0]);
        public DQOrderByList OrderBy { get; private set; } = new DQOrderByList();
        public SelectRange Range { get; set; }

        internal DQueryDom ToQueryDom(out List<System.Reflection.PropertyInfo> properties)
        {
            var map = DmoMap.Get(Type);
            var dom = new DQueryDom(new JoinAlias(Type));
            properties = map.Columns.Concat(map.References.Values.Where(r => r.Join != null).Select(r => r.Property)).ToList();
            foreach (var property in properties)
                dom.Columns.Add(DQSelectColumn.Field(property.Name));
            dom.Where.Conditions.AddRange(Where.Conditions);
            dom.OrderBy.Expressions.AddRange(OrderBy.Expressions);
            dom.Range = Range;
            return dom;
        }
    }

    /// <summary>DELETE, UPDATE and INSERT ... SELECT over one DMO type's table.</summary>
    public abstract class DQNonQueryDom
    {
        protected DQNonQueryDom(Type type) { Type = type; }

        public Type Type { get; private set; }

        internal abstract SqlBuilder Render();
    }

    public class DQDeleteDom : DQNonQueryDom
    {
        public DQDeleteDom(Type type) : base(type) { }

        public DQGroupCondition Where { get; private set; } = new DQGroupCondition(false, new DQCondition[0]);

        internal override SqlBuilder Render()
        {
            var b = new SqlBuilder(new JoinAlias(Type), false);
            b.CommandText = "DELETE FROM " + DmoMap.Quote(DmoMap.GetTableName(Type)) + b.Where(Where, "WHERE");
            return b;
        }
    }

    public class DQUpdateColumn
    {
        public DQUpdateColumn(string field, IDQExpression value) { Field = field; Value = value; }

        public string Field { get; private set; }
        public IDQExpression Value { get; private set; }
    }

    public class DQUpdateDom : DQNonQueryDom
    {
        public DQUpdateDom(Type type) : base(type) { }

        public DQGroupCondition Where { get; private set; } = new DQGroupCondition(false, new DQCondition[0]);
        public List<DQUpdateColumn> Columns { get; private set; } = new List<DQUpdateColumn>();

        internal override SqlBuilder Render()
        {
            var b = new SqlBuilder(new JoinAlias(Type), false);
            var sets = Columns.Select(c => DmoMap.Quote(c.Field) + " = " + b.Expression(c.Value)).ToList();
            b.CommandText = "UPDATE " + DmoMap.Quote(DmoMap.GetTableName(Type)) + " SET " + string.Join(", ", sets)
                + b.Where(Where, "WHERE");
            return b;
        }
    }

    public class DQInsertSelectDom : DQNonQueryDom
    {
        private readonly DQueryDom mSelect;

        public DQInsertSelectDom(Type type, DQueryDom select) : base(type) { mSelect = select; }

        public List<string> Columns { get; private set; } = new List<string>();

        internal override SqlBuilder Render()
        {
            var b = mSelect.Render();
            b.CommandText = "INSERT INTO " + DmoMap.Quote(DmoMap.GetTableName(Type)) + " ("
                + string.Join(", ", Columns.Select(DmoMap.Quote)) + ") " + b.CommandText;
            return b;
        }
    }

    /// <summary>Reads the rows of a query, each cell in its column's CLR type.</summary>
    public interface IDQDataReader : IDisposable
    {
        bool Read();
        object this[int index] { get; }
    }

    public static class DQueryDomExtensions
    {
        /// <summary>The first cell of the query, run in the innermost open transaction context.</summary>
        public static T EExecuteScalar<T>(this DQueryDom dom)
        {
            var value = Forks.EnterpriseServices.BusinessInterfaces.TransactionContext.CurrentSession.ExecuteScalar(dom);
            return value == null ? default(T) : (T)DmoMap.FromDb(value, typeof(T));
        }
    }
}
