/*
 * One counted line of a stock take, identified the same way stock is: goods, batch, production
 * date and cargo space. It holds the counted quantity, the book quantity and the gain or loss,
 * each with a second-unit counterpart. All quantities are nullable Money<decimal> values. Goods
 * name and code are read through joins on Goods_ID. StockTake_DetailCollection is the collection
 * type behind StockTake.Details.
 */
using System;
namespace Quasalia.Storage.BO
{	

	[Forks.EnterpriseServices.DataForm.DFClassAttribute]
	[Forks.EnterpriseServices.LogicNameAttribute("库存盘点单明细")]
	[System.Serializable]
	public class StockTake_Detail :FendaVan.WPFFrameworks.Base
	{
		
		[Forks.EnterpriseServices.LogicNameAttribute("盘点单ID")]
		public long StockTake_ID {get;set;}
		
		[Forks.EnterpriseServices.LogicNameAttribute("存货")]
		public long Goods_ID {get;set;}
		
		[Forks.EnterpriseServices.LogicNameAttribute("批号")]
		public string Batch {get;set;}
		
		[Forks.EnterpriseServices.LogicNameAttribute("生产日期")]
		public DateTime? ProductionDate {get;set;}
		
		[Forks.EnterpriseServices.LogicNameAttribute("货位")]
		public string CargoSpace {get;set;}
		
		/// <summary>
		/// Nullable like the other quantities, so a line can hold a count without a computed gain
		/// or loss.
		/// </summary>
		[Forks.EnterpriseServices.LogicNameAttribute("损益数量")]
        public Forks.Utils.Money<decimal>? Number { get; set; }
		
		[Forks.EnterpriseServices.LogicNameAttribute("盘点数量")]
        public Forks.Utils.Money<decimal>? TakeNumber { get; set; }
		
		[Forks.EnterpriseServices.LogicNameAttribute("帐存数量")]
        public Forks.Utils.Money<decimal>? StoreNumber { get; set; }

        [Forks.EnterpriseServices.LogicNameAttribute("损益辅数量")]
        public Forks.Utils.Money<decimal>? SecondNumber { get; set; }

        [Forks.EnterpriseServices.LogicNameAttribute("盘点辅数量")]
        public Forks.Utils.Money<decimal>? SecondTakeNumber { get; set; }

        [Forks.EnterpriseServices.LogicNameAttribute("帐存辅数量")]
        public Forks.Utils.Money<decimal>? SecondStoreNumber { get; set; }

		[Forks.EnterpriseServices.LogicNameAttribute("备注")]
		public string Remark {get;set;}

		#region property Goods_Name
		[Forks.EnterpriseServices.LogicNameAttribute("存货名称")]
		[Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Goods_ID", "ID")]
		[Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(Goods), "Name")]
		public string Goods_Name {get;set;}
		#endregion
		
		#region property Goods_Code
		[Forks.EnterpriseServices.DomainObjects2.JoinAttribute("Goods_ID", "ID")]
		[Forks.EnterpriseServices.DomainObjects2.ReferenceToAttribute(typeof(Goods), "Code")]
		[Forks.EnterpriseServices.LogicNameAttribute("存货编号")]
		public string Goods_Code {get;set;}
		#endregion
		
	}
	
	/// <summary>
	/// Serializable so a whole stock take, details included, can be serialized together.
	/// </summary>
	[Serializable()]
	public class StockTake_DetailCollection : Forks.EnterpriseServices.DomainObjects2.DmoCollection<StockTake_Detail>
	{
	}
}
