// Stand-in for the vendor framework's business layer (the real one can't be had): transaction
// contexts, BIFactory and the web plug-in host's export contract.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Forks.EnterpriseServices.DomainObjects2;

namespace Forks.EnterpriseServices.BusinessInterfaces
{
    public interface IDmoContext
    {
        IDmoSession Session { get; }
    }

    /// <summary>
    /// new TransactionContext() opens a session and a transaction, and is the thread's innermost
    /// context until disposed; TransactionContext(session) only wraps a session.
    /// </summary>
    public class TransactionContext : IDmoContext, IDisposable
    {
        [ThreadStatic]
        private static List<TransactionContext> tOpen;

        private readonly bool mOwnsSession;

        public TransactionContext()
        {
            var session = (DmoSession)Dmo.NewSession();
            session.BeginTransaction();
            Session = session;
            mOwnsSession = true;
            (tOpen ?? (tOpen = new List<TransactionContext>())).Add(this);
        }

        public TransactionContext(IDmoSession session) { Session = session; }

        public IDmoSession Session { get; private set; }

        /// <summary>The session of the innermost open context on this thread.</summary>
        public static IDmoSession CurrentSession
        {
            get
            {
                if (tOpen == null || tOpen.Count == 0)
                    throw new Exception("No transaction context is open");
                return tOpen[tOpen.Count - 1].Session;
            }
        }

        public void Commit()
        {
            if (mOwnsSession)
                ((DmoSession)Session).Commit();
            else
                Session.Go();
        }

        public void Dispose()
        {
            if (!mOwnsSession)
                return;
            tOpen.Remove(this);
            Session.Dispose();
        }
    }

    public enum BCWrapClassType { WebClass, CreateInstance }

    /// <summary>A business class works on the session it is handed.</summary>
    public abstract class BusinessClass
    {
        public IDmoSession Session { get; internal set; }
    }

    public static class BIFactory
    {
        public static I Create<I>(IDmoContext context) { return (I)Create(typeof(I), context.Session); }

        public static I Create<I>(BCWrapClassType wrapType, BusinessClass owner) { return (I)Create(typeof(I), owner.Session); }

        /// <summary>Makes the class named in the interface's [BusinessInterface] on the session.</summary>
        public static object Create(Type interfaceType, IDmoSession session)
        {
            var attr = interfaceType.GetCustomAttribute<BusinessInterfaceAttribute>();
            if (attr == null)
                throw new Exception(string.Format("{0} has no [BusinessInterface]", interfaceType.FullName));
            var bl = (BusinessClass)Activator.CreateInstance(attr.Type);
            bl.Session = session;
            return bl;
        }
    }
}

namespace FendaVan.WebPluginFramework
{
    using Forks.EnterpriseServices.BusinessInterfaces;
    using FendaVan.WebPluginFramework.BL;

    public static class BLContext
    {
        public static DateTime Now { get { return DateTime.Now; } }
    }

    /// <summary>The named values an export reads and writes.</summary>
    public class DomainSpace : Dictionary<string, object>
    {
        public T As<T>(string key)
        {
            return (T)Forks.EnterpriseServices.DomainObjects2.DmoMap.FromDb(this[key], typeof(T));
        }
    }

    public interface ICreateView
    {
        Forks.EnterpriseServices.SqlDoms.ISqlDom CreateView();
    }

    public static class LogHelper
    {
        public static void LogSuccess(IDmoSession session, Type type, long id, string action)
        {
            LogSuccess(session, type.Name, id, action);
        }

        public static void LogSuccess(IDmoSession session, string subject, long id, string action)
        {
            Forks.Utils.Logger.Write("INFO", "LogHelper", string.Format("{0} {1} {2}", subject, id, action));
        }
    }

    /// <summary>The host's export dispatch: runs the [BLExport] class of a name on a session.</summary>
    public static class BLExports
    {
        public static Type Find(string name)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == name && t.IsDefined(typeof(BLExportAttribute)) && typeof(IBLMethod).IsAssignableFrom(t));
            if (type == null)
                throw new Exception(string.Format("No export named {0}", name));
            return type;
        }

        public static void Execute(string name, IDmoSession session, DomainSpace space)
        {
            var method = (IBLMethod)Activator.CreateInstance(Find(name));
            method.Execute(new BMContext(session), space);
        }

        private class BMContext : IBMContext
        {
            public BMContext(IDmoSession session) { Session = session; }

            public IDmoSession Session { get; private set; }
        }
    }
}

namespace FendaVan.WebPluginFramework.BL
{
    using Forks.EnterpriseServices.BusinessInterfaces;

    public interface IBMContext : IDmoContext { }

    public interface IBLValidator { }

    public interface IBLMethod
    {
        void Execute(IBMContext context, DomainSpace space);
        IEnumerable<IBLValidator> Validators { get; }
    }
}

namespace FendaVan.WebPluginFramework.Install
{
    using Forks.EnterpriseServices.BusinessInterfaces;

    public interface IDataPatch
    {
        void Execute(TransactionContext context);
    }

    /// <summary>Creates the tables of DMO classes and the views of [MapToView] classes.</summary>
    public static class DmoSchema
    {
        public static IEnumerable<Type> DmoTypes(Assembly assembly)
        {
            return assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericType && DmoMap.IsDmo(t));
        }

        public static void CreateMissing(IDmoSession session, IEnumerable<Type> types)
        {
            var dmoSession = (DmoSession)session;
            var maps = types.Select(DmoMap.Get).ToList();
            foreach (var map in maps.Where(m => !m.IsView && !Exists(dmoSession, m.TableName)))
                dmoSession.Run(map.CreateTableSql(), null);
            foreach (var map in maps.Where(m => m.IsView && !Exists(dmoSession, m.TableName)))
            {
                var view = ((ICreateView)Activator.CreateInstance(map.Type)).CreateView();
                dmoSession.Run("CREATE VIEW " + DmoMap.Quote(map.TableName) + " AS " + view.CommandText, view.Parameters);
            }
        }

        private static bool Exists(DmoSession session, string name)
        {
            var parameters = new Dictionary<string, object> { { "@name", name } };
            return session.Scalar("SELECT 1 FROM sqlite_master WHERE name = @name", parameters) != null;
        }
    }
}
