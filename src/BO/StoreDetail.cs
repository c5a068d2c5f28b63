/*
 * Defines a stock balance row for one goods item in one store, cargo space and batch. It holds the
 * quantity, an optional secondary quantity, production date, last update time and cost price.
 * Unlike InOutStoreDetail it has no bill key or price, because it describes a balance rather than
 * a movement. The joined properties read the store name, goods name and code, both organization
 * IDs, and the goods' class and extended classes from Store and Goods by ID.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataForm;
using Forks.Utils;
using Forks.EnterpriseServices;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 仓库明细
    /// 查看库存余额用
    /// </summary>
    [Serializable]
    [DFClass]
    [LogicName("仓库明细")]
    public class StoreDetail : Base
    {
        /// <summary>
        /// Each joined field names the local key, the target key and the column it reads. Here
        /// Store_ID is matched to Store.ID and Store.Name is read.
        /// </summary>
        [LogicName("仓库名")]
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Name")]
        public string Store_Name { get; set; }

        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "Name")]
        [LogicName("存货名")]
        public string Goods_Name { get; set; }

        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "Code")]
        [LogicName("存货编码")]
        public string Goods_Code { get; set; }

        /// <summary>
        /// The store's and the goods' organization IDs are separate fields, so a filter can apply
        /// to either one.
        /// </summary>
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Organization_ID")]
        public long? Store_Organization_ID { get; set; }

        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "Organization_ID")]
        public long? Goods_Organization_ID { get; set; }

        /// <summary>
        /// Nullable, so a goods row without a class yields null rather than 0.
        /// </summary>
        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "GoodsClass_ID")]
        [LogicName("存货分类")]
        public long? GoodsClass_ID { get; set; }

        /// <summary>
        /// The two extended classes are read in the same way as GoodsClass_ID. InOutStoreDetail has
        /// no such fields, while InOutStoreDetail_View selects them directly from Goods.
        /// </summary>
        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "GoodsExtendedClassI_ID")]
        [LogicName("存货扩展分类一")]
        public long? GoodsExtendedClassI_ID { get; set; }

        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods), "GoodsExtendedClassII_ID")]
        [LogicName("存货扩展分类二")]
        public long? GoodsExtendedClassII_ID { get; set; }

        /// <summary>
        /// 存货
        /// </summary>
        [LogicName("存货")]
        public long Goods_ID { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        [LogicName("仓库")]
        public long Store_ID { get; set; }

        /// <summary>
        /// 货位
        /// </summary>
        [LogicName("货位")]
        [DbColumn(AllowNull = false)]
        public string CargoSpace { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        [LogicName("批次")]
        [DbColumn(AllowNull = false)]
        public string Batch { get; set; }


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
        /// 生产日期
        /// </summary>
        [LogicName("生产日期")]
        public DateTime? ProductionDate { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        [LogicName("更新时间")]
        public DateTime? UpdateTime { get; set; }

        /// <summary>
        /// 成本单价
        /// </summary>
        [LogicName("成本单价")]
        public Money<decimal>? CostPrice { get; set; }
    }
}
