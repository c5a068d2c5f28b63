/*
 * Translates between a record's ID and UnitedID columns by running one single-column query per
 * call on the given session. Every lookup ends in the private Find, which selects one column where
 * another equals the value and throws when nothing comes back. The nullable overloads return null
 * for a null input and skip the query. StoreType and GoodsType hold typeof(Store) and
 * typeof(Goods), which suit the overload that takes a Type.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Quasalia.Storage.BO;

namespace Quasalia.UnitedInfos
{
    /// <summary>
    /// Maps a record's local ID to its UnitedID, the ID shared across systems, and back.
    /// </summary>
    public static class UnitedInfoUtil
    {
        public static readonly Type StoreType = typeof(Store);
        public static readonly Type GoodsType = typeof(Goods);

        public static long GetUnitedIDByID<T>(IDmoSession session, long id)
        {
            return Find(session, typeof(T), "UnitedID", "ID", id);
        }

        /// <summary>
        /// Null for null; a record with no counterpart is an error.
        /// </summary>
        public static long? GetUnitedIDByID<T>(IDmoSession session, long? id)
        {
            // Only a long? argument binds to this overload, so a null input returns null without
            // touching the database.
            return GetNullableUnitedIDByID<T>(session, id);
        }

        public static long? GetNullableUnitedIDByID<T>(IDmoSession session, long? id)
        {
            if (id == null)
                return null;
            return Find(session, typeof(T), "UnitedID", "ID", id.Value);
        }

        public static long GetIDByUnitedID<T>(IDmoSession session, long unitedID)
        {
            return GetIDByUnitedID(session, typeof(T), unitedID);
        }

        public static long? GetIDByUnitedID<T>(IDmoSession session, long? unitedID)
        {
            if (unitedID == null)
                return null;
            return GetIDByUnitedID(session, typeof(T), unitedID.Value);
        }

        public static long GetIDByUnitedID(IDmoSession session, Type type, long unitedID)
        {
            return Find(session, type, "ID", "UnitedID", unitedID);
        }

        private static long Find(IDmoSession session, Type type, string column, string byColumn, long value)
        {
            var query = new DQueryDom(new JoinAlias(type));
            query.Columns.Add(DQSelectColumn.Field(column));
            query.Where.Conditions.Add(DQCondition.EQ(byColumn, value));
            var result = session.ExecuteScalar(query);
            if (result == null)
            {
                // The message carries the type, the searched column and the value. For example,
                // GetIDByUnitedID<Goods>(s, 42) with no match reports Goods, UnitedID and 42.
                throw new Exception(string.Format("{0}中找不到{1}为{2}的记录", type.Name, byColumn, value));
            }
            // Unboxing needs a boxed long exactly, so a cell boxed as any other numeric type would
            // throw InvalidCastException.
            return (long)result;
        }
    }
}
