/*
 * Undoes an accounting-unit carry-over by clearing Price on the bill details of that unit whose
 * bills fall in the given period.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.TimerTasks
{
    public class AccountingUnitEndCancelCommandExecutor : StorageBillCommandExecutor
    {
        /// <summary>
        /// The InStore/ReverseCost filter picks outgoing bills that are not cost-reversed and
        /// incoming bills that are, the same rows the carry-over executor prices.
        /// </summary>
        const string sql =@"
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
  bill.AccountingUnit_ID=@AccountingUnit_ID
";
        public override void Execute(BO.StorageBillCommand command, Forks.EnterpriseServices.DomainObjects2.IDmoSession session)
        {
            // BillKey has the form "unitID|minDate|maxDate". An empty start date falls back to
            // 1900-01-01 so all earlier bills are included, and maxDate is an exclusive bound.
            string[] strs = command.BillKey.Split('|');
            long accountingUnitID = System.Convert.ToInt64(strs[0]);
            System.DateTime minDate = new System.DateTime(1900, 1, 1);
            if (!string.IsNullOrEmpty(strs[1]))
                minDate = System.DateTime.Parse(strs[1]);
            System.DateTime maxDate = System.DateTime.Parse(strs[2]);
            session.ExecuteSqlNonQuery(sql, "@AccountingUnit_ID;@MinDate;@MaxDate", accountingUnitID, minDate, maxDate);

        }
    }
}
