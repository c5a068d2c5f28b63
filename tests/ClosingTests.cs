/*
 * Drives store and accounting-unit closings end to end through the test database. Each test posts
 * bills, creates a closing and runs the timer to carry it out, then reads back the closing's
 * detail lines, the prices written onto bill lines and the cost price on store balances. Small
 * helpers fetch one closing line, flatten its ten figures into a fixed order, and read a bill's
 * first line price or a goods' single balance. Every test builds its own TestDb in a using block,
 * so no state passes between tests. Closings and cancels are followed by RunTimer before any price
 * is read.
 */
using System;
using System.Linq;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BL;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos.BO;
using Xunit;

namespace Quasalia.Storage.Tests
{
    public class ClosingTests
    {
        /// <summary>
        /// Closing dates. A bill dated on the closing date itself falls into the next period, as
        /// ERP-6 of the first test and ERP-3 of the fifth show.
        /// </summary>
        static readonly DateTime Feb = new DateTime(2026, 2, 1), Mar = new DateTime(2026, 3, 1);

        /// <summary>
        /// Single throws unless the closing has exactly one line for the goods, so each goods must
        /// appear once per closing.
        /// </summary>
        static StoreEnd_Detail Line(TestDb db, long endID, long goodsID)
        {
            return db.List<StoreEnd_Detail>(DQCondition.EQ("StoreEnd_ID", endID), DQCondition.EQ("Goods_ID", goodsID)).Single();
        }

        /// <summary>
        /// The order is opening number and money, in number and money, out number, price and money,
        /// then closing number, money and price. A figure never set stays null, as the opening
        /// figures do on a first closing.
        /// </summary>
        static decimal?[] Values(StoreEnd_Detail d)
        {
            return new[] { d.BeforeNumber?.Value, d.BeforeMoney?.Value, d.AddNumber?.Value, d.AddMoney?.Value, d.DecNumber?.Value,
                d.DecPrice?.Value, d.DecMoney?.Value, d.Number?.Value, d.Money?.Value, d.Price?.Value };
        }

        /// <summary>
        /// Price on the bill's lowest-ID line, which for the one-line bills read here is its only
        /// line. Null means no closing has priced it.
        /// </summary>
        static decimal? Price(TestDb db, string billKey)
        {
            return db.List<InOutStoreDetail>(DQCondition.EQ("BillKey", billKey)).OrderBy(d => d.ID).First().Price?.Value;
        }

        /// <summary>
        /// Single assumes the goods has one balance row, which holds for the one-store tests that
        /// call this.
        /// </summary>
        static decimal? CostPrice(TestDb db, long goodsID)
        {
            return db.List<StoreDetail>(DQCondition.EQ("Goods_ID", goodsID)).Single().CostPrice?.Value;
        }

        // Closes the store at the date, runs the timer, and gives the closing's ID.
        static long Close(TestDb db, long storeID, DateTime date)
        {
            db.BL<IStoreEndBL>(bl => bl.CreateEnds(new[] { storeID }, date));
            db.RunTimer();
            // Takes the highest ID as the closing just made, which assumes the newest closing has
            // the highest ID.
            return db.List<StoreEnd>().Max(e => e.ID);
        }

        static UnitedInOutStoreBill With(UnitedInOutStoreBill bill, bool reverseCost, long? unit = null)
        {
            // ReverseCost marks a bill that undoes another. An in-bill with it set (a sales
            // return) is priced by the closing and taken off the out totals. An out-bill with it
            // set (a purchase return) keeps its price and is taken off the in totals, as ERP-4 and
            // ERP-5 of the first test show.
            bill.ReverseCost = reverseCost;
            // Null leaves the bill without an accounting unit. Bills name the unit by its united
            // ID.
            bill.AccountingUnit_UnitedID = unit;
            return bill;
        }

        static long Unit(TestDb db, string name, long unitedID)
        {
            var unit = new AccountingUnit { Name = name, UnitedID = unitedID };
            // The insert runs inside a transaction, and the generated ID is read after it.
            return db.Tx(s => { s.Insert(unit); return unit.ID; });
        }

