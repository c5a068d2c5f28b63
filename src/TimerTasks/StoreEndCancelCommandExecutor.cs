/*
 * Undoes a store period end. It clears the price on one store's cost-receiving in/out details
 * within a date range, then refreshes that store's StoreDetail cost prices from its latest
 * remaining StoreEnd, or clears them if none is left.
 */
using System;

using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.BusinessInterfaces;

using Quasalia.Storage.BO;
using Quasalia.Storage.BL;

namespace Quasalia.Storage.TimerTasks
{
    public class StoreEndCancelCommandExecutor : StorageBillCommandExecutor
    {
        /// <summary>
        /// Only inbound bills flagged ReverseCost and outbound bills not flagged are cleared. The
        /// range is half-open: Time at or after MinDate and before MaxDate.
        /// </summary>
        const string sql =
@"
update Storage_InOutStoreDetail 
set Price=null
from Storage_InOutStoreBill bill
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
	Storage_InOutStoreDetail.Store_ID=@Store_ID
";

        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            // BillKey has the form storeID|start|end. An empty start falls back to the fixed lower
            // bound below, but the end date must parse.
            string[] items = command.BillKey.Split(new char[] { '|' });
            long storeID = Convert.ToInt64(items[0]);
            
            DateTime minDate = new DateTime(1900, 1, 1);
            if (!String.IsNullOrEmpty(items[1]))
            {
                minDate = DateTime.Parse(items[1]);
            }
             
            DateTime maxDate = DateTime.Parse(items[2]);

            session.ExecuteSqlNonQuery(sql, "@Store_ID;@MinDate;@MaxDate", storeID, minDate, maxDate);
            Util.UpdateStoreDetailCostPrice(storeID, session);
        }

    }
}
