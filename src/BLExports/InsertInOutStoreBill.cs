/*
 * Inserts the stock details of one bill. Execute takes the UnitedInOutStoreBill stored under
 * "UnitedBill" and passes it unchanged to the command service's InsertBillCommand, which does all
 * the work.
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
    /// 插入某张单据的库存明细
    /// </summary>
    [BLExport]
    [LogicName("插入库存明细")]
    public class InsertInOutStoreBill : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // The direct cast throws if the entry holds another type; a null entry passes through
            // to the command.
            UnitedInOutStoreBill unitedBill = (UnitedInOutStoreBill)space["UnitedBill"];
         
            // The service is built from the framework context, and InsertBillCommand does the
            // actual insert.
            var storageBillCommand = BIFactory.Create<IStorageBillCommandBL>(context);
            storageBillCommand.InsertBillCommand(unitedBill);
        }

        public IEnumerable<IBLValidator> Validators
        {
            get
            {
                return Forks.Utils.Collections.EnumerableUtil.Null<IBLValidator>();
            }
        }
        #endregion
    }
}
