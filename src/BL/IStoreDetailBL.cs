/*
 * Business contract bound to StoreDetailBL. It adds full-list loading to the base StoreDetail
 * operations and data-table editing.
 */
using System.Collections;

using FendaVan.WPFFrameworks;

using Quasalia.Storage.BO;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(StoreDetailBL))]
    public interface IStoreDetailBL : IBaseBL<StoreDetail>, IDFDataTableEditor
    {
        IList LoadAll();
    }
}
