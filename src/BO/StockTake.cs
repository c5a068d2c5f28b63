/*
 * Stock-take bill for one store, carrying a take date, a partial-or-full flag and its detail
 * lines. It also reads the store's name, code and organization through joins. Class attributes tie
 * it to its edit page, the IStockTakeBL business interface and a DmoTypeID offset. It is marked as
 * a storage in/out bill. The take date defaults to BLContext.Now when the object is created, and
 * loading or the edit form can overwrite it.
 */
using System;
namespace Quasalia.Storage.BO
{

    [FendaVan.WPFFrameworks.EditUrlAttribute("~/Bill_/StockTake_/StockTakeEdit.aspx")]
	[FendaVan.WPFFrameworks.BLTypeAttribute(typeof(Quasalia.Storage.BL.IStockTakeBL))]

	[Forks.EnterpriseServices.DataForm.DFClassAttribute]
    [System.Serializable]
	[Forks.EnterpriseServices.DomainObjects2.DmoTypeIDAttribute(3776, DmoTypeIDOffset.StockTake)]
	[Forks.EnterpriseServices.LogicNameAttribute("库存盘点单")]
	[FendaVan.WPFFrameworks.StorageInOutStoreBillAttribute]
	public class StockTake :FendaVan.WPFFrameworks.BillWithAccountingUnit
	{
	  
		[Forks.EnterpriseServices.DataForm.DFNotEmptyAttribute]
		[Forks.EnterpriseServices.LogicNameAttribute("仓库")]
		public long Store_ID {get;set;}
		
		/// <summary>
		/// Evaluated once per instance at construction, not when the bill is saved.
		/// </summary>
		private DateTime mDate = FendaVan.WebPluginFramework.BLContext.Now;
		[Forks.EnterpriseServices.LogicNameAttribute("盘点时间")]
		[Forks.EnterpriseServices.DataForm.DFNotEmptyAttribute]
		public DateTime Date
		{
			get
			{
				return mDate;
			}
			set
			{
				mDate = value;
			}
		}

		/// <summary>
		/// A true value displays the first label (sampled count) and false the second (full count).
		/// </summary>
		[Forks.EnterpriseServices.DataForm.DFBoolDisplayFormatterAttribute("抽样盘点","全面盘点")]
		[Forks.EnterpriseServices.LogicNameAttribute("盘点方式")]
		public bool IsPartial {get;set;}
		
	    [Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(Store), "Organization_ID")]
        [Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Store_ID", "ID")]
        public long? Store_Organization_ID { get; set; }

		/// <summary>
		/// Joins on Staff_ID rather than Store_ID, so this is the staff member's organization and
		/// may differ from Store_Organization_ID.
		/// </summary>
		[Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(FendaVan.WPFFrameworks.Staff), "Organization_ID")]
		[Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Staff_ID", "ID")]
		public long? Staff_Organization_ID { get; set; }

		/// <summary>
		/// Detail rows are linked by their StockTake_ID to this bill's ID.
		/// </summary>
		private StockTake_DetailCollection mDetails = new StockTake_DetailCollection();
		[Forks.EnterpriseServices.DomainObjects2.JoinAttribute("ID", "StockTake_ID")]
		[Forks.EnterpriseServices.DomainObjects2.OneToManyAttribute(typeof(StockTake_Detail))]
		public StockTake_DetailCollection Details
		{
			get
			{
				return mDetails;
			}
			set
			{
				mDetails = value;
			}
		}

        #region property Store_Name
        [Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Store_ID", "ID")]
        [Forks.EnterpriseServices.LogicNameAttribute("仓库名称")]
        [Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(Store), "Name")]
        public string Store_Name { get; set; }
        #endregion

        #region property Store_Code
        [Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Store_ID", "ID")]
        [Forks.EnterpriseServices.LogicNameAttribute("仓库编号")]
        [Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(Store), "Code")]
        public string Store_Code { get; set; }
        #endregion
    }
}
