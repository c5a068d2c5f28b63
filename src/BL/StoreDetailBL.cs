/*
 * Business access to StoreDetail stock rows, adding to BaseBL a way to read all of them at once.
 */
using System.Collections.Generic;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Quasalia.Storage.BO;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WPFFrameworks.Utils;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BL
{
    /// <summary>
    /// 库存业务处理类
    /// </summary>
    public class StoreDetailBL : BaseBL<StoreDetail>, IStoreDetailBL
    {
        /// <summary>
        /// 加载全部库存
        /// </summary>
        /// <returns></returns>
        public System.Collections.IList LoadAll()
        {
            // No conditions are added, so every StoreDetail row in storage is returned.
            var query = new DmoQuery(typeof(StoreDetail));
            return this.Session.ExecuteList(query);
        }
    }
}
