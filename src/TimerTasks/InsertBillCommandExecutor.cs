/*
 * Applies a bill staged as a serialized InOutStoreBillObject. It deserializes the bill, then
 * reverses and deletes any stored bill with the same key. It then adds the new bill's details to
 * stock balances, inserts the bill and removes the staged object. Without a staged object nothing
 * happens.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.Utils.Serialization;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.TimerTasks
{
    class InsertBillCommandExecutor : StorageBillCommandExecutor
    {
        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            string billKey = command.BillKey;
            PropertyHash hash = new PropertyHash(1);
            hash.Add("BillKey", billKey);
            DmoIdentity id = new DmoIdentity(typeof(InOutStoreBillObject), hash);
            InOutStoreBillObject billObject = (InOutStoreBillObject)session.Load(id);
            if (billObject == null)
                return;
            InOutStoreBill bill = SerializeUtil.BinDeserialize(billObject.Data) as InOutStoreBill;
            Quasalia.Storage.BL.IInOutStoreBillBL inOutStoreBillBL = BIFactory.Create<Quasalia.Storage.BL.IInOutStoreBillBL>(new TransactionContext(session));
            InOutStoreBill oldBill = inOutStoreBillBL.Load(billKey);
            if (oldBill != null)
            {
                // Reversing the old bill first makes a resent bill post only its difference. For
                // example, an old inbound 5 replaced by inbound 8 changes the balance by -5 and
                // then +8, a net +3.
                session.Delete(oldBill);
                foreach (InOutStoreDetail detail in oldBill.Details)
                {
                    this.updateStoreDetail(session, oldBill, detail, true);
                }
            }
            foreach (InOutStoreDetail detail in bill.Details)
            {
                this.updateStoreDetail(session, bill, detail, false);
            }
            inOutStoreBillBL.Insert(bill);
            // Removing the staged object last means a later run of the same command finds nothing
            // and returns early.
            session.Delete(billObject);
        }
    }
}
