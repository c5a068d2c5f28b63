/*
 * Data patch that renames the Storage plugin's role group from the old carry-over name to the new
 * one.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WebPluginFramework.Install;

namespace Quasalia.Storage.DataPatchs
{
    //修改角色名'库存结转'为'仓库结转'
    [DataPatch]
    public class RenameStoreEndName : IDataPatch
    {
        public void Execute(TransactionContext context)
        {
            // The update is skipped when any role already uses the new group name, so running the
            // patch again changes nothing.
            string sql="if not exists(select top 1 * from WPF_UserRoles where Plugin='Storage' and RoleGroup='仓库结转')\r\n"+
            "update WPF_UserRoles set RoleGroup='仓库结转'\r\n"+
            "	where Plugin='Storage' and RoleGroup='库存结转'";
            context.Session.ExecuteSqlNonQuery(sql);
        }
    }
}
