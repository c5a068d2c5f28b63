/*
 * Closing record for one warehouse, storing Store_ID and reading the store's code, name and
 * organization through joins on that ID.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DataDictionary;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 仓库结转
    /// </summary>
    [DFClass]
    [LogicName("仓库结转")]
    public class StoreEnd : BaseEnd
    {
        /// <summary>
        /// Indexed, not unique: a warehouse has one closing row for each period.
        /// </summary>
        private long mStore_ID;

        /// <summary>
        /// AllowNull = false means every store closing names a store; StoreEndBL.SetEndTargetID
        /// writes it.
        /// </summary>
        [DFPrompt("仓库")]
        [LogicName("仓库ID")]
        [DbColumn(AllowNull = false, Index = IndexType.Normal)]
        public long Store_ID
        {
            get { return mStore_ID; }
            set { mStore_ID = value; }
        }

        private string mStore_Code;
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Code")]
        [LogicName("仓库编号")]
        public string Store_Code
        {
            get { return mStore_Code; }
            set { mStore_Code = value; }
        }

        private string mStore_Name;
        [LogicName("仓库名称")]
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Name")]
        public string Store_Name
        {
            get { return mStore_Name; }
            set { mStore_Name = value; }
        }

        /// <summary>
        /// Lets closings be filtered by the organization that owns the store without a separate
        /// lookup.
        /// </summary>
        [Join("Store_ID", "ID")]
        [ReferenceTo(typeof(Store), "Organization_ID")]
        public long? Store_Organization_ID { get; set; }
    }
}
