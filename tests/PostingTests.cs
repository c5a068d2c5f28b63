using System;
using System.Linq;
using Quasalia.Storage.BO;
using Xunit;

namespace Quasalia.Storage.Tests
{
    public class PostingTests
    {
        [Fact]
        public void PostedBillReachesBalancesWithJoinedNames()
        {
            using (var db = new TestDb())
            {
                var store = db.Store("一号仓", 101);
                var screw = db.Goods("螺丝", 201);
                var nut = db.Goods("螺母", 202);
                db.Post(TestDb.Bill("ERP-1", true, "2026-01-10", 101, 201, 10, 2.5m, 101, 202, 4, 1m));

                var balances = db.List<StoreDetail>().OrderBy(d => d.Goods_ID).ToList();
                Assert.Equal(2, balances.Count);
                Assert.Equal(new[] { screw, nut }, balances.Select(d => d.Goods_ID));
                Assert.Equal(new[] { 10m, 4m }, balances.Select(d => d.Number.Value));
                Assert.All(balances, d => Assert.Equal("一号仓", d.Store_Name));
                Assert.Equal(new[] { "螺丝", "螺母" }, balances.Select(d => d.Goods_Name));
                Assert.Equal(store, balances[0].Store_ID);
            }
        }
    }
}
