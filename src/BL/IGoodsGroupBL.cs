/*
 * Adds no members to IBaseInfoBL<GoodsGroup>; the attribute ties this interface to GoodsGroupBL.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(GoodsGroupBL))]
    public interface IGoodsGroupBL : IBaseInfoBL<GoodsGroup>
    {
    }
}
