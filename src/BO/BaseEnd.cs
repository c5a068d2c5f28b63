/*
 * Shared shape of period-closing records: creator, the previous closing's ID, start and end dates,
 * and detail rows. GetEndTargetType maps each concrete closing type to the entity type it closes.
 */
using System;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    #region public abstract class BaseEnd : Entity
    [Serializable()]
    public abstract class BaseEnd : Entity
    {
        /// <summary>
        /// Only StoreEnd maps to Store and AccountingUnitEnd to AccountingUnit; any other BaseEnd
        /// subtype throws.
        /// </summary>
        public static Type GetEndTargetType<T>()
            where T : BaseEnd
        {
            var endType = typeof(T);
            if (endType == typeof(StoreEnd))
            {
                return typeof(Store);
            }
            if (endType == typeof(AccountingUnitEnd))
            {
                return typeof(FendaVan.WPFFrameworks.AccountingUnit);
            }
            throw new Exception(string.Format("错误的结转对象类型{0}", endType.FullName));
        }

        private long? mCreateUser_ID;
        [LogicName("创建人ID")]
        public long? CreateUser_ID
        {
            get { return mCreateUser_ID; }
            set { mCreateUser_ID = value; }
        }
        [DFPrompt("创建人")]
        [Join("CreateUser_ID", "ID")]
        [ReferenceTo(typeof(WpfUser), "Name")]
        public string CreateUser_Name { get; set; }
        private long? mLastStoreEnd_ID;
        [LogicName("上次结帐的ID")]
        public long? LastStoreEnd_ID
        {
            get { return mLastStoreEnd_ID; }
            set { mLastStoreEnd_ID = value; }
        }
        private DateTime? mStartDate;
        [LogicName("起始日期")]
        public DateTime? StartDate
        {
            get { return mStartDate; }
            set { mStartDate = value; }
        }
        private DateTime? mEndDate;
        [LogicName("月结日期")]
        public DateTime? EndDate
        {
            get { return mEndDate; }
            set { mEndDate = value; }
        }

        [NonDmoProperty()]
        [LogicName("月结日期")]
        public DateTime? EndDateDisplayDate
        {
            // Shows EndDate minus one day. A stored EndDate on the 1st of a month displays as the
            // last day of the previous month; a null EndDate stays null.
            get 
            {
                if (this.EndDate == null)
                {
                    return null;
                }
                return EndDate.Value.AddDays(-1);
            }
        }

        /// <summary>
        /// Both subtypes use StoreEnd_Detail rows joined on StoreEnd_ID, including accounting-unit
        /// closings.
        /// </summary>
        private StoreEnd_DetailCollection mDetails = new StoreEnd_DetailCollection();
        [Join("ID", "StoreEnd_ID")]
        [OneToMany(typeof(StoreEnd_Detail))]
        public StoreEnd_DetailCollection Details
        {
            get { return mDetails; }
            set { mDetails = value; }
        }
    }
    #endregion
}
