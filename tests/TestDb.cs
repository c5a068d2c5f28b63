/*
 * Gives each test its own database: a settings file is written next to a unique temp path and
 * loaded, and the host installs the database there. All work runs through Tx, which commits only
 * when the callback returns, so a throwing call stores nothing. BL, Export, List and the seeding
 * helpers are built on Tx, each call in its own transaction. Post exports a united bill and then
 * runs one timer pass, so balances read afterwards include it. Dispose removes the database, its
 * -wal and -shm files and the settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.Utils.Configuration;
using FendaVan.WebPluginFramework;
using Quasalia.Storage.BL;
using Quasalia.Storage.BO;
using Quasalia.UnitedInfos.BO;

namespace Quasalia.Storage.Tests
{
    /// <summary>A fresh database installed by the host, with the calls the tests make through it.</summary>
    public sealed class TestDb : IDisposable
    {
        /// <summary>
        /// Runs once per process, before the first instance is created.
        /// </summary>
        static TestDb() { StorageUnitedInfoInit.Register(); }

        /// <summary>
        /// A new Guid per instance keeps each test's database apart.
        /// </summary>
        public readonly string File = Path.Combine(Path.GetTempPath(), "qs-" + Guid.NewGuid() + ".db");

        public TestDb(string settings = null)
        {
            var settingsFile = File + ".config";
            // A null settings argument writes an empty file, which is still loaded.
            System.IO.File.WriteAllText(settingsFile, settings ?? "");
            ConfigurationUtil.Load(settingsFile);
            Host.Program.Install(File);
        }

        public T Tx<T>(Func<IDmoSession, T> work)
        {
            using (var context = new TransactionContext())
            {
                // If work throws, Commit is skipped and the exception leaves through the using
                // block.
                var result = work(context.Session);
                context.Commit();
                return result;
            }
        }

        public void Tx(Action<IDmoSession> work) { Tx(s => { work(s); return 0; }); }

        /// <summary>
        /// The business interface is created on the transaction's session, so everything it does
        /// commits together.
        /// </summary>
        public void BL<I>(Action<I> work) { Tx(s => work((I)BIFactory.Create(typeof(I), s))); }

        public T BL<I, T>(Func<I, T> work) { return Tx(s => work((I)BIFactory.Create(typeof(I), s))); }

        public DomainSpace Export(string name, params object[] keyValues)
        {
            var space = new DomainSpace();
            // Arguments alternate between a key and its value in the domain space.
            for (int i = 0; i < keyValues.Length; i += 2)
                space[(string)keyValues[i]] = keyValues[i + 1];
            Tx(s => FendaVan.WebPluginFramework.BLExports.Execute(name, s, space));
            return space;
        }

        /// <summary>One pass of the storage timer over the queued commands.</summary>
        public void RunTimer()
        {
            try
            {
                // Update is private and static, so it is found by reflection and invoked with no
                // instance or arguments.
                typeof(TimerTasks.StorageTimer).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            catch (TargetInvocationException ex)
            {
                // Invoke wraps whatever Update throws, so the inner exception is rethrown for
                // tests to match its message.
                throw ex.InnerException;
            }
        }

        public long Store(string name, long unitedID, bool allowNegative = true)
        {
            var store = new Store { Name = name, Code = name, UnitedID = unitedID, AllowNegativeStorage = allowNegative };
            BL<IStoreBL>(bl => bl.Insert(store));
            return store.ID;
        }

        public long Goods(string name, long unitedID, long? groupID = null)
        {
            var goods = new Goods { Name = name, Code = name, UnitedID = unitedID, GoodsGroup_ID = groupID };
            BL<IGoodsBL>(bl => bl.Insert(goods));
            return goods.ID;
        }

        /// <summary>A united bill; each line is store united ID, goods united ID, number, price.</summary>
        public static UnitedInOutStoreBill Bill(string key, bool inStore, string time, params object[] lines)
        {
            // BillID is the number after the last hyphen of the key, so "ERP-3" gives 3.
            var bill = new UnitedInOutStoreBill { BillKey = key, BillID = long.Parse(key.Split('-').Last()), DmoType = 7, System = "ERP", InStore = inStore, Time = DateTime.Parse(time) };
            for (int i = 0; i < lines.Length; i += 4)
                bill.Details.Add(new UnitedInOutStoreDetail { Store_UnitedID = Convert.ToInt64(lines[i]), Goods_UnitedID = Convert.ToInt64(lines[i + 1]), Number = Convert.ToDecimal(lines[i + 2]), Price = lines[i + 3] == null ? (decimal?)null : Convert.ToDecimal(lines[i + 3]) });
            return bill;
        }

        public void Post(UnitedInOutStoreBill bill)
        {
            Export("InsertInOutStoreBill", "UnitedBill", bill);
            RunTimer();
        }

        public List<T> List<T>(params DQCondition[] conditions)
        {
            var query = new DmoQuery(typeof(T));
            query.Where.Conditions.AddRange(conditions);
            return Tx(s => s.ExecuteList(query).Cast<T>().ToList());
        }

        /// <summary>The balance of one goods item in one store, by local IDs.</summary>
        public decimal Balance(long storeID, long goodsID)
        {
            // With no matching rows the sum is 0.
            return List<StoreDetail>(DQCondition.EQ("Store_ID", storeID), DQCondition.EQ("Goods_ID", goodsID)).Sum(d => d.Number.Value);
        }

        public void Dispose()
        {
            // File.Delete does not throw when a file is absent, so missing side files are fine.
            foreach (var suffix in new[] { "", "-wal", "-shm", ".config" })
                System.IO.File.Delete(File + suffix);
        }
    }
}
