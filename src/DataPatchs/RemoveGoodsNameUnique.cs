/*
 * Data patch that drops the unique-name constraints on the united goods table and the storage
 * goods table. Each drop is guarded by a sys.indexes existence check, so a rerun does nothing.
 */
using Forks.EnterpriseServices.BusinessInterfaces;
using FendaVan.WebPluginFramework.Install;

namespace Quasalia.Storage.DataPatchs
{
    [DataPatch]
    public class RemoveGoodsNameUnique:IDataPatch
    {
        public void Execute(TransactionContext context)
        {
            // The scalar result of the statement is not used; the call only runs the conditional
            // DDL.
            context.Session.ExecuteSqlScalar(@"IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[UnitedInfos_UnitedGoods]') AND name = N'UQ_UnitedInfos_UnitedGoods_Name')
ALTER TABLE [dbo].[UnitedInfos_UnitedGoods] DROP CONSTRAINT [UQ_UnitedInfos_UnitedGoods_Name]");

            context.Session.ExecuteSqlScalar(@"IF  EXISTS (SELECT * FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Storage_Goods]') AND name = N'UQ_Storage_Goods_Name')
ALTER TABLE [dbo].[Storage_Goods] DROP CONSTRAINT [UQ_Storage_Goods_Name]");
        }
    }

}
