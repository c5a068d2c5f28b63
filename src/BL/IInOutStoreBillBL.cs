/*
 * Loads in/out store bills by bill key and inserts new ones, bound to InOutStoreBillBL with call
 * logging disabled.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(InOutStoreBillBL))]
    [FendaVan.WebPluginFramework.LogAttribute(Disabled = true)]
    public interface IInOutStoreBillBL
    {
        InOutStoreBill Load(string billKey);
        void Insert(InOutStoreBill bill);
    }
}
