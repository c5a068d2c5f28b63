/*
 * Exposes batch removal of in/out store bills to the plugin framework. Execute reads the system
 * name, the bill type and an optional bill ID range from the domain space. It hands them to the
 * storage bill command service, which does the removal. Nothing is written back to the space.
 */
using System;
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
    [BLExport]
    public class BatchRemoveInOutStoreBills : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // Unboxing needs the exact boxed type, so a value stored as int rather than short
            // throws InvalidCastException here.
            short dmoType = (short)space["DmoType"];
            // Either bound may be null; BatchRemoveCommand receives both unchanged.
            long? minBillID = (long?)space["MinBillID"];
            long? maxBillID = (long?)space["MaxBillID"];
            String system = (string)space["System"];
            
            // The command service is created over a TransactionContext wrapping the session, not
            // from the framework context directly.
            var storageBillCommand = BIFactory.Create<IStorageBillCommandBL>(new TransactionContext(context.Session));
            storageBillCommand.BatchRemoveCommand(system, dmoType, minBillID, maxBillID);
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
