/*
 * Adds no members to IBillBL<StockTake>; the attribute ties this interface to StockTakeBL.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(StockTakeBL))]
    public interface IStockTakeBL : IBillBL<StockTake>
    {
    }
}
