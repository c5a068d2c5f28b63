/*
 * Declares nothing beyond IBaseEndBL<AccountingUnitEnd>; the attribute ties it to
 * AccountingUnitEndBL.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(AccountingUnitEndBL))]
    public interface IAccountingUnitEndBL : IBaseEndBL<AccountingUnitEnd>
    {
    }
}