        [Fact]
        public void StoreClosingAveragesCostAndPricesCostSideLines()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var screw = db.Goods("螺丝", 201);
                var nut = db.Goods("螺母", 202);
                // ERP-1 has two lines, screw 10 at 10 and nut 4 at 5. After the key, the in-flag
                // and the date, the arguments repeat store, goods, number and price for each line.
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-05", 101, 201, 10, 10m, 101, 202, 4, 5m));
                db.Post(TestDb.Bill("ERP-2", true, "2026-01-10", 101, 201, 20, 25m));
                db.Post(TestDb.Bill("ERP-3", false, "2026-01-15", 101, 201, 12, 99m));
                db.Post(With(TestDb.Bill("ERP-4", true, "2026-01-20", 101, 201, 2, 99m), true));
                db.Post(With(TestDb.Bill("ERP-5", false, "2026-01-25", 101, 201, 6, 25m), true));
                // Dated on the closing date, so it is left out of this closing and stays unpriced.
                db.Post(TestDb.Bill("ERP-6", false, "2026-02-01", 101, 201, 1, null));

                var end = Close(db, store, Feb);
                // In 30 costing 600 less a purchase return of 6 costing 150; out 12 less a sales return of 2.
                Assert.Equal(new decimal?[] { null, null, 24m, 450m, 10m, 18.75m, 187.5m, 14m, 262.5m, 18.75m }, Values(Line(db, end, screw)));
                // The nut only came in, so out number and money stay null while the out price
                // still holds 20 / 4 = 5.
                Assert.Equal(new decimal?[] { null, null, 4m, 20m, null, 5m, null, 4m, 20m, 5m }, Values(Line(db, end, nut)));
                // Cost-side lines take the average, so ERP-3 and the ERP-4 sales return get 18.75.
                // The in-bills and the ERP-5 purchase return keep their own prices, and ERP-6
                // stays unpriced.
                Assert.Equal(new decimal?[] { 10m, 25m, 18.75m, 18.75m, 25m, null }, Enumerable.Range(1, 6).Select(i => Price(db, "ERP-" + i)));
                // The closing price is also written back to each balance as its cost price.
                Assert.Equal(new decimal?[] { 18.75m, 5m }, new[] { CostPrice(db, screw), CostPrice(db, nut) });
            }
        }

        [Fact]
        public void AccountingUnitClosingTakesItsBillsAcrossStores()
        {
            // This setting makes accounting units, not stores, the closing target.
            using (var db = new TestDb("Quasalia.Storage.StorageConfig.EndTarget=会计单位"))
            {
                db.Store("一号仓", 101);
                db.Store("二号仓", 102);
                db.Goods("螺丝", 201);
                var unit = Unit(db, "甲公司", 301);
                Unit(db, "乙公司", 302);
                // ERP-1 and ERP-3 belong to unit 301, and ERP-2 and ERP-4 to unit 302, which is
                // never closed.
                db.Post(With(TestDb.Bill("ERP-1", true, "2026-01-05", 101, 201, 10, 10m, 102, 201, 10, 20m), false, 301));
                db.Post(With(TestDb.Bill("ERP-2", true, "2026-01-06", 101, 201, 10, 90m), false, 302));
                db.Post(With(TestDb.Bill("ERP-3", false, "2026-01-10", 102, 201, 5, null), false, 301));
                db.Post(With(TestDb.Bill("ERP-4", false, "2026-01-10", 101, 201, 5, null), false, 302));
                // Only unit 301 is closed, yet its bills in both stores feed one average.
                db.BL<IAccountingUnitEndBL>(bl => bl.CreateEnds(new[] { unit }, Feb));
                db.RunTimer();
                var end = db.List<AccountingUnitEnd>().Single().ID;
                // In 20 costing 300 in both stores, out 5: unit 302's bills stay out.
                Assert.Equal(new decimal?[] { 15m, null }, new[] { Price(db, "ERP-3"), Price(db, "ERP-4") });
                // With no ID the export returns the first closing, carrying the unit's united ID
                // and the closing price for each goods.
                var next = (UnitedAccountingUnitEnd)db.Export("GetNextAccountingUnitEnd")["Result"];
                Assert.Equal(new object[] { end, 301L, 201L, 15m }, new object[] { next.ID, next.AccountingUnit_ID, next.Details.Single().Goods_ID, next.Details.Single().DecPrice });
                // Asking past the last closing gives a result map with no Result key.
                Assert.False(db.Export("GetNextAccountingUnitEnd", "ID", end).ContainsKey("Result"));
                // A bill for the closed unit dated before its last closing is refused at insert,
                // and the message names that closing date.
                var ex = Assert.Throws<Exception>(() => db.Export("InsertInOutStoreBill", "UnitedBill", With(TestDb.Bill("ERP-5", true, "2026-01-31", 102, 201, 1, 1m), false, 301)));
                Assert.Equal("您要操作的出入库单据日期必须大于该会计单位最后结转日期2026-2-1", ex.Message);

                // Cancelling and then running the timer removes the prices the closing wrote, and
                // the cancelled closing's ID is recorded.
                db.BL<IAccountingUnitEndBL>(bl => bl.CancelEnd(end));
                db.RunTimer();
                Assert.Null(Price(db, "ERP-3"));
                Assert.Equal(new[] { end }, db.List<CanceledAccountingUnitEnd>().Select(c => c.ID));
            }
        }

        [Fact]
        public void NextStoreEndPagesByIDWithUnitedIDs()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-05", 101, 201, 10, 10m));
                var first = Close(db, store, Feb);
                // Closing again with no new bills still gives the goods a line, carrying the price
                // 100 / 10 = 10.
                var second = Close(db, store, Mar);
                // Paging with no ID starts at the oldest closing.
                Assert.Equal(first, ((UnitedStoreEnd)db.Export("GetNextStoreEnd")["Result"]).ID);
                var next = (UnitedStoreEnd)db.Export("GetNextStoreEnd", "ID", first)["Result"];
                // The next closing reports the store's united ID 101. It starts where the previous
                // closing ended and ends at its own date.
                Assert.Equal(new object[] { second, 101L, Feb, Mar, 201L, 10m },
                    new object[] { next.ID, next.Store_ID, next.StartDate, next.EndDate, next.Details.Single().Goods_ID, next.Details.Single().DecPrice });
                Assert.False(db.Export("GetNextStoreEnd", "ID", second).ContainsKey("Result"));
            }
        }

        [Fact]
        public void EndTargetFollowsSettingsAndRefusesMixedClosings()
        {
            using (var db = new TestDb())
            {
                // With no setting, stores are the closing target.
                Assert.Equal("仓库", db.Export("GetEndTarget")["Result"]);
                db.Tx(s => Util.CheckEndTarget("仓库"));
                var ex = Assert.Throws<Exception>(() => db.Tx(s => Util.CheckEndTarget("会计单位")));
                Assert.Equal("当前的结转对象是仓库，不能执行会计单位结转操作", ex.Message);
                var unit = Unit(db, "甲公司", 301);
                // Once an accounting-unit closing exists, even the store check fails, so the two
                // kinds can't be mixed.
                db.BL<IAccountingUnitEndBL>(bl => bl.CreateEnds(new[] { unit }, Feb));
                ex = Assert.Throws<Exception>(() => db.Tx(s => Util.CheckEndTarget("仓库")));
                Assert.Equal("当前你使用的是仓库结转，但系统存在会计单位结转", ex.Message);
            }
        }

        [Fact]
        public void NextClosingStartsFromLastAndOnlyTheLastIsAdjustedOrCancelled()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var screw = db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-05", 101, 201, 10, 10m));
                db.Post(TestDb.Bill("ERP-2", false, "2026-01-15", 101, 201, 4, null));
                // First closing: 10 in at 10 and 4 out, leaving 6 worth 60.
                var first = Close(db, store, Feb);
                db.Post(TestDb.Bill("ERP-3", true, "2026-02-01", 101, 201, 6, 20m));
                db.Post(TestDb.Bill("ERP-4", false, "2026-02-15", 101, 201, 2, null));
                var second = Close(db, store, Mar);
                // Opening 6/60 plus in 6/120 gives (60 + 120) / 12 = 15. Out 2 costs 30, leaving
                // 10 worth 150.
                Assert.Equal(new decimal?[] { 6m, 60m, 6m, 120m, 2m, 15m, 30m, 10m, 150m, 15m }, Values(Line(db, second, screw)));
                // The start date is the previous closing's date.
                Assert.Equal(Feb, db.List<StoreEnd>(DQCondition.EQ("ID", second)).Single().StartDate);
                Assert.Equal(new decimal?[] { 10m, 15m, 15m }, new[] { Price(db, "ERP-2"), Price(db, "ERP-4"), CostPrice(db, screw) });

                var old = Line(db, first, screw).ID;
                // Only the store's last closing may have its price adjusted.
                var ex = Assert.Throws<Exception>(() => db.BL<IStoreEndBL>(bl => bl.AdjustPrice(old, 12m)));
                Assert.Equal("要调整成本的结转不是该仓库最后的结转", ex.Message);
                var last = Line(db, second, screw).ID;
                db.BL<IStoreEndBL>(bl => bl.AdjustPrice(last, 12m));
                var line = Line(db, second, screw);
                // The adjusted price replaces the average for the closing price and money, 10 × 12
                // = 120.
                Assert.Equal(new decimal?[] { 12m, 12m, 120m }, new[] { line.AdjustPrice?.Value, line.Price?.Value, line.Money?.Value });
                ex = Assert.Throws<Exception>(() => db.BL<IStoreEndBL>(bl => bl.CancelEnd(first)));
                Assert.Equal("只能撤销当前仓库的最后一次结转", ex.Message);
                db.BL<IStoreEndBL>(bl => bl.CancelEnd(second));
                // The earlier closing is the last one as soon as the cancel returns, before the
                // timer runs.
                Assert.True(db.BL<IStoreEndBL, bool>(bl => bl.IsLastEnd(first)));
                db.RunTimer();
                // After the timer, the prices from the cancelled closing are gone and the cost
                // price goes back to the first closing's 10.
                Assert.Equal(new decimal?[] { 10m, null, 10m }, new[] { Price(db, "ERP-2"), Price(db, "ERP-4"), CostPrice(db, screw) });
                Assert.Equal(new[] { second }, db.List<CanceledStoreEnd>().Select(c => c.ID));

                // Cancelling the remaining closing leaves no prices at all.
                db.BL<IStoreEndBL>(bl => bl.CancelEnd(first));
                db.RunTimer();
                Assert.Equal(new decimal?[] { null, null }, new[] { Price(db, "ERP-2"), CostPrice(db, screw) });
            }
        }

        [Fact]
        public void CreateEndsRefusals()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                // Export queues the bill without running the timer, so a command is still pending.
                db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-1", false, "2026-01-05", 101, 201, 3, null));
                // Close throws inside CreateEnds, before reaching its own RunTimer.
                var ex = Assert.Throws<Exception>(() => Close(db, store, Feb));
                Assert.Equal("还有库存更新操作没有执行完毕，不能结转", ex.Message);
                db.RunTimer();
                // Once the out-bill of 3 is processed with no stock, the balance is negative and
                // closing is refused, naming the goods.
                ex = Assert.Throws<Exception>(() => Close(db, store, Feb));
                Assert.Equal("存货螺丝结存数量小于零，系统无法处理", ex.Message);
                // An ID with no store behind it is refused.
                ex = Assert.Throws<Exception>(() => Close(db, store + 1, Feb));
                Assert.Equal("ID为" + (store + 1) + "的仓库不存在", ex.Message);
                // An in of 5 brings the balance to 2, so the closing then goes through.
                db.Post(TestDb.Bill("ERP-2", true, "2026-01-01", 101, 201, 5, 1m));
                Close(db, store, Feb);
                // A second closing at the same date is refused, because each closing must come
                // later than the last.
                ex = Assert.Throws<Exception>(() => Close(db, store, Feb));
                Assert.Equal("本次结转时间必须上次结转时间之后", ex.Message);
                // Bill dates before the last closing are refused, and a date equal to it passes.
                ex = Assert.Throws<Exception>(() => db.BL<IStoreEndBL>(bl => bl.CheckStorageBillDate(store, Feb.AddDays(-1))));
                Assert.Equal("您要操作的出入库单据日期必须大于该仓库最后结转日期2026-2-1", ex.Message);
                db.BL<IStoreEndBL>(bl => bl.CheckStorageBillDate(store, Feb));
            }
        }
    }
}
