using Quasalia.Storage.BO;
using TSingSoft.WPFFrameworks;

namespace Quasalia.Storage.BL
{
    /// <summary>
    /// Tree-shaped master data for this goods classification.
    /// </summary>
    public class GoodsExtendedClassIBL : TreeBaseInfoBL<
        GoodsExtendedClassI>, IGoodsExtendedClassIBL
    {
    }
}
