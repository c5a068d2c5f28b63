/*
 * Deletes in bulk the in/out bills of one system and DmoType, together with their details,
 * optionally limited to a BillID range. Afterwards it runs the recreate-store-detail executor in
 * the same session so stock balances match the remaining bills.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;

namespace Quasalia.Storage.TimerTasks
{
    /// <summary>
    /// 批量删除单据
    /// </summary>
    public class BatchRemoveCommandExecutor:StorageBillCommandExecutor
    {
        /// <summary>
        /// 执行SQL模板，需要填充以下5个变量
        /// 1.DmoType
        /// 2.System
        /// 3.条件
        /// 4.MinBillID
        /// 5.MaxBillID
        /// </summary>
        const string sqlTemplate = @"delete Storage_InOutStoreDetail from Storage_InOutStoreBill
	where Storage_InOutStoreDetail.BillKey=Storage_InOutStoreBill.BillKey and
Storage_InOutStoreBill.DmoType=@DmoType and Storage_InOutStoreBill.[System]=@System{BillIDConditions}

delete Storage_InOutStoreBill where Storage_InOutStoreBill.DmoType=@DmoType and Storage_InOutStoreBill.[System]=@System {BillIDConditions}";

        public override void Execute(BO.StorageBillCommand command, IDmoSession session)
        {
            // BillKey has the form "system|dmoType|minBillID|maxBillID", and an empty range part
            // drops that bound. For example, "S|3||500" deletes bills of system S and type 3 with
            // BillID <= 500.
            string[] strs = command.BillKey.Split('|');
            string system = strs[0];
            short dmoType = System.Convert.ToInt16(strs[1]);
            long? minBillID = null;
            long? maxBillID = null;
            if (!string.IsNullOrEmpty(strs[2]))
                minBillID = System.Convert.ToInt64(strs[2]);
            if (!string.IsNullOrEmpty(strs[3]))
                maxBillID = System.Convert.ToInt64(strs[3]);
            // Only fixed text goes into the template, and the bounds travel as parameters. Both
            // statements get the same condition, and details are deleted first because their
            // delete joins to the bill rows it needs.
            System.Text.StringBuilder billIDConditions = new System.Text.StringBuilder();
            if (minBillID != null)
                billIDConditions.Append(" and Storage_InOutStoreBill.BillID>=@MinBillID");
            if (maxBillID != null)
                billIDConditions.Append(" and Storage_InOutStoreBill.BillID<=@MaxBillID");
            string sql = sqlTemplate.Replace("{BillIDConditions}", billIDConditions.ToString());
            // All four parameters are passed even when a bound is null and its placeholder is
            // absent from the SQL.
            session.ExecuteSqlNonQuery(sql, "@DmoType;@System;@MinBillID;@MaxBillID", dmoType, system, minBillID, maxBillID);


            // Instead of reversing each deleted detail as the cancel executor does, balances are
            // recreated once after the deletion.
            ReCreateStoreDetailCommandExecutor executor = new ReCreateStoreDetailCommandExecutor();
            executor.Execute(new BO.StorageBillCommand() { Command = BO.StorageBillCommand.ReCreateStoreDetailCommand }, session);

        }
    }
}
