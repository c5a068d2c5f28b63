using System;
using System.Collections.Generic;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;

namespace Quasalia.MainSystemUnitedInfos
{
    /// <summary>
    /// The main system's reset of united data: each module registers what it clears.
    /// </summary>
    public static class MainSystemUnitedInfoInit
    {
        private static readonly List<Action<IDmoSession>> mCallbacks = new List<Action<IDmoSession>>();

        public static void Register(Action<IDmoSession> callback)
        {
            lock (mCallbacks)
            {
                mCallbacks.Add(callback);
            }
        }

        /// <summary>
        /// Empties one DMO type's table.
        /// </summary>
        public static void TruncateTable(IDmoSession session, Type type)
        {
            session.ExecuteNonQuery(new DQDeleteDom(type));
        }

        /// <summary>
        /// The main system's reset: runs every registered callback in the one session.
        /// </summary>
        public static void Reset(IDmoSession session)
        {
            Action<IDmoSession>[] callbacks;
            lock (mCallbacks)
            {
                callbacks = mCallbacks.ToArray();
            }
            foreach (var callback in callbacks)
            {
                callback(session);
            }
        }
    }
}
