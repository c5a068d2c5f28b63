// Stand-in for the vendor's WPF framework (the real one can't be had): the base DMO classes,
// the host's master data, the BL base classes and their utilities.
using System;
using System.Collections.Generic;
using System.Linq;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.Utils.Configuration;
using FendaVan.WebPluginFramework;

namespace FendaVan.WPFFrameworks
{
    [Serializable]
    public abstract class Base
    {
        [LogicName("ID")]
        public long ID { get; set; }
    }

    [Serializable]
    public abstract class Entity : Base { }

    [Serializable]
    public abstract class BaseInfo : Entity
    {
        [LogicName("名称")]
        public string Name { get; set; }
    }

    [Serializable]
    public abstract class WithCodeBaseInfo : BaseInfo
    {
        [LogicName("编码")]
        public string Code { get; set; }
    }

    /// <summary>A node of a tree at most eight levels deep; TreeDeepNID is its ancestor at level N.</summary>
    [Serializable]
    public abstract class TreeBaseInfo : BaseInfo
    {
        public long? ParentID { get; set; }
        public int Depth { get; set; }
        public long? TreeDeep1ID { get; set; }
        public long? TreeDeep2ID { get; set; }
        public long? TreeDeep3ID { get; set; }
        public long? TreeDeep4ID { get; set; }
        public long? TreeDeep5ID { get; set; }
        public long? TreeDeep6ID { get; set; }
        public long? TreeDeep7ID { get; set; }
        public long? TreeDeep8ID { get; set; }
    }

    public enum BillState { UnChecked = 0, Checked = 1 }

    [Serializable]
    public abstract class Bill : Entity
    {
        [LogicName("单据状态")]
        public BillState BillState { get; set; }
    }

    [Serializable]
    public abstract class BillWithAccountingUnit : Bill
    {
        [LogicName("会计单位")]
        public long? AccountingUnit_ID { get; set; }

        [LogicName("经办人")]
        public long? Staff_ID { get; set; }
    }

    public interface IUnitedBaseInfo
    {
        long? UnitedID { get; set; }
    }

    [Serializable, LogicName("会计单位")]
    public class AccountingUnit : BaseInfo, IUnitedBaseInfo
    {
        public long? UnitedID { get; set; }
        public long? Organization_ID { get; set; }
    }

    [Serializable, LogicName("机构")]
    public class Organization : BaseInfo { }

    [Serializable, LogicName("职员")]
    public class Staff : BaseInfo
    {
        public long? Organization_ID { get; set; }
    }

    [Serializable, LogicName("用户")]
    public class WpfUser : BaseInfo { }

    public interface IBaseBL<T>
    {
        T Load(long id);
        void Insert(T dmo);
        void Update(T dmo);
        void Delete(long id);
    }

    public interface IEntityBL<T> : IBaseBL<T> { }

    public interface IBaseInfoBL<T> : IEntityBL<T> { }

    public interface ITreeBaseInfoBL<T> : IBaseInfoBL<T> { }

    public interface IBillBL<T> : IEntityBL<T>
    {
        void Check(long id);
        void UnCheck(long id);
    }

    /// <summary>A bill's BL that posts its movement bills to the storage system.</summary>
    public interface IStorageInOutStoreBillBL
    {
        bool BillIsInStore { get; }
        void ClearStorageInOutStoreBills(object bill);
        void InsertStorageInOutStoreBills(object bill);
        void UnitedStorageAutoFix(long billID);
    }

    public class BaseBL<T> : BusinessClass, IBaseBL<T> where T : class
    {
        protected DFInfo mDFInfo = DFInfo.Get(typeof(T));

        public T Load(long id)
        {
            return (T)Session.Load(new DmoIdentity(typeof(T), id));
        }

        public virtual void Insert(T dmo)
        {
            BeforeSave(dmo);
            Session.Insert(dmo);
        }

