/*
 * Copies prices from a binary-serialized bill snapshot onto the stored in/out bill with the same
 * key. The snapshot is an InOutStoreBillObject keyed by BillKey. Details are matched by list
 * position, so both bills must have the same number of details. The snapshot row is deleted once
 * prices are applied or once the bill no longer exists. It is kept when the counts differ.
 */
using System;

using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.Utils;
using Forks.Utils.Serialization;

using Quasalia.Storage.BO;
using Quasalia.Storage.BL;

namespace Quasalia.Storage.TimerTasks
{
    public class UpdateInOutStoreBillPriceCommandExecutor : StorageBillCommandExecutor
    {
        static Logger mLogger = new Logger("更新出入库单据价格");

        public override void Execute(StorageBillCommand command, IDmoSession session)
        {
            string billKey = command.BillKey;

            PropertyHash ids = new PropertyHash(1);
            ids.Add("BillKey", billKey);
            DmoIdentity objectID = new DmoIdentity(typeof(InOutStoreBillObject), ids);

            InOutStoreBillObject billObject = (InOutStoreBillObject)session.Load(objectID);
            if (billObject == null)
            {
                return;
            }

            InOutStoreBill bill = SerializeUtil.BinDeserialize(billObject.Data) as InOutStoreBill;

            IInOutStoreBillBL inoutstoreBL = BIFactory.Create<IInOutStoreBillBL>(new TransactionContext(session));
            InOutStoreBill StoreBill = inoutstoreBL.Load(billKey);
            // A bill removed since the snapshot was queued has no prices to update.
            if (StoreBill == null)
            {
                session.Delete(billObject);
                return;
            }
            // Positional matching needs equal counts. On a mismatch, the error is logged and the
            // snapshot kept, yet the command still completes without throwing, so the timer
            // removes it.
            if (bill.Details.Count != StoreBill.Details.Count)
            {
                mLogger.Error(string.Format("出入库单据{0}的明细总数{1}与更新价格的明细总数{2}不一致,更新失败",
                    billKey, StoreBill.Details.Count, bill.Details.Count));
                return;
            }
            for (int index = 0; index < bill.Details.Count; index++)
            {
                // Only Price is copied. All other detail fields of the stored bill stay as loaded.
                StoreBill.Details[index].Price = bill.Details[index].Price;
            }
            session.Update(StoreBill);
            session.Delete(billObject);
        }
    }
}
