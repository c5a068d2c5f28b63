/*
 * Keeps stock-take bills in line with warehouse stock. On save it rejects details that repeat the
 * same goods, batch, cargo space and production date. On approval it compares counted quantities
 * with stock totals summed from the in/out store view up to the bill date, fills each detail's
 * stock quantity, and stores count minus stock as the difference. Those differences are then
 * posted as an in-store bill through StorageUtil, and unapproval cancels that bill again. The
 * string key from the two GetDetailKey overloads is what matches bill details to grouped stock
 * rows.
 */
using System; 
using System.Collections.Generic;
using System.Data;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.Utils;
using Quasalia.UnitedInfos;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.UnitedInfos.BO;
using Quasalia.Storage.BO.Views;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WPFFrameworks.Utils;

namespace Quasalia.Storage.BL
{
	public class StockTakeBL : BillBL<StockTake>, IStockTakeBL, IStorageInOutStoreBillBL
	{
        #region 逻辑
        /// <summary>
        /// 保存前， 判断是否存在重复的明细
        /// </summary>
        /// <param name="dmo"></param>
        protected override void BeforeSave(StockTake dmo)
        {
            // The base save logic runs first, then any repeated detail key throws and stops the
            // save; the collected key list is not needed here.
            base.BeforeSave(dmo);
            List<string> detailKeys;
            checkDetailsRepeat(dmo, out detailKeys);
        }
        /// <summary>
        /// 反审核时， 清除上查询到的和系统存储的数量
        /// </summary>
        /// <param name="dmo"></param>
        protected override void doUnCheck(StockTake dmo)
        {
            // Only the main stock and difference quantities are reset; the counted quantities
            // stay, so a later approval recomputes from the same counts.
            foreach (var detail in dmo.Details)
            {
                detail.StoreNumber = null;
                detail.Number = null;
            }
            // The base unapproval and Session.Go run before the posted in/out bill is cancelled,
            // so the bill state change is stored before the stock records are removed.
            base.doUnCheck(dmo);
            Session.Go();
            //修改单据状态后 同时要刷新库存盘点单所对应的出入库的单据数据
            ClearStorageInOutStoreBills(dmo);
        }
        /// <summary>
        /// 审核时，判断是否存在重复明细，并查找对应库存表中的数量
        /// </summary>
        /// <param name="dmo"></param>
        protected override void doCheck(StockTake dmo)
        {
            // Stock is summed over all in/out records of the bill's store with Time up to and
            // including the bill Date, so the bill date works as a cutoff.
            DFDataTable dtStore = LoadStoreDetailsGroupByResults(dmo.Store_ID, dmo.Date);

            List<string> detailKeys;
            // Besides rejecting repeats, this returns the keys of the details the user entered,
            // taken before any rows are added below.
            checkDetailsRepeat(dmo, out detailKeys);

            Dictionary<string, DFDataRow> storeDetails = new Dictionary<string, DFDataRow>();
            foreach (DFDataRow row in dtStore.Rows)
            {
                string detailKey = GetDetailKey(row);
                // Dictionary.Add throws if two grouped stock rows format to the same key, so
                // approval fails rather than silently picking one row.
                storeDetails.Add(detailKey, row);
            }
            foreach (StockTake_Detail detail in dmo.Details)
            {
                string detailKey = GetDetailKey(detail);
                if (storeDetails.ContainsKey(detailKey))
                {
                    detail.StoreNumber = (Money<decimal>)storeDetails[detailKey]["Balance"];
                    detail.SecondStoreNumber = (Money<decimal>?)storeDetails[detailKey]["SecondBalance"];
                }
                else
                {
                    // Goods with no matching stock row count as zero stock, so the whole counted
                    // quantity becomes a gain.
                    detail.StoreNumber = 0M;
                    detail.SecondStoreNumber = null;
                }
            }
            // For a full take, every stock group with no detail gets a new detail with TakeNumber
            // 0, so its whole balance is written off; e.g. a balance of 4 gives Number -4 below.
            if (!dmo.IsPartial)
            {
                foreach (var item in storeDetails)
                {
                    if (!detailKeys.Contains(item.Key))
                    {
                        DFDataRow row = item.Value;
                        StockTake_Detail detail = new StockTake_Detail();
                        detail.Goods_ID = (long)row["Goods_ID"];
                        detail.Batch = (string)row["Batch"];
                        detail.CargoSpace = (string)row["CargoSpace"];
                        detail.ProductionDate = (DateTime?)row["ProductionDate"];
                        detail.StoreNumber = (Money<decimal>)row["Balance"];
                        detail.SecondStoreNumber = (Money<decimal>?)row["SecondBalance"];
                        detail.TakeNumber = 0;
                        dmo.Details.Add(detail);
                    }
                }
            }
            foreach (StockTake_Detail detail in dmo.Details)
            {
                // A missing count or stock is treated as 0; e.g. TakeNumber 8 and StoreNumber 10
                // give Number -2, a loss of two.
                detail.Number = (detail.TakeNumber ?? 0) - (detail.StoreNumber ?? 0);
                // SecondNumber is only set when either second quantity exists. Otherwise it is
                // cleared, so a difference from an earlier approval is not posted again.
                if(detail.SecondTakeNumber != null || detail.SecondStoreNumber != null)
                {
                    detail.SecondNumber = (detail.SecondTakeNumber ?? 0) - (detail.SecondStoreNumber ?? 0);
                }
                else
                {
                    detail.SecondNumber = null;
                }
            }
            // The in/out bill is inserted only after the base approval and Session.Go, because
            // InsertStorageInOutStoreBills does nothing unless the bill state counts as checked.
            base.doCheck(dmo);
            Session.Go();
            InsertStorageInOutStoreBills(dmo);
        }
        #endregion 逻辑

