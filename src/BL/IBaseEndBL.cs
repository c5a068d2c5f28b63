/*
 * Contract for period-end records of any BaseEnd subtype. It combines entity and data-table
 * editing with operations that create, cancel and reprice ends for end targets.
 */
using System;
using System.Collections.Generic;

using FendaVan.WPFFrameworks;

using Forks.EnterpriseServices.DataForm;
using Quasalia.Storage.BO;
namespace Quasalia.Storage.BL
{
    public interface IBaseEndBL<TDmo> : IEntityBL<TDmo>, IDFDataTableEditor
        where TDmo : BaseEnd, new()
    {
        void CheckStorageBillDate(long? endTargetID, DateTime date);
        void AdjustPrice(long detailID, decimal? price);

        void CancelEnd(long endID);

        bool IsLastEnd(long endID);

        void CreateEnds(IList<long> endTargetIDs, DateTime endDate);
    }
}
