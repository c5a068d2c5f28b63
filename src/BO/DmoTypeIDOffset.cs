/*
 * Holds the DMO type ID offset constant for stock takes.
 */
using Forks.EnterpriseServices.DomainObjects2;


namespace Quasalia.Storage.BO
{
    public static class DmoTypeIDOffset
    {
        public const byte StockTake = 1;
    }
}
