/*
 * Defines a stored row for one goods movement on a bill. The row records the bill key, goods,
 * store, cargo space and batch, with quantity, an optional secondary quantity, an optional price
 * and a production date. The Join/ReferenceTo properties are declared as joins from Goods_ID and
 * Store_ID to the Goods and Store tables, so they carry names, code, spec, class and organization
 * IDs for display and filtering. ToUnitedDetail converts a row into a UnitedInOutStoreDetail,
 * translating the local goods and store IDs into united IDs through the given session.
 */
using System;
using Forks.Utils;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataDictionary;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WPFFrameworks;
using Quasalia.UnitedInfos;
using Quasalia.UnitedInfos.BO;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 出入库明细
    /// 出库单 入库单 调拨单 组装单 拆卸单 虚仓转换单 形成出入库明细
    /// 查看出入库明细用
    /// </summary>
    [Serializable]
    [DFClass]
    [LogicName("出入库明细")]
    public class InOutStoreDetail : Base
    {
        /// <summary>
        /// BillKey ties each detail row to its bill. It is indexed because rows are matched by bill
        /// key, as InOutStoreDetail_View does when it joins to InOutStoreBill.
        /// </summary>
        [DbColumn(Index = IndexType.Normal)]
        public string BillKey { get; set; }


        /// <summary>
        /// 存货
        /// </summary>
        [LogicName("存货")]
        public long Goods_ID { get; set; }


        /// <summary>
        /// 仓库
        /// </summary>
        [LogicName("仓库")]
        [DbColumn(Index = IndexType.Normal)]
        public long Store_ID { get; set; }

        /// <summary>
        /// 存货数量
        /// </summary>
        [LogicName("数量")]
        public Money<decimal> Number { get; set; }


        /// <summary>
        /// 辅数量
        /// </summary>
        [LogicName("辅数量")]
        public Money<decimal>? SecondNumber { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        [LogicName("单价")]
        public Money<decimal>? Price { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        [LogicName("货位")]
        [DbColumn(AllowNull = false)]
        public string CargoSpace { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        [DbColumn(AllowNull=false)]
        [LogicName("批次")]
        public string Batch { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [LogicName("生产日期")]
        public DateTime? ProductionDate { get; set; }

        /// <summary>
        /// Builds the united-info counterpart of this row from batch, cargo space, quantity, price,
        /// production date and the two translated IDs. The session is used for both ID lookups, so
        /// it must be usable for the whole call.
        /// </summary>
        internal UnitedInOutStoreDetail ToUnitedDetail(IDmoSession session)
        {
            UnitedInOutStoreDetail detail = new UnitedInOutStoreDetail();
            detail.Batch = Batch;
            detail.CargoSpace = CargoSpace;
            // Goods_ID is a local key, but the united record needs the Goods entity's united ID,
            // so it is looked up through the session.
            detail.Goods_UnitedID = Quasalia.UnitedInfos.UnitedInfoUtil.GetUnitedIDByID<Goods>(session, Goods_ID);
            detail.Number = Number.Value;
            // Price is nullable. When it is null, the united detail's Price keeps whatever value
            // its constructor gave it.
            if (Price != null)
            {
                // The first .Value unwraps the nullable. The second reads the decimal out of
                // Money<decimal>, in the same way Number.Value does for the quantity.
                detail.Price = Price.Value.Value;
            }
            detail.ProductionDate = ProductionDate;
            // Store_ID is translated to a united ID in the same way, against Store.
            detail.Store_UnitedID = UnitedInfoUtil.GetUnitedIDByID<Store>(session, Store_ID);
            return detail;
        }

        /// <summary>
        /// Filled by matching Store_ID to Store.ID and reading Store.Name. The Goods_* fields below
        /// follow the same pattern, joining on Goods_ID.
        /// </summary>
        [LogicName("仓库名称")]
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store),"Name")]
        public string Store_Name { get; set; }

        [Join("Goods_ID", "ID")]
        [LogicName("存货名称")]
        [ReferenceTo(typeof(Goods), "Name")]
        public string Goods_Name { get; set; }

        [Join("Goods_ID", "ID")]
        [LogicName("存货编码")]
        [ReferenceTo(typeof(Goods), "Code")]
        public string Goods_Code { get; set; }

        [Join("Goods_ID", "ID")]
        [LogicName("存货规格 ")]
        [ReferenceTo(typeof(Goods), "Spec")]
        public string Goods_Spec { get; set; }

        /// <summary>
        /// Declared nullable, so a missing join target or an empty source column yields null rather
        /// than 0.
        /// </summary>
        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "GoodsClass_ID")]
        public long? GoodsClass_ID { get; set; }

        /// <summary>
        /// The store's and the goods' organization IDs are kept as separate fields, so a filter can
        /// apply to either one.
        /// </summary>
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Organization_ID")]
        public long? Store_Organization_ID { get; set; }

        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "Organization_ID")]
        public long? Goods_Organization_ID { get; set; }
    }
}
