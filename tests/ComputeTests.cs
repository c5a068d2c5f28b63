/*
 * Checks StoreEnd_Detail.Compute on its own, with no database: the weighted average, an adjusted
 * price, and a goods whose stock runs out.
 */
using Quasalia.Storage.BO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quasalia.Storage.Tests
{
    public class ComputeTests
    {
        [Fact]
        public void WeightedAverageAdjustedPriceAndZeroStock()
        {
            // The example of Compute's comment: opening 10 costing 100, in 30 costing 500, out 25.
            var detail = new StoreEnd_Detail { BeforeNumber = 10m, BeforeMoney = 100m, AddNumber = 30m, AddMoney = 500m, DecNumber = 25m };
            // (100 + 500) / 40 = 15, so out 25 × 15 = 375, and the 15 left are worth 225.
            detail.Compute(null);
            Assert.Equal(15m, detail.DecPrice.Value.Value);
            Assert.Equal(375m, detail.DecMoney.Value.Value);
            Assert.Equal(15m, detail.Number.Value.Value);
            Assert.Equal(225m, detail.Money.Value.Value);
            Assert.Equal(15m, detail.Price.Value.Value);

            detail.AdjustPrice = 20m;
            // With AdjustPrice set, the 15 left are valued at 15 × 20 = 300.
            detail.Compute(null);
            Assert.Equal(20m, detail.Price.Value.Value);
            Assert.Equal(300m, detail.Money.Value.Value);

            var empty = new StoreEnd_Detail { BeforeNumber = 10m, BeforeMoney = 100m, DecNumber = 10m };
            // All 10 go out, so number, money and price come out 0 rather than null.
            empty.Compute(null);
            Assert.Equal(0m, empty.Number.Value.Value);
            Assert.Equal(0m, empty.Money.Value.Value);
            Assert.Equal(0m, empty.Price.Value.Value);
        }
    }
}
