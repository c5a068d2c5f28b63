/*
 * Declares nothing beyond IBaseEndBL<StoreEnd>; the attribute ties it to StoreEndBL.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(StoreEndBL))]
    public interface IStoreEndBL : IBaseEndBL<StoreEnd>
    {
    }
}
