/*
 * Rebuilds the stock detail table from the in/out store records by calling the command service's
 * ReCreateStoreDetailCommand. It takes no arguments from the domain space and adds no result.
 */
using System.Collections.Generic;

using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.BL;

using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;

using Quasalia.UnitedInfos.BO;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos;
using Quasalia.Storage.BL;

namespace Quasalia.Storage.BLExports
{
    /// <summary>
    /// 根据出入库记录重新生产明细表
    /// </summary>
    [BLExport]
    public class ReCreateStoreDetail : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // The whole rebuild happens inside ReCreateStoreDetailCommand, run through the
            // framework context.
            var storageBillCommand = BIFactory.Create<IStorageBillCommandBL>(context);
            storageBillCommand.ReCreateStoreDetailCommand();
        }

        public IEnumerable<IBLValidator> Validators
        {
            get
            {
                // No validators are supplied, so the rebuild runs without any framework check
                // first.
                return Forks.Utils.Collections.EnumerableUtil.Null<IBLValidator>();
            }
        }
        #endregion
    }
}
