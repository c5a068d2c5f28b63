/*
 * Returns the configured global end target. Execute reads the EndTarget setting from a new
 * StorageConfig and adds its string value to the space as "Result". It reads no input from the
 * space and runs no query.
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
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.BLExports
{
    /// <summary>
    /// 获取全局目标
    /// </summary>
    [BLExport]
    public class GetEndTarget : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // A fresh StorageConfig is created on each call rather than kept in a field.
            Forks.Utils.Configuration.StringConfigRef configRef = new StorageConfig().EndTarget;

            // Only the setting's string Value is handed back, not the config reference.
            space.Add("Result", configRef.Value);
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
