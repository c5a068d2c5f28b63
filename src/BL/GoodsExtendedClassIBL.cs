/*
 * Binds GoodsExtendedClassI to TreeBaseInfoBL, adding no members.
 */
using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BL
{
    public class GoodsExtendedClassIBL : TreeBaseInfoBL<
        GoodsExtendedClassI>, IGoodsExtendedClassIBL
    {
    }
}
