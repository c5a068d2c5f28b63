/*
 * Finds the next in/out store bill for one system and bill type. That is the bill whose BillID is
 * the smallest above the given ID, returned in united form as "Result". Callers step through the
 * bills by passing back each BillID. Once none remain, "Result" is added with a null value.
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
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos;
using FendaVan.WPFFrameworks;


namespace Quasalia.Storage.BLExports
{
    /// <summary>
    /// 查询下一张单据
    /// </summary>
    [BLExport]
    public class QueryNextInOutStoreBill : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            String system = space.As<String>("System");
            Int16 type = space.As<Int16>("DmoType");
            // Unlike the store-end walkers, this reads ID without a ContainsKey check.
            Int64 id = space.As<Int64>("ID");

            //查询下一个库存明细
            DmoQuery query = new DmoQuery(typeof(InOutStoreBill));
            query.Where.Conditions.Add(DQCondition.EQ("System", system));
            query.Where.Conditions.Add(DQCondition.EQ("DmoType", type));
            // This restricts the search to bills after the given ID within the same system and
            // type; with Top(1) and BillID order it yields the next one, e.g. BillIDs 10, 12 and
            // 15 with ID 10 give 12.
            query.Where.Conditions.Add(DQCondition.GreaterThan("BillID", id));
            query.Range = SelectRange.Top(1);
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("BillID"));
            IList result = context.Session.ExecuteList(query);
            if (result.Count == 0)
            {
                // The key is added even when no bill is found, so the caller can read "Result" and
                // test it for null.
                space.Add("Result", null);
                return;
            }
            
            InOutStoreBill nextBill = result[0] as InOutStoreBill;

            // The entity is converted with the session before leaving, so callers get a
            // UnitedInOutStoreBill rather than the stored InOutStoreBill.
            space.Add("Result", nextBill.ToUnitedBill(context.Session));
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
