/*
 * Walks the accounting-unit period-end records one per call. Each call returns the record with the
 * next ID above the one given, as a UnitedAccountingUnitEnd. In that result the accounting unit
 * and each goods item carry united IDs instead of local ones. A caller pages through all records
 * by passing back the previous result's ID. When none remain, no "Result" is added.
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
    public class GetNextAccountingUnitEnd : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // With no ID in the space the search starts from 0, so the first call returns the
            // record with the smallest ID above 0.
            long id = 0;
            if (space.ContainsKey("ID"))
            {
                id = space.As<long>("ID");
            }
            DmoQuery query = new DmoQuery(typeof(AccountingUnitEnd));
            query.Where.Conditions.Add(DQCondition.GreaterThan("ID", id));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID"));
            // Ascending ID order with Top(1) picks the next record, e.g. records 3, 7 and 9 with
            // id 3 give 7.
            query.Range = SelectRange.Top(1);

            IList list = context.Session.ExecuteList(query);
            if (list.Count == 0)
            {
                // Returns without adding "Result", so callers must test for the key rather than
                // for a null value.
                return;
            }
            AccountingUnitEnd record = list[0] as AccountingUnitEnd;
            UnitedAccountingUnitEnd result = new UnitedAccountingUnitEnd();
            result.ID = record.ID;
            result.StartDate = record.StartDate;
            // EndDate is nullable on the record, and .Value throws InvalidOperationException if a
            // record has none.
            result.EndDate = record.EndDate.Value;

            result.AccountingUnit_ID = UnitedInfoUtil.GetUnitedIDByID<AccountingUnit>(context.Session, record.AccountingUnit_ID);

            // Each detail is read as a StoreEnd_Detail, and its goods ID is mapped to a united ID.
            foreach (StoreEnd_Detail recordDetail in record.Details)
            {
                UnitedAccountingUnitEnd_Detail resultDetail = new UnitedAccountingUnitEnd_Detail();
                resultDetail.Goods_ID = UnitedInfoUtil.GetUnitedIDByID<Goods>(context.Session, recordDetail.Goods_ID);
                // A detail without DecPrice keeps the united detail's default price.
                if (recordDetail.DecPrice != null)
                {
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
