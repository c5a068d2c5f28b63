/*
 * Walks the store period-end records one per call. Each call returns the StoreEnd with the next ID
 * above the one given, converted to a UnitedStoreEnd. In that result the store and each goods item
 * carry united IDs. Passing back each result's ID steps through every record. When none are left,
 * "Result" is not added at all.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.BL;

using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;

using Quasalia.UnitedInfos.BO;
using Quasalia.UnitedInfos;
using Quasalia.Storage.BO;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.BLExports
{
    [BLExport]
    public class GetNextStoreEnd : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // ID is optional: when it is absent the walk starts at 0 and returns the lowest
            // positive ID.
            long id = 0;
            if (space.ContainsKey("ID"))
            {
                id = space.As<long>("ID");
            }
            DmoQuery query = new DmoQuery(typeof(StoreEnd));
            query.Where.Conditions.Add(DQCondition.GreaterThan("ID", id));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID"));
            // Combined with the ascending ID order, this returns exactly the next record, e.g. IDs
            // 5, 8 and 20 with id 8 give 20.
            query.Range = SelectRange.Top(1);
            IList list = context.Session.ExecuteList(query);
            if (list.Count == 0)
            {
                // No null placeholder is added, so the caller detects the end by the missing key.
                return;
            }
            StoreEnd record = list[0] as StoreEnd;
            UnitedStoreEnd result = new UnitedStoreEnd();
            result.ID = record.ID;
            result.StartDate = record.StartDate;
            // .Value on the nullable EndDate throws if a store period has no end date.
            result.EndDate = record.EndDate.Value;

            // The local store ID is replaced by its united ID.
            result.Store_ID = UnitedInfoUtil.GetUnitedIDByID<Store>(context.Session, record.Store_ID);

            foreach (StoreEnd_Detail recordDetail in record.Details)
            {
                UnitedStoreEnd_Detail resultDetail = new UnitedStoreEnd_Detail();
                resultDetail.Goods_ID = UnitedInfoUtil.GetUnitedIDByID<Goods>(context.Session, recordDetail.Goods_ID);
                if (recordDetail.DecPrice != null)
                {
                    // DecPrice is doubly wrapped: the outer null check guards the first .Value,
                    // and the inner .Value yields the number.
                    resultDetail.DecPrice = recordDetail.DecPrice.Value.Value;
                }
                result.Details.Add(resultDetail);
            }

            space.Add("Result", result);
        }

        public IEnumerable<IBLValidator> Validators
        {
            get
            {
                return Forks.Utils.Collections.EnumerableUtil.Null<IBLValidator>();
            }
        }
        #endregion
    }
}
