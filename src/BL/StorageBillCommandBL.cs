/*
 * Records storage work as StorageBillCommand rows in the session and clears StorageTimer.NoCommand
 * after each one. The commands cover bill insert, cancel, stock rebuild, batch removal, store and
 * accounting-unit closings and their cancellation, and price updates. Insert and price-update
 * convert the incoming united bill into an InOutStoreBill, check it against period closings, and
 * store a binary-serialized copy keyed by BillKey. Insert and cancel also replay the bill's
 * quantities against current stock and throw if a store that forbids negative stock would go below
 * zero. The insert, cancel, batch-remove and price-update commands refuse while
 * BaseEndBL<StoreEnd>.IsCreatingEnd is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Quasalia.UnitedInfos.BO;
using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BL
{
    public class StorageBillCommandBL : BusinessClass, IStorageBillCommandBL
    {
        #region private void CheckAllowNegativeStorage(InOutStoreBill bill, bool revert)
        /// <summary>
        /// Checks every detail of the bill with a direction flag. When revert is true the direction
        /// is flipped, so cancelling an inbound bill is checked as an outflow. Both caches live for
        /// this one call and are shared across details. Lines on the same store, goods, cargo
        /// space, batch and production date therefore accumulate: with stock 5 and two outbound
        /// lines of 3, the first leaves 2 and the second gives -1 and throws.
        /// </summary>
        private void CheckAllowNegativeStorage(InOutStoreBill bill, bool revert)
        {
            var allowNegativeStorages = new Dictionary<long, bool>();
            var storeDetails = new Dictionary<string, StoreDetail>();
            var inStore = bill.InStore;
            if (revert)
            {
                inStore = !inStore;
            }
            foreach (var detail in bill.Details)
            {
                CheckAllowNegativeStorage(detail, inStore, storeDetails, allowNegativeStorages);
            }
        }
        #endregion

        #region private void CheckAllowNegativeStorage(InOutStoreDetail detail, bool inStore, Dictionary<string, StoreDetail> storeDetails, Dictionary<long, bool> allowNegativeStorages)
        /// <summary>
        /// Adds one detail's quantity to a cached running balance and throws if the balance drops
        /// below zero. It changes the detail in place: CargoSpace and Batch become empty when null,
        /// and outbound numbers are negated.
        /// </summary>
        private void CheckAllowNegativeStorage(InOutStoreDetail detail, bool inStore, Dictionary<string, StoreDetail> storeDetails, Dictionary<long, bool> allowNegativeStorages)
        {
            // The store's AllowNegativeStorage flag is read once per store per bill and reused for
            // later details.
            if (!allowNegativeStorages.ContainsKey(detail.Store_ID))
            {
                allowNegativeStorages.Add(detail.Store_ID,
                    BLUtil.GetEntityProperty<Store, bool>(detail.Store_ID, "AllowNegativeStorage", this.Session));
            }
            // Details in stores that allow negative stock are skipped before any normalization or
            // negation, so they stay untouched.
            if (allowNegativeStorages[detail.Store_ID])
            {
                return;
            }
            detail.CargoSpace = detail.CargoSpace ?? string.Empty;
            detail.Batch = detail.Batch ?? string.Empty;
            if (!inStore)
            {
                // Outbound quantities become negative so the single addition below lowers the
                // balance.
                detail.Number = -1 * detail.Number;
            }
            // The key mirrors the query conditions; a null ProductionDate formats as an empty last
            // segment.
            var key = string.Format("{0}_{1}_{2}_{3}_{4}",
                detail.Store_ID, detail.Goods_ID, detail.CargoSpace, detail.Batch, detail.ProductionDate);
            StoreDetail storeDetail = null;
            if (storeDetails.ContainsKey(key))
            {
                storeDetail = storeDetails[key];
            }
            else
            {
                var dmoQuery = new Forks.EnterpriseServices.DomainObjects2.DQuery.DmoQuery(typeof(StoreDetail));
                dmoQuery.Where.Conditions.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.EQ("Store_ID", detail.Store_ID));
                dmoQuery.Where.Conditions.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.EQ("Goods_ID", detail.Goods_ID));
                dmoQuery.Where.Conditions.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.EQ("CargoSpace", detail.CargoSpace ?? string.Empty));
                dmoQuery.Where.Conditions.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.EQ("Batch", detail.Batch ?? string.Empty));
                // A null production date is matched with IsNull instead of an equality condition.
                dmoQuery.Where.Conditions.Add(detail.ProductionDate == null ?
                    Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.IsNull(
                        Forks.EnterpriseServices.DomainObjects2.DQuery.DQExpression.Field("ProductionDate")) :
                    Forks.EnterpriseServices.DomainObjects2.DQuery.DQCondition.EQ("ProductionDate", detail.ProductionDate));
                var list = this.Session.ExecuteList(dmoQuery);
                if (list.Count > 0)
                {
                    // Only the first matching row is used as the starting balance.
                    storeDetail = list[0] as StoreDetail;
                }
                else
                {
                    // With no stored row, the balance starts at zero; this object is only cached
                    // here and is not added to the session.
                    storeDetail = new StoreDetail
                    {
                        Store_ID = detail.Store_ID,
                        Goods_ID = detail.Goods_ID,
                        CargoSpace = detail.CargoSpace,
                        Batch = detail.Batch,
                        ProductionDate = detail.ProductionDate,
                        Number = 0,
                    };
                }
                storeDetails.Add(key, storeDetail);
            }
            // The cached StoreDetail's Number serves as the running balance for all later details
            // with the same key.
            storeDetail.Number += detail.Number;
            if (storeDetail.Number < 0)
            {
                var storeName = BLUtil.GetEntityProperty<Store, string>(detail.Store_ID, "Name", this.Session);
                var goodsName = BLUtil.GetEntityProperty<Goods, string>(detail.Goods_ID, "Name", this.Session);
                throw new Exception(string.Format("当前操作可能导致仓库:{0}货位:{1}中批次:{2}生产日期:{3}的存货:{4}数量为负",
                    storeName, detail.CargoSpace, detail.Batch, detail.ProductionDate, goodsName));
            }
        }
        #endregion

        /// <summary>
        /// Steps run in order: convert, closing-date check, store the serialized bill,
        /// negative-stock check, queue the command. Any exception stops before the command row is
        /// added.
        /// </summary>
        public void InsertBillCommand(UnitedInOutStoreBill unitedBill)
        {
            if (BaseEndBL<StoreEnd>.IsCreatingEnd)
            {
                throw new Exception("操作失败,正在创建成本结转");
            }
            var bill = CreateInOutBillFromUnitedBill(unitedBill, this.Session);
            CheckNotInEnd(bill);
            // This runs before CheckAllowNegativeStorage negates outbound numbers in place, so the
            // serialized copy keeps the numbers as received.
            this.AddBillObject(bill, this.Session);
            CheckAllowNegativeStorage(bill, false);
            var command = new StorageBillCommand();
            command.BillKey = unitedBill.BillKey;
            command.Command = StorageBillCommand.InsertBillCommand;
            this.Session.AddNew(command);
            TouchTimer();
        }

        #region private void CheckNotInEnd(InOutStoreBill bill)
        /// <summary>
        /// Returns silently for a null bill. Each distinct store on the bill is passed once to
        /// CheckStorageBillDate with the bill time, and then the bill's accounting unit is passed
        /// the same way. Each check is guarded by DmoUtil.ExistsDmo for its closing type.
        /// </summary>
        private void CheckNotInEnd(InOutStoreBill bill)
        {
            if (bill == null)
            {
                return;
            }
            if (DmoUtil.ExistsDmo(typeof(StoreEnd)))
            {
                var storeIDList = new List<long>();
                foreach (var detail in bill.Details)
                {
                    if (!storeIDList.Contains(detail.Store_ID))
                    {
                        storeIDList.Add(detail.Store_ID);
                    }
                }
                var storeEndBL = BIFactory.Create<IStoreEndBL>(BCWrapClassType.CreateInstance, this);
                foreach (var storeID in storeIDList)
                {
                    storeEndBL.CheckStorageBillDate(storeID, bill.Time);
                }
            }
            if (DmoUtil.ExistsDmo(typeof(AccountingUnitEnd)))
            {
                var bl = BIFactory.Create<IAccountingUnitEndBL>(BCWrapClassType.CreateInstance, this);
                bl.CheckStorageBillDate(bill.AccountingUnit_ID, bill.Time);
            }
        }
        #endregion

        /// <summary>
        /// Loads the bill stored in this system by key rather than taking data from the caller. It
        /// then runs the closing check and the reversed stock check before queuing.
        /// </summary>
        public void CancelBillCommand(string billKey)
        {
            if (BaseEndBL<StoreEnd>.IsCreatingEnd)
            {
                throw new Exception("操作失败,正在创建成本结转");
            }
            var bill = BIFactory.Create<IInOutStoreBillBL>(BCWrapClassType.CreateInstance, this).Load(billKey);
            if (bill == null)
            {
                throw new Exception("你要撤销的出入库单据在主系统中已不存在");
            }
            CheckNotInEnd(bill);
            // revert = true treats the bill's effect as undone, so an inbound bill's quantities
            // are subtracted.
            CheckAllowNegativeStorage(bill, true);
            var command = new StorageBillCommand();
            command.BillKey = billKey;
            command.Command = StorageBillCommand.CancelBillCommand;
            this.Session.AddNew(command);
            TouchTimer();
        }

        /// <summary>
        /// No closing or creating-end checks apply here; BillKey is empty because the command
        /// targets all stock. The action is logged after queuing.
        /// </summary>
        public void ReCreateStoreDetailCommand()
        {
            var command = new StorageBillCommand();
            command.BillKey = string.Empty;
            command.Command = StorageBillCommand.ReCreateStoreDetailCommand;
            this.Session.AddNew(command);
            TouchTimer();
            LogHelper.LogSuccess(this.Session, "重建库存", 0, string.Empty);
        }

        #region InOutStoreBill CreateInOutBillFromUnitedBill(UnitedInOutStoreBill unitedBill, IDmoSession session)
        /// <summary>
        /// Copies header fields and maps united IDs to local IDs for the accounting unit, each
        /// store and each goods through UnitedInfoUtil.GetIDByUnitedID. Null batch and cargo space
        /// become empty strings. SecondNumber is assigned only when present, and a null Price stays
        /// null.
        /// </summary>
        private InOutStoreBill CreateInOutBillFromUnitedBill(UnitedInOutStoreBill unitedBill, IDmoSession session)
        {
            var inOutBill = new InOutStoreBill();
            inOutBill.BillKey = unitedBill.BillKey;
            inOutBill.BillID = unitedBill.BillID;
            inOutBill.DmoType = unitedBill.DmoType;
            inOutBill.BillName = unitedBill.BillName;
            inOutBill.InStore = unitedBill.InStore;
            inOutBill.Time = unitedBill.Time;
            inOutBill.System = unitedBill.System;
            inOutBill.ReverseCost = unitedBill.ReverseCost;
            inOutBill.AccountingUnit_ID = Quasalia.UnitedInfos.UnitedInfoUtil.GetIDByUnitedID<FendaVan.WPFFrameworks.AccountingUnit>
                (session, unitedBill.AccountingUnit_UnitedID);
            foreach (var unitedDetail in unitedBill.Details)
            {
                var detail = new InOutStoreDetail();
                inOutBill.Details.Add(detail);
                detail.Batch = unitedDetail.Batch ?? string.Empty;
                detail.CargoSpace = unitedDetail.CargoSpace ?? string.Empty;
                detail.Number = unitedDetail.Number;
                if (unitedDetail.SecondNumber != null)
                {
                    detail.SecondNumber = unitedDetail.SecondNumber.Value;
                }
                detail.Price = unitedDetail.Price == null ? (Forks.Utils.Money<decimal>?)null : (Forks.Utils.Money<decimal>)unitedDetail.Price.GetValueOrDefault();
                detail.ProductionDate = unitedDetail.ProductionDate;
                detail.Store_ID = Quasalia.UnitedInfos.UnitedInfoUtil.GetIDByUnitedID<Quasalia.Storage.BO.Store>(session, unitedDetail.Store_UnitedID);
                detail.Goods_ID = Quasalia.UnitedInfos.UnitedInfoUtil.GetIDByUnitedID<Quasalia.Storage.BO.Goods>(session, unitedDetail.Goods_UnitedID);
            }
            return inOutBill;
        }
        #endregion

        #region private void CheckNoStoreEnd(IDmoSession session)
        /// <summary>
        /// Selects at most one StoreEnd ID. Any row means some store closing exists, and the method
        /// throws.
        /// </summary>
        private void CheckNoStoreEnd(IDmoSession session)
        {
            var dq = new Forks.EnterpriseServices.DomainObjects2.DQuery.DQueryDom(new Forks.EnterpriseServices.DomainObjects2.JoinAlias(typeof(StoreEnd)));
            dq.Columns.Add(Forks.EnterpriseServices.DomainObjects2.DQuery.DQSelectColumn.Field("ID"));
            dq.Range = Forks.EnterpriseServices.SqlDoms.SelectRange.Top(1);
            using (var reader = session.ExecuteReader(dq))
            {
                if (reader.Read())
                {
                    throw new Exception("主数据存在仓库结转,不允许执行此操作");
                }
            }
        }
        #endregion

        /// <summary>
        /// Allowed only when no store closing exists at all. The parameters are packed into
        /// BillKey; a null bound formats as empty, so system "A", type 3, no minimum and maximum
        /// 100 give "A|3||100".
        /// </summary>
        public void BatchRemoveCommand(string system, short dmoType, long? minBillID, long? maxBillID)
        {
            if (BaseEndBL<StoreEnd>.IsCreatingEnd)
            {
                throw new Exception("操作失败,正在创建成本结转");
            }
            this.CheckNoStoreEnd(this.Session);
            var command = new StorageBillCommand()
            {
                Command = StorageBillCommand.BatchRemoveCommand
            };
            command.BillKey = string.Format("{0}|{1}|{2}|{3}",
                    system, dmoType, minBillID, maxBillID);
            this.Session.AddNew(command);
            TouchTimer();
            LogHelper.LogSuccess(this.Session, "批量删除出入库单据", 0, command.BillKey);
        }

        #region public void StoreEndCommand(long storeEndID)
        /// <summary>
        /// The closing ID travels as the BillKey text.
        /// </summary>
        public void StoreEndCommand(long storeEndID)
        {
            var command = new StorageBillCommand()
            {
                 Command = StorageBillCommand.StoreEndCommand,
                 BillKey = storeEndID.ToString(),
            };
            this.Session.AddNew(command);
            TouchTimer();
        }
        #endregion

        #region public void StoreEndCancelCommand(long? store_ID, DateTime? startDate, DateTime? endDate)
        public void StoreEndCancelCommand(long? store_ID, DateTime? startDate, DateTime? endDate)
        {
            // Dates are formatted as yyyy-MM-dd and a null part formats as empty, so a null store
            // gives a key starting with "|".
            string billKey = string.Format("{0}|{1:yyyy-MM-dd}|{2:yyyy-MM-dd}", store_ID, startDate, endDate);
            var command = new StorageBillCommand()
            {
                Command = StorageBillCommand.StoreEndCancelCommand,
                BillKey = billKey,
            };
            this.Session.AddNew(command);
            TouchTimer();
        }
        #endregion

        #region private static void TouchTimer()
        /// <summary>
        /// Writes a static flag, so every instance and caller shares it.
        /// </summary>
        private static void TouchTimer()
        {
            Quasalia.Storage.TimerTasks.StorageTimer.NoCommand = false;
        }
        #endregion

        #region private void AddBillObject(InOutStoreBill bill, IDmoSession session)
        /// <summary>
        /// The whole bill, details included, is binary-serialized under its BillKey. It is written
        /// with session.Insert, while commands use AddNew.
        /// </summary>
        private void AddBillObject(InOutStoreBill bill, IDmoSession session)
        {
            var billObject = new InOutStoreBillObject()
            {
                BillKey = bill.BillKey,
                Data = Forks.Utils.Serialization.SerializeUtil.BinSerialize(bill),
            };
            session.Insert(billObject);
        }
        #endregion

        public void AccountingUnitEndCommand(long accountingUnitEndID)
        {
            var command = new StorageBillCommand()
            {
                Command = StorageBillCommand.AccountingUnitEndCommand,
                BillKey = accountingUnitEndID.ToString(),
            };
            this.Session.AddNew(command);
            TouchTimer();
        }

        public void AccountingUnitEndCancelCommand(long accountingUnit_ID, DateTime? startDate, DateTime? endDate)
        {
            // Same packing as StoreEndCancelCommand, but the accounting unit ID is never null.
            string billKey = string.Format("{0}|{1:yyyy-MM-dd}|{2:yyyy-MM-dd}",
                accountingUnit_ID, startDate, endDate);
            var command = new StorageBillCommand()
            {
                Command = StorageBillCommand.AccountingUnitEndCancelCommand,
                BillKey = billKey,
            };
            this.Session.AddNew(command);
            TouchTimer();
        }

        /// <summary>
        /// Requires an existing InOutStoreBill with this key. It stores a fresh serialized copy and
        /// skips the negative-stock check, since only prices are meant to change.
        /// </summary>
        public void UpdateInOutStoreBillPriceCommand(UnitedInOutStoreBill unitedBill)
        {
            if (BaseEndBL<StoreEnd>.IsCreatingEnd)
            {
                throw new Exception("操作失败,正在创建成本结转");
            }
            if (!BLUtil.ExistsDmo<InOutStoreBill>(unitedBill.BillKey, this.Session))
            {
                throw new Exception("你要更新单价的单据在主系统中并不存在");
            }
            var bill = CreateInOutBillFromUnitedBill(unitedBill, this.Session);
            CheckNotInEnd(bill);
            this.AddBillObject(bill, this.Session);
            var command = new StorageBillCommand();
            command.BillKey = unitedBill.BillKey;
            command.Command = StorageBillCommand.UpdateInOutStoreBillPriceCommand;
            this.Session.AddNew(command);
            TouchTimer();
        }
    }
}
