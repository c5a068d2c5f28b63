/*
 * Runs the console host and its install step against a test database. One test feeds the host JSON
 * requests through a replaced standard input and reads its answers from a replaced standard
 * output. The others call Program.Handle or Program.Install directly and then check tables,
 * indexes, role rows and a view. Column turns any one-column query into a sorted string list by
 * joining it with SQLite's group_concat, and Indexes and Roles build on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.Storage.BL;
using Quasalia.Storage.BO;
using Quasalia.Storage.BO.Views;
using Xunit;

namespace Quasalia.Storage.Tests
{
    public class InstallTests
    {
        /// <summary>Standard input for the host; a "wait" line waits until the timer has emptied the queue.</summary>
        private class Input : TextReader
        {
            /// <summary>
            /// Lines still to hand out. Once the queue is empty, ReadLine returns null, which ends
            /// the input.
            /// </summary>
            private readonly Queue<string> mLines;
            private readonly Func<bool> mDone;
            public Input(Func<bool> done, params string[] lines) { mDone = done; mLines = new Queue<string>(lines); }
            public override string ReadLine()
            {
                var line = mLines.Count == 0 ? null : mLines.Dequeue();
                // A wait line becomes an empty line once mDone holds. If mDone doesn't hold within
                // 10 seconds, the literal wait line is passed on.
                return line == "wait" && SpinWait.SpinUntil(mDone, 10000) ? "" : line;
            }
        }

        /// <summary>The values of one column, sorted.</summary>
        private static List<string> Column(TestDb db, string sql)
        {
            // group_concat gives null when the query has no rows, which the next line turns into
            // an empty list.
            var text = db.Tx(s => (string)s.ExecuteSqlScalar("select group_concat(v, '|') from (" + sql + ")"));
            // Ordinal sorting keeps the comparison independent of culture.
            return (text ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries).OrderBy(v => v, StringComparer.Ordinal).ToList();
        }

        private static List<string> Indexes(TestDb db)
        {
            return Column(db, "select name as v from sqlite_master where type = 'index'");
        }

        private static List<string> Roles(TestDb db)
        {
            // Each role is its plugin and group joined by a colon.
            return Column(db, "select Plugin || ':' || RoleGroup as v from WPF_UserRoles");
        }

        [Fact]
        public void HostPostsThroughItsTimerAndStopsItAtTheEnd()
        {
            using (var db = new TestDb())
            {
                db.Store("一号仓", 101);
                db.Goods("螺丝", 201);
                // Serialized with the host's own JSON options so that it reads back as the same
                // bill.
                var bill = System.Text.Json.JsonSerializer.Serialize(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2.5m), Host.Program.Json);
                var output = new StringWriter();
                var stdin = Console.In;
                var stdout = Console.Out;
                // The queue check lets the query run only after the timer has handled the insert.
                // Keys in space are a name and a type joined by a colon.
                Console.SetIn(new Input(() => db.List<StorageBillCommand>().Count == 0,
                    "{\"export\":\"InsertInOutStoreBill\",\"space\":{\"UnitedBill:Quasalia.UnitedInfos.BO.UnitedInOutStoreBill\":" + bill + "}}",
                    "wait",
                    "{\"export\":\"QueryStoreDetail\",\"space\":{\"Store_ID:Int64\":101}}"));
                Console.SetOut(output);
                // Main returns 0 once input runs out, and the streams are restored even if it
                // fails.
                try { Assert.Equal(0, Host.Program.Main(new[] { db.File })); }
                finally { Console.SetIn(stdin); Console.SetOut(stdout); }
                // The last output line answers the query.
                var answers = output.ToString().Trim().Split('\n');
                Assert.Contains("\"Goods_Name\":\"螺丝\"", answers.Last());
                Assert.Contains("\"Number\":10", answers.Last());

                Thread.Sleep(1000); // a tick that was running when the host stopped the timer still finishes
                // With the timer stopped, this insert's command stays queued.
                db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-2", true, "2026-01-11", 101, 201, 1, 1m));
                Thread.Sleep(1500);
                Assert.Single(db.List<StorageBillCommand>());
            }
        }

        [Fact]
        public void ResetFromTheHostEmptiesEveryStorageTable()
        {
            // Every table the reset should empty; the setup below gives each at least one row.
            var types = new[] { typeof(Goods), typeof(Store), typeof(FendaVan.WPFFrameworks.AccountingUnit), typeof(InOutStoreBill),
                typeof(InOutStoreBillObject), typeof(InOutStoreDetail), typeof(StorageBillCommand), typeof(StoreDetail),
                typeof(StoreEnd), typeof(StoreEnd_Detail), typeof(StockTake_Detail), typeof(StockTake) };
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var goods = db.Goods("螺丝", 201);
                db.Tx(s => s.Insert(new FendaVan.WPFFrameworks.AccountingUnit { Name = "总部" }));
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2.5m));
                db.BL<IStoreEndBL>(bl => bl.CreateEnds(new[] { store }, new DateTime(2026, 2, 1)));
                db.RunTimer();
                var take = new StockTake { Store_ID = store, Date = new DateTime(2026, 2, 5) };
                take.Details.Add(new StockTake_Detail { Goods_ID = goods, TakeNumber = 9m });
                db.BL<IStockTakeBL>(bl => bl.Insert(take));
                // Exported but not processed, this bill leaves its queued command and snapshot in
                // place.
                db.Export("InsertInOutStoreBill", "UnitedBill", TestDb.Bill("ERP-2", true, "2026-02-10", 101, 201, 1, 1m));
                // Counts the rows of one type through a query run in a transaction.
                Func<Type, int> count = t => db.Tx(s => s.ExecuteList(new DmoQuery(t)).Count);
                Assert.All(types, t => Assert.True(count(t) > 0, t.Name));

                // The static call returns nothing, which is answered as the JSON null.
                Assert.Equal("null", Host.Program.Handle("{\"static\":\"Quasalia.MainSystemUnitedInfos.MainSystemUnitedInfoInit.Reset\",\"args\":[]}"));
                Assert.All(types, t => Assert.True(count(t) == 0, t.Name));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RemoveGoodsNameUniqueDropsOnlyTheGoodsNameIndex(bool olderDb)
        {
            using (var db = new TestDb())
            {
                // A fresh install has no unique goods-name index, and the olderDb case adds one by
                // hand.
                var installed = Indexes(db);
                Assert.DoesNotContain("UQ_Storage_Goods_Name", installed);
                if (olderDb)
                {
                    db.Tx(s => s.ExecuteSqlNonQuery("CREATE UNIQUE INDEX UQ_Storage_Goods_Name ON Storage_Goods (Name)"));
                    Assert.Contains("UQ_Storage_Goods_Name", Indexes(db));
                }
                // Installing over either database gives back the fresh set of indexes.
                Host.Program.Install(db.File);
                Assert.Equal(installed, Indexes(db));
                // Two goods with the same name can now both be inserted.
                db.Goods("螺丝", 201);
                db.Goods("螺丝", 202);
                Assert.Equal(2, db.List<Goods>().Count(g => g.Name == "螺丝"));
            }
        }

        [Theory]
        [InlineData("Storage:库存结转,Other:库存结转", "Other:库存结转,Storage:仓库结转")]
        [InlineData("Storage:仓库结转,Storage:库存结转", "Storage:仓库结转,Storage:库存结转")]
        public void RenameStoreEndNameRenamesTheStorageGroupUnlessTheNewOneExists(string before, string after)
        {
            using (var db = new TestDb())
            {
                foreach (var role in before.Split(','))
                    db.Tx(s => s.ExecuteSqlNonQuery("insert into WPF_UserRoles (Plugin, RoleGroup) values (@P, @G)", "@P;@G", role.Split(':')[0], role.Split(':')[1]));
                Host.Program.Install(db.File);
                // In the first case the storage plugin's old group is renamed and another plugin's
                // group with the same name is left alone. In the second case the new name already
                // exists, so both rows stay.
                Assert.Equal(after.Split(','), Roles(db));
            }
        }

        [Fact]
        public void ViewReturnsAPostedLineWithItsBillGoodsAndStore()
        {
            using (var db = new TestDb())
            {
                var store = new Store { Name = "一号仓", Code = "S1", UnitedID = 101 };
                var goods = new Goods { Name = "螺丝", Code = "G1", UnitedID = 201 };
                db.BL<IStoreBL>(bl => bl.Insert(store));
                db.Goods("螺母", 200); // the goods' ID then differs from the store's
                db.BL<IGoodsBL>(bl => bl.Insert(goods));
                var bill = TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 4, 2.5m);
                bill.BillName = "入库单";
                db.Post(bill);

                var line = Assert.Single(db.List<InOutStoreDetail_View>());
                // The view gives local IDs, not the united IDs the bill was posted with.
                Assert.Equal(new object[] { "ERP-1", store.ID, goods.ID, 4m, 2.5m }, new object[] { line.BillKey, line.Store_ID, line.Goods_ID, line.Number.Value, line.Price.Value.Value });
                // The view also carries the bill header: date, bill number, type, name, system and
                // direction.
                Assert.Equal(new object[] { new DateTime(2026, 1, 10), 1L, (short)7, "入库单", "ERP", true }, new object[] { line.Time, line.BillID, line.DmoType, line.BillName, line.System, line.InStore });
                // Names and codes come from the goods and store rows.
                Assert.Equal(new[] { "螺丝", "G1", "一号仓" }, new[] { line.Goods_Name, line.Goods_Code, line.Store_Name });
            }
        }
    }
}
