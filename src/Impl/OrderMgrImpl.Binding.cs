/*
 * Keeps an order's detail lines and bindings in step with its status, and creates child orders
 * from those bindings. Each public entry point runs in a required transaction and loads the parent
 * order master. It then checks the rules on that order before a Process step changes any rows
 * through genericMgr. The rules are a Create status and, for deletes, a permission check on the
 * order of the first id. CreateBindOrder and ReCreateBindOrder both hand bindings to
 * DoCreateBindingOrder. That method turns the parent's detail or BOM lines into demands and
 * matches each demand to a detail of the bound flow. It then builds, rounds and saves a new order
 * and records it on the binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Utility;
using com.Daldezo.Entity.Exception;
using NHibernate;
using NHibernate.Type;
using com.Daldezo.CodeMaster;
using AutoMapper;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service.Impl
{
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region Public Methods

        #region Order Detail
        #region Delete Order Details
        /// <summary>
        /// With TransactionMode.Requires the lookups, checks and deletes share one transaction, so
        /// a BusinessException thrown by a rule leaves no partial delete behind.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void DeleteOrderDetails(IList<int> orderDetailIds)
        {
            // The list must be non-empty because its first id is what leads to the order master
            // used by every check below.
            if (orderDetailIds == null || orderDetailIds.Count == 0)
            {
                throw new TechnicalException("OrderDetailIds is null.");
            }
            // Only the first id's detail is loaded here; its OrderNo selects the order master for
            // the permission and status checks.
            OrderDetail orderDetail = genericMgr.FindById<OrderDetail>(orderDetailIds[0]);
            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderDetail.OrderNo);
            if (!SecurityHelper.HasPermission(orderMaster, false))
            {
                throw new BusinessException("No permission to operate order {0}.", orderMaster.OrderNo);
            }

            // The status rule runs before any row is touched, so a failing check throws without
            // deleting anything.
            this.BeforeDeleteOrderDetails(orderMaster);
            this.ProcessDeleteOrderDetails(orderMaster, orderDetailIds);
        }

        private void BeforeDeleteOrderDetails(OrderMaster orderMaster)
        {
            // Only orders still in Create status may lose detail lines. The exception arguments
            // are the order number and the status text from the OrderStatus code master.
            if (orderMaster.Status != CodeMaster.OrderStatus.Create)
            {
                throw new BusinessException(Resources.ORD.OrderMaster.Errors_StatusErrorWhenDeleteOrderDetail,
                    new string[] { orderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()) });
            }
        }

        /// <summary>
        /// Loads all requested details with one query, then removes each detail's BOM lines and
        /// operations before deleting the details themselves.
        /// </summary>
        private void ProcessDeleteOrderDetails(OrderMaster orderMaster, IList<int> orderDetailIds)
        {
            #region Build Hql
            // The query gets one positional placeholder per id; three ids give "from OrderDetail
            // where Id in (?, ?, ?)".
            string hql = "from OrderDetail where Id in (";
            object[] paras = new object[orderDetailIds.Count];
            IType[] types = new IType[orderDetailIds.Count];

            for (int i = 0; i < orderDetailIds.Count; i++)
            {
                if (i == 0)
                {
                    hql += "?";
                }
                else
                {
                    hql += ", ?";
                }

                // Each id becomes the value for the placeholder at the same index.
                paras[i] = orderDetailIds[i];
            }
            hql += ")";
            #endregion

            IList<OrderDetail> orderDetails = this.genericMgr.FindAll<OrderDetail>(hql, paras, types);

            #region Delete order detail
            foreach (OrderDetail orderDetail in orderDetails)
            {
                // The loaded BOM list may be null or empty, and only a non-empty list is passed to
                // Delete.
                IList<OrderBomDetail> orderBomDetails = this.TryLoadOrderBomDetails(orderDetail);
                if (orderBomDetails != null && orderBomDetails.Count > 0)
                {
                    this.genericMgr.Delete(orderBomDetails);
                }

                IList<OrderOperation> orderOperations = this.TryLoadOrderOperations(orderDetail);
                if (orderOperations != null && orderOperations.Count > 0)
                {
                    this.genericMgr.Delete(orderOperations);
                }
            }

            // Details are deleted last, after the BOM lines and operations that hang off them.
            this.genericMgr.Delete(orderDetails);
            #endregion
        }
        #endregion
        #endregion Order Detail


        #region Order Bind
        #region Update Order Bind
        /// <summary>
        /// Runs the Create-status rule once for the whole batch. It then adds and deletes bindings,
        /// with additions done before deletions in the same transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void BatchUpdateOrderBindings(string orderNo, IList<OrderBinding> addOrderBindingList, IList<OrderBinding> deleteOrderBindingList)
        {
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                // A null, empty or whitespace order number is rejected before any lookup.
                throw new ArgumentNullException("OrderNo not specified.");
            }

            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderNo);

            #region Invoke rule
            this.BeforeBatchUpdateOrderBinding(orderMaster);
            #endregion

            // Either list may be null or empty, and that half of the update is then skipped.
            if (addOrderBindingList != null && addOrderBindingList.Count > 0)
            {
                ProcessAddOrderBindings(orderMaster, addOrderBindingList);
            }

            if (deleteOrderBindingList != null && deleteOrderBindingList.Count > 0)
            {
                // Only the Id of each binding to delete is used; its other fields are ignored.
                IList<int> deleteIds = (from orderBinding in deleteOrderBindingList
                                        select orderBinding.Id).ToList();
                ProcessDeleteOrderBindings(deleteIds);
            }
        }

        /// <summary>
        /// Bindings can be changed only while the order is in Create status; any other status
        /// throws with the order number and status description.
        /// </summary>
        private void BeforeBatchUpdateOrderBinding(OrderMaster orderMaster)
        {
            if (orderMaster.Status != CodeMaster.OrderStatus.Create)
            {
                throw new BusinessException(Resources.ORD.OrderMaster.Errors_StatusErrorWhenUpdateOrderBinding,
                    new string[] { orderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()) });
            }
        }
        #endregion

        #region Add Order Bind
        /// <summary>
        /// Checks the order number, then applies the same Create-status rule as a batch update
        /// before creating every binding in the list.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AddOrderBindings(string orderNo, IList<OrderBinding> orderBindingList)
        {
            if (string.IsNullOrWhiteSpace(orderNo))
            {
                throw new ArgumentNullException("OrderNo not specified.");
            }

            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderNo);

            #region Invoke rule
            this.BeforeAddOrderBindings(orderMaster);
            #endregion

            ProcessAddOrderBindings(orderMaster, orderBindingList);
        }

        /// <summary>
        /// Same status rule as the batch update, with the add-specific error message.
        /// </summary>
        private void BeforeAddOrderBindings(OrderMaster orderMaster)
        {
            if (orderMaster.Status != CodeMaster.OrderStatus.Create)
            {
                throw new BusinessException(Resources.ORD.OrderMaster.Errors_StatusErrorWhenAddOrderBinding,
                    new string[] { orderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()) });
            }
        }

        /// <summary>
        /// Each binding's OrderNo is overwritten with the master's number before it is created, so
        /// any order number set by the caller is replaced.
        /// </summary>
        private void ProcessAddOrderBindings(OrderMaster orderMaster, IList<OrderBinding> orderBindingList)
        {
            foreach (OrderBinding orderBinding in orderBindingList)
            {
                orderBinding.OrderNo = orderMaster.OrderNo;
                this.genericMgr.Create(orderBinding);
            }
        }
        #endregion

        #region Delete Order Bind
        /// <summary>
        /// Follows the same pattern as DeleteOrderDetails. The first id's binding leads to the
        /// order that is checked for permission and Create status.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void DeleteOrderBindings(IList<int> orderBindingIds)
        {
            if (orderBindingIds == null || orderBindingIds.Count == 0)
            {
                throw new TechnicalException("OrderBindingIds is null.");
            }
            OrderBinding orderBinding = genericMgr.FindById<OrderBinding>(orderBindingIds[0]);
            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderBinding.OrderNo);
            if (!SecurityHelper.HasPermission(orderMaster, false))
            {
                throw new BusinessException("No permission to operate order {0}.", orderMaster.OrderNo);
            }

            this.BeforeDeleteOrderBindings(orderMaster);
            this.ProcessDeleteOrderBindings(orderBindingIds);
        }

        private void BeforeDeleteOrderBindings(OrderMaster orderMaster)
        {
            if (orderMaster.Status != CodeMaster.OrderStatus.Create)
            {
                throw new BusinessException(Resources.ORD.OrderMaster.Errors_StatusErrorWhenDeleteOrderBinding,
                    new string[] { orderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)orderMaster.Status).ToString()) });
            }
        }

        /// <summary>
        /// Builds an "Id in (?, ...)" query with one Int32-typed parameter per id, then deletes
        /// whatever rows it finds.
        /// </summary>
        private void ProcessDeleteOrderBindings(IList<int> orderBindingIds)
        {
            #region Build Hql
            string hql = "from OrderBinding where Id in (";
            object[] paras = new object[orderBindingIds.Count];
            IType[] types = new IType[orderBindingIds.Count];

            for (int i = 0; i < orderBindingIds.Count; i++)
            {
                if (i == 0)
                {
                    hql += "?";
                }
                else
                {
                    hql += ", ?";
                }

                paras[i] = orderBindingIds[i];
                // Each placeholder is declared as Int32 to match the integer binding ids.
                types[i] = NHibernateUtil.Int32;
            }
            hql += ")";
            #endregion

            // Ids that match no row simply do not appear in the result, so they are skipped
            // without error.
            this.genericMgr.Delete(this.genericMgr.FindAll<OrderBinding>(hql, paras, types));
        }
        #endregion
        #endregion Order Bind

        #region Create Bind Child Order
        /// <summary>
        /// Acts only on Normal sub-type orders. From the order's bindings it picks those of the
        /// requested type whose BindOrderNo is still blank, so bindings already linked to a child
        /// order are left alone.
        /// </summary>
        private void CreateBindOrder(OrderMaster orderMaster, CodeMaster.BindType bindType)
        {
            if (orderMaster.SubType == CodeMaster.OrderSubType.Normal)
            {
                #region Load Bind
                TryLoadOrderBindings(orderMaster);
                #endregion
                IList<OrderBinding> orderBindingList = new List<OrderBinding>();

                if (orderMaster.OrderBindings != null && orderMaster.OrderBindings.Count > 0)
                {
                    foreach (OrderBinding bind in orderMaster.OrderBindings)
                    {
                        if (bind.BindType == bindType && string.IsNullOrWhiteSpace(bind.BindOrderNo))
                        {
                            orderBindingList.Add(bind);
                        }
                    }
                }
                #region Load Detail
                // The list may be empty here; DoCreateBindingOrder then does nothing.
                DoCreateBindingOrder(orderMaster, orderBindingList);
                #endregion

            }
        }

        /// <summary>
        /// For each binding, matches every demand of the parent order to a detail of the bound flow
        /// and turns the matches into one new order. A binding with no matches gets no order.
        /// </summary>
        private void DoCreateBindingOrder(OrderMaster orderMaster, IList<OrderBinding> orderBindingList)
        {
            if (orderBindingList != null && orderBindingList.Count > 0)
            {
                #region Load Detail
                // Details are loaded only when the master does not already carry them.
                if (orderMaster.OrderDetails == null)
                {
                    this.TryLoadOrderDetails(orderMaster);
                }
                #endregion

                #region Load Bom
                // BOM lines and operations are needed only for production and subcontract orders,
                // whose demand comes from BOM lines rather than detail lines.
                if (orderMaster.Type == OrderType.Production || orderMaster.Type == OrderType.SubContract)
                {
                    this.TryLoadOrderBomDetails(orderMaster);
                    this.TryLoadOrderOperations(orderMaster);
                }
                #endregion

                #region 整理绑定需求
                IList<BindDemand> bindDemandList = new List<BindDemand>();

                if (orderMaster.Type == OrderType.Production || orderMaster.Type == OrderType.SubContract)
                {
                    foreach (OrderDetail orderDetail in orderMaster.OrderDetails)
                    {
                        // Each BOM line becomes a demand using its ordered quantity and unit
                        // quantity, tagged with its detail id and the parent window time for later
                        // tracing.
                        bindDemandList.AddRange(from orderBom in orderDetail.OrderBomDetails
                                                select new BindDemand
                                                {
                                                    Item = orderBom.Item,
                                                    Uom = orderBom.Uom,
                                                    UnitQty = orderBom.UnitQty,
                                                    Qty = orderBom.OrderedQty,
                                                    OrderNo = orderDetail.OrderNo,
                                                    OrderDetailId = orderDetail.Id,
                                                    WindowTime = orderMaster.WindowTime
                                                });
                    }
                }
                else
                {
                    // Other order types turn each detail line into a demand, with UnitCount used
                    // as the unit quantity.
                    bindDemandList.AddRange(from orderDetail in orderMaster.OrderDetails
                                            select new BindDemand
                                            {
                                                Item = orderDetail.Item,
                                                Uom = orderDetail.Uom,
                                                UnitQty = orderDetail.UnitCount,
                                                Qty = orderDetail.OrderedQty,
                                                OrderNo = orderDetail.OrderNo,
                                                OrderDetailId = orderDetail.Id,
                                                WindowTime = orderMaster.WindowTime
                                            });
                }
                #endregion

                #region 循环订单绑定
                // Flow masters for all bindings are loaded in one call, valid at the parent's
                // effective date or, if unset, the current time.
                IList<FlowMaster> bindFlowMasterList = LoadFlowMaster(orderBindingList, orderMaster.EffectiveDate.HasValue ? orderMaster.EffectiveDate.Value : DateTime.Now);
                foreach (OrderBinding orderBinding in orderBindingList)
                {
                    // Single throws unless exactly one loaded flow has the binding's BindFlow
                    // code.
                    orderBinding.CurrentBindFlowMaster = bindFlowMasterList.Where(b => b.Code == orderBinding.BindFlow).Single();


                    #region 整理订单明细
                    IList<FlowDetail> newFlowDetailList = new List<FlowDetail>();
                    foreach (BindDemand bindDemand in bindDemandList)
                    {
                        // Candidates are the flow details for the demand's item; a demand whose
                        // item has no flow detail is dropped for this binding.
                        IEnumerable<FlowDetail> filteredFlowDetails = orderBinding.CurrentBindFlowMaster.FlowDetails.Where(fd => fd.Item == bindDemand.Item);
                        #region 筛选订单明细
                        if (filteredFlowDetails != null && filteredFlowDetails.Count() > 0)
                        {
                            // Each filter in turn (has a strategy, same uom, active) is kept only
                            // if it leaves at least one candidate. For example, if no candidate
                            // shares the demand's uom, the candidates from the strategy step carry
                            // on.
                            IEnumerable<FlowDetail> tempFlowDetails = filteredFlowDetails;
                            //有订货策略的
                            filteredFlowDetails = tempFlowDetails.Where(fd => fd.Strategy != null);
                            if (filteredFlowDetails != null && filteredFlowDetails.Count() > 0)
                            {
                                tempFlowDetails = filteredFlowDetails;
                            }

                            //默认单位的
                            filteredFlowDetails = tempFlowDetails.Where(fd => fd.Uom == bindDemand.Uom);
                            if (filteredFlowDetails != null && filteredFlowDetails.Count() > 0)
                            {
                                tempFlowDetails = filteredFlowDetails;
                            }

                            //有效的
                            filteredFlowDetails = tempFlowDetails.Where(fd => fd.IsActive);
                            if (filteredFlowDetails != null && filteredFlowDetails.Count() > 0)
                            {
                                tempFlowDetails = filteredFlowDetails;
                            }
                            #endregion

                            // Of the remaining candidates the lowest Sequence wins. It is mapped
                            // into a new FlowDetail, which receives the quantity and demand set
                            // below.
                            FlowDetail newFlowDetail = Mapper.Map<FlowDetail, FlowDetail>(tempFlowDetails.OrderBy(d => d.Sequence).First());
                            //订单明细使用多单位
                            if (newFlowDetail.Uom != bindDemand.Uom)
                            {
                                // When the units differ, quantity times unit quantity is taken as
                                // a base-uom amount. It is converted to the flow detail's uom when
                                // that is not the base; for example, 10 × 2 gives 20 base units,
                                // which are then converted.
                                newFlowDetail.OrderQty = bindDemand.Qty * bindDemand.UnitQty;
                                if (newFlowDetail.Uom != newFlowDetail.BaseUom)
                                {
                                    newFlowDetail.OrderQty = this.itemMgr.ConvertItemUomQty(newFlowDetail.Item, newFlowDetail.BaseUom, newFlowDetail.OrderQty, newFlowDetail.Uom);
                                }
                            }
                            else
                            {
                                // With the same uom the demand quantity is used unchanged.
                                newFlowDetail.OrderQty = bindDemand.Qty;
                            }

                            // The demand travels with the detail so the grouping step can take its
                            // window time and build tracers from it.
                            newFlowDetail.BindDemand = bindDemand;

                            newFlowDetailList.Add(newFlowDetail);
                        }
                    }
                    #endregion

                    #region 生成订单
                    // No order is created when no demand matched this binding's flow.
                    if (newFlowDetailList.Count > 0)
                    {
                        #region Transfer Flow To Order
                        // A mapped copy of the flow master receives only the matched details, and
                        // the flow strategy with the same code supplies lead times and the order
                        // strategy.
                        FlowMaster flowMaster = Mapper.Map<FlowMaster, FlowMaster>(orderBinding.CurrentBindFlowMaster);
                        //生成订单
                        com.Daldezo.Entity.SCM.FlowStrategy flowStrategy = this.genericMgr.FindById<com.Daldezo.Entity.SCM.FlowStrategy>(flowMaster.Code);
                        flowMaster.FlowDetails = newFlowDetailList;
                        // The new order is built from the flow at the parent's effective date, or
                        // now if none is set.
                        OrderMaster order = this.TransferFlow2Order(flowMaster, null, orderMaster.EffectiveDate.HasValue ? orderMaster.EffectiveDate.Value : DateTime.Now);
                        order.ExternalOrderNo = orderMaster.ExternalOrderNo;
                        // ReferenceOrderNo points back to the parent order; external number and
                        // trace code are copied from it.
                        order.ReferenceOrderNo = orderMaster.OrderNo;
                        order.TraceCode = orderMaster.TraceCode;
                        // The window time is the earliest window time among the matched demands.
                        order.WindowTime = flowMaster.FlowDetails.Min(d => d.BindDemand.WindowTime);
                        // Working-calendar views for the seven days before the window time are
                        // fetched once and reused by both start-time calculations.
                        IList<WorkingCalendarView> holidayWorkingCalendarViews = this.workingCalendarMgr.GetWorkingCalendarViewList(order.PartyFrom, order.Flow,
                            order.WindowTime.Add(TimeSpan.FromDays(-7)), order.WindowTime);
                        // The normal start is the window time moved back by the strategy's
                        // LeadTime in working days for the order's PartyFrom and flow.
                        DateTime startTime = this.workingCalendarMgr.GetStartTimeAtWorkingDate(order.WindowTime, (double)flowStrategy.LeadTime, CodeMaster.TimeUnit.Day, order.PartyFrom, order.Flow, holidayWorkingCalendarViews);

                        // If that start is already past, the emergency lead time is used and
                        // priority becomes Emergency. For example, a 5-day lead with a window 3
                        // days away starts in the past.
                        if (startTime < DateTime.Now)
                        {
                            DateTime emergencyStartTime = this.workingCalendarMgr.GetStartTimeAtWorkingDate(order.WindowTime, (double)flowStrategy.EmergencyLeadTime, CodeMaster.TimeUnit.Day, order.PartyFrom, order.Flow, holidayWorkingCalendarViews);
                            order.StartTime = emergencyStartTime;
                            order.Priority = OrderPriority.Emergency;
                        }
                        else
                        {
                            order.StartTime = startTime;
                            order.Priority = OrderPriority.Normal;
                        }
                        order.QualityType = orderMaster.QualityType;
                        order.Sequence = orderMaster.Sequence;
                        order.EffectiveDate = orderMaster.EffectiveDate;
                        order.OrderStrategy = flowStrategy.Strategy;
                        // Details with the same item, unit count, uom and locations are merged.
                        // The first detail of each group is kept, with summed ordered quantity and
                        // a required quantity rounded by GetRoundOrderQty.
                        order.OrderDetails = order.OrderDetails.GroupBy(p => new
                        {
                            Item = p.Item,
                            UnitCount = p.UnitCount,
                            Uom = p.Uom,
                            LocationFrom = p.LocationFrom,
                            LocationTo = p.LocationTo
                        }, (k, g) => new
                        {
                            OrderDetail = g.First(),
                            OrderedQty = g.Sum(q => q.OrderedQty),
                            RequiredQty = GetRoundOrderQty(g.First(), g.Sum(q => q.OrderedQty)),
                            OrderTracerList = g.Select(q => new OrderTracer { Code = q.BindDemand.OrderNo, Item = q.BindDemand.Item, OrderedQty = q.BindDemand.Qty, Qty = q.BindDemand.Qty, RefId = q.BindDemand.OrderDetailId, ReqTime = q.BindDemand.WindowTime }).ToList()
                        }).Select(p =>
                            {
                                // The kept detail is updated in place with the group totals and
                                // tracers and becomes the order's detail.
                                p.OrderDetail.OrderedQty = p.OrderedQty;
                                p.OrderDetail.RequiredQty = p.RequiredQty;
                                p.OrderDetail.OrderTracerList = p.OrderTracerList;
                                return p.OrderDetail;
                            }).ToList();
                        // The order is saved first, then the binding is updated with it, so the
                        // binding only gets an order number after creation succeeds.
                        this.CreateOrder(order);
                        #endregion

                        #region 更新绑定信息
                        this.UpdateOrderBinding(orderBinding, order);
                        #endregion
                    }
                    #endregion

                }
                #endregion
            }
        }
        #endregion

        #region Round Qty
        #region Order Detail
        public decimal GetRoundOrderQty(OrderDetail orderDetail, decimal orderQty)
        {
            if (orderDetail.MinLotSize > 0 && orderQty < orderDetail.MinLotSize)
            {
                orderQty = orderDetail.MinLotSize;
            }

            // A zero or negative UnitCount skips multiple rounding, which also keeps the divisions
            // below from dividing by zero.
            if (orderDetail.UnitCount > 0)
            {
                if (orderDetail.RoundUpOption == RoundUpOption.ToUp)
                {
                    orderQty = Math.Ceiling(orderQty / orderDetail.UnitCount) * orderDetail.UnitCount;
                }
                else if (orderDetail.RoundUpOption == RoundUpOption.ToDown)
                {
                    orderQty = Math.Floor(orderQty / orderDetail.UnitCount) * orderDetail.UnitCount;
                }
            }

            // The decimal places come from the DecimalLength entity preference and are parsed with
            // Int32.Parse, which throws if the value is not an integer.
            int resultRound = Int32.Parse(systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.DecimalLength, true));
            return Math.Round(orderQty, resultRound);
        }
        #endregion

        #region Flow detail
        /// <summary>
        /// Applies the same rounding to a flow detail: minimum lot first, then a UnitCount multiple
        /// by RoundUpOption, then the DecimalLength decimal places.
        /// </summary>
        public decimal GetRoundOrderQty(FlowDetail flowDetail, decimal orderQty)
        {
            if (flowDetail.MinLotSize > 0 && orderQty < flowDetail.MinLotSize)
            {
                orderQty = flowDetail.MinLotSize;
            }

            if (flowDetail.UnitCount > 0)
            {
                if (flowDetail.RoundUpOption == RoundUpOption.ToUp)
                {
                    orderQty = Math.Ceiling(orderQty / flowDetail.UnitCount) * flowDetail.UnitCount;
                }
                else if (flowDetail.RoundUpOption == RoundUpOption.ToDown)
                {
                    orderQty = Math.Floor(orderQty / flowDetail.UnitCount) * flowDetail.UnitCount;
                }
            }

            int resultRound = Int32.Parse(systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.DecimalLength, true));
            return Math.Round(orderQty, resultRound);
        }
        #endregion
        #endregion
        #region ReOrder
        #region ReBindOrder
        /// <summary>
        /// Removes the binding's existing child order, if any, and then runs order creation again
        /// for this one binding inside the same transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void ReCreateBindOrder(OrderBinding orderBinding)
        {
            //1.删除订单

            //取消订单
            if (!string.IsNullOrEmpty(orderBinding.BindOrderNo))
            {
                // The child order is looked up by number; if none is found, the method goes
                // straight to recreation.
                IList<OrderMaster> orderMasterList = this.genericMgr.FindAll<OrderMaster>(" from OrderMaster where OrderNo=? ", orderBinding.BindOrderNo);
                if (orderMasterList != null && orderMasterList.Count > 0)
                {
                    OrderMaster oldOrderMaster = orderMasterList.First();
                    #region Invoke Rule
                    // A child order of production type is never replaced.
                    if (oldOrderMaster.Type == CodeMaster.OrderType.Production)
                    {
                        throw new BusinessException("被绑定订单{0}为生产单，不能重新创建绑定。", oldOrderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)oldOrderMaster.Status).ToString()));
                    }
                    #endregion

                    // A child still in Create status is deleted and a submitted one is cancelled;
                    // any other status throws, so nothing is recreated.
                    if (oldOrderMaster.Status == CodeMaster.OrderStatus.Create)
                    {
                        this.DeleteOrder(oldOrderMaster.OrderNo);
                    }
                    else if (oldOrderMaster.Status == CodeMaster.OrderStatus.Submit)
                    {
                        this.CancelOrder(oldOrderMaster);
                    }
                    else
                    {
                        throw new BusinessException("被绑定订单{0}的状态为{1}不能重新创建绑定。", oldOrderMaster.OrderNo, this.systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, ((int)oldOrderMaster.Status).ToString()));
                    }
                }
            }
            //2.重新创建订单
            OrderMaster orderMaster = this.genericMgr.FindById<OrderMaster>(orderBinding.OrderNo);
            IList<OrderBinding> orderBindingList = new List<OrderBinding>();
            // The single binding is wrapped in a list so the shared creation path can be reused.
            orderBindingList.Add(orderBinding);
            // Unlike CreateBindOrder, there is no sub-type or blank-BindOrderNo check here; the
            // binding is always processed and then updated with the new order.
            DoCreateBindingOrder(orderMaster, orderBindingList);
        }
        #endregion ReBindOrder
        #endregion ReOrder
        #endregion Public Methods
    }
}
