/*
 * Cancels a bill by key. It reverses each detail's effect on stock balances through
 * updateStoreDetail with isCancel set, then deletes the bill through the session; a bill that
 * cannot be loaded is ignored.
 */
using Quasalia.Storage.BO;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.TimerTasks
{
    class CancelBillCommandExecutor : StorageBillCommandExecutor
    {
        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            Quasalia.Storage.BL.IInOutStoreBillBL inOutStoreBillBL = BIFactory.Create<Quasalia.Storage.BL.IInOutStoreBillBL>(new TransactionContext(session));
            InOutStoreBill bill = inOutStoreBillBL.Load(command.BillKey);
            if (bill == null)
                return;
            foreach (var detail in bill.Details)
            {
                this.updateStoreDetail(session, bill, detail, true);
            }
            session.AddDelete(bill);
        }

    }
}
