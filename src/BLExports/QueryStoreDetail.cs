/*
 * Queries stock detail rows and returns them under "List" as an array of UnitedStoreDetail. Each
 * filter applies only when its key is present in the space. Store and goods filters arrive as
 * united IDs and are mapped to local IDs before querying. Each result row maps its local IDs back
 * to united ones. Unless the caller opts out, organization authorization on both the goods and the
 * store organization fields is added to the query.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FendaVan.WebPluginFramework;
using FendaVan.WebPluginFramework.BL;

using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.SqlDoms;

using Quasalia.UnitedInfos.BO;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BLExports
{
    /// <summary>
    /// 查询库存
    /// </summary>
    [BLExport]
    [LogicName("查询库存明细")]
    public class QueryStoreDetail : IBLMethod
    {
        #region IBLMethod 成员

        public void Execute(FendaVan.WebPluginFramework.BL.IBMContext context, DomainSpace space)
        {
            // With no filter keys and authorization skipped, this query returns every stock detail
            // row.
            DmoQuery query = new DmoQuery(typeof(StoreDetail));

            if (space.ContainsKey("Store_ID"))
            {
                // The caller supplies a united store ID, and GetIDByUnitedID turns it into the
                // local ID the Store_ID column holds.
                query.Where.Conditions.Add(DQCondition.EQ(
                    "Store_ID",
                    UnitedInfoUtil.GetIDByUnitedID(context.Session, UnitedInfoUtil.StoreType, space.As<Int64>("Store_ID"))));
            }
            if (space.ContainsKey("Goods_ID"))
            {
                // Goods_ID goes through the same united-to-local mapping, using the goods type.
                query.Where.Conditions.Add(DQCondition.EQ(
                    "Goods_ID",
                    UnitedInfoUtil.GetIDByUnitedID(context.Session, UnitedInfoUtil.GoodsType, space.As<Int64>("Goods_ID"))));
            }
            if (space.ContainsKey("UpdateTime"))
            {
                // Strictly greater than, so passing the latest UpdateTime already seen returns
                // only rows changed after it.
                query.Where.Conditions.Add(DQCondition.GreaterThan(
                    "UpdateTime",
                    space["UpdateTime"]));
            }
            if (space.ContainsKey("CargoSpace"))
            {
                // CargoSpace and Batch are compared with the raw values from the space, without
                // any conversion.
                query.Where.Conditions.Add(DQCondition.EQ(
                    "CargoSpace",
                   space["CargoSpace"]));
            }
            if (space.ContainsKey("Batch"))
            {
                query.Where.Conditions.Add(DQCondition.EQ(
                    "Batch",
                   space["Batch"]));
            }
            if (space.ContainsKey("ProductionDate"))
            {
                // A present key with a null value is a real filter, not "no filter":
                // ProductionDate=null matches only rows with no date, while omitting the key
                // matches all rows.
                DateTime? productionDate = space.As<DateTime?>("ProductionDate");
                if (productionDate == null)
                {
                    // IsNull is used because an equality test against null would match no rows.
                    query.Where.Conditions.Add(DQCondition.IsNull(DQExpression.Field("ProductionDate")));
                }
                else
                {
                    query.Where.Conditions.Add(DQCondition.EQ(
                        "ProductionDate",
                        productionDate));
                }
            }

            //遇到加载所有数据的组织权限判断标志为空或者是false，才进行权限判断。
            if (!space.ContainsKey("NotOrganizationAuthorising") || 
                !space.As<bool>("NotOrganizationAuthorising"))
            {
                // Authorization is skipped only when NotOrganizationAuthorising is present and
                // true; if the key is absent or false, the checks are applied.
                FendaVan.Web.Pages.Utils.AuthorizeUtil.AddOrganizationAuthorising(query, "Goods_Organization_ID");
                // A second check is added on the store's organization field, after the goods' one.
                FendaVan.Web.Pages.Utils.AuthorizeUtil.AddOrganizationAuthorising(query, "Store_Organization_ID");
            }
            

            IList result = context.Session.ExecuteList(query);
            // The array is sized from the result count, so no match yields an empty array rather
            // than null.
            UnitedStoreDetail[] details = new UnitedStoreDetail[result.Count];
            for (Int32 i = 0; i < details.Length; i++)
            {
                UnitedStoreDetail unitedDetail = new UnitedStoreDetail();
                StoreDetail detail = result[i] as StoreDetail;
                details[i] = unitedDetail;

                unitedDetail.Batch = detail.Batch;
                unitedDetail.CargoSpace = detail.CargoSpace;
                unitedDetail.Goods_Name = detail.Goods_Name;
                // Each row's local goods and store IDs are converted back to united IDs.
                unitedDetail.Goods_UnitedID = UnitedInfoUtil.GetUnitedIDByID<Goods>(context.Session, detail.Goods_ID);
                // .Value throws if a row's Number is null.
                unitedDetail.Number = detail.Number.Value;
                unitedDetail.Store_Name = detail.Store_Name;
                unitedDetail.Store_UnitedID = UnitedInfoUtil.GetUnitedIDByID<Store>(context.Session, detail.Store_ID);
                unitedDetail.UpdateTime = detail.UpdateTime;
                unitedDetail.ProductionDate = detail.ProductionDate;
                unitedDetail.ID = detail.ID;

                // A row without CostPrice leaves the united detail's cost at its default.
                if (detail.CostPrice != null)
                {
                    unitedDetail.CostPrice = detail.CostPrice.Value.Value;
                }                
            }

            space.Add("List",
                details);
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
