/*
 * Plugs the storage plugin into the main system's united-info initialisation by handing it a
 * callback that truncates every storage table. The tables covered are master data (goods, stores,
 * accounting units), in/out bills with their staged objects, details and queued commands, stock
 * balances, carry-overs and stock takes. Tables are truncated in the order listed.
 */
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;
using Quasalia.MainSystemUnitedInfos;

namespace Quasalia.Storage
{
    public static class StorageUnitedInfoInit
    {
        static void TruncateTables(IDmoSession session)
        {
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(Goods));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(Store));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(AccountingUnit));

            MainSystemUnitedInfoInit.TruncateTable(session, typeof(InOutStoreBill));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(InOutStoreBillObject));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(InOutStoreDetail));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StorageBillCommand));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StoreDetail));

            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StoreEnd));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StoreEnd_Detail));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StockTake_Detail));
            MainSystemUnitedInfoInit.TruncateTable(session, typeof(StockTake));
        }
        /// <summary>
        /// Only the delegate is handed over here; when TruncateTables actually runs is decided by
        /// MainSystemUnitedInfoInit.
        /// </summary>
        public static void Register()
        {
            MainSystemUnitedInfoInit.Register(TruncateTables);
        }
    }
}