        public virtual void Update(T dmo)
        {
            BeforeSave(dmo);
            Session.Update(dmo);
        }

        public void Delete(long id)
        {
            var dmo = Load(id);
            if (dmo == null)
                throw new Exception(string.Format("ID为{0}的{1}不存在", id, mDFInfo.LogicName));
            Session.Delete(dmo);
        }

        protected virtual void BeforeSave(T dmo) { }
    }

    public class EntityBL<T> : BaseBL<T>, IEntityBL<T> where T : Entity { }

    public class BaseInfoBL<T> : EntityBL<T>, IBaseInfoBL<T> where T : BaseInfo { }

    /// <summary>Saving a node sets its Depth and TreeDeep IDs from its parent.</summary>
    public class TreeBaseInfoBL<T> : BaseInfoBL<T>, ITreeBaseInfoBL<T> where T : TreeBaseInfo
    {
        public override void Insert(T dmo)
        {
            base.Insert(dmo);
            SetTree(dmo);
            Session.Update(dmo);
        }

        public override void Update(T dmo)
        {
            SetTree(dmo);
            base.Update(dmo);
        }

        private void SetTree(T dmo)
        {
            var levels = new long?[8];
            dmo.Depth = 1;
            if (dmo.ParentID != null)
            {
                var parent = Load(dmo.ParentID.Value);
                if (parent == null)
                    throw new Exception(string.Format("上级{0}不存在", mDFInfo.LogicName));
                for (int i = 0; i < 8; i++)
                    levels[i] = (long?)typeof(TreeBaseInfo).GetProperty("TreeDeep" + (i + 1) + "ID").GetValue(parent);
                dmo.Depth = parent.Depth + 1;
                if (dmo.Depth > 8)
                    throw new Exception(string.Format("{0}最多八级", mDFInfo.LogicName));
            }
            levels[dmo.Depth - 1] = dmo.ID;
            for (int i = 0; i < 8; i++)
                typeof(TreeBaseInfo).GetProperty("TreeDeep" + (i + 1) + "ID").SetValue(dmo, levels[i]);
        }
    }

    /// <summary>Check and UnCheck run doCheck and doUnCheck, which set the bill's state; Check refuses a checked bill.</summary>
    public class BillBL<T> : EntityBL<T>, IBillBL<T> where T : Bill
    {
        public void Check(long id)
        {
            var dmo = Load(id);
            if (dmo == null)
                throw new Exception(string.Format("ID为{0}的{1}不存在", id, mDFInfo.LogicName));
            if (dmo.BillState == BillState.Checked)
                throw new Exception(string.Format("ID为{0}的{1}已审核", id, mDFInfo.LogicName));
            doCheck(dmo);
        }

        public void UnCheck(long id)
        {
            var dmo = Load(id);
            if (dmo == null)
                throw new Exception(string.Format("ID为{0}的{1}不存在", id, mDFInfo.LogicName));
            doUnCheck(dmo);
        }

        protected virtual void doCheck(T dmo)
        {
            dmo.BillState = BillState.Checked;
            Session.Update(dmo);
        }

        protected virtual void doUnCheck(T dmo)
        {
            dmo.BillState = BillState.UnChecked;
            Session.Update(dmo);
        }
    }

    /// <summary>The WPF framework's bridge to the storage system's exports.</summary>
    public static class StorageUtil
    {
        /// <summary>The system whose bills these are, from the host's settings.</summary>
        public static string SystemName
        {
            get { return ConfigurationUtil.GetSetting(typeof(StorageUtil).FullName + ".SystemName") ?? "WPF"; }
        }

        private static string GetBillKey(short dmoType, long billID, bool inStore)
        {
            return string.Format("{0}_{1}_{2}_{3}", SystemName, dmoType, billID, inStore ? "In" : "Out");
        }

