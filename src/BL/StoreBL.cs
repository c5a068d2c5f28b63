/*
 * Business class for Store entities; all its behaviour comes from BaseInfoBL and is exposed
 * through IStoreBL.
 */
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.Utils;
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BL
{
    public class StoreBL : BaseInfoBL<Quasalia.Storage.BO.Store>, IStoreBL
    {
    }
}
