/*
 * Holds one goods line of a period-end cost carry-over and computes its weighted average cost. The
 * line has opening, added, decreased and closing quantities and amounts. Compute derives the price
 * charged on decreases and the closing balance from values set beforehand: the Before and Add
 * fields, DecNumber and an optional AdjustPrice. The collection finds a line by goods ID and runs
 * Compute on every line in turn. Compute throws when a quantity turns negative, loading the goods
 * name through the session only to build the message.
 */
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using System;
using Forks.Utils;
using FendaVan.WPFFrameworks;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 仓库结转明细
    /// </summary>
    [Serializable]
    [DFClass]
    [LogicName("成本结转明细")]
    public class StoreEnd_Detail:Base
    {
        #region MemberVariables
        private long mStoreEnd_ID;
        private long mGoods_ID;
        private string mGoods_Name;
        private string mGoods_Code;
        #endregion

        #region Properties

        [LogicName("成本结转ID")]
        public long StoreEnd_ID
        {
            get { return mStoreEnd_ID; }
            set { mStoreEnd_ID = value; }
        }

        [LogicName("存货ID")]
        public long Goods_ID
        {
            get { return mGoods_ID; }
            set { mGoods_ID = value; }
        }

        [LogicName("期初数量")]
        public Money<decimal>? BeforeNumber { get; set; }

        [LogicName("期初金额")]
        public Money<金额>? BeforeMoney { get; set; }

        [LogicName("本期增加数量")]
        public Money<decimal>? AddNumber { get; set; }

        [LogicName("本期增加金额")]
        public Money<金额>? AddMoney { get; set; }

        [LogicName("本期减少数量")]
        public Money<decimal>? DecNumber { get; set; }

        [LogicName("本期减少单价")]
        public Money<单价>? DecPrice { get; set; }

        [LogicName("本期减少金额")]
        public Money<金额>? DecMoney { get; set; }

        [LogicName("调整单价")]
        public Money<单价>? AdjustPrice { get; set; }

        [LogicName("结存数量")]
        public Money<decimal>? Number { get; set; }

        [LogicName("结存单价")]
        public Money<单价>? Price { get; set; }

        [LogicName("结存金额")]
        public Money<金额>? Money { get; set; }

       
        #endregion

        /// <summary>
        /// Returns null when either factor is missing, so a missing price or quantity carries
        /// through as null instead of becoming zero.
        /// </summary>
        decimal? MUL(Money<单价>? price, Money<decimal> ?number)
        {
            if (!price.HasValue || !number.HasValue)
                return null;
            return price.Value.Value * number.Value.Value;
        }
        /// <summary>
        /// Worked example: before 10 units / 100, added 10 / 140 gives sumNumber 20 and sumMoney
        /// 240, so DecPrice is 12. With DecNumber 5, DecMoney is 60, Number is 15, Money is 180 and
        /// Price is 12.
        /// </summary>
        public void Compute(IDmoSession Session)
        {
            Money<decimal> sumNumber = (BeforeNumber ?? 0) + (AddNumber ?? 0);
            Money<金额> sumMoney = (BeforeMoney ?? 0) + (AddMoney ?? 0);
            // The combined quantity is checked before any price is derived, because a negative
            // total would give a meaningless average.
            if (sumNumber < 0)
            {
                Goods_Name = FendaVan.WPFFrameworks.Utils.BLUtil.GetEntityProperty<Goods, string>(Goods_ID, "Name", Session);
                throw new Exception( string.Format("存货{0}结转入库后数量小于零,系统无法处理", Goods_Name));
            }
            // A zero total quantity would divide by zero, so DecPrice becomes null instead, and
            // MUL then also makes DecMoney null.
            if (sumNumber != 0)
            {
                DecPrice = sumMoney / sumNumber;
            }
            else
                DecPrice = null;
            DecMoney = MUL(DecPrice, DecNumber);

            // The closing quantity subtracts DecNumber even when DecPrice is null.
            Number = (BeforeNumber ?? 0) + (AddNumber ?? 0) - (DecNumber ?? 0);
            if (Number<0)
            {
                Goods_Name = FendaVan.WPFFrameworks.Utils.BLUtil.GetEntityProperty<Goods, string>(Goods_ID, "Name", Session);
                throw new Exception( string.Format("存货{0}结存数量小于零，系统无法处理", Goods_Name));
            }
            // Without an adjustment, the closing money is whatever the decrease did not consume.
            // When no quantity remains, Money and Price are forced to 0 and the method returns
            // before dividing by Number.
            if (AdjustPrice == null)
            {
                
                if(Number==0)
                {
                    Money = 0;
                    Price = 0;
                    return;
                }
                Money = sumMoney - (DecMoney ?? 0);
                Price = Money.Value / Number.Value;
            }
            else
            {
                // An adjustment price replaces the average for the closing balance only; DecPrice
                // and DecMoney keep their computed values.
                Price = AdjustPrice;
                Money = MUL(Price, Number);
            }
        }

        #region ReferenceProperties
        /// <summary>
        /// Filled from the Goods record joined on Goods_ID; Compute also sets it when it throws.
        /// </summary>
        [LogicName("存货名称")]
        [Join("Goods_ID", "ID")]
        [ReferenceTo(typeof(Goods),"Name")]
        public string Goods_Name
        {
            get
            {
                return mGoods_Name;
            }
            set
            {
                mGoods_Name = value;
            }
        }

        [LogicName("存货编码")]
        [ReferenceTo(typeof(Goods), "Code")]
        [Join("Goods_ID", "ID")]
        public string Goods_Code
        {
            get
            {
                return mGoods_Code;
            }
            set
            {
                mGoods_Code = value;
            }
        }
        #endregion
    }

    public class StoreEnd_DetailCollection:DmoCollection<StoreEnd_Detail>
    {
        /// <summary>
        /// Linear scan that returns the first line with that goods ID, or null when none matches.
        /// </summary>
        public StoreEnd_Detail Find(long goodsID)
        {
            foreach (StoreEnd_Detail detail in this)
            {
                if (detail.Goods_ID == goodsID)
                    return detail;
            }
            return null;
        }

        /// <summary>
        /// Lines are computed in collection order; an exception on one line stops the loop, leaving
        /// earlier lines already updated.
        /// </summary>
        internal void Compute(IDmoSession Session)
        {
            foreach (StoreEnd_Detail detail in this)
            {
                detail.Compute(Session);
            }
        }
    }
}
