/*
 * Binds GoodsGroup to BaseInfoBL<GoodsGroup> and IGoodsGroupBL without adding any members of its
 * own.
 */
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BL
{
    public class GoodsGroupBL : BaseInfoBL<GoodsGroup>, IGoodsGroupBL
    {
    }
}
