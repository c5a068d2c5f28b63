// Stand-in for the vendor's data-form layer (the real one can't be had): class info and tables
// of query rows.
using System;
using System.Collections.Generic;
using System.Reflection;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Forks.EnterpriseServices.DataForm
{
    /// <summary>Marks a BL that edits data tables.</summary>
    public interface IDFDataTableEditor { }

    public class DFInfo
    {
        private DFInfo(Type type)
        {
            var logicName = type.GetCustomAttribute<LogicNameAttribute>();
            LogicName = logicName != null ? logicName.Name : type.Name;
        }

        public string LogicName { get; private set; }

        public static DFInfo Get(Type type) { return new DFInfo(type); }
    }

    public class LoadArguments
    {
        public LoadArguments(DQueryDom query) { Query = query; }

        public DQueryDom Query { get; private set; }
    }

    /// <summary>Fills a table from a query, in the innermost open transaction context.</summary>
    public class DFDataAdapter
    {
        private readonly LoadArguments mArguments;

        public DFDataAdapter(LoadArguments arguments) { mArguments = arguments; }

        public DFDataTable Fill()
        {
            var table = new DFDataTable();
            var columns = mArguments.Query.Columns;
            using (var reader = TransactionContext.CurrentSession.ExecuteReader(mArguments.Query))
            {
                while (reader.Read())
                {
                    var row = new DFDataRow();
                    for (int i = 0; i < columns.Count; i++)
                        row.Cells[columns[i].Name] = reader[i];
                    table.Rows.Add(row);
                }
            }
            return table;
        }
    }

    public class DFDataTable
    {
        public List<DFDataRow> Rows { get; private set; } = new List<DFDataRow>();
    }

    public class DFDataRow
    {
        internal readonly Dictionary<string, object> Cells = new Dictionary<string, object>();

        public object this[string column] { get { return Cells[column]; } }
    }
}
