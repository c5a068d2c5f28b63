using System;
using System.Collections.Generic;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.UnitedInfos.BO
{
    /// <summary>
    /// A store closing as other systems read it; Store_ID and Goods_ID hold united IDs.
    /// </summary>
    [Serializable]
    public class UnitedStoreEnd
    {
        public long ID { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public long Store_ID { get; set; }
        public List<UnitedStoreEnd_Detail> Details { get; set; } = new List<UnitedStoreEnd_Detail>();
    }

    [Serializable]
    public class UnitedStoreEnd_Detail
    {
        public long Goods_ID { get; set; }
        public decimal? DecPrice { get; set; }
    }

    /// <summary>
    /// An accounting-unit closing as other systems read it; AccountingUnit_ID and Goods_ID hold
    /// united IDs.
    /// </summary>
    [Serializable]
    public class UnitedAccountingUnitEnd
    {
        public long ID { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public long AccountingUnit_ID { get; set; }
        public List<UnitedAccountingUnitEnd_Detail> Details { get; set; } = new List<UnitedAccountingUnitEnd_Detail>();
    }

    [Serializable]
    public class UnitedAccountingUnitEnd_Detail
    {
        public long Goods_ID { get; set; }
        public decimal? DecPrice { get; set; }
    }

    /// <summary>
    /// The ID of a cancelled store closing, kept for the systems that read closings.
    /// </summary>
    [BOClass, KeyField("ID", KeyGenType.Custom)]
    public class CanceledStoreEnd
    {
        public long ID { get; set; }
    }

    /// <summary>
    /// The ID of a cancelled accounting-unit closing.
    /// </summary>
    [BOClass, KeyField("ID", KeyGenType.Custom)]
    public class CanceledAccountingUnitEnd
    {
        public long ID { get; set; }
    }
}
