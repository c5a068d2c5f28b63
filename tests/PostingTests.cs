/*
 * Exercises how bills reach stock: posting, reposting under the same key, cancelling, price
 * updates, batch removal, balance rebuilds, and queries on bills and balances. Exports put work on
 * a command queue that RunTimer processes, and the assertions then read bills, lines, balances,
 * snapshots and the queue. The refusals covered are negative stock in a strict store, dates inside
 * a closed period, unknown united IDs and removal after a closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.Storage.BL;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos.BO;
using Xunit;

namespace Quasalia.Storage.Tests
{
    public class PostingTests
    {
        [Fact]
        public void PostedBillReachesBalancesAndIsStoredWithItsLines()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var screw = db.Goods("螺丝", 201);
                var nut = db.Goods("螺母", 202);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2.5m, 101, 202, 4, 1m));
                db.Post(TestDb.Bill("ERP-2", false, "2026-01-11", 101, 201, 3, 9m));

                var balances = db.List<StoreDetail>().OrderBy(d => d.Goods_ID).ToList();
                // Here there is one balance row per goods, keyed by local ID and filled with store
                // and goods names.
                Assert.Equal(new[] { screw, nut }, balances.Select(d => d.Goods_ID));
                // Screw 10 in and 3 out leaves 7.
                Assert.Equal(new[] { 7m, 4m }, balances.Select(d => d.Number.Value));
                Assert.All(balances, d => Assert.Equal("一号仓", d.Store_Name));
                Assert.Equal(new[] { "螺丝", "螺母" }, balances.Select(d => d.Goods_Name));

                var inBill = db.BL<IInOutStoreBillBL, InOutStoreBill>(bl => bl.Load("ERP-1"));
                Assert.Equal(new decimal?[] { 2.5m, 1m }, inBill.Details.Select(d => d.Price?.Value));
                Assert.All(inBill.Details, d => Assert.Equal(store, d.Store_ID));
                // An out-bill is cost-side: its prices come from the closing.
                var outBill = db.BL<IInOutStoreBillBL, InOutStoreBill>(bl => bl.Load("ERP-2"));
                // The price of 9 sent on the out line is not kept.
                Assert.Null(Assert.Single(outBill.Details).Price);
                // Posting leaves no snapshot and no queued command behind.
                Assert.Empty(db.List<InOutStoreBillObject>());
                Assert.Empty(db.List<StorageBillCommand>());
            }
        }

        [Fact]
        public void RecreatedBalancesMatchTheLines()
        {
            using (var db = new TestDb())
            {
                db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2.5m));
                db.Post(TestDb.Bill("ERP-2", false, "2026-01-11", 101, 201, 3, null));
                var before = db.List<StoreDetail>().Select(d => d.Number.Value).ToList();
                // Corrupts the balance so the rebuild has to recompute it.
                db.Tx(s => s.ExecuteSqlNonQuery("update Storage_StoreDetail set Number=99"));

                // The rebuild is queued, and it recomputes 10 − 3 = 7 from the lines.
                db.Export("ReCreateStoreDetail");
                db.RunTimer();

                var after = Assert.Single(db.List<StoreDetail>());
                Assert.Equal(before, new[] { after.Number.Value });
                Assert.NotNull(after.UpdateTime);
            }
        }

        [Fact]
        public void NegativeStockRefusedOnlyWhereTheStoreDisallowsIt()
        {
            using (var db = new TestDb())
            {
                // allowNegative false makes this store refuse to go below zero.
                db.Store("严格仓", 101, allowNegative: false);
                db.Store("宽松仓", 102);
                db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 5, 1m));
                // Two lines of one bill count against one running balance: 3 + 3 > 5.
                var error = Assert.ThrowsAny<Exception>(() => db.Export("InsertInOutStoreBill", "UnitedBill",
                    TestDb.Bill("ERP-2", false, "2026-01-11", 101, 201, 3, null, 101, 201, 3, null)));
                // The refusal names the goods.
                Assert.Contains("螺丝", error.Message);
                db.Post(TestDb.Bill("ERP-3", false, "2026-01-11", 102, 201, 3, null));
                // The other store allows negative stock: 0 − 3 = −3.
                Assert.Equal(-3m, db.Balance(db.List<Store>()[1].ID, db.List<Goods>()[0].ID));
                // Cancelling the in-bill after stock went out would leave the strict store negative.
                db.Post(TestDb.Bill("ERP-4", false, "2026-01-12", 101, 201, 4, null));
                // With 5 in and 4 out, cancelling the in-bill of 5 would leave −4.
                Assert.ThrowsAny<Exception>(() => db.Export("CancelInOutStoreBill", "BillKey", "ERP-1"));
            }
        }

        [Fact]
        public void PostingRefusesClosedPeriodsAndUnknownUnitedIDs()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 5, 1m));
                db.BL<IStoreEndBL>(bl => bl.CreateEnds(new List<long> { store }, new DateTime(2026, 2, 1)));
                db.RunTimer();

                // Dated inside the closed period, so it is refused.
                Assert.ThrowsAny<Exception>(() => db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-2", true, "2026-01-20", 101, 201, 1, 1m)));
                // Goods united ID 999 matches no goods.
                Assert.ThrowsAny<Exception>(() => db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-3", true, "2026-02-02", 101, 999, 1, 1m)));
                db.Post(TestDb.Bill("ERP-4", true, "2026-02-02", 101, 201, 1, 1m));
                // 5 + 1 = 6.
                Assert.Equal(6m, db.List<StoreDetail>().Single().Number.Value);
            }
        }

        [Fact]
        public void RepostingAKeyReversesTheOldVersionAndCancelReversesAndDeletes()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var screw = db.Goods("螺丝", 201);
                var nut = db.Goods("螺母", 202);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 1m));
                // The same key again reverses the old version's screw line and puts the nut line
                // in its place.
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 202, 4, 1m));
                Assert.Equal(0m, db.Balance(store, screw));
                Assert.Equal(4m, db.Balance(store, nut));

                db.Export("CancelInOutStoreBill", "BillKey", "ERP-1");
                db.RunTimer();
                // The cancel is queued. After the timer, the nut balance is back to 0 and the bill
                // and its lines are deleted.
                Assert.Equal(0m, db.Balance(store, nut));
                Assert.Empty(db.List<InOutStoreBill>());
                Assert.Empty(db.List<InOutStoreDetail>());
                // A key that is no longer present can't be cancelled.
                Assert.ThrowsAny<Exception>(() => db.Export("CancelInOutStoreBill", "BillKey", "ERP-1"));
            }
        }

        [Fact]
        public void PriceUpdateCopiesLineByLineAndKeepsTheSnapshotWhenCountsDiffer()
        {
            using (var db = new TestDb())
            {
                db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                // Updating a key that was never posted is refused.
                Assert.ThrowsAny<Exception>(() => db.Export("UpdateInOutStoreBillPrice", "UnitedBill", TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 3m)));
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 1m, 101, 201, 5, 2m));

                // Same line count, so prices copy across line by line and the quantity stays at 10
                // + 5.
                db.Export("UpdateInOutStoreBillPrice", "UnitedBill", TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 3m, 101, 201, 5, 4m));
                db.RunTimer();
                var bill = db.BL<IInOutStoreBillBL, InOutStoreBill>(bl => bl.Load("ERP-1"));
                Assert.Equal(new decimal?[] { 3m, 4m }, bill.Details.Select(d => d.Price?.Value));
                Assert.Equal(15m, db.List<StoreDetail>().Single().Number.Value);

                // One line against two, so nothing changes and the snapshot stays.
                db.Export("UpdateInOutStoreBillPrice", "UnitedBill", TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 7m));
                db.RunTimer();
                Assert.Single(db.List<InOutStoreBillObject>());
                bill = db.BL<IInOutStoreBillBL, InOutStoreBill>(bl => bl.Load("ERP-1"));
                Assert.Equal(new decimal?[] { 3m, 4m }, bill.Details.Select(d => d.Price?.Value));

                // An update queued behind its bill's cancel drops its snapshot; a failing command holds up no other.
                db.Post(TestDb.Bill("ERP-2", true, "2026-01-11", 101, 201, 7, 1m));
                // An unknown command is put straight on the queue.
                db.Tx(s => s.Insert(new StorageBillCommand { Command = "Unknown", BillKey = "" }));
                db.Export("CancelInOutStoreBill", "BillKey", "ERP-2");
                db.Export("UpdateInOutStoreBillPrice", "UnitedBill", TestDb.Bill("ERP-2", true, "2026-01-11", 101, 201, 7, 5m));
                // 15 + 2 = 17, so ERP-2's 7 were cancelled even with the unknown command still
                // queued.
                db.Post(TestDb.Bill("ERP-3", true, "2026-01-12", 101, 201, 2, 1m));
                Assert.Equal(17m, db.List<StoreDetail>().Single().Number.Value);
                // Only ERP-1's snapshot remains, and ERP-2's update left none.
                Assert.Equal("ERP-1", Assert.Single(db.List<InOutStoreBillObject>()).BillKey);
                // The failing command stays queued.
                Assert.Equal("Unknown", Assert.Single(db.List<StorageBillCommand>()).Command);
            }
        }

        [Fact]
        public void BatchRemovalByRangeRebuildsBalancesAndIsRefusedAfterAClosing()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                // Bills ERP-1 to ERP-3 get BillIDs 1 to 3, each with a quantity equal to its
                // number.
                foreach (var id in new[] { 1, 2, 3 })
                    db.Post(TestDb.Bill("ERP-" + id, true, "2026-01-10", 101, 201, id, 1m));
                var other = TestDb.Bill("ERP-4", true, "2026-01-10", 101, 201, 100, 1m);
                // This bill belongs to another system, so removals for ERP skip it.
                other.System = "CRM";
                db.Post(other);

                // The range 2 to 2 takes ERP-2: 1 + 2 + 3 + 100 − 2 = 104.
                db.Export("BatchRemoveInOutStoreBills", "System", "ERP", "DmoType", (short)7, "MinBillID", 2L, "MaxBillID", 2L);
                db.RunTimer();
                Assert.Equal(new long[] { 1, 3, 4 }, db.List<InOutStoreBill>().Select(b => b.BillID).OrderBy(i => i));
                Assert.Equal(104m, db.List<StoreDetail>().Single().Number.Value);

                // With no upper bound, every ERP bill from 2 up goes, here ERP-3, leaving 104 − 3
                // = 101.
                db.Export("BatchRemoveInOutStoreBills", "System", "ERP", "DmoType", (short)7, "MinBillID", 2L, "MaxBillID", null);
                db.RunTimer();
                Assert.Equal(new long[] { 1, 4 }, db.List<InOutStoreBill>().Select(b => b.BillID).OrderBy(i => i));
                Assert.Equal(2, db.List<InOutStoreDetail>().Count);
                Assert.Equal(101m, db.List<StoreDetail>().Single().Number.Value);

                // The closing alone, before the timer runs, already blocks removal.
                db.BL<IStoreEndBL>(bl => bl.CreateEnds(new List<long> { store }, new DateTime(2026, 2, 1)));
                Assert.ThrowsAny<Exception>(() => db.Export("BatchRemoveInOutStoreBills", "System", "ERP", "DmoType", (short)7, "MinBillID", null, "MaxBillID", null));
            }
        }

        [Fact]
        public void ExistAndQueryNextReadPostedBills()
        {
            using (var db = new TestDb())
            {
                db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                db.Post(TestDb.Bill("ERP-5", true, "2026-01-10", 101, 201, 1, 1m));
                db.Post(TestDb.Bill("ERP-3", true, "2026-01-10", 101, 201, 2, 1m));
                Assert.Equal(true, db.Export("ExistInOutStoreBill", "BillKey", "ERP-3")["Result"]);
                Assert.Equal(false, db.Export("ExistInOutStoreBill", "BillKey", "ERP-4")["Result"]);

                // The next ERP bill of type 7 after BillID 3 is ERP-5, and its lines carry united
                // IDs.
                var next = (UnitedInOutStoreBill)db.Export("QueryNextInOutStoreBill", "System", "ERP", "DmoType", (short)7, "ID", 3L)["Result"];
                Assert.Equal("ERP-5", next.BillKey);
                Assert.Equal(201, Assert.Single(next.Details).Goods_UnitedID);
                Assert.Equal(101, next.Details[0].Store_UnitedID);
                // Nothing follows BillID 5.
                Assert.Null(db.Export("QueryNextInOutStoreBill", "System", "ERP", "DmoType", (short)7, "ID", 5L)["Result"]);
            }
        }

        [Fact]
        public void QueryStoreDetailFiltersAndLimitsToTheUsersOrganizations()
        {
            // This setting limits the user to organization 1.
            using (var db = new TestDb("FendaVan.Web.Pages.Utils.AuthorizeUtil.Organizations=1"))
            {
                db.Store("一号仓", 101);
                db.Store("二号仓", 102);
                // Store 101 belongs to organization 1 and store 102 to organization 2.
                db.Tx(s => s.ExecuteSqlNonQuery("update Storage_Store set Organization_ID=1 where UnitedID=101; update Storage_Store set Organization_ID=2 where UnitedID=102"));
                var group = new GoodsGroup { Name = "五金", Organization_ID = 1 };
                db.BL<IGoodsGroupBL>(bl => bl.Insert(group));
                db.Goods("螺丝", 201, group.ID);
                // Three lines: 1 in store 101 with a production date, 2 in store 101 with batch
                // B1, and 4 in store 102. Each keeps its own balance row.
                var bill = TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 1, 1m, 101, 201, 2, 1m, 102, 201, 4, 1m);
                bill.Details[0].ProductionDate = new DateTime(2025, 12, 1);
                bill.Details[1].Batch = "B1";
                db.Post(bill);

                Func<object[], decimal[]> query = args =>
                    ((UnitedStoreDetail[])db.Export("QueryStoreDetail", args)["List"]).Select(d => d.Number).OrderBy(n => n).ToArray();
                // By default only the stores of organization 1 show.
                Assert.Equal(new[] { 1m, 2m }, query(new object[0]));
                // Turning organization authorization off shows all three rows.
                Assert.Equal(new[] { 1m, 2m, 4m }, query(new object[] { "NotOrganizationAuthorising", true }));
                Assert.Equal(new[] { 4m }, query(new object[] { "NotOrganizationAuthorising", true, "Store_ID", 102L }));
                Assert.Equal(new[] { 2m }, query(new object[] { "Batch", "B1", "Goods_ID", 201L }));
                // A null production date matches rows without one, and the store-102 row is still
                // left out by organization.
                Assert.Equal(new[] { 2m }, query(new object[] { "ProductionDate", null, "CargoSpace", "" }));
                Assert.Equal(new[] { 1m }, query(new object[] { "ProductionDate", new DateTime(2025, 12, 1) }));
                // No row was updated after a time a minute from now.
                Assert.Empty(query(new object[] { "UpdateTime", DateTime.Now.AddMinutes(1) }));
            }
        }
    }
}
