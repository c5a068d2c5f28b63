/*
 * Supplies the store-specific hooks that BaseEndBL calls for store closings. Ending queues a
 * StoreEndCommand. Cancelling records a CanceledStoreEnd with the closing's ID and queues a cancel
 * command for the store and date range. The closing's target ID is written to Store_ID.
 */
using Quasalia.Storage.BO;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.BL
{
    public class StoreEndBL : BaseEndBL<StoreEnd>, IStoreEndBL
    {
        #region protected override void EndCancelCommand(IStorageBillCommandBL commandBL, StoreEnd end, IDmoSession session)
        protected override void EndCancelCommand(IStorageBillCommandBL commandBL, StoreEnd end, IDmoSession session)
        {
            session.AddNew(new Quasalia.UnitedInfos.BO.CanceledStoreEnd()
            {
                ID = end.ID,
            });
            // Passes the stored EndDate, not the display date that is one day earlier.
            commandBL.StoreEndCancelCommand(end.Store_ID, end.StartDate, end.EndDate);
        }
        #endregion

        #region protected override void EndCommand(IStorageBillCommandBL commandBL, long endID)
        protected override void EndCommand(IStorageBillCommandBL commandBL, long endID)
        {
            commandBL.StoreEndCommand(endID);
        }
        #endregion

        #region protected override void SetEndTargetID(StoreEnd dmo, long endTargetID)
        protected override void SetEndTargetID(StoreEnd dmo, long endTargetID)
        {
            dmo.Store_ID = endTargetID;
        }
        #endregion
    }
}
