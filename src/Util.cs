/*
 * Storage helpers that run against a caller's session. They probe whether a bill exists, guard
 * that the configured period-end target matches the requested one with no records of the other
 * kind, and refresh StoreDetail cost prices from a store's latest StoreEnd. Both store end
 * commands call that refresh as their last step.
 */
using System;

using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks.Utils;
using Forks.EnterpriseServices.SqlDoms;

namespace Quasalia.Storage
{
    public static class Util
    {
        public static bool ExistInOutStoreBill(string billKey, IDmoSession session)
        {
            DQueryDom dom = new DQueryDom(new JoinAlias(typeof(InOutStoreBill)));
            dom.Where.Conditions.Add(DQCondition.EQ("BillKey", billKey));
            // Top 1 of a single column: reading one row is enough to answer whether the key
            // exists.
            dom.Range = SelectRange.Top(1);
            dom.Columns.Add(DQSelectColumn.Field("BillKey"));

            using (IDQDataReader reader = session.ExecuteReader(dom))
            {
                return reader.Read();
            }
        }

        public static void CheckEndTarget(string target)
        {
            StorageConfig config = new StorageConfig();
            if (config.EndTarget.Value != target)
            {
                throw new Exception(string.Format("当前的结转对象是{0}，不能执行{1}结转操作",config.EndTarget.Value,target));
            }
            
            // Any target other than 会计单位 yields 会计单位 as the opposite. For example, target 仓库 is
            // blocked if any AccountingUnitEnd exists.
            string otherTarget = "会计单位";
            if (target == "会计单位")
            {
                otherTarget = "仓库";
            }
            Type targetType = (otherTarget == "会计单位" ? typeof(AccountingUnitEnd) : typeof(StoreEnd));
             
           if (DmoUtil.ExistsDmo(targetType))
            {
                throw new Exception(string.Format("当前你使用的是{0}结转，但系统存在{1}结转",target,otherTarget));
            }
        }

        internal static long? GetLastStoreEndID(long storeID, IDmoSession session)
        {
            DQueryDom  endDom = new DQueryDom(new JoinAlias(typeof(StoreEnd)));
            endDom.Where.Conditions.Add(DQCondition.EQ("Store_ID", storeID));
            endDom.Columns.Add(DQSelectColumn.Field("ID"));
            // Descending ID puts the newest end first, and ExecuteScalar returns that first ID.
            // The nullable cast covers a store with no ends.
            endDom.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID",true));

            return (long?)session.ExecuteScalar(endDom);
        }

        internal static void UpdateStoreDetailCostPrice(long storeID, IDmoSession session)
        {
            long? lastEndID = GetLastStoreEndID(storeID, session);
            // With no end left, the store's cost prices are reset to NULL rather than kept from a
            // cancelled end.
            if (lastEndID == null)
            {
                DQUpdateDom update = new DQUpdateDom(typeof(StoreDetail));
                update.Where.Conditions.Add(DQCondition.EQ("Store_ID", storeID));
                update.Columns.Add(new DQUpdateColumn("CostPrice", DQExpression.NULL));
                session.ExecuteNonQuery(update);
                return;
            }
            // Sets CostPrice from the latest end's detail Price, matched by goods. StoreDetail
            // rows whose goods are absent from that end keep their current value.
            const string sql =
@"update Storage_StoreDetail 
set CostPrice=detail.Price
from Storage_StoreEnd_Detail detail
where detail.StoreEnd_ID=@StoreEnd_ID
and Storage_StoreDetail.Store_ID=@Store_ID
and detail.Goods_ID=Storage_StoreDetail.Goods_ID";

            session.ExecuteSqlNonQuery(sql, "@Store_ID;@StoreEnd_ID", storeID, lastEndID.Value);
        }
    }
}