        /// <summary>Fills the united bill's System and BillKey and posts it in the caller's transaction.</summary>
        public static void InsertInOutStoreBill(object unitedBill)
        {
            dynamic bill = unitedBill;
            bill.System = SystemName;
            bill.BillKey = GetBillKey((short)bill.DmoType, (long)bill.BillID, (bool)bill.InStore);
            BLExports.Execute("InsertInOutStoreBill", TransactionContext.CurrentSession, new DomainSpace { { "UnitedBill", unitedBill } });
        }

        public static void CancelInOutStoreBill(short dmoType, long billID, bool inStore)
        {
            BLExports.Execute("CancelInOutStoreBill", TransactionContext.CurrentSession,
                new DomainSpace { { "BillKey", GetBillKey(dmoType, billID, inStore) } });
        }

        /// <summary>Reloads the bill, then clears and inserts its storage bills again.</summary>
        public static void UnitedStorageAutoFix<T>(long billID, IStorageInOutStoreBillBL bl)
        {
            var bill = ((BusinessClass)bl).Session.Load(new DmoIdentity(typeof(T), billID));
            if (bill == null)
                throw new Exception(string.Format("ID为{0}的{1}不存在", billID, DFInfo.Get(typeof(T)).LogicName));
            bl.ClearStorageInOutStoreBills(bill);
            bl.InsertStorageInOutStoreBills(bill);
        }
    }
}

namespace FendaVan.WPFFrameworks.Utils
{
    public static class TreeUtil
    {
        /// <summary>One full-width space for each level below the first.</summary>
        public static string GetTreePrefix(int? depth)
        {
            return depth == null || depth < 2 ? string.Empty : new string('　', depth.Value - 1);
        }
    }

    public static class BLUtil
    {
        /// <summary>One property of the DMO with the ID, or its default when there is no such row.</summary>
        public static TValue GetEntityProperty<T, TValue>(long id, string property, IDmoSession session)
        {
            var query = new DQueryDom(new JoinAlias(typeof(T)));
            query.Columns.Add(DQSelectColumn.Field(property));
            query.Where.Conditions.Add(DQCondition.EQ("ID", id));
            var value = session.ExecuteScalar(query);
            return value == null ? default(TValue) : (TValue)value;
        }

        public static bool ExistsDmo<T>(object key, IDmoSession session)
        {
            var map = DmoMap.Get(typeof(T));
            var query = new DQueryDom(new JoinAlias(typeof(T)));
            query.Columns.Add(DQSelectColumn.Field(map.Key.Name));
            query.Where.Conditions.Add(DQCondition.EQ(map.Key.Name, key));
            return session.ExecuteScalar(query) != null;
        }
    }

    public static class DmoUtil
    {
        /// <summary>Whether the type has any row, in the innermost open transaction context.</summary>
        public static bool ExistsDmo(Type type)
        {
            var query = new DQueryDom(new JoinAlias(type));
            query.Columns.Add(DQSelectColumn.Field(DmoMap.Get(type).Key.Name));
            query.Range = Forks.EnterpriseServices.SqlDoms.SelectRange.Top(1);
            return TransactionContext.CurrentSession.ExecuteScalar(query) != null;
        }

        public static bool BillStateIsChecked(BillState state)
        {
            return state == BillState.Checked;
        }
    }
}

namespace FendaVan.Web.Pages.Utils
{
    public static class AuthorizeUtil
    {
        /// <summary>
        /// Limits the query to rows whose field is one of the current user's organizations, a
        /// comma list in the host's settings; with no such setting there is no limit.
        /// </summary>
        public static void AddOrganizationAuthorising(DmoQuery query, string field)
        {
            var setting = ConfigurationUtil.GetSetting(typeof(AuthorizeUtil).FullName + ".Organizations");
            if (setting == null)
                return;
            var conditions = setting.Split(',').Where(s => s.Trim().Length > 0)
                .Select(s => DQCondition.EQ(field, long.Parse(s.Trim()))).ToArray();
            query.Where.Conditions.Add(DQCondition.Or(conditions));
        }
    }
}
