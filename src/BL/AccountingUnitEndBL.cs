/*
 * Adapts the shared end logic of BaseEndBL to ends keyed by accounting unit. It sets
 * AccountingUnit_ID on new ends and passes the create and cancel steps to the accounting unit
 * calls of the storage bill command class.
 */
using Forks.EnterpriseServices.DomainObjects2;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos.BO;

namespace Quasalia.Storage.BL
{
    public class AccountingUnitEndBL : BaseEndBL<AccountingUnitEnd>, IAccountingUnitEndBL
    {
         protected override void EndCancelCommand(IStorageBillCommandBL commandBL,
            AccountingUnitEnd end, IDmoSession session)
         {
            // A cancelled end is recorded as a CanceledAccountingUnitEnd row with the same ID. The
            // command gets the deleted end's unit and dates.
            session.AddNew(new CanceledAccountingUnitEnd() { ID = end.ID });
            commandBL.AccountingUnitEndCancelCommand(end.AccountingUnit_ID,
                end.StartDate, end.EndDate);
         }

        protected override void EndCommand(IStorageBillCommandBL commandBL, long endID)
        {
            commandBL.AccountingUnitEndCommand(endID);
        }

        protected override void SetEndTargetID(AccountingUnitEnd dmo, long endTargetID)
        {
            dmo.AccountingUnit_ID = endTargetID;
        }
    }
}
