/*
 * In and out stock bill keyed by a BillKey string with a custom key generation type, with detail
 * lines joined on that same key. The accounting unit's name and organization are pulled through
 * AccountingUnit_ID. ToUnitedBill copies the bill into a UnitedInOutStoreBill: it turns the
 * accounting unit ID into its united ID and converts each detail with the same session.
 * InOutStoreBillObject holds a byte payload under a BillKey of its own.
 */
using Forks.EnterpriseServices.DomainObjects2;
using System;
using System.Data;
using Forks.EnterpriseServices;
using FendaVan.WPFFrameworks;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WebPluginFramework;
using Quasalia.UnitedInfos.BO;
using Quasalia.UnitedInfos;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 出入库单
    /// </summary>
    [Serializable, DFClass, LogicName("出入库单据"), BOClass, KeyField("BillKey", KeyGenType.Custom)]
    public class InOutStoreBill
    {
        /// <summary>
        /// 认证用的Key
        /// </summary>
        public string BillKey { get; set; }
        /// <summary>
        /// 单据时间
        /// </summary>
        [LogicName("时间")]
        public DateTime Time { get; set; }

        /// <summary>
        /// 单据ID
        /// </summary>
        [LogicName("单据号")]
        public long BillID { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        [LogicName("单据类型")]
        public short DmoType { get; set; }

        /// <summary>
        /// 单据名称
        /// </summary>
        [LogicName("单据名")]
        public string BillName { get; set; }

        /// <summary>
        /// 系统
        /// </summary>
        [LogicName("系统"), DbColumn(AllowNull = false)]
        public string System { get; set; }

        /// <summary>
        /// 入库方向
        /// </summary>       
        [LogicName("出库方向")]
        public bool InStore { get; set; }

        /// <summary>
        /// The database column defaults to false when no value is given.
        /// </summary>
        [DbColumn(DefaultValue = false)]
        public bool ReverseCost { get; set; }

        /// <summary>
        /// A new bill starts with an empty collection, so the loop in ToUnitedBill runs cleanly
        /// before any detail is added.
        /// </summary>
        private InOutStoreDetailCollection mDetails = new InOutStoreDetailCollection();
        /// <summary>
        /// Details are the InOutStoreDetail rows whose BillKey equals this bill's BillKey.
        /// </summary>
        [OneToMany(typeof(InOutStoreDetail),"ID",false), Join("BillKey","BillKey")]
        public InOutStoreDetailCollection Details
        {
            get { return mDetails; }
            set { mDetails = value; }
        }

        [LogicName("会计单位名"), Join("AccountingUnit_ID", "ID"), ReferenceTo(typeof(AccountingUnit), "Name")]
        public string AccountingUnit_Name { get; set; }

        [LogicName("会计单位权限树"), ReferenceTo(typeof(AccountingUnit), "Organization_ID"), Join("AccountingUnit_ID", "ID")]
        public long? AccountingUnit_Organization_ID { get; set; }

        public long? AccountingUnit_ID { get; set; }

        /// <summary>
        /// Copies the plain fields one to one. It then maps the accounting unit ID and each detail
        /// through the given session, so the session must be open for those lookups.
        /// </summary>
        internal UnitedInOutStoreBill ToUnitedBill(IDmoSession session)
        {
            UnitedInOutStoreBill bill = new UnitedInOutStoreBill();
            bill.BillID = this.BillID;
            bill.BillKey = this.BillKey;
            bill.BillName = this.BillName;
            bill.DmoType = this.DmoType;
            bill.InStore = this.InStore;
            bill.ReverseCost = this.ReverseCost;
            bill.System = this.System;
            bill.Time = this.Time;

            // Looks up the united ID of the AccountingUnit with this local ID; the local ID is
            // nullable and is passed on as is.
            bill.AccountingUnit_UnitedID = UnitedInfoUtil.GetUnitedIDByID<AccountingUnit>(session, this.AccountingUnit_ID);

            // Details are added in the collection's order, each converted by its own
            // ToUnitedDetail with the same session.
            foreach (InOutStoreDetail d in this.Details)
	        {
		        bill.Details.Add(d.ToUnitedDetail(session));
	        }

            return bill;
        }       
    }

    [DFClass, KeyField("BillKey", KeyGenType.Custom), BOClass]
    public class InOutStoreBillObject
    {
        public string BillKey { get; set; }

        /// <summary>
        /// The payload is stored in a column of SqlDbType.Image.
        /// </summary>
        [DbColumn(DbType = SqlDbType.Image)]
        public byte[] Data { get; set; }
    }

    [Serializable]
    public class InOutStoreDetailCollection : DmoCollection<InOutStoreDetail>
    {
    }
}
