/*
 * Serializable data carriers with no logic of their own. A UnitedInOutStoreBill header owns a
 * Details list of UnitedInOutStoreDetail rows, while UnitedStoreDetail stands alone as one flat
 * row. Stores, goods and the accounting unit appear only as UnitedID values, which UnitedInfoUtil
 * can turn back into local IDs.
 */
using System;
using System.Collections.Generic;

namespace Quasalia.UnitedInfos.BO
{
    /// <summary>
    /// A movement bill as systems exchange it: stores, goods and accounting unit by united ID.
    /// </summary>
    [Serializable]
    public class UnitedInOutStoreBill
    {
        public string BillKey { get; set; }
        public long BillID { get; set; }
        public short DmoType { get; set; }
        public string BillName { get; set; }
        public string System { get; set; }
        public bool InStore { get; set; }
        public bool ReverseCost { get; set; }
        public DateTime Time { get; set; }
        /// <summary>
        /// This is nullable, unlike each detail's store and goods IDs, so a bill can carry no
        /// accounting unit at all.
        /// </summary>
        public long? AccountingUnit_UnitedID { get; set; }
        /// <summary>
        /// The list is created empty along with the object, so code that builds a bill can add
        /// details without allocating it first.
        /// </summary>
        public List<UnitedInOutStoreDetail> Details { get; set; } = new List<UnitedInOutStoreDetail>();
    }

    [Serializable]
    public class UnitedInOutStoreDetail
    {
        public long Store_UnitedID { get; set; }
        public long Goods_UnitedID { get; set; }
        public decimal Number { get; set; }
        /// <summary>
        /// Unlike Number, which reads 0 when never set, these fields stay null when no value is
        /// given.
        /// </summary>
        public decimal? SecondNumber { get; set; }
        public decimal? Price { get; set; }
        public string CargoSpace { get; set; }
        public string Batch { get; set; }
        public DateTime? ProductionDate { get; set; }
    }

    /// <summary>
    /// A balance row as systems exchange it.
    /// </summary>
    [Serializable]
    public class UnitedStoreDetail
    {
        public long ID { get; set; }
        public long Store_UnitedID { get; set; }
        public string Store_Name { get; set; }
        public long Goods_UnitedID { get; set; }
        public string Goods_Name { get; set; }
        public string CargoSpace { get; set; }
        public string Batch { get; set; }
        public DateTime? ProductionDate { get; set; }
        public decimal Number { get; set; }
        public decimal? CostPrice { get; set; }
        public DateTime? UpdateTime { get; set; }
    }
}
