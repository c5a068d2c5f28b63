/*
 * Polls the StorageBillCommand queue on a background timer and runs each queued command through an
 * executor chosen by its command name. Init starts ticks every 500 ms and Reset stops them. Each
 * tick reads all queued commands ordered by ID in a short session, then runs them one at a time. A
 * volatile flag plus a lock keep ticks from running Update concurrently. Once the queue is found
 * empty, NoCommand makes every later tick return at once while it stays true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Forks.Utils;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

using Quasalia.Storage.BO;
using Quasalia.Storage.BL;

namespace Quasalia.Storage.TimerTasks
{
    public class StorageTimer
    {
        public static void Init()
        {
            // Due time and period are both 500 ms. A tick that arrives while the previous one is
            // still working returns immediately.
            mTimer.Change(500, 500);
        }

        public static void Reset()
        {
            // Infinite due time and period stop further callbacks. A callback already running is
            // not interrupted.
            mTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Created disabled, so nothing runs until Init is called.
        /// </summary>
        private static readonly System.Threading.Timer mTimer = new System.Threading.Timer(
            delegate(object state)
            {
                Execute();
            },
            null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);



        /// <summary>
        /// Catches everything so no exception escapes the timer callback thread, where an unhandled
        /// exception would end the process.
        /// </summary>
        private static void Execute()
        {
            try
            {
                doExecute();
            }
            catch (Exception ex)
            {
                mLogger.Error(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Read outside the lock as a fast check. Volatile makes one tick's write visible to the
        /// next tick's thread.
        /// </summary>
        private static volatile bool isUpdating = false;

        /// <summary>
        /// Set by an empty poll. Nothing in this class sets it back to false.
        /// </summary>
        internal static bool NoCommand = false;



        
        private static readonly object updateLock = new object();
        private static void doExecute()
        {
            // Two ticks can both pass this check before either sets the flag. The lock then
            // serializes them, so Update never runs twice at once.
            if (isUpdating)
            {
                return;
            }
            lock (updateLock)
            {
                isUpdating = true;
                try
                {
                    Update();
                }
                finally
                {
                    isUpdating = false;
                }
            }

        }
       

        private static void Update()
        {
            if (NoCommand)
            {
                return;
            }
            DmoQuery query = new DmoQuery(typeof(StorageBillCommand));
            query.OrderBy.Expressions.Add(DQOrderByExpression.Create("ID"));
            IList commands;
            // The whole list is read and the session closed before any command runs, so commands
            // queued during the loop wait for a later tick.
            using(IDmoSession session=Dmo.NewSession())
            {
                commands = session.ExecuteList(query);
            }
            // An empty queue sets NoCommand, which suppresses all later polling.
            if (commands.Count == 0)
            {
                NoCommand = true;
                return;
            }
            
            // Each command runs in its own transaction, so a failure rolls back only that command.
            // The failure is logged, the command stays queued for the next tick, and the remaining
            // commands still run.
            foreach (StorageBillCommand command in commands)
            {
                try
                {
                    using (Forks.EnterpriseServices.BusinessInterfaces.TransactionContext context = new Forks.EnterpriseServices.BusinessInterfaces.TransactionContext())
                    {
                        doCommand(command, context.Session);
                        context.Commit();
                    }
                }
                catch (Exception ex)
                {
                    mLogger.Error(command.Command + " " + command.BillKey + ": " + ex.Message + "\r\n" + ex.StackTrace);
                }
            }
        }

        private static void doCommand(StorageBillCommand command, IDmoSession session)
        {
            // Registered before dispatch so the command row's removal commits together with the
            // executor's changes in one transaction.
            session.AddDelete(command);
            StorageBillCommandExecutor executor;

            switch (command.Command)
            {
                case StorageBillCommand.ReCreateStoreDetailCommand:
                    executor = new ReCreateStoreDetailCommandExecutor();
                    break;
                case StorageBillCommand.BatchRemoveCommand:
                    executor = new BatchRemoveCommandExecutor();
                    break;
                case StorageBillCommand.InsertBillCommand:
                    executor = new InsertBillCommandExecutor();
                    break;
                case StorageBillCommand.CancelBillCommand:
                    executor = new CancelBillCommandExecutor();
                    break;
                case StorageBillCommand.StoreEndCommand:
                    executor = new StoreEndCommandExecutor();
                    break;
                case StorageBillCommand.StoreEndCancelCommand:
                    executor = new StoreEndCancelCommandExecutor();
                    break;
                case StorageBillCommand.AccountingUnitEndCommand:
                    executor = new AccountingUnitEndCommandExecutor();
                    break;
                case StorageBillCommand.AccountingUnitEndCancelCommand:
                    executor = new AccountingUnitEndCancelCommandExecutor();
                    break;
                case StorageBillCommand.UpdateInOutStoreBillPriceCommand:
                    executor = new UpdateInOutStoreBillPriceCommandExecutor();
                    break;
                default:
                     // An unknown command throws and is never deleted; it is logged on each tick
                     // while later commands still run.
                     throw new Exception(String.Format("不可识别的命令:{0}", command.Command));
            }

            executor.Execute(command, session);

        }

        private static Logger mLogger = new Logger("StorageTimer");

    }
}
