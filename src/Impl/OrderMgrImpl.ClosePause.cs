/*
 * Closes, completes, cleans up and pauses orders. Every status change is stamped with the current
 * time and the user from SecurityContextHolder, and is saved through genericMgr. CloseOrder checks
 * received quantities and open delivery and pick lines before setting an order to Close.
 * CloseVanOrder closes a van order together with its cab and chassis production orders, and
 * VerifyVanOrderClose gathers backflush and issue checks into one BusinessException without
 * throwing it. PauseProductOrder validates and flags a production order, then
 * PauseSequenceAndKitOrder pauses its bound kit and sequence orders, repeats the pause over nested
 * bindings while new locations keep being paused, and cancels sequences left with no open lines.
 */
namespace com.Daldezo.Service.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using com.Daldezo.Entity.ORD;
    using com.Daldezo.Entity.ACC;
    using com.Daldezo.Entity.CUST;
    using com.Daldezo.Entity.Exception;
    using com.Daldezo.CodeMaster;
    using Castle.Services.Transaction;


    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region private method
  
        #region 关闭订单
        /// <summary>
        /// isForce skips the quantity check and turns open-line findings into collected errors
        /// instead of silent returns. isThrowException decides whether those errors are thrown or
        /// whether the order is just left unclosed. Only InProcess or Complete orders reach the
        /// checks.
        /// </summary>
        private void CloseOrder(OrderMaster orderMaster, bool isForce, bool isThrowException = true)
        {
            if (orderMaster.Status == OrderStatus.InProcess
                        || orderMaster.Status == OrderStatus.Complete)
            {
                DateTime now = DateTime.Now;
                User user = SecurityContextHolder.Get();
                genericMgr.FlushSession();
                // Gathers messages from the forced checks. It is thrown only at the end, and only
                // when isThrowException is true.
                BusinessException businessException = new BusinessException();

                // A forced close of an in-process production order first sets it to Complete, with
                // the same time and user later used for the close. A production order therefore
                // passes through Complete before it reaches Close.
                if (isForce && orderMaster.Status == OrderStatus.InProcess && orderMaster.Type == OrderType.Production) //如果生产单的狀态为执行中，先完成订单
                {
                    orderMaster.Status = OrderStatus.Complete;
                    orderMaster.CompleteDate = now;
                    orderMaster.CompleteUserId = user.Id;
                    orderMaster.CompleteUserName = user.FullName;
                    genericMgr.Update(orderMaster);
                }

                string sql;
                long counter;
                //如果是强制关闭，则不验证和订单相关的明细是否都收货
                if (!isForce)
                {
                    // A line counts as open when received plus scrap is below ordered. For
                    // example, ordered 10, received 7 and scrap 2 gives 9 < 10, so an unforced
                    // call returns and leaves the order unchanged, with no error.
                    sql = "select count(*) as counter from OrderDetail where OrderNo = ? and (ReceivedQty+ScrapQty) < OrderedQty";
                    counter = genericMgr.FindAll<long>(sql, new object[] { orderMaster.OrderNo })[0];
                    if (counter > 0)
                    {
                        return;
                    }
                }

                // Production orders skip both line checks below. A forced close of a production
                // order therefore never collects an error and always ends in Close.
                if (orderMaster.Type != OrderType.Production)
                {
                    //验证是否和订单相关的送货单明细都已经关闭
                    sql = "select count(*) as counter from IpDetail where OrderNo = ? and IsClose = ?";
                    counter = genericMgr.FindAll<long>(sql, new object[] { orderMaster.OrderNo, false })[0];
                    if (counter > 0)
                    {
                        // When unforced, an open delivery line silently leaves the order as it is.
                        // When forced, the problem is recorded and the remaining checks still run.
                        if (!isForce)
                        {
                            return;
                        }
                        else
                        {
                            businessException.AddMessage("和订单相关的送货单明细没有全部关闭，不能关闭订单{0}。", orderMaster.OrderNo);
                        }
                    }
                }

                // Only transfer, subcontract transfer and distribution orders also have their pick
                // list lines checked.
                if (orderMaster.Type == OrderType.Transfer ||
                    orderMaster.Type == OrderType.SubContractTransfer ||
                    orderMaster.Type == OrderType.Distribution)
                {
                    //验证是和订单相关的捡货单明细都已经关闭
                    sql = "select count(*) as counter from PickListDetail where OrderNo = ? and IsClose = ?";
                    counter = genericMgr.FindAll<long>(sql, new object[] { orderMaster.OrderNo, false })[0];
                    if (counter > 0)
                    {
                        if (!isForce)
                        {
                            return;
                        }
                        else
                        {
                            businessException.AddMessage("和订单相关的捡货单明细没有全部关闭，不能关闭订单{0}。", orderMaster.OrderNo);
                        }
                    }
                }

                // If errors were collected and isThrowException is false, the order keeps its
                // status and the caller gets no signal.
                if (businessException.HasMessage)
                {
                    if (isThrowException)
                    {
                        throw businessException;
                    }
                }
                else
                {
                    // Reached only when no forced check found an open line. The close stamp reuses
                    // the time taken at the start.
                    orderMaster.Status = OrderStatus.Close;
                    orderMaster.CloseDate = now;
                    orderMaster.CloseUserId = user.Id;
                    orderMaster.CloseUserName = user.FullName;
                    genericMgr.Update(orderMaster);
                }
            }
            else if (!isForce)
            {
                // Statuses other than InProcess or Complete make an unforced call throw, with the
                // status description looked up through systemMgr. A forced call returns without
                // any change.
                throw new BusinessException("不能关闭状态为{1}的订单{0}。", orderMaster.OrderNo, systemMgr.GetCodeDetailDescription(CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()));
            }
        }
        #endregion 关闭订单


        #region 完成生产配送子单
        /// <summary>
        /// Sets the sub-order to Complete with the current time and user. Its status and lines are
        /// not checked first.
        /// </summary>
        private void CompleteVanSubOrder(OrderMaster vanSubOrder)
        {
            DateTime now = DateTime.Now;
            User user = SecurityContextHolder.Get();

            vanSubOrder.Status = OrderStatus.Complete;
            vanSubOrder.CompleteDate = now;
            vanSubOrder.CompleteUserId = user.Id;
            vanSubOrder.CompleteUserName = user.FullName;

            genericMgr.Update(vanSubOrder);
        }
        #endregion
        #region 清理生产单
        /// <summary>
        /// Runs inside a required transaction. A null or empty flow list returns before any query.
        /// flowCodeList is passed to FindAllIn apart from the fixed parameters and fills the Flow
        /// in clause. The query picks orders in Create, Submit or InProcess, not of the Return
        /// subtype, whose window time is before midnight today.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void CleanOrder(List<string> flowCodeList)
        {
            if (flowCodeList == null || flowCodeList.Count == 0)
            {
                return;
            }
            IList<OrderMaster> orderMasters = genericMgr.FindAllIn<OrderMaster>("from OrderMaster where  Status in(?,?,?) and SubType <>? and WindowTime<? and Flow in(?"
                                        , flowCodeList, new object[] { OrderStatus.Create, OrderStatus.Submit, OrderStatus.InProcess, OrderSubType.Return, DateTime.Now.Date });
            // Each order is handled in its own try block. A failure is logged with the order
            // number and is not rethrown, so the rest of the orders are still processed.
            foreach (var orderMaster in orderMasters)
            {
                try
                {
                    // Create orders are deleted. Submit and InProcess orders are set straight to
                    // Complete, so a Submit order skips InProcess.
                    if (orderMaster.Status == OrderStatus.Create)
                    {
                        DeleteOrder(orderMaster.OrderNo);
                    }
                    else
                    {
                        // Each completed order takes its own timestamp, not one shared by the
                        // whole sweep.
                        DateTime now = DateTime.Now;
                        User user = SecurityContextHolder.Get();

                        orderMaster.Status = OrderStatus.Complete;
                        orderMaster.CompleteDate = now;
                        orderMaster.CompleteUserId = user.Id;
                        orderMaster.CompleteUserName = user.FullName;

                        genericMgr.Update(orderMaster);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("CleanOrder{0}失败", orderMaster.OrderNo), ex);
                }
            }
        }
        #endregion 清理生产单

        #region 关闭配送订单
        /// <summary>
        /// Closes the production orders that share the van's trace code on the cab or chassis flow,
        /// then the van order itself. Only those sub-orders have their status checked. The van
        /// order is closed whatever its own status. One time and user are taken up front, so all
        /// orders closed in this call share the same stamp.
        /// </summary>
        private void CloseVanOrder(OrderMaster vanOrder, ProductLineMap productLineMap)
        {
            DateTime now = DateTime.Now;
            User user = SecurityContextHolder.Get();

            //修改生产和生产子单的状态为关闭
            IList<OrderMaster> productAndProductSubOrderList = genericMgr.FindAll<OrderMaster>("from OrderMaster where Type = ? and Flow in (?,?) and Status <> ? and TraceCode = ?",
                new object[] { OrderType.Production, productLineMap.CabFlow, productLineMap.ChassisFlow, OrderStatus.Close, vanOrder.TraceCode });
            // Every production order of this van (same trace code) on the cab or chassis flow
            // that is not yet closed must already be Complete. The first one that is not Complete
            // throws, after earlier ones in the list have already been set to Close in this session.
            if (productAndProductSubOrderList != null && productAndProductSubOrderList.Count > 0)
            {
                foreach (OrderMaster productOrder in productAndProductSubOrderList)
                {
                    if (productOrder.Status != OrderStatus.Complete)
                    {
                        throw new BusinessException("子生产单{0}的状态为{1}，整车生产单{2}不能关闭。", productOrder.OrderNo, systemMgr.GetCodeDetailDescription(CodeMaster.OrderStatus, ((int)productOrder.Status).ToString()), vanOrder.OrderNo);
                    }
                    productOrder.Status = OrderStatus.Close;
                    productOrder.CloseDate = now;
                    productOrder.CloseUserId = user.Id;
                    productOrder.CloseUserName = user.FullName;
                    genericMgr.Update(productOrder);
                }
            }
            // Also reached when no sub-orders are found. A van with no open cab or chassis orders
            // is closed directly.
            vanOrder.Status = OrderStatus.Close;
            vanOrder.CloseDate = now;
            vanOrder.CloseUserId = user.Id;
            vanOrder.CloseUserName = user.FullName;
            genericMgr.Update(vanOrder);
        }
        #endregion 关闭配送订单

        /// <summary>
        /// Returns the exception instead of throwing it, so callers must check HasMessage. An empty
        /// exception means every check passed. All checks apply only to Production and SubContract
        /// orders, so other types always get an empty result.
        /// </summary>
        private BusinessException VerifyVanOrderClose(OrderMaster orderMaster, ProductLineMap productLineMap)
        {
            BusinessException businessException = new BusinessException();
            string sql;
            long counter;
            //1. 验证整车生产单下的零件都已经回冲完毕
            if (orderMaster.Type == OrderType.Production || orderMaster.Type == OrderType.SubContract)
            {
                //验证是否有加权平均扣的料没有回冲
                sql = "select count(*) as counter from PlanBackflush where OrderNo in (?, ?, ?) and IsClose = ?";
                // The OrderNo column is compared with the product line, cab flow and chassis flow
                // codes from the map, not with this order's number. Any open row under those three
                // values blocks the close.
                counter = genericMgr.FindAll<long>(sql, new object[] { productLineMap.ProductLine, productLineMap.CabFlow, productLineMap.ChassisFlow, false })[0];
                if (counter > 0)
                {
                    businessException.AddMessage("加权平均扣料的零件还没有进行回冲，不能关闭订单{0}。", orderMaster.OrderNo);
                }
            }
            if (orderMaster.Type == OrderType.Production || orderMaster.Type == OrderType.SubContract)
            {
                //检查是否有投入未回冲的物料
                sql = "select count(*) as counter from ProductLineLocationDetail where OrderNo in (?, ?, ?) and IsClose = ?";
                // Uses the same three map values as the backflush check. Any open line location
                // row under them adds a message.
                counter = genericMgr.FindAll<long>(sql, new object[] { productLineMap.ProductLine, productLineMap.CabFlow, productLineMap.ChassisFlow, false })[0];
                if (counter > 0)
                {
                    businessException.AddMessage("生产线上还有投料的零件没有回冲，不能关闭订单{0}。", orderMaster.OrderNo);
                }
            }
            //2. 失效模式都已关闭
            if ((orderMaster.Type == OrderType.Production || orderMaster.Type == OrderType.SubContract)
                && !string.IsNullOrWhiteSpace(orderMaster.TraceCode))
            {
                //验证是否还有失效模式没有关闭
                sql = "select count(*) as counter from IssueMaster where BackYards = ? and Status in (?,?,?)";
                // Issues are matched through BackYards against the order's trace code. Orders with
                // a blank trace code skip this check. Issues in Create, Submit or InProcess count
                // as still open.
                long isseMasterCount = genericMgr.FindAll<long>(sql, new object[] { orderMaster.TraceCode, IssueStatus.Create, IssueStatus.Submit, IssueStatus.InProcess })[0];
                if (isseMasterCount > 0)
                {
                    businessException.AddMessage("失效模式没有全部关闭，不能关闭订单{0}。", orderMaster.OrderNo);
                }
            }

            return businessException;
        }
        #endregion private method



        #region 暂停生产单
        /// <summary>
        /// Loads the order by its number and hands it to the overload below. Both overloads are
        /// marked as requiring a transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void PauseProductOrder(string orderNo, int? pauseOperation)
        {
            this.PauseProductOrder(genericMgr.FindById<OrderMaster>(orderNo), pauseOperation);
        }
        /// <summary>
        /// Submit orders are paused at once. InProcess orders get a planned pause at a given
        /// operation, which must exist on the order and must not have been backflushed yet. Any
        /// exception, including from pausing bound orders, is logged with the order and operation
        /// and then rethrown.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void PauseProductOrder(OrderMaster orderMaster, int? pauseOperation)
        {
            log.Debug("Start pause product order, orderNo[" + orderMaster.OrderNo + "], operation[" + pauseOperation + "].");

            try
            {
                /*************检查几种错误场景开始************************/
                if (orderMaster.Status != OrderStatus.Submit && orderMaster.Status != OrderStatus.InProcess)
                {//只有已释放和执行中的才能暂停
                    throw new BusinessException("生产单{0}的状态为{1}，不能暂停。", orderMaster.OrderNo, systemMgr.GetCodeDetailDescription(CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()));
                }
                // An order with either the immediate or the planned pause flag set counts as
                // already paused.
                if (orderMaster.IsPause || orderMaster.IsPlanPause)
                {//已经暂停的不能再暂停
                    throw new BusinessException("生产单{0}已经暂停。", orderMaster.OrderNo);
                }
                if (orderMaster.IsProductLinePause)
                {//已经暂停的不能再暂停
                    throw new BusinessException("生产线{0}已经暂停。", orderMaster.Flow);
                }
                if (orderMaster.Status == OrderStatus.InProcess)
                {
                    // An operation is required only for InProcess orders. For Submit orders
                    // pauseOperation may be null and is passed on to the bound-order pause
                    // unchanged.
                    if (!pauseOperation.HasValue)
                    {
                        throw new BusinessException("没有指定暂停的工序。");
                    }

                    IList<OrderOperation> orderOperationList = genericMgr.FindAll<OrderOperation>("from OrderOperation where OrderNo = ? and Operation = ?", new object[] { orderMaster.OrderNo, pauseOperation.Value });
                    //检查生产单是否含有指定的工序 <--这种情况不存在，页面只允许正确的选择
                    if (orderOperationList == null || orderOperationList.Count == 0)
                    {
                        throw new BusinessException("生产单{0}没有工序{1}。", orderMaster.OrderNo, pauseOperation.Value.ToString());
                    }
                    //检查要暂停的工序是否已经回冲原材料
                    if (orderOperationList.Where(o => o.IsBackflush == true).Count() > 0)
                    {
                        // If any matching operation row is already backflushed, the pause at that
                        // operation is refused.
                        throw new BusinessException("生产单{0}的工序{1}已经回冲物料，不能选择该工序暂停。", orderMaster.OrderNo, pauseOperation.Value.ToString());
                    }
                }
                /*************检查几种错误场景结束************************/


                //直接暂停生产单
                if (orderMaster.Status == OrderStatus.Submit)
                {
                    // Submit orders get the pause flag and a pause time. InProcess orders only get
                    // the planned pause flag and the operation as PauseSequence, and PauseTime is
                    // not set here.
                    orderMaster.IsPause = true;
                    orderMaster.PauseTime = DateTime.Now;
                }
                else
                {
                    orderMaster.IsPlanPause = true;
                    orderMaster.PauseSequence = pauseOperation.Value;
                }
                genericMgr.Update(orderMaster);

                // Bound orders are paused after the main order is updated. A failure there still
                // reaches the catch below.
                log.Debug("Success pause main product order, orderNo[" + orderMaster.OrderNo + "]");

                //暂停绑定看板、拉料顺序单的工作
                this.PauseSequenceAndKitOrder(orderMaster, pauseOperation);
            }
            catch (Exception ex)
            {
                log.Error("Fail pause product order, orderNo[" + orderMaster.OrderNo + "], operation[" + pauseOperation + "].", ex);
                throw ex;
            }

            log.Debug("Success pause product order, orderNo[" + orderMaster.OrderNo + "], operation[" + pauseOperation + "].");
        }

        #region 暂停相关看板和拉料单相关,会递归
        /// <summary>
        /// 暂停绑定看板、顺序生产单工作
        /// </summary>
        /// <param name="productOrder">暂停暂停的主生产单</param>
        /// <param name="pauseOperation">暂停工序</param>
        private void PauseSequenceAndKitOrder(OrderMaster productOrder, int? pauseOperation)
        {
            // One timestamp is shared by every pause and cancellation in this run.
            DateTime now = DateTime.Now;
            #region 暂停相关看板和顺序单准备工作

            //这次要暂停的线边库
            string pauseLocationStatement = "select distinct Location from OrderBomDetail where OrderNo = ?";
            List<object> locaitonParameterList = new List<object>();
            locaitonParameterList.Add(productOrder.OrderNo);

            //如果暂停工序没输，暂停所有location
            if (pauseOperation.HasValue)
            {
                // With an operation given, only BOM locations of later operations are kept. For
                // example, pausing at 20 keeps locations used by operations 30 and 40 but not 10
                // or 20. Without one, every BOM location of the order is kept.
                pauseLocationStatement += " and Operation > ?";
                locaitonParameterList.Add(pauseOperation.Value);
            }

            IList<string> pauseLocationList = genericMgr.FindAll<string>(pauseLocationStatement, locaitonParameterList.ToArray());

            //暂停生产线
            var productLineMap = genericMgr.FindAll<ProductLineMap>(@"from ProductLineMap as p 
                                                                                    where (p.ProductLine = ? or p.CabFlow = ? or p.ChassisFlow = ?) 
                                                                                    and p.ProductLine is not null 
                                                                                    and p.CabFlow is not null 
                                                                                    and p.ChassisFlow is not null",
                                                                                        new object[] { productOrder.Flow, productOrder.Flow, productOrder.Flow }).Single();

            // Single throws unless exactly one map has the order's flow as product line, cab flow
            // or chassis flow, with all three set. The matching branch adds the van, cab or
            // chassis location to the list.
            if (productLineMap.ProductLine == productOrder.Flow)
            {
                pauseLocationList.Add(productLineMap.VanLocation);
            }
            else if (productLineMap.CabFlow == productOrder.Flow)
            {
                pauseLocationList.Add(productLineMap.CabLocation);
            }
            else if (productLineMap.ChassisFlow == productOrder.Flow)
            {
                pauseLocationList.Add(productLineMap.ChassisLocation);
            }

            //查找所有绑定单
            IList<OrderBinding> orderBindingList = this.NestGetOrderBinding(productOrder.OrderNo);
            // Without bindings nothing else is paused and no sequence is cancelled.
            if (orderBindingList == null || orderBindingList.Count == 0)
            {
                log.Debug("No order binding.");
                return;
            }
            #endregion

            #region 找出绑定单

            string kitOrderSatement = string.Empty;
            string sequenceOrderSatement = string.Empty;
            List<object> kitOrderParamList = new List<object>();
            List<object> sequenceOrderParamList = new List<object>();

            //生成查询顺序生产单绑定和采购看板绑定生产单的语句

            foreach (OrderBinding orderBinding in orderBindingList)
            {
                // The first binding opens both IN lists and adds their fixed parameters, and each
                // later binding adds one more placeholder. For example, two bindings give "in (?,
                // ?)", with 3+2 kit parameters and 4+2 sequence parameters.
                if (kitOrderSatement == string.Empty)
                {
                    // The kit order query selects orders whose strategy is KIT and
                    // that are still Submit and not paused; the bound order numbers are appended
                    // after the three fixed parameters, so the parameter order must match the
                    // placeholders exactly.
                    kitOrderSatement = "from OrderMaster where OrderStrategy = ? and Status = ? and IsPause = ? and OrderNo in (?";
                    sequenceOrderSatement = "from OrderMaster where OrderStrategy = ? and Status in (?, ?) and IsPause = ? and OrderNo in (?";

                    kitOrderParamList.Add(FlowStrategy.KIT);
                    kitOrderParamList.Add(OrderStatus.Submit);
                    kitOrderParamList.Add(false);

                    // The sequence order query selects orders whose strategy is SEQ, in
                    // Submit or InProcess, and not paused. This list is the one whose picking
                    // sequences are looked up and later cancelled when they have no open lines.
                    sequenceOrderParamList.Add(FlowStrategy.SEQ);
                    sequenceOrderParamList.Add(OrderStatus.Submit);
                    sequenceOrderParamList.Add(OrderStatus.InProcess);
                    sequenceOrderParamList.Add(false);
                }
                else
                {
                    kitOrderSatement += ", ?";
                    sequenceOrderSatement += ", ?";
                }
                //顺序生产单绑定和采购看板绑定生产单的参数列表
                kitOrderParamList.Add(orderBinding.BindOrderNo);
                sequenceOrderParamList.Add(orderBinding.BindOrderNo);
            }
            // The list is never empty at this point, so the loop ran at least once and both
            // statements are complete before the closing brackets are added.
            kitOrderSatement += ")";
            sequenceOrderSatement += ")";

            //查询找出看板绑定
            IList<OrderMaster> kitOrderMasterList = genericMgr.FindAll<OrderMaster>(kitOrderSatement, kitOrderParamList.ToArray());
            IList<OrderMaster> sequenceOrderMasterList = genericMgr.FindAll<OrderMaster>(sequenceOrderSatement, sequenceOrderParamList.ToArray());

            // Returns only when both queries found nothing. If either one has rows, the run
            // continues.
            if ((kitOrderMasterList == null || kitOrderMasterList.Count == 0)
                && (sequenceOrderMasterList == null || sequenceOrderMasterList.Count == 0))
            {
                log.Debug("No sequence and kit order to pause.");
                return;
            }

            #endregion

            #region 遍历绑定单，取得里面具体的看板，开始准备暂停

            //拉料单的拉料顺序单
            IList<SequenceMaster> sequenceMasterList = null;

            if (sequenceOrderMasterList != null && sequenceOrderMasterList.Count > 0)
            {
                string sequenceMasterStatment = string.Empty;
                List<object> sequenceMasterParamList = new List<object>();

                foreach (OrderMaster sequenceOrderMaster in sequenceOrderMasterList)
                {
                    if (sequenceMasterStatment == string.Empty)
                    {
                        // Picks sequences in Create or Submit that still have an open detail line
                        // for any of the sequence orders. The final "))" closes both the IN list
                        // and the subquery.
                        sequenceMasterStatment = "from SequenceMaster where Status in (?, ?) and SequenceNo in (select distinct SequenceNo from SequenceDetail where IsClose = ? and OrderNo in (?";

                        //只关心已下达和进行中的拉料单
                        sequenceMasterParamList.Add(SequenceStatus.Create);
                        sequenceMasterParamList.Add(SequenceStatus.Submit);
                        sequenceMasterParamList.Add(false);
                    }
                    else
                    {
                        sequenceMasterStatment += ", ?";
                    }

                    sequenceMasterParamList.Add(sequenceOrderMaster.OrderNo);
                }
                sequenceMasterStatment += "))";
                sequenceMasterList = genericMgr.FindAll<SequenceMaster>(sequenceMasterStatment, sequenceMasterParamList.ToArray());
            }

            IList<SequenceDetail> sequenceDetailList = null;

            if (sequenceMasterList != null && sequenceMasterList.Count > 0)
            {
                string sequenceDetailSatement = string.Empty;
                List<object> sequenceDetailParamList = new List<object>();

                foreach (SequenceMaster sequenceMaster in sequenceMasterList)
                {
                    if (sequenceDetailSatement == string.Empty)
                    {
                        // Loads every open detail line of those sequences, not only the lines of
                        // the bound orders. The cancel step at the end is judged on this list.
                        sequenceDetailSatement = "from SequenceDetail where IsClose = ? and SequenceNo in (?";

                        sequenceDetailParamList.Add(false);
                    }
                    else
                    {
                        sequenceDetailSatement += ", ?";
                    }

                    sequenceDetailParamList.Add(sequenceMaster.SequenceNo);
                }

                sequenceDetailSatement += ")";
                sequenceDetailList = genericMgr.FindAll<SequenceDetail>(sequenceDetailSatement, sequenceDetailParamList.ToArray());
            }

            // Passed to each DoPauseOrder call. The nested while loop below runs only while this
            // list is non-empty.
            IList<string> pauseNestLocationList = new List<string>();

            //遍历暂停看中的生产单
            if (kitOrderMasterList != null && kitOrderMasterList.Count > 0)
            {
                // Kit orders are paused without sequence data. Sequence orders are
                // passed the sequences and detail lines so their open lines can be handled as
                // well.
                foreach (OrderMaster kitOrderMaster in kitOrderMasterList.Where(o => !o.IsPause))
                {
                    // Kit orders already flagged as paused are skipped, so a kit order is not
                    // paused twice.
                    this.DoPauseOrder(kitOrderMaster, null, null, pauseNestLocationList, now);
                }
            }

            if (sequenceOrderMasterList != null && sequenceOrderMasterList.Count > 0)
            {
                //暂停顺序单
                IList<OrderMaster> needPauseOrderMasterList = sequenceOrderMasterList.Where(o => !o.IsPause).ToList();
                if (needPauseOrderMasterList != null && needPauseOrderMasterList.Count > 0)
                {
                    foreach (OrderMaster sequenceOrderMaster in needPauseOrderMasterList)
                    {
                        //暂停顺序单
                        this.DoPauseOrder(sequenceOrderMaster, sequenceMasterList, sequenceDetailList, pauseNestLocationList, now);
                    }
                }
            }

            //查询需要暂停的绑定单
            List<OrderMaster> directPauseBindOrderMasterList = new List<OrderMaster>();
            // Filters with !IsPause again, after DoPauseOrder has run. The combined kit and
            // sequence list is the starting set for the nested loop, which filters it once more
            // each round.
            List<OrderMaster> directPauseKitOrderMasterList = kitOrderMasterList != null && kitOrderMasterList.Count > 0 ? kitOrderMasterList.Where(o => !o.IsPause).ToList() : null;
            if (directPauseKitOrderMasterList != null)
            {
                directPauseBindOrderMasterList.AddRange(directPauseKitOrderMasterList);
            }
            // Built like the kit list above and added after it, so kit orders come first in the
            // combined set.
            List<OrderMaster> directPauseSequenceOrderMasterList = sequenceOrderMasterList != null && sequenceOrderMasterList.Count > 0 ? sequenceOrderMasterList.Where(o => !o.IsPause).ToList() : null;
            if (directPauseSequenceOrderMasterList != null)
            {
                directPauseBindOrderMasterList.AddRange(directPauseSequenceOrderMasterList);
            }

            //开始递归暂停
            while (pauseNestLocationList != null && pauseNestLocationList.Count > 0)//代表上一级有暂停
            {
                //传入直接暂停的绑定单，每次addRange nestPauseLocationList，如果nestPauseLocationList不为0，则不结束，如果为0，结束.
                pauseNestLocationList = this.NestPauseUnDirectBindOrder(directPauseBindOrderMasterList.Where(o => !o.IsPause).ToList(),
                    pauseNestLocationList, orderBindingList, sequenceMasterList, sequenceDetailList, now);
            }
            #endregion
            #region 关闭拉料顺序单及其明细
            // A sequence with no open line left in sequenceDetailList, matched by SequenceNo, is
            // cancelled. A Submit sequence is first passed to UnPackSequenceOrder, and a Create
            // sequence is cancelled directly.
            if (sequenceMasterList != null && sequenceMasterList.Count > 0)
            {
                foreach (SequenceMaster sequenceMaster in sequenceMasterList)
                {
                    if (sequenceDetailList.Where(s => s.SequenceNo == sequenceMaster.SequenceNo).Count() == 0)//明细为空
                    {
                        if (sequenceMaster.Status == SequenceStatus.Submit)
                        {
                            UnPackSequenceOrder(sequenceMaster);
                        }
                        sequenceMaster.Status = SequenceStatus.Cancel;
                        sequenceMaster.CancelDate = now;
                        // The cancel stamp uses the run's shared time, with the user looked up
                        // again for the id and the name.
                        sequenceMaster.CancelUserId = SecurityContextHolder.Get().Id;
                        sequenceMaster.CancelUserName = SecurityContextHolder.Get().FullName;
                        this.genericMgr.Update(sequenceMaster);

                    }
                }
            }
            #endregion
        }
        #endregion
        #endregion
    }
}
