/*
 * Rebuilds StoreDetail stock balances from scratch. It deletes every row, then re-inserts one row
 * per store, goods, cargo space, batch and production date, with quantities summed from all in/out
 * bill details. Inbound quantities count as positive and outbound as negative. Both steps run as
 * set-based statements in the caller's session, so they share the command's transaction.
 */
using FendaVan.WPFFrameworks;

using Quasalia.Storage.BO;
using Quasalia.Storage.BL;

using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Quasalia.Storage.TimerTasks
{
    public class ReCreateStoreDetailCommandExecutor : StorageBillCommandExecutor
    {
        #region StorageBillCommandExecutor 成员

        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            // Clearing first makes the rebuild replace existing balances instead of adding to
            // them.
            DQDeleteDom delete = new DQDeleteDom(typeof(StoreDetail));
            session.ExecuteNonQuery(delete);

            DQueryDom storeDetailDom = new DQueryDom(new JoinAlias(typeof(InOutStoreDetail)));
            JoinAlias storeBillAlias = new JoinAlias(typeof(InOutStoreBill));
            // The inner join on BillKey supplies each detail's InStore flag. Details whose bill
            // row is missing drop out of the totals.
            storeDetailDom.From.AddJoin(
                Forks.EnterpriseServices.SqlDoms.JoinType.Inner,
                new DQDmoSource(storeBillAlias),
                DQCondition.EQ(
                DQExpression.Field("BillKey"),
                DQExpression.Field(storeBillAlias, "BillKey")));

            // Select columns and insert column names are added in pairs below, so their positions
            // must stay aligned one to one.
            DQInsertSelectDom insertStoreDetailDQ = new DQInsertSelectDom(typeof(StoreDetail), storeDetailDom);

            storeDetailDom.GroupBy.Expressions.Add(DQExpression.Field("Store_ID"));
            storeDetailDom.Columns.Add(DQSelectColumn.Field("Store_ID"));
            insertStoreDetailDQ.Columns.Add("Store_ID");

            storeDetailDom.GroupBy.Expressions.Add(DQExpression.Field("Goods_ID"));
            storeDetailDom.Columns.Add(DQSelectColumn.Field("Goods_ID"));
            insertStoreDetailDQ.Columns.Add("Goods_ID");

            storeDetailDom.GroupBy.Expressions.Add(DQExpression.Field("CargoSpace"));
            storeDetailDom.Columns.Add(DQSelectColumn.Field("CargoSpace"));
            insertStoreDetailDQ.Columns.Add("CargoSpace");

            storeDetailDom.GroupBy.Expressions.Add(DQExpression.Field("Batch"));
            storeDetailDom.Columns.Add(DQSelectColumn.Field("Batch"));
            insertStoreDetailDQ.Columns.Add("Batch");

            storeDetailDom.GroupBy.Expressions.Add(DQExpression.Field("ProductionDate"));
            storeDetailDom.Columns.Add(DQSelectColumn.Field("ProductionDate"));
            insertStoreDetailDQ.Columns.Add("ProductionDate");

            // Sign factor is 1 when the bill's InStore equals 1 and -1 otherwise. For example,
            // inbound 10 and outbound 4 of one batch sum to 10 + (-4) = 6.
            IDQValueExpression instoreCase = DQExpression.LogicCase(
                DQExpression.EQ(DQExpression.Field(storeBillAlias, "InStore"), DQExpression.Value(1)),
                DQExpression.Value(1),
                DQExpression.Value(-1));

            IDQValueExpression signedNumber = DQExpression.Multiply(
                DQExpression.Field("Number"),
                instoreCase);

            storeDetailDom.Columns.Add(DQSelectColumn.Create(
                DQExpression.Sum(signedNumber),
                "Number"));

            insertStoreDetailDQ.Columns.Add("Number");

            IDQValueExpression signedSecondNumber = DQExpression.Multiply(
               DQExpression.Field("SecondNumber"),
               instoreCase);

            storeDetailDom.Columns.Add(DQSelectColumn.Create(
                DQExpression.Sum(signedSecondNumber),
                "SecondNumber"));
            insertStoreDetailDQ.Columns.Add("SecondNumber");

            // getdate() is evaluated by SQL Server, so UpdateTime takes the database clock at
            // insert time, not the application's.
            storeDetailDom.Columns.Add(DQSelectColumn.Create(DQExpression.Snippet("getdate()"), "UpdateTime"));
            insertStoreDetailDQ.Columns.Add("UpdateTime");

            session.ExecuteNonQuery(insertStoreDetailDQ);
        }

        #endregion
    }
}
