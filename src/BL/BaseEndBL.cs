/*
 * Implements period ends for one kind of end target; subclasses supply three hooks: setting the
 * target ID, issuing the create command and issuing the cancel command. CreateEnds blocks
 * concurrent runs and pending storage commands, then doCreateStoreEnd builds each new end in two
 * steps: it copies the last end's closing figures, then adds grouped in/out details timed from the
 * last end date up to the new end date. IsLastEnd limits AdjustPrice and CancelEnd to a target's
 * newest end, meaning the one with the highest ID. CheckStorageBillDate rejects bills dated before
 * a target's last end. Static fields exist once per closed generic type.
 */
using System;
using System.Collections.Generic;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;
using Forks.Utils;
using FendaVan.WebPluginFramework;
using FendaVan.WPFFrameworks;
using Quasalia.Storage.BO;
using System.Linq;

namespace Quasalia.Storage.BL
{
    public abstract class BaseEndBL<TDmo> : EntityBL<TDmo>, IBaseEndBL<TDmo>
where TDmo : BaseEnd, new()
    {
        /// <summary>
        /// Each closed generic type has its own copy, so this flag only blocks concurrent
        /// CreateEnds for the same TDmo; ends of other types run independently.
        /// </summary>
        public static volatile bool IsCreatingEnd;

        /// <summary>
        /// Guards only the test-and-set of IsCreatingEnd, not the whole creation run.
        /// </summary>
        private static readonly object CreatingEndLock = new object();

        /// <summary>
        /// Resolved from TDmo in the static constructor; doCreateStoreEnd queries this type to
        /// check that a target exists.
        /// </summary>
        private static readonly Type EndTargetType;

        /// <summary>
        /// 得到外键字段名
        /// </summary>
        private static readonly string EndTargetPropertyName;
        /// <summary>
        /// Display name of the target type, used only in exception messages.
        /// </summary>
        private static readonly string EndTargetLogicName;

        /// <summary>
        /// The column name is the target type name plus _ID, so a target type named Store gives
        /// Store_ID. doCreateStoreEnd accepts only Store_ID and AccountingUnit_ID and throws for
        /// any other name.
        /// </summary>
        static BaseEndBL()
        {
            IsCreatingEnd = false;
            EndTargetType = BaseEnd.GetEndTargetType<TDmo>();
            EndTargetPropertyName = EndTargetType.Name + "_ID";
            EndTargetLogicName = DFInfo.Get(EndTargetType).LogicName;
        }

        /// <summary>
        /// Called by CancelEnd after the end has been deleted in the session; the in-memory end
        /// object can still be read for its target and dates.
        /// </summary>
        protected abstract void EndCancelCommand(IStorageBillCommandBL commandBL, TDmo end, IDmoSession session);

        /// <summary>
        /// Called after the new end is inserted, with the ID that end received.
        /// </summary>
        protected abstract void EndCommand(IStorageBillCommandBL commandBL, long endID);

        /// <summary>
        /// Fills the target foreign key on a new end, because the property differs per TDmo.
        /// </summary>
        protected abstract void SetEndTargetID(TDmo dmo, long endTargetID);

        /// <summary>
        /// Throws when date is earlier than the EndDate of the target's end picked by the same ID
        /// ordering and Top(1) that GetLastEnd uses. A null target passes, and so does a target
        /// with no end. A date equal to that EndDate also passes.
        /// </summary>
        public void CheckStorageBillDate(long? endTargetID, DateTime date)
        {
            if (!endTargetID.HasValue)
                return;

            var query = new DQueryDom(new JoinAlias(typeof(TDmo)));
            query.Where.Conditions.Add(DQCondition.EQ(EndTargetPropertyName, endTargetID.Value));
            query.Columns.Add(DQSelectColumn.Field("EndDate"));
            query.Range = SelectRange.Top(1);
            query.OrderBy.Expressions.Add(
               DQOrderByExpression.Create("ID", true));

            var lastEndDateObj = Session.ExecuteScalar(query);

            if (lastEndDateObj == null)
                return;

            DateTime lastEndDate = (DateTime)lastEndDateObj;

            if (date < lastEndDate)
            {
                throw new Exception(string.Format("您要操作的出入库单据日期必须大于该{0}最后结转日期{1:yyyy-M-d}", EndTargetLogicName, lastEndDate));
            }
        }


        /// <summary>
        /// Only details of a target's newest end can be repriced. A later end has already copied
        /// this detail's Number and Money into its own BeforeNumber and BeforeMoney.
        /// </summary>
        public void AdjustPrice(long detailID, decimal? price)
        {
            var detail = (StoreEnd_Detail)Session.Load(
                new DmoIdentity(typeof(StoreEnd_Detail), detailID));

            if (!IsLastEnd(detail.StoreEnd_ID))
            {
                throw new Exception(string.Format("要调整成本的结转不是该{0}最后的结转", EndTargetLogicName));
            }

            detail.AdjustPrice = price;

            // Compute is called before Update so that whatever it derives from AdjustPrice is part
            // of the stored detail.
            detail.Compute(Session);

            Session.Update(detail);

            LogHelper.LogSuccess(Session, typeof(StoreEnd_Detail),
                detailID, "调整成本");
        }

        /// <summary>
        /// Ends can only be undone newest first, because each end takes its opening figures from
        /// the end before it.
        /// </summary>
        public void CancelEnd(long endID)
        {
            if (!IsLastEnd(endID))
            {
                throw new Exception(string.Format("只能撤销当前{0}的最后一次结转", EndTargetLogicName));
            }

            var end = Load(endID);

            if (end == null)
            {
                throw new Exception(string.Format("要撤销的{0}已不存在",
                    mDFInfo.LogicName));
            }

            // The delete, the cancel command and the log entry all go through the same Session, in
            // that order.
            Session.Delete(end);

            var commonCommandBL = BIFactory.Create<IStorageBillCommandBL>(BCWrapClassType.WebClass, this);
            EndCancelCommand(commonCommandBL, end, Session);

            LogHelper.LogSuccess(Session, typeof(TDmo),
                endID, "撤销");
        }

        /// <summary>
        /// Reads the target of endID, then returns true when no end of the same target has a
        /// greater ID. Example: a target with ends 7 and 12 gives true for 12 and false for 7.
        /// </summary>
        public bool IsLastEnd(long endID)
        {
            var subQuery = new DQueryDom(new JoinAlias(typeof(TDmo)));

            subQuery.Columns.Add(DQSelectColumn.Field(EndTargetPropertyName));
            subQuery.Where.Conditions.Add(
                DQCondition.EQ("ID", endID));

            //endTargetID
            long endTargetID = subQuery.EExecuteScalar<long>();

            var query = new DQueryDom(new JoinAlias(typeof(TDmo)));

            query.Where.Conditions.Add(
                DQCondition.GreaterThan("ID", endID));

            query.Where.Conditions.Add(
                DQCondition.EQ(EndTargetPropertyName, endTargetID));

            query.Range = SelectRange.Top(1);
            query.Columns.Add(DQSelectColumn.Field("ID"));

            bool isLastEnd = Session.ExecuteScalar(query) == null;

            return isLastEnd;
        }


        /// <summary>
        /// Creates one end per target in list order. An exception for one target stops the loop and
        /// leaves the later targets unprocessed. The flag is cleared in finally whether creation
        /// succeeds or fails; a call rejected by the flag check never enters try, so it leaves the
        /// running call's flag alone.
        /// </summary>
        public void CreateEnds(IList<long> endTargetIDs, DateTime endDate)
        {
            // The test and the set are one step, so two requests cannot both pass.
            lock (CreatingEndLock)
            {
                if (IsCreatingEnd)
                    throw new Exception(string.Format("其他用户正在创建{0}", EndTargetLogicName));
                IsCreatingEnd = true;
            }
            try
            {
                // Any StorageBillCommand row blocks every target, not only those in endTargetIDs.
                if (ExistsStorageBillCommand(Session))
                {
                    throw new Exception("还有库存更新操作没有执行完毕，不能结转");
                }

                foreach (long endTargetID in endTargetIDs)
                {
                    doCreateStoreEnd(endTargetID, endDate, Session);
                }
            }
            finally
            {
                IsCreatingEnd = false;
            }
        }

        /// <summary>
        /// 是否存在出入库生成以后还没有执行的命令
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private static bool ExistsStorageBillCommand(IDmoSession session)
        {
            // True as soon as any StorageBillCommand row exists; Top(1) limits the check to one
            // row.
            var query = new DQueryDom(new JoinAlias(typeof(StorageBillCommand)));
            query.Range = SelectRange.Top(1);
            query.Columns.Add(DQSelectColumn.Field("ID"));

            return session.ExecuteScalar(query) != null;
        }

        /// <summary>
        /// Builds and inserts the end for one target. The Session parameter hides the inherited
        /// property, so queries, the reader, the insert and the log use the parameter, while
        /// GetLastEnd uses the inherited session.
        /// </summary>
        public void doCreateStoreEnd(long endTargetID, DateTime endDate,
            IDmoSession Session)
        {
            var subQuery = new DQueryDom(new JoinAlias(EndTargetType));
            subQuery.Columns.Add(DQSelectColumn.Field("ID"));
            subQuery.Range = SelectRange.Top(1);
            subQuery.Where.Conditions.Add(DQCondition.EQ("ID", endTargetID));

            // An unknown target ID fails here, before any end data is read.
            if (Session.ExecuteScalar(subQuery) == null)
            {
                throw new Exception(string.Format("ID为{0}的{1}不存在",
                    endTargetID, EndTargetLogicName));
            }

            // Null for a target's first end. That end then gets no StartDate, no carried-over
            // details and no lower time bound.
            TDmo lastEnd = GetLastEnd(endTargetID);

            //获取当前没有结转的出入库------------------------------------------
            var query = new DQueryDom(new JoinAlias(typeof(InOutStoreDetail)));

            JoinAlias billSourceAlias = new JoinAlias(typeof(InOutStoreBill));

            // An inner join on BillKey, so details without a matching bill are left out.
            query.From.AddJoin(
                JoinType.Inner,
                new DQDmoSource(billSourceAlias),
                DQCondition.EQ(DQExpression.Field("BillKey"),
                DQExpression.Field(billSourceAlias, "BillKey"))
            );

            // The lower time bound is inclusive and the upper bound added below is exclusive. A
            // bill timed exactly at an end date therefore falls into the following end and is
            // counted once.
            if (lastEnd != null)
            {
                query.Where.Conditions.Add(
                    DQCondition.GreaterThanOrEqual(billSourceAlias, "Time", 
                        lastEnd.EndDate)
                );

                // An endDate equal to or before the last EndDate throws before any read or insert;
                // a first end accepts any endDate.
                if (lastEnd.EndDate >= endDate)
                {
                    throw new Exception("本次结转时间必须上次结转时间之后");
                }
            }


            // Store ends filter on the detail's Store_ID, while accounting unit ends filter on the
            // bill's AccountingUnit_ID.
            if (EndTargetPropertyName == "Store_ID")
            {
                //获取以库为准的，当前没有结转的出入库
                query.Where.Conditions.Add(
                    DQCondition.EQ(EndTargetPropertyName, endTargetID)
                );
            }
            else if (EndTargetPropertyName == "AccountingUnit_ID")
            {
                //核算单位以成本计算单据为准
                query.Where.Conditions.Add(
                    DQCondition.EQ(billSourceAlias, EndTargetPropertyName, endTargetID)
                );
            }
            else
            {
                throw new Exception(
                    string.Format("错误的结转对象字段名{0}", EndTargetPropertyName)
                );
            }

            query.Where.Conditions.Add(
                DQCondition.LessThan(billSourceAlias, "Time",
                    endDate)
            );

            //不显示为0的成本调整
            query.Where.Conditions.Add(
                DQCondition.InEQ("Number", 0)
            );


            // Column order is fixed: Goods_ID, incoming quantity, incoming amount, outgoing
            // quantity. The reader takes them by index 0 to 3, so any change must keep that order.
            query.Columns.Add(
                DQSelectColumn.Field("Goods_ID")
            );

            //按商品分组
            query.GroupBy.Expressions.Add(DQExpression.Field("Goods_ID"));

            //入库
            var inStoreCondition = DQCondition.Or(
                    DQCondition.And(
                        DQCondition.EQ(billSourceAlias, "InStore", true),
                        DQCondition.EQ(billSourceAlias, "ReverseCost", false)
                    ),
                    DQCondition.And(
                        DQCondition.EQ(billSourceAlias, "InStore", false),
                        DQCondition.EQ(billSourceAlias, "ReverseCost", true)
                    )
                );

            //出库
            var outStoreCondition = DQCondition.Or(
                    DQCondition.And(
                        DQCondition.EQ(billSourceAlias, "InStore", false),
                        DQCondition.EQ(billSourceAlias, "ReverseCost", false)
                    ),
                    DQCondition.And(
                        DQCondition.EQ(billSourceAlias, "InStore", true),
                        DQCondition.EQ(billSourceAlias, "ReverseCost", true)
                    )
                );


            // Incoming quantity is negated for reverse-cost out-bills, so a purchase return of 4
            // contributes -4 to the incoming sum and its amount is taken off the incoming amount.
            IDQExpression inStoreNumber = DQExpression.LogicCase(
                        DQCondition.EQ(billSourceAlias, "InStore", true),
                        DQExpression.Field("Number"),
                        DQExpression.Multiply(
                            DQExpression.Field("Number"),
                            DQExpression.Value(-1)));

            // A row is incoming when exactly one of InStore and ReverseCost is true. Other rows
            // yield NULL, which SUM skips, so a goods with no incoming rows gets NULL rather than
            // zero.
            query.Columns.Add(
                DQSelectColumn.Create(
                DQExpression.Sum(
                    DQExpression.LogicCase(
                        inStoreCondition,
                        inStoreNumber,
                        DQExpression.NULL
                        )
                )
                , "入库数量")
            );

            // The amount uses the signed incoming number, so a return of 4 at price 10 takes 40
            // off. Incoming rows keep their Price when InOutStoreBillBL inserts the bill.
            query.Columns.Add(
                DQSelectColumn.Create(
                DQExpression.Sum(
                    DQExpression.LogicCase(
                        inStoreCondition,
                        DQExpression.Multiply(
                            DQExpression.Field("Price"),
                            inStoreNumber),
                        DQExpression.NULL
                        )
                )
                , "入库金额")
            );


            // Mirrors inStoreNumber: an out-bill counts +Number and a reverse-cost in-bill counts
            // -Number. Example: an out-bill of 5 and a reversed in-bill of 3 for one goods sum to
            // 2.
            IDQExpression outStoreNumber = DQExpression.LogicCase(
                        DQCondition.EQ(billSourceAlias, "InStore", false),
                        DQExpression.Field("Number"),
                        DQExpression.Multiply(
                            DQExpression.Field("Number"),
                            DQExpression.Value(-1)));

            // Outgoing means InStore and ReverseCost are equal, so every row is either incoming or
            // outgoing; no outgoing amount is read.
            query.Columns.Add(
                DQSelectColumn.Create(
                DQExpression.Sum(
                    DQExpression.LogicCase(
                        outStoreCondition,
                        outStoreNumber,
                        DQExpression.NULL
                        )
                )
                , "出库数量")
            );

            //---------------------------------------------------------------------

            TDmo currentEnd = new TDmo();
            SetEndTargetID(currentEnd, endTargetID);
            
            currentEnd.EndDate = endDate;

            if (lastEnd != null)
            {
                // The new period starts where the last one ended, matching the inclusive lower
                // bound of the query.
                currentEnd.StartDate = lastEnd.EndDate;


                //继承上次的数据-------------------------
                foreach (StoreEnd_Detail lastDetail in lastEnd.Details)
                {
                    // Every goods of the last end is carried over with its closing Number and
                    // Money as opening figures, even when it has no movement in this period.
                    var detail = new StoreEnd_Detail();
                    detail.Goods_ID = lastDetail.Goods_ID;
                    detail.BeforeNumber = lastDetail.Number;
                    detail.BeforeMoney = lastDetail.Money;

                    currentEnd.Details.Add(detail);
                }
                //-----------------------------------
            }

            //创建当前明细------------------------------------------------

            using (IDQDataReader reader = Session.ExecuteReader(query))
            {
                while (reader.Read())
                {
                    long goodsID = (long)reader[0];

                    // Looking up by goods ID merges movements into the carried-over detail. A
                    // goods first seen in this period gets a new detail with no opening figures.
                    StoreEnd_Detail currentDetail = currentEnd.Details.Find(goodsID);

                    if (currentDetail == null)
                    {
                        currentDetail = new StoreEnd_Detail();
                        currentDetail.Goods_ID = goodsID;
                    
                        currentEnd.Details.Add(currentDetail);
                    }

                    // Sums are assigned as read and may be null when the goods only moved in the
                    // other direction.
                    currentDetail.AddNumber = (Money<decimal>?)reader[1];
                    var addMoney = (Money<decimal>?)reader[2];
                    // A null incoming amount leaves AddMoney unset; otherwise the decimal is
                    // rewrapped as Money<金额>.
                    if (addMoney != null)
                    {
                        currentDetail.AddMoney = (Money<金额>)Money.Create(
                                        typeof(金额),
                                        (decimal)addMoney);
                    }

                    currentDetail.DecNumber = (Money<decimal>?)reader[3];
                }
            }

            // Compute runs once over all details, after carry-over and merging, and before Insert.
            currentEnd.Details.Compute(Session);

            Session.Insert(currentEnd);

            var commonCommandBL = BIFactory.Create<IStorageBillCommandBL>(BCWrapClassType.WebClass, this);
            // currentEnd.ID is read after Insert so the command gets the ID of the stored end.
            EndCommand(commonCommandBL, currentEnd.ID);

            LogHelper.LogSuccess(Session, typeof(TDmo), currentEnd.ID, "创建");
        }


        /// <summary>
        /// Returns the target's end picked by the ID ordering with Top(1), or null when the target
        /// has no end yet.
        /// </summary>
        private TDmo GetLastEnd(long endTargetID)
        {
            var query = new DmoQuery(typeof(TDmo));

            query.Where.Conditions.Add(
                DQCondition.EQ(EndTargetPropertyName, endTargetID));


            query.OrderBy.Expressions.Add(
                DQOrderByExpression.Create("ID", true));
            query.Range = SelectRange.Top(1);

            var ends = Session.ExecuteList(query);
            if (ends.Count == 0)
            {
                return null;
            }
            else
            {
                return (TDmo)ends[0];
            }
        }
    }
}
