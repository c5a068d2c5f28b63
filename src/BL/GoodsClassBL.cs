/*
 * Binds GoodsClass to TreeBaseInfoBL and IGoodsClassBL, adding nothing.
 */
using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BL
{
    public class GoodsClassBL : TreeBaseInfoBL<GoodsClass>, IGoodsClassBL
    {
    }
}
