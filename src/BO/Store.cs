/*
 * Defines the warehouse entity. It is a coded base-info record that takes part in united info
 * through UnitedID and UnitedRowVersion, belongs to an organization and optionally to an
 * accounting unit, and controls whether its stock may go negative. Organization_Name and
 * AccountingUnit_Name are joined in from their tables by ID for display.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.Utils;
using Forks.EnterpriseServices.DataDictionary;
using Forks.EnterpriseServices;
using Quasalia.Storage.BL;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 仓库
    /// </summary>
    [Serializable]
    [DFClass]
    [BOClass]
    [LogicName("仓库")]
    [BLType(typeof(IStoreBL))]
    [DBCColumn("Name", DefaultValue = "")]
    [EditUrl("~/Store_/StoreEdit.aspx")]
    public class Store : WithCodeBaseInfo,IUnitedBaseInfo
    {
        /// <summary>
        /// Nullable, so a store can exist without a united ID.
        /// </summary>
        [LogicName("统一编号")]
        public long? UnitedID { get; set; }

        /// <summary>
        /// Edited through a data-form picker of the "机构全部" kind, which shows Organization_Name in a
        /// field 130px wide.
        /// </summary>
        [DFDataKind("机构全部")]
        [DFExtProperty("DFDisplayField", "Organization_Name")]
        [DFExtProperty("Width", "130px")]
        [LogicName("权限树")]
        public long? Organization_ID { get; set; }

        [DbColumn(DefaultValue = 0)]
        public int UnitedRowVersion { get; set; }


        /// <summary>
        /// The backing field starts at true, so a Store built in code allows negative stock. This
        /// matches the column default that new database rows get.
        /// </summary>
        private bool mAllowNegativeStorage = true;
        /// <summary>
        /// 允许负库存
        /// </summary>
        [DbColumn(DefaultValue = true)]
        [LogicName("允许负库存")]
        [DFBoolDisplayFormatter("是","否")]
        public bool AllowNegativeStorage
        {
            get { return mAllowNegativeStorage; }
            set { mAllowNegativeStorage = value; }
        }

        /// <summary>
        /// Nullable, so a store may have no accounting unit. AccountingUnit_Name below reads the
        /// unit's Name through this ID.
        /// </summary>
        [LogicName("会计单位")]
        public long? AccountingUnit_ID { get; set; }

        [Join("Organization_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WPFFrameworks.Organization), "Name")]
        public string Organization_Name { get; set; }

        [Join("AccountingUnit_ID", "ID")]
        [ReferenceTo(typeof(FendaVan.WPFFrameworks.AccountingUnit), "Name")]
        [LogicName("会计单位")]
        public string AccountingUnit_Name { get; set; }
    }
}
