/*
 * Defines a stored command aimed at a bill key, with an identity-generated ID, so an operation on
 * a bill can be kept as a row. The string constants are the command names defined for the Command
 * column. ToString renders a row as readable text.
 */
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 单据命令
    /// </summary>
    [KeyField("ID", KeyGenType.Identity)]
    [DFClass]
    [BOClass]
    public class StorageBillCommand
    {
        /// <summary>
        /// Generated by the database, as the KeyField attribute on the class declares an identity
        /// key.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 要执行命令的单据编码
        /// </summary>
        [DbColumn(AllowNull=false,DefaultValue="")]
        [LogicName("单据编码")]
        public string BillKey { get; set; }

        /// <summary>
        /// 命令
        /// </summary>
        [LogicName("命令")]
        [DbColumn(AllowNull = false, DefaultValue = "")]
        public string Command { get; set; }

        /// <summary>
        /// These are plain string values. BatchRemoveCommand's value keeps its "Command" suffix
        /// while the others do not, so use the constants rather than retyping the text.
        /// </summary>
        public const string InsertBillCommand = "Insert";
        public const string CancelBillCommand = "Cancel";
        public const string ReCreateStoreDetailCommand = "ReCreateStoreDetail";
        public const string BatchRemoveCommand = "BatchRemoveCommand";
        public const string StoreEndCommand = "StoreEnd";
        public const string StoreEndCancelCommand = "StoreEndCancel";
        public const string AccountingUnitEndCommand = "AccountingUnitEnd";
        public const string AccountingUnitEndCancelCommand = "AccountingUnitEndCancel";
        public const string UpdateInOutStoreBillPriceCommand = "UpdateInOutStoreBillPrice";

        /// <summary>
        /// For example, Command "Cancel" with BillKey "B01" gives "StorageBillCommand
        /// Command=Cancel BillKey=B01". GetType().Name gives a subclass's name if a subclass is
        /// used.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} Command={1} BillKey={2}", this.GetType().Name, Command, BillKey);
        }
    }
}
