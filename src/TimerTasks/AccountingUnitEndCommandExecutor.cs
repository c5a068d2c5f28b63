/*
 * Applies a finished accounting-unit carry-over to the bill details it covers. It loads the
 * carry-over record whose ID is the command's BillKey and writes each goods line's DecPrice into
 * the Price of matching details in that unit and period. It is the counterpart of the cancel
 * executor, which clears the same rows.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.TimerTasks
{
    public class AccountingUnitEndCommandExecutor : StorageBillCommandExecutor
    {
        /// <summary>
        /// Details are matched on bill key, accounting unit and goods, so details whose goods has
        /// no carry-over line keep their existing price.
        /// </summary>
        const string sql = @"
update Storage_InOutStoreDetail 
set Price=EndDetail.DecPrice
from Storage_InOutStoreBill bill,Storage_StoreEnd_Detail EndDetail join Storage_AccountingUnitEnd StoreEnd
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
bill.AccountingUnit_ID=StoreEnd.AccountingUnit_ID
and
Storage_InOutStoreDetail.Goods_ID=EndDetail.Goods_ID
";
        public override void Execute(BO.StorageBillCommand command, Forks.EnterpriseServices.DomainObjects2.IDmoSession session)
        {
            long accountingUnitEndID = System.Convert.ToInt64(command.BillKey);
            BL.IAccountingUnitEndBL accountingUnitEndBL = BIFactory.Create<BL.IAccountingUnitEndBL>(new TransactionContext(session));
            var accountingUnitEnd = accountingUnitEndBL.Load(accountingUnitEndID);
            // A carry-over record that no longer exists makes the command a no-op.
            if (accountingUnitEnd == null) return;
            System.DateTime minDate = new System.DateTime(1900, 1, 1);
            if (accountingUnitEnd.StartDate != null)
                minDate = accountingUnitEnd.StartDate.Value;
            // EndDate must be set, since .Value on a null nullable throws
            // InvalidOperationException; as in the SQL, it is an exclusive upper bound.
            System.DateTime maxDate = accountingUnitEnd.EndDate.Value;
            session.ExecuteSqlNonQuery(sql, "@MinDate;@MaxDate;@StoreEndID", minDate, maxDate, accountingUnitEndID);
        }
    }
}
