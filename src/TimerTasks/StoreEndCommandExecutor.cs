/*
 * Applies a store period end. It loads the StoreEnd whose ID is held in the command's BillKey and
 * writes each end detail's DecPrice onto that store's in/out details for the same goods within the
 * end's date range. It then refreshes the store's StoreDetail cost prices. A missing end makes the
 * command a no-op, and the queued command is still removed.
 */
using System;

using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.BusinessInterfaces;

using Quasalia.Storage.BO;
using Quasalia.Storage.BL;

namespace Quasalia.Storage.TimerTasks
{
    public class StoreEndCommandExecutor : StorageBillCommandExecutor
    {
        /// <summary>
        /// Uses the same half-open date window and cost-receiving bill filter as the cancel
        /// command. Details are matched to the end by store and goods.
        /// </summary>
        const string sql =
@"
update Storage_InOutStoreDetail 
set Price=EndDetail.DecPrice
from Storage_InOutStoreBill bill,Storage_StoreEnd_Detail EndDetail join Storage_StoreEnd StoreEnd
on StoreEnd.ID=EndDetail.StoreEnd_ID
where
 Storage_InOutStoreDetail.BillKey=Bill.BillKey
and
	Bill.Time>=@MinDate
and 
	Bill.Time<@MaxDate
and
	(Bill.InStore=1 and Bill.ReverseCost=1
	or
	Bill.InStore=0 And Bill.ReverseCost=0)
and
	StoreEnd.ID=@StoreEndID
and
Storage_InOutStoreDetail.Store_ID=StoreEnd.Store_ID
and
Storage_InOutStoreDetail.Goods_ID=EndDetail.Goods_ID
";

        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            long storeEndID = Convert.ToInt64(command.BillKey);
            IStoreEndBL endBL = BIFactory.Create<IStoreEndBL>(new TransactionContext(session));

            StoreEnd storeEnd = endBL.Load(storeEndID);
            if (storeEnd == null)
            {
                return;
            }
            // A missing StartDate means all earlier bills count. EndDate.Value throws when it is
            // null, which fails the command and leaves it queued.
            DateTime minDate = new DateTime(1900, 1, 1);
            if (storeEnd.StartDate != null)
            {
                minDate = storeEnd.StartDate.Value;
            }
            DateTime maxDate = storeEnd.EndDate.Value;

            session.ExecuteSqlNonQuery(sql, "@MinDate;@MaxDate;@StoreEndID", minDate, maxDate, storeEndID);
            Util.UpdateStoreDetailCostPrice(storeEnd.Store_ID, session);
        }

    }
}
