/*
 * Base for the timer-driven storage commands: each subclass implements Execute against the given
 * IDmoSession. updateStoreDetail is the shared way to post one bill detail to the stock balance
 * table. It finds the balance row keyed by store, goods, cargo space, batch and production date,
 * then adds a signed quantity to it or creates it.
 */
using Quasalia.Storage.BO;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.TimerTasks
{
    public abstract class StorageBillCommandExecutor
    {
        public abstract void Execute(StorageBillCommand command, IDmoSession session);
        protected void updateStoreDetail(IDmoSession session, InOutStoreBill inOutBill, InOutStoreDetail inOutDetail, bool isCancel)
        {
            // Cancelling flips the direction, so a cancelled outbound detail of 4 adds 4 back and
            // a cancelled inbound detail subtracts.
            bool isInStore = inOutBill.InStore;

            if (isCancel)
            {
                isInStore = !isInStore;
            }
            // Number must have a value here, since .Value throws on null; SecondNumber is optional
            // and stays null when absent.
            decimal number = inOutDetail.Number.Value;
            
            var secondNumber = inOutDetail.SecondNumber;
            if (!isInStore)
            {
                number = -1 * number;
                if (secondNumber != null)
                    secondNumber = -1 * secondNumber.Value.Value;
            }
            DmoQuery query = new DmoQuery(typeof(Quasalia.Storage.BO.StoreDetail));
            DQGroupCondition where = (DQGroupCondition)query.Where;
            where.Conditions.Add(DQCondition.EQ("Store_ID", inOutDetail.Store_ID));
            where.Conditions.Add(DQCondition.EQ("Goods_ID", inOutDetail.Goods_ID));
            where.Conditions.Add(DQCondition.EQ("CargoSpace", inOutDetail.CargoSpace ?? string.Empty));
            where.Conditions.Add(DQCondition.EQ("Batch", inOutDetail.Batch ?? string.Empty));
            // A missing production date is matched with IS NULL, because an equality test against
            // null matches no row in SQL.
            if (inOutDetail.ProductionDate == null)
            {
                where.Conditions.Add(DQCondition.IsNull(DQExpression.Field("ProductionDate")));
            }
            else
            {
                where.Conditions.Add(DQCondition.EQ("ProductionDate", inOutDetail.ProductionDate));
            }
            var list = session.ExecuteList(query);
            // A new row takes the signed quantity as it is, so the first outbound posting for a
            // key creates a negative balance.
            if (list.Count == 0)//插入
            {
                StoreDetail storeDetail = new StoreDetail();
                storeDetail.Store_ID = inOutDetail.Store_ID;
                storeDetail.Goods_ID = inOutDetail.Goods_ID;
                storeDetail.CargoSpace = inOutDetail.CargoSpace ?? string.Empty;
                storeDetail.Batch = inOutDetail.Batch ?? string.Empty;
                storeDetail.ProductionDate = inOutDetail.ProductionDate;
                storeDetail.Number = number;
                storeDetail.UpdateTime = BLContext.Now;
                storeDetail.SecondNumber = secondNumber;
                session.Insert(storeDetail);
            }
            else//修改
            {
                // When several rows match the key, only the first returned is updated.
                StoreDetail storeDetail = (StoreDetail)list[0];
                storeDetail.Number += number;
                // A null secondNumber leaves the stored SecondNumber untouched, and a stored null
                // counts as 0 before adding.
                if (secondNumber != null)
                {
                    storeDetail.SecondNumber = (storeDetail.SecondNumber ?? 0) + secondNumber.Value;
                }
                storeDetail.UpdateTime = BLContext.Now;
                session.Update(storeDetail);
            }
        }
    }
}
