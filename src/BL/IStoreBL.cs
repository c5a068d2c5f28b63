/*
 * Adds no members to IBaseInfoBL<Store>; the attribute ties this interface to StoreBL.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(StoreBL))]
    public interface IStoreBL : IBaseInfoBL<Store>
    {
    }
}
