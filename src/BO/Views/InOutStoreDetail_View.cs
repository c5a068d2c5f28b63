/*
 * Defines a read-only view that merges each in/out store detail row with its bill header, goods
 * and store. CreateView builds a query rooted at InOutStoreDetail. It inner-joins InOutStoreBill
 * on BillKey and left-joins Goods, GoodsClass and Store. It then selects the detail columns, the
 * bill columns, and goods and store columns under new names. Each selected column's output name
 * has a property of the same name on this class. The SQL is built for SQLite over the OleDb
 * provider.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;
using Forks.Utils;
using Forks.EnterpriseServices;

namespace Quasalia.Storage.BO.Views
{
    [DFClass]
    [LogicName("出入库明细视图")]
    [MapToView]
    public class InOutStoreDetail_View : FendaVan.WebPluginFramework.ICreateView
    {
        public Forks.EnterpriseServices.SqlDoms.ISqlDom CreateView()
        {
            // The detail alias is the root of the query, so fields selected below without an alias
            // are read from it.
            JoinAlias detailJoin = new JoinAlias("detail", typeof(InOutStoreDetail));
            DQueryDom dom = new DQueryDom(detailJoin);

            JoinAlias billJoin = new JoinAlias("bill", typeof(InOutStoreBill));
            // Inner join, so a detail row whose BillKey has no matching InOutStoreBill is left out
            // of the view.
            dom.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.Inner,
                             new DQDmoSource(billJoin),
                             DQCondition.EQ(billJoin, "BillKey", detailJoin, "BillKey"));

            JoinAlias goodsJoin = new JoinAlias("goods", typeof(Goods));
            // Left joins keep detail rows even when the goods or store row is missing. The joined
            // columns then come back null, which is why those properties are nullable or reference
            // types.
            dom.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.Left,
                             new DQDmoSource(goodsJoin),
                             DQCondition.EQ(goodsJoin, "ID", detailJoin, "Goods_ID"));

            // goodsClass joins on a goods column rather than a detail column, so this join has to
            // be added after goodsJoin.
            JoinAlias goodsClassJoin = new JoinAlias("goodsClass", typeof(GoodsClass));
            dom.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.Left,
                             new DQDmoSource(goodsClassJoin),
                             DQCondition.EQ(goodsClassJoin, "ID", goodsJoin, "GoodsClass_ID"));

            JoinAlias storeJoin = new JoinAlias("store", typeof(Store));
            dom.From.AddJoin(Forks.EnterpriseServices.SqlDoms.JoinType.Left,
                             new DQDmoSource(storeJoin),
                             DQCondition.EQ(storeJoin, "ID", detailJoin, "Store_ID"));

            // Fields given without an alias come from the root detail alias and keep their own
            // names as column names.
            dom.Columns.Add(DQSelectColumn.Field("ID"));
            dom.Columns.Add(DQSelectColumn.Field("BillKey"));
            dom.Columns.Add(DQSelectColumn.Field("Goods_ID"));
            dom.Columns.Add(DQSelectColumn.Field("Store_ID"));
            dom.Columns.Add(DQSelectColumn.Field("Number"));
            dom.Columns.Add(DQSelectColumn.Field("SecondNumber"));
            dom.Columns.Add(DQSelectColumn.Field("Price"));
            dom.Columns.Add(DQSelectColumn.Field("CargoSpace"));
            dom.Columns.Add(DQSelectColumn.Field("Batch"));
            dom.Columns.Add(DQSelectColumn.Field("ProductionDate"));

            // Header columns come from the bill alias. Because of the inner join, every view row
            // carries its bill's time, number, type, name, system, direction, reverse-cost flag
            // and accounting unit.
            dom.Columns.Add(DQSelectColumn.Field("Time", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("BillID", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("DmoType", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("BillName", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("System", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("InStore", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("ReverseCost", billJoin));
            dom.Columns.Add(DQSelectColumn.Field("AccountingUnit_ID", billJoin));
            // These two are built as field expressions with an explicit output name, so each
            // column is named to match its property.
            dom.Columns.Add(DQSelectColumn.Create(DQExpression.Field(billJoin, "AccountingUnit_Name"), "AccountingUnit_Name"));
            dom.Columns.Add(DQSelectColumn.Create(DQExpression.Field(billJoin, "AccountingUnit_Organization_ID"), "AccountingUnit_Organization_ID"));

            // The third argument renames the column. For example, goods.Name becomes Goods_Name,
            // so it does not clash with store.Name, which becomes Store_Name.
            dom.Columns.Add(DQSelectColumn.Field("Name", goodsJoin, "Goods_Name"));
            dom.Columns.Add(DQSelectColumn.Field("Code", goodsJoin, "Goods_Code"));
            dom.Columns.Add(DQSelectColumn.Field("GoodsClass_ID", goodsJoin, "GoodsClass_ID"));
            dom.Columns.Add(DQSelectColumn.Field("GoodsExtendedClassI_ID", goodsJoin, "GoodsExtendedClassI_ID"));
            dom.Columns.Add(DQSelectColumn.Field("GoodsExtendedClassII_ID", goodsJoin, "GoodsExtendedClassII_ID"));
            dom.Columns.Add(DQSelectColumn.Field("Organization_ID", goodsJoin, "Goods_Organization_ID"));

            // Store columns come through the left join, so both are null when no Store row matches
            // Store_ID.
            dom.Columns.Add(DQSelectColumn.Field("Name", storeJoin, "Store_Name"));
            dom.Columns.Add(DQSelectColumn.Field("Organization_ID", storeJoin, "Store_Organization_ID"));

            // Build renders the query for the OleDb provider with SQLite syntax. Running the view
            // on another DBMS requires changing these two arguments.
            return dom.Build(Forks.Utils.Data.DbProviderType.OleDb, Forks.Utils.Data.DbmsType.SQLite);
        }

        /// <summary>
        /// 主键
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 单据主键
        /// </summary>
        public string BillKey { get; set; }


        /// <summary>
        /// 存货
        /// </summary>
        [LogicName("存货")]
        public long Goods_ID { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        [LogicName("仓库")]
        public long Store_ID { get; set; }

        /// <summary>
        /// 存货数量
        /// </summary>
        [LogicName("数量")]
        public Money<decimal> Number { get; set; }


        /// <summary>
        /// 辅数量
        /// </summary>
        [LogicName("辅数量")]
        public Money<decimal>? SecondNumber { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        [LogicName("单价")]
        public Money<decimal>? Price { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        [LogicName("货位")]
        public string CargoSpace { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        [LogicName("批次")]
        public string Batch { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [LogicName("生产日期")]
        public DateTime? ProductionDate { get; set; }


        /// <summary>
        /// Filled from store.Name under the Store_Name alias.
        /// </summary>
        [LogicName("仓库名称")]
        public string Store_Name { get; set; }
        /// <summary>
        /// Filled from store.Organization_ID. It is null when no store row matched the left join.
        /// </summary>
        public long? Store_Organization_ID { get; set; }

        /// <summary>
        /// Filled from goods.Organization_ID, renamed to Goods_Organization_ID in the select list.
        /// </summary>
        public long? Goods_Organization_ID { get; set; }

        /// <summary>
        /// 存货名称
        /// </summary>
        [LogicName("存货名称")]
        public string Goods_Name { get; set; }

        /// <summary>
        /// 存货编码
        /// </summary>
        [LogicName("存货编码")]
        public string Goods_Code { get; set; }

        /// <summary>
        /// These three are read from goods through the left join. They are null when the goods row
        /// is missing or its class columns are empty.
        /// </summary>
        public long? GoodsClass_ID { get; set; }
        public long? GoodsExtendedClassI_ID { get; set; }
        public long? GoodsExtendedClassII_ID { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        [LogicName("时间")]
        public DateTime Time { get; set; }

        /// <summary>
        /// 单号
        /// </summary>
        [LogicName("单据号")]
        public long BillID { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        [LogicName("单据类型")]
        public short DmoType { get; set; }

        /// <summary>
        /// 单据名
        /// </summary>
        [LogicName("单据名")]
        public string BillName { get; set; }

        /// <summary>
        /// 系统
        /// </summary>
        [LogicName("系统")]
        public string System { get; set; }

        /// <summary>
        /// 出入方向
        /// </summary>
        [LogicName("出库方向")]
        public bool InStore { get; set; }

        /// <summary>
        /// Copied from the bill header's ReverseCost column.
        /// </summary>
        public bool ReverseCost { get; set; }

        /// <summary>
        /// 会计单位
        /// </summary>
        [LogicName("会计单位")]
        public long? AccountingUnit_ID { get; set; }

        /// <summary>
        /// 会计单位名称
        /// </summary>
        [LogicName("会计单位")]
        public string AccountingUnit_Name { get; set; }

        /// <summary>
        /// Read from the bill's AccountingUnit_Organization_ID field through an expression column
        /// with this output name.
        /// </summary>
        public long? AccountingUnit_Organization_ID { get; set; }
    }
}
