/*
 * Answers whether a bill has already produced in/out store records. It reads the bill key, asks
 * Util.ExistInOutStoreBill on the current session, and stores the answer as "Result".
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

namespace Quasalia.Storage.BLExports
{
    /// <summary>
    /// 查询某单据是否已经生成出入库记录
    /// </summary>
    [BLExport]
    public class ExistInOutStoreBill : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            var billKey = (String)space["BillKey"];

            var result = Util.ExistInOutStoreBill(billKey, context.Session);
            // The answer goes into the same space the key came from, so the caller reads it there
            // after Execute returns.
            space.Add("Result", result);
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