        #region 方法
        /// <summary>
        /// 生成用于判断重复的Key
        /// </summary>
        /// <param name="detail"></param>
        /// <returns></returns>
        public static string GetDetailKey(StockTake_Detail detail)
        {
            // Null parts format as empty text, e.g. goods 5, batch "B1", no cargo space and no
            // date give "5_B1__"; the row overload must build the same text for matching to work.
            return string.Format("{0}_{1}_{2}_{3}", detail.Goods_ID, detail.Batch, detail.CargoSpace, detail.ProductionDate);
        }
        /// <summary>
        /// 生成用于判断重复的Key
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static string GetDetailKey(DFDataRow row)
        {
            // Must keep the same field order and format as the detail overload, or no detail would
            // ever match its stock row.
            return string.Format("{0}_{1}_{2}_{3}", row["Goods_ID"], row["Batch"], row["CargoSpace"], row["ProductionDate"]);
        }
        /// <summary>
        /// 检查盘点单单据中的明细的存货、批号、货位组合是否存在，存在则会抛出异常信息提示
        /// </summary>
        /// <param name="dmo"></param>
        /// <param name="keys"></param>
        private static void checkDetailsRepeat(StockTake  dmo, out List<string> keys)
        {
            // A List with Contains makes this quadratic in the number of details, and the first
            // repeat found is the one reported.
            keys = new List<string>();
            foreach(StockTake_Detail detail in dmo.Details)
            {
                string detailKey = GetDetailKey(detail);
                if(keys.Contains(detailKey))
                {
                    // The message shows the goods name instead of the ID, but the repeat test
                    // itself compares by Goods_ID.
                    throw new Exception(string.Format("当前单据存在重复的明细，存货:{0}批号:{1}货位:{2}生产日期{3}", detail.Goods_Name, detail.Batch, detail.CargoSpace, detail.ProductionDate));
                }
                keys.Add(detailKey);
            }
        }
        /// <summary>
        /// 通过仓库和日期查询盘点单进行盘点截止到指定日期当前库存量
        /// </summary>
        /// <param name="storeID">仓库ID</param>
        /// <param name="date">截止日期</param>
        public static DFDataTable LoadStoreDetailsGroupByResults(long storeID, DateTime date)
        {
            //【仓库明细数量】的查询，按【存货、批号、货位、生产日期】分组统计数量，并只读取不为0的数量
            DQueryDom queryDom = new DQueryDom(new JoinAlias(typeof(InOutStoreDetail_View)));
            // Only records of the given store are summed.
            queryDom.Where.Conditions.Add(DQCondition.EQ("Store_ID", storeID));//单据中的仓库
            queryDom.Where.Conditions.Add(DQCondition.LessThanOrEqual("Time", date));//单据的截止时间
            //Goods_ID
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("Goods_ID"));
            queryDom.Columns.Add(DQSelectColumn.Field("Goods_ID"));
            //存货名称
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("Goods_Name"));
            queryDom.Columns.Add(DQSelectColumn.Field("Goods_Name"));
            //存货编码
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("Goods_Code"));
            queryDom.Columns.Add(DQSelectColumn.Field("Goods_Code"));
            //批号
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("Batch"));
            queryDom.Columns.Add(DQSelectColumn.Field("Batch"));
            //货位
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("CargoSpace"));
            queryDom.Columns.Add(DQSelectColumn.Field("CargoSpace"));
            //生产日期
            queryDom.GroupBy.Expressions.Add(DQExpression.Field("ProductionDate"));
            queryDom.Columns.Add(DQSelectColumn.Field("ProductionDate"));
            //余额
            IDQValueExpression sign = DQExpression.LogicCase(DQExpression.EQ(DQExpression.Field("InStore"), DQExpression.Value(1)), DQExpression.Value(1), DQExpression.Value(-1));//正负
            IDQValueExpression BalanceE = DQExpression.Sum(DQExpression.Multiply(DQExpression.Field("Number"), sign));
            //余额
            IDQValueExpression SecondBalanceE = DQExpression.Sum(DQExpression.Multiply(DQExpression.Field("SecondNumber"), sign));
            //只读取不为0的数量
            queryDom.Having.Conditions.Add(DQCondition.Or(DQExpression.InEQ(BalanceE, DQExpression.Value(0)),
                                                                DQExpression.InEQ(SecondBalanceE, DQExpression.Value(0))));


            queryDom.Columns.Add(DQSelectColumn.Create(BalanceE, "Balance"));
            queryDom.Columns.Add(DQSelectColumn.Create(SecondBalanceE, "SecondBalance"));

            // Rows come back ordered by goods name, batch, cargo space and production date;
            // doCheck appends missing stock details in this order.
            queryDom.OrderBy.Expressions.Add(DQOrderByExpression.Create("Goods_Name"));
            queryDom.OrderBy.Expressions.Add(DQOrderByExpression.Create("Batch"));
            queryDom.OrderBy.Expressions.Add(DQOrderByExpression.Create("CargoSpace"));
            queryDom.OrderBy.Expressions.Add(DQOrderByExpression.Create("ProductionDate"));

            DFDataAdapter adapter = new DFDataAdapter(new LoadArguments(queryDom));
            return adapter.Fill();
        }
        #endregion 方法

        #region 属性

        public bool BillIsInStore
        {
            // Always true: a stock-take difference is posted as an in-store bill, with losses
            // carried as negative numbers.
            get { return true; }
        }
        #endregion

        #region IStorageInOutStoreBillBL

        public void ClearStorageInOutStoreBills(object bill)
        {
            short dmoType = DmoTypeIDAttribute.GetID(typeof(StockTake));
            StockTake billInstance = bill as StockTake;
            // The posted bill is found by this bill type's ID, the bill ID and the in-store flag,
            // the same values InsertStorageInOutStoreBills records.
            StorageUtil.CancelInOutStoreBill(dmoType, billInstance.ID, BillIsInStore);
        }

        public void InsertStorageInOutStoreBills(object bill)
        {
            StockTake billInstance = bill as StockTake;
            // Unapproved bills post nothing, so calling this at other times has no effect.
            if (!DmoUtil.BillStateIsChecked(billInstance.BillState))
            {
                return;
            }
            UnitedInOutStoreBill inOutStoreBill = new UnitedInOutStoreBill();
            inOutStoreBill.InStore = true;
            inOutStoreBill.ReverseCost = true;
            inOutStoreBill.BillID = billInstance.ID;
            inOutStoreBill.BillName = "库存盘点单";
            inOutStoreBill.Time = billInstance.Date;
            inOutStoreBill.DmoType = DmoTypeIDAttribute.GetID(billInstance.GetType());
            // The accounting unit may be null, so the nullable lookup is used, while the store ID
            // must resolve.
            inOutStoreBill.AccountingUnit_UnitedID = UnitedInfoUtil.GetNullableUnitedIDByID<AccountingUnit>(Session, billInstance.AccountingUnit_ID);
            long storeUnitedID = UnitedInfoUtil.GetUnitedIDByID<Store>(Session, billInstance.Store_ID);
            foreach (StockTake_Detail billDetail in billInstance.Details)
            {
                // A detail is skipped only when both the main and the second difference are zero
                // or null.
                if ((billDetail.Number == null || billDetail.Number == 0) && (billDetail.SecondNumber == null || billDetail.SecondNumber == 0))
                {
                    continue;//数量和辅助数量两个都为零或null的时候，不用插入到WMS的出入库关系表中。因为同时为0是没意义的。
                }
                UnitedInOutStoreDetail inOutStoreDetail = new UnitedInOutStoreDetail();
                inOutStoreBill.Details.Add(inOutStoreDetail);
                inOutStoreDetail.Batch = billDetail.Batch;
                inOutStoreDetail.CargoSpace = billDetail.CargoSpace;
                inOutStoreDetail.ProductionDate = billDetail.ProductionDate;
                inOutStoreDetail.Goods_UnitedID = UnitedInfoUtil.GetUnitedIDByID<Goods>(Session, billDetail.Goods_ID);
                inOutStoreDetail.Store_UnitedID = storeUnitedID;
                // The signed difference is posted, so a negative value lowers stock even though
                // the bill is marked in-store.
                inOutStoreDetail.Number = (billDetail.Number.Value.Value);
                if (billDetail.SecondNumber != null)
                {
                    inOutStoreDetail.SecondNumber = billDetail.SecondNumber.Value.Value;
                }
            }
            StorageUtil.InsertInOutStoreBill(inOutStoreBill);
        }

        public void UnitedStorageAutoFix(long billID)
        {
            // The bill type and this instance are passed, so the shared fix routine can call back
            // into this class's clear and insert methods.
            StorageUtil.UnitedStorageAutoFix<StockTake>(billID, this);
        }
        #endregion
    }
}
