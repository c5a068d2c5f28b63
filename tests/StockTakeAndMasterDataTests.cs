/*
 * Exercises stock takes, goods master data, store rules and balance listing against a fresh
 * database per test through TestDb. Stock seeds one store and two goods from ERP bills, Take
 * builds a take dated between those bills, and Checked saves it, checks it, runs the storage timer
 * and reloads it. Balances and take bills only reflect a check, auto-fix or uncheck after
 * RunTimer, so each test calls the timer before reading them. The tests then check the book
 * numbers, differences and posted bills that a take produces, including full counts, repeated
 * lines, auto-fix and uncheck.
 */
using System;
using System.Linq;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.Storage.BL;
using Quasalia.Storage.BO;
using Xunit;

namespace Quasalia.Storage.Tests
{
    public class StockTakeAndMasterDataTests
    {
        /// <summary>Store 101: 螺丝 10 in on 01-10 and 3 more on 02-10, 螺母 4 in on 01-10.</summary>
        private static long[] Stock(TestDb db)
        {
            // Store and goods get local IDs here, while bills address them by the united IDs 101,
            // 201 and 202; the array holds store, 螺丝, 螺母 in that order.
            var ids = new[] { db.Store("一号仓", 101), db.Goods("螺丝", 201), db.Goods("螺母", 202) };
            db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2m, 101, 202, 4, 1m));
            db.Post(TestDb.Bill("ERP-2", true, "2026-02-10", 101, 201, 3, 2m));
            return ids;
        }

        /// <summary>A take of the store dated 2026-01-31; each line is goods ID, counted number.</summary>
        private static StockTake Take(long store, bool partial, params object[] lines)
        {
            // 2026-01-31 falls after ERP-1 and before ERP-2, so the book number of 螺丝 as of the
            // take is 10, not the current 13.
            var take = new StockTake { Store_ID = store, Date = new DateTime(2026, 1, 31), IsPartial = partial };
            // Arguments come in pairs; each goods ID must be a boxed long, because unboxing with
            // (long) fails on an int, while the counted number goes through Convert and may be any
            // numeric type.
            for (int i = 0; i < lines.Length; i += 2)
                take.Details.Add(new StockTake_Detail { Goods_ID = (long)lines[i], TakeNumber = Convert.ToDecimal(lines[i + 1]) });
            return take;
        }

        /// <summary>Saves and checks the take, runs the timer, and loads it again.</summary>
        private static StockTake Checked(TestDb db, StockTake take)
        {
            // Insert assigns take.ID, which Check then uses; both run in one transaction.
            db.BL<IStockTakeBL>(bl => { bl.Insert(take); bl.Check(take.ID); });
            // The reload comes after the timer so the returned take carries the book numbers and
            // differences the check produced.
            db.RunTimer();
            return db.BL<IStockTakeBL, StockTake>(bl => bl.Load(take.ID));
        }

        /// <summary>
        /// Bills a take posts are told apart from the seeded bills by System "WPF"; the seeded ones
        /// are "ERP".
        /// </summary>
        private static InOutStoreBill[] TakeBills(TestDb db) { return db.List<InOutStoreBill>(DQCondition.EQ("System", "WPF")).ToArray(); }

        [Fact]
        public void PartialCountPostsGainsAndLossesAsOfTheTakeDate()
        {
            using (var db = new TestDb())
            {
                var s = Stock(db);
                // Counting 8 of 螺丝 against a book of 10 gives a difference of -2; the current
                // balance becomes 13 - 2 = 11, and 螺母 is untouched because the take is partial.
                var take = Checked(db, Take(s[0], true, s[1], 8));
                var line = Assert.Single(take.Details);
                Assert.Equal(BillState.Checked, take.BillState);
                Assert.Equal(10m, line.StoreNumber.Value.Value);
                Assert.Equal(-2m, line.Number.Value.Value);
                Assert.Equal(11m, db.Balance(s[0], s[1]));
                Assert.Equal(4m, db.Balance(s[0], s[2]));
                Assert.Equal("WPF_3777_" + take.ID + "_In", Assert.Single(TakeBills(db)).BillKey);
                // A second Check of the same take is refused, and running the timer again
                // afterwards leaves the balance at 11, so the difference is posted once.
                Assert.Contains("已审核", Assert.ThrowsAny<Exception>(() => db.BL<IStockTakeBL>(bl => bl.Check(take.ID))).Message);
                db.RunTimer();
                Assert.Equal(11m, db.Balance(s[0], s[1]));
            }
        }

        [Fact]
        public void RepeatedLineIsRefusedButAnotherProductionDateIsNot()
        {
            using (var db = new TestDb())
            {
                var s = Stock(db);
                // Two lines for the same goods with no production date count as repeated.
                var take = Take(s[0], true, s[1], 8, s[1], 9);
                var ex = Assert.ThrowsAny<Exception>(() => db.BL<IStockTakeBL>(bl => bl.Insert(take)));
                Assert.Contains("重复的明细", ex.Message);
                // The refused insert leaves no take stored.
                Assert.Empty(db.List<StockTake>());

                // With a production date, the second line differs from the first and both lines
                // are stored.
                take.Details[1].ProductionDate = new DateTime(2025, 12, 1);
                db.BL<IStockTakeBL>(bl => bl.Insert(take));
                Assert.Equal(2, db.List<StockTake_Detail>().Count);
            }
        }

        [Fact]
        public void FullCountAddsLossForUncountedStockAndPostsNoEqualLine()
        {
            using (var db = new TestDb())
            {
                var s = Stock(db);
                var washer = db.Goods("垫片", 203);
                // 0.1 + 0.2 - 0.3 is no stock at all: nothing to count, no line to add.
                db.Post(TestDb.Bill("ERP-3", true, "2026-01-10", 101, 203, 0.1m, 1m, 101, 203, 0.2m, 1m));
                db.Post(TestDb.Bill("ERP-4", false, "2026-01-11", 101, 203, 0.3m, null));

                // A full count lists only 螺丝, counted at its book number of 10, so it gets no
                // difference; 螺母 is added with count 0, book 4 and difference -4, and the washer
                // gets no line because its book number is 0.
                var take = Checked(db, Take(s[0], false, s[1], 10));
                Assert.Equal(new[] { s[1], s[2] }, take.Details.Select(d => d.Goods_ID).OrderBy(g => g));
                var added = take.Details.Single(d => d.Goods_ID == s[2]);
                Assert.Equal(new[] { 0m, 4m, -4m }, new[] { added.TakeNumber, added.StoreNumber, added.Number }.Select(m => m.Value.Value));
                // The one take bill holds only the 螺母 loss; the equal 螺丝 line posts nothing and
                // its balance stays 13.
                Assert.Equal(s[2], Assert.Single(Assert.Single(TakeBills(db)).Details).Goods_ID);
                Assert.Equal(0m, db.Balance(s[0], s[2]));
                Assert.Equal(13m, db.Balance(s[0], s[1]));
                Assert.Equal(0m, db.Balance(s[0], washer));
            }
        }

        [Fact]
        public void AutoFixPostsTheTakeAgainAndUnCheckCancelsIt()
        {
            using (var db = new TestDb())
            {
                var s = Stock(db);
                // Book 10 and count 15 give a difference of 5, so the balance goes from 13 to 18.
                var take = Take(s[0], true, s[1], 15);
                take.Details[0].SecondTakeNumber = 5m;
                take = Checked(db, take);
                Assert.Equal(18m, db.Balance(s[0], s[1]));
                // After the edited difference of 7 is saved, auto-fix reposts the take, giving 13
                // + 7 = 20 instead of adding to 18.
                take.Details[0].Number = 7m;
                db.BL<IStockTakeBL>(bl => { bl.Update(take); ((IStorageInOutStoreBillBL)bl).UnitedStorageAutoFix(take.ID); });
                db.RunTimer();
                Assert.Equal(20m, db.Balance(s[0], s[1]));

                // Unchecking removes the take bill, restores the balance to 13 and clears the book
                // numbers and differences on the lines.
                db.BL<IStockTakeBL>(bl => bl.UnCheck(take.ID));
                db.RunTimer();
                take = db.BL<IStockTakeBL, StockTake>(bl => bl.Load(take.ID));
                Assert.Equal(BillState.UnChecked, take.BillState);
                Assert.Null(take.Details[0].StoreNumber);
                Assert.Null(take.Details[0].Number);
                Assert.Equal(13m, db.Balance(s[0], s[1]));
                Assert.Empty(TakeBills(db));

                // The second count is cleared before checking again: no second difference is posted.
                take.Details[0].SecondTakeNumber = null;
                db.BL<IStockTakeBL>(bl => { bl.Update(take); bl.Check(take.ID); });
                db.RunTimer();
                Assert.Null(Assert.Single(Assert.Single(TakeBills(db)).Details).SecondNumber);
            }
        }

        [Fact]
        public void GoodsLoadWithClassTreeGroupAndOrganization()
        {
            using (var db = new TestDb())
            {
                // The organization is inserted straight through the session, with no BL.
                var org = new Organization { Name = "总部" };
                db.Tx(session => session.Insert(org));
                var root = new GoodsClass { Name = "五金" };
                db.BL<IGoodsClassBL>(bl => bl.Insert(root));
                var child = new GoodsClass { Name = "紧固件", ParentID = root.ID };
                db.BL<IGoodsClassBL>(bl => bl.Insert(child));
                var group = new GoodsGroup { Name = "甲组", Organization_ID = org.ID };
                db.BL<IGoodsGroupBL>(bl => bl.Insert(group));
                var one = new GoodsExtendedClassI { Name = "进口" };
                db.BL<IGoodsExtendedClassIBL>(bl => bl.Insert(one));
                var two = new GoodsExtendedClassII { Name = "大件" };
                db.BL<IGoodsExtendedClassIIBL>(bl => bl.Insert(two));
                var sub = new GoodsExtendedClassII { Name = "超大件", ParentID = two.ID };
                db.BL<IGoodsExtendedClassIIBL>(bl => bl.Insert(sub));
                var id = db.Goods("螺丝", 201, group.ID);
                db.BL<IGoodsBL>(bl =>
                {
                    var goods = bl.Load(id);
                    goods.GoodsClass_ID = child.ID; goods.GoodsExtendedClassI_ID = one.ID; goods.GoodsExtendedClassII_ID = sub.ID;
                    bl.Update(goods);
                });

                var node = db.BL<IGoodsClassBL, GoodsClass>(bl => bl.Load(child.ID));
                // The child sits at depth 2, so its first tree level is the root and its third is
                // empty.
                Assert.Equal(2, node.Depth);
                Assert.Equal(new long?[] { root.ID, child.ID, null }, new[] { node.TreeDeep1ID, node.TreeDeep2ID, node.TreeDeep3ID });
                Assert.Equal(new[] { "五金", "紧固件" }, new[] { node.ParentName, node.TreeDeep2Name });
                Assert.Equal(sub.ID, db.BL<IGoodsExtendedClassIIBL, GoodsExtendedClassII>(bl => bl.Load(sub.ID)).TreeDeep2ID);
                var g = db.BL<IGoodsBL, Goods>(bl => bl.Load(id));
                // Tree names carry one ideographic space for the second level and none for the
                // first; the goods take their organization from their group, which is the only
                // place it was set.
                Assert.Equal(new[] { "紧固件", "　紧固件", "进口", "　超大件", "甲组" },
                    new[] { g.GoodsClass_Name, g.GoodsClass_TreeName, g.GoodsExtendedClassI_TreeName, g.GoodsExtendedClassII_TreeName, g.GoodsGroup_Name });
                Assert.Equal(root.ID, g.GoodsClass_TreeDeep1ID);
                Assert.Equal(org.ID, g.Organization_ID);
                Assert.Equal("总部", db.BL<IGoodsGroupBL, GoodsGroup>(bl => bl.Load(group.ID)).Organization_Name);

                db.BL<IGoodsBL>(bl => bl.Delete(id));
                // After Delete, Load returns null instead of throwing.
                Assert.Null(db.BL<IGoodsBL, Goods>(bl => bl.Load(id)));
            }
        }

        [Fact]
        public void StoreAllowsNegativeStockUnlessToldOtherwise()
        {
            using (var db = new TestDb())
            {
                // AllowNegativeStorage is left unset here, and the outgoing bill still drives the
                // balance to -3.
                var store = new Store { Name = "一号仓", Code = "S1", UnitedID = 101 };
                db.BL<IStoreBL>(bl => bl.Insert(store));
                var goods = db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", false, "2026-01-10", 101, 201, 3, null));
                Assert.Equal(-3m, db.Balance(store.ID, goods));

                db.BL<IStoreBL>(bl => { var s = bl.Load(store.ID); s.AllowNegativeStorage = false; bl.Update(s); });
                // Export is called without the timer, so the refusal of the outgoing bill comes
                // from the export itself once negative stock is off.
                var ex = Assert.ThrowsAny<Exception>(() => db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-2", false, "2026-01-11", 101, 201, 1, null)));
                Assert.Contains("数量为负", ex.Message);
            }
        }

        [Fact]
        public void LoadAllListsEveryBalanceRow()
        {
            using (var db = new TestDb())
            {
                var s = Stock(db);
                db.Store("二号仓", 102);
                db.Post(TestDb.Bill("ERP-3", true, "2026-01-10", 102, 201, 5, 2m));
                // LoadAll returns an untyped list; the rows come ordered by store and then goods:
                // 13 and 4 in the first store, 5 in the second.
                var rows = db.BL<IStoreDetailBL, System.Collections.IList>(bl => bl.LoadAll()).Cast<StoreDetail>().ToList();
                Assert.Equal(new[] { 13m, 4m, 5m }, rows.Select(r => r.Number.Value));
                Assert.Equal(new[] { "一号仓", "一号仓", "二号仓" }, rows.Select(r => r.Store_Name));
            }
        }
    }
}
