/*
 * Declares the storage requests implemented by StorageBillCommandBL. Each method's name matches a
 * StorageBillCommand command constant that StorageTimer dispatches to its own executor.
 */
using System;

using Forks.EnterpriseServices.BusinessInterfaces;
using Quasalia.UnitedInfos.BO;

namespace Quasalia.Storage.BL
{
    [BusinessInterface(typeof(StorageBillCommandBL))]
    [FendaVan.WebPluginFramework.LogAttribute(Disabled = true)]
    public interface IStorageBillCommandBL
    {
        void InsertBillCommand(UnitedInOutStoreBill unitedBill);
        void CancelBillCommand(string billKey);
        void ReCreateStoreDetailCommand();
        void BatchRemoveCommand(string system, short dmoType, long? minBillID, long? maxBillID);

        void StoreEndCommand(long storeEndID);
        /// <summary>
        /// The cancel variants take a store or accounting unit plus an optional date range instead
        /// of an end ID. Only the store version allows a null target ID.
        /// </summary>
        void StoreEndCancelCommand(long? store_ID, DateTime? startDate, DateTime? endDate);

        void AccountingUnitEndCommand(long accountingUnitEndID);
        void AccountingUnitEndCancelCommand(long accountingUnit_ID, DateTime? startDate, DateTime? endDate);

        void UpdateInOutStoreBillPriceCommand(UnitedInOutStoreBill unitedBill);
    }
}
