/*
 * Builds transfer orders that bring a submitted or in-process trial production order's BOM
 * materials to the locations that consume them. It returns the created order numbers and a list of
 * items it could not route. On the first call for an order it records which BOM lines kanban flows
 * supply. It then totals the remaining BOM demand and subtracts what transfer orders referencing
 * this order already carry. Each positive balance is routed through a transfer flow into its
 * location, or else through a transfer flow from a procurement flow's location for the item, with
 * one new order per flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using AutoMapper;
using com.Daldezo.Entity.MD;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.SCM;
using FlowStrategy = com.Daldezo.CodeMaster.FlowStrategy;

namespace com.Daldezo.Service.Impl
{
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region Requisition
        /// <summary>
        /// Requires joins an existing Castle transaction or starts one, so the kanban rows and
        /// every transfer order created below share one transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public string[] CreateRequisitionList(OrderMaster orderMaster)
        {
            // Comma-separated numbers of the orders created at the end; stays empty if none are
            // created.
            string resultOrderNo = string.Empty;
            // Comma-separated unroutable entries: a bare item when it has no procurement flow, or
            // "location:item" when no transfer flow leaves the procurement location.
            string resultItems = string.Empty;
            // Any other status goes to the else branch, which throws with the status description.
            if (orderMaster.Status == OrderStatus.Submit || orderMaster.Status == OrderStatus.InProcess)
            {
                // Counts existing kanban links for this order's BOM lines; a nonzero count means a
                // previous call already wrote them, so they are not written twice.
                string sql = "select count(*) as count from ORD_OrderBomdet as b inner join ORD_KBOrderBomDet as k on b.Id = k.OrderBomDetId where b.OrderNo = ?";
                if ((Int32)genericMgr.FindAllWithNativeSql<object>(sql, new object[] { orderMaster.OrderNo })[0] == 0)
                {
                    // Pairs each BOM line with kanban-strategy flow details valid now (StartDate
                    // before now, EndDate empty or later), matching the item and a destination
                    // where the detail's LocTo overrides the flow master's.
                    sql = "select d.Id,A.Flow from ORD_OrderBomdet as d inner join (select f.Item,f.Flow,case when f.LocTo is null then m.LocTo else f.LocTo end as LocTo from " +
                        " SCM_FlowDet as f " +
                        " inner join SCM_FlowMstr as m on f.Flow = m.Code where " +
                        " m.FlowStrategy = ? and f.StartDate < ? and (f.EndDate is null or f.EndDate > ?))A on d.Item = A.Item and d.Location = A.LocTo where d.OrderNo = ?";
                    IList<object[]> result = genericMgr.FindAllWithNativeSql<object[]>(sql, new object[] { (int)FlowStrategy.KB, System.DateTime.Now, System.DateTime.Now, orderMaster.OrderNo });
                    if (result.Count > 0)
                    {
                        // A BOM line matched by several kanban flows gets one KBOrderBomDetail per
                        // flow.
                        foreach (object[] det in result)
                        {
                            KBOrderBomDetail kbDet = new KBOrderBomDetail();
                            kbDet.OrderBomDetId = (Int32)det[0];
                            kbDet.Flow = (string)det[1];
                            genericMgr.Create(kbDet);
                        }
                    }
                }

                // Selects BOM lines whose item and location no kanban flow covers; unlike the
                // query above, this one checks no start or end dates.
                sql = "select d.Item,d.Location,d.Uom,d.OrderQty from ORD_OrderBomdet as d where d.OrderNo = ? and not exists " +
                  "(select 1 from  SCM_FlowDet as f " +
                    " inner join SCM_FlowMstr as m on f.Flow = m.Code where " +
                    "d.Item = f.Item and  (" +
                    "(f.LocTo is not null and d.Location = f.LocTo) or " +
                    "(f.LocTo is null and d.Location = m.LocTo)) and " +
                    "m.FlowStrategy = ?" +
                    ")";
                IList<object[]> resultFromBom = genericMgr.FindAllWithNativeSql<object[]>(sql, new object[] { orderMaster.OrderNo, (int)FlowStrategy.KB });
                // Drops lines with zero or negative quantity and merges the rest per item,
                // location and unit; two lines of one item at one location in PC with 3 and 5
                // become one line of 8.
                List<OrderBomDetail> orderBomDetails = resultFromBom.Where(det => (decimal)det[3] > 0).GroupBy(det => new { Item = (string)det[0], Location = (string)det[1], Uom = (string)det[2] })
                 .Select(result => new OrderBomDetail
                 {
                     Item = result.Key.Item,
                     Location = result.Key.Location,
                     Uom = result.Key.Uom,
                     OrderedQty = result.Sum(t => (decimal)t[3])
                 }).ToList();

                // Loads every detail of transfer orders already created for this production order,
                // so repeated calls only order what is still missing.
                string hql = "from OrderDetail as d where exists (select 1 from OrderMaster as m where m.OrderNo = d.OrderNo and m.Type = ? and m.ReferenceOrderNo = ?)";
                IList<OrderDetail> orderDetails = genericMgr.FindAll<OrderDetail>(hql, new object[] { (int)OrderType.Transfer, orderMaster.OrderNo });
                List<OrderBomDetail> requisitionOrderDetails = orderDetails.GroupBy(det => new { Item = det.Item, Location = det.LocationTo })
                    .Select(result => new OrderBomDetail
                    {
                        Item = result.Key.Item,
                        Location = result.Key.Location,
                        OrderedQty = result.Sum(t => t.OrderedQty * t.UnitQty)
                    }).ToList();

                // Left join, so a BOM line with no earlier transfer keeps its full quantity.
                var toOrder = from b in orderBomDetails
                              join d in requisitionOrderDetails on new { Location = b.Location, Item = b.Item } equals new { Location = d.Location, Item = d.Item }
                              into bd
                              from d in bd.DefaultIfEmpty()
                              select new OrderBomDetail
                              {
                                  Location = b.Location,
                                  Item = b.Item,
                                  Uom = b.Uom,
                                  OrderedQty = b.OrderedQty - (d == null ? 0 : (d.OrderedQty * itemMgr.ConvertItemUomQty(b.Item, genericMgr.FindById<Item>(d.Item).Uom, 1, b.Uom)))
                              };

                // Keeps only positive remainders; fully covered lines drop out.
                var orderDetailList = toOrder.Where(p => p.OrderedQty > 0).ToList();

                // Also reached when every BOM line is kanban-supplied or already covered, so a
                // repeat call after full coverage throws instead of returning empty.
                if (orderDetailList == null || orderDetailList.Count() == 0)
                {
                    throw new BusinessException("试制车生产单{0}物料清单为空。", orderMaster.OrderNo);
                }

                // Shared across all locations, so one flow yields one order even when it serves
                // several locations.
                IList<OrderMaster> transferOrderMasters = new List<OrderMaster>();
                var transferLocations = orderDetailList.Select(b => b.Location).Distinct().ToList();
                foreach (string location in transferLocations)
                {
                    // These four are overwritten by each routed item and reused when that item's
                    // order is first built.
                    FlowMaster transferFlow = null;
                    OrderMaster transferOrderMaster = null;
                    bool isShipScanHu = false;
                    bool isReceiveScanHu = false;

                    //生成拉料单
                    hql = "from FlowDetail as d where exists " +
                    "(select 1 from FlowMaster as f where f.Code = d.Flow and f.Type = ? and f.IsActive = ? and (d.LocationTo = ? or (d.LocationTo is null and f.LocationTo = ?)))";

                    // Active transfer flows delivering to this location, where a detail's
                    // LocationTo overrides the flow's own.
                    IList<FlowDetail> transferFlowDetails = genericMgr.FindAll<FlowDetail>(hql, new object[] { OrderType.Transfer, true, location, location });

                    List<OrderBomDetail> orderBomDetailList = orderDetailList.Where(b => b.Location == location).ToList();
                    List<OrderBomDetail> unroutedOrderBomDetailList = new List<OrderBomDetail>();
                    foreach (OrderBomDetail orderBomDetail in orderBomDetailList)
                    {
                        // When several flow details carry the item, the first one returned decides
                        // the flow.
                        var transferFlowDetailForCreate = transferFlowDetails.Where(p => p.Item == orderBomDetail.Item).ToList().FirstOrDefault();
                        if (transferFlowDetailForCreate != null)
                        {
                            transferFlow = genericMgr.FindById<FlowMaster>(transferFlowDetailForCreate.Flow);
                            isShipScanHu = transferFlow.IsShipScanHu;
                            isReceiveScanHu = transferFlow.IsReceiveScanHu;
                            // An item whose flow and flow detail are both auto-create is skipped
                            // outright: it is neither ordered here nor listed in resultItems.
                            if (transferFlow.IsAutoCreate && transferFlowDetailForCreate.IsAutoCreate)
                            {
                                //该路线自动生成
                                continue;
                            }

                            // Looks up an order already started for this flow, so later items and
                            // locations add lines to it instead of opening a second order.
                            transferOrderMaster = transferOrderMasters.Where(o => o.Flow == transferFlow.Code).ToList().SingleOrDefault();
                            if (transferOrderMaster == null)
                            {
                                // Reloaded only to copy its TraceCode onto the new transfer order.
                                OrderMaster requisitionOrderMaster = genericMgr.FindById<OrderMaster>(orderMaster.OrderNo);
                                transferOrderMaster = TransferFlow2Order(transferFlow, null);
                                transferOrderMaster.ReferenceOrderNo = orderMaster.OrderNo;
                                transferOrderMaster.StartTime = System.DateTime.Now;
                                transferOrderMaster.WindowTime = System.DateTime.Now;
                                transferOrderMaster.TraceCode = requisitionOrderMaster.TraceCode;
                                transferOrderMaster.IsShipScanHu = isShipScanHu;
                                transferOrderMaster.IsReceiveScanHu = isReceiveScanHu;
                                transferOrderMaster.IsOrderFulfillUC = false;
                                transferOrderMaster.IsShipFulfillUC = false;
                                transferOrderMaster.IsReceiveFulfillUC = false;

                                // Guarantees a list so the Add calls below do not fail.
                                if (transferOrderMaster.OrderDetails == null)
                                {
                                    transferOrderMaster.OrderDetails = new List<OrderDetail>();
                                }
                                transferOrderMasters.Add(transferOrderMaster);
                            }
                            // Copies the first detail for the item already on the order via
                            // AutoMapper and adds the copy with its own quantity.
                            var transferOrderDetail = Mapper.Map<OrderDetail, OrderDetail>(transferOrderMaster.OrderDetails.Where(o => o.Item == orderBomDetail.Item).First());
                            if (transferOrderDetail.Uom != orderBomDetail.Uom)
                            {
                                // UnitQty is the conversion of one detail unit into the BOM unit;
                                // a BOM need of 24 PC with a BOX detail whose factor is 12 gives
                                // UnitQty 12 and OrderedQty 2.
                                transferOrderDetail.UnitQty = itemMgr.ConvertItemUomQty(orderBomDetail.Item, transferOrderDetail.Uom, 1, orderBomDetail.Uom);
                                transferOrderDetail.OrderedQty = orderBomDetail.OrderedQty / transferOrderDetail.UnitQty;
                            }
                            else
                            {
                                transferOrderDetail.UnitQty = 1;
                                transferOrderDetail.OrderedQty = orderBomDetail.OrderedQty;
                            }
                            transferOrderMaster.OrderDetails.Add(transferOrderDetail);
                        }
                        else
                        {
                            // No transfer flow into this location carries the item; handled after
                            // the loop through procurement flows.
                            unroutedOrderBomDetailList.Add(orderBomDetail);
                        }
                    }
                    //移除已生成拉料单的，剩余的Item-Location组对应的路线
                    if (unroutedOrderBomDetailList.Count > 0)
                    {
                        foreach (OrderBomDetail orderBomDetail in unroutedOrderBomDetailList)
                        {
                            // Finds procurement flows for the item, returning each one's effective
                            // destination and receive-scan flag; only the first row returned is
                            // used.
                            string transferSql = "select case when d.LocTo is null then m.LocTo else d.LocTo end as LocTo,m.IsRecScanHu from SCM_FlowDet as d inner join SCM_FlowMstr as m on d.Flow = m.Code  where m.Type = ? and m.IsActive = ? and d.Item = ?";
                            IList<object[]> result = genericMgr.FindAllWithNativeSql<object[]>(
                                transferSql, new object[] { OrderType.Procurement, true, orderBomDetail.Item });
                            if (result == null || result.Count == 0)
                            {
                                // No procurement flow at all, so the item is reported on its own.
                                resultItems += string.IsNullOrEmpty(resultItems) ? orderBomDetail.Item : "," + orderBomDetail.Item;
                            }
                            else
                            {
                                var transferLoc = result[0];
                                // Needs an active, non-auto-create transfer flow from the
                                // procurement destination to the BOM location.
                                hql = "from FlowMaster as f where f.Type = ? and  f.LocationFrom = ? and f.LocationTo = ? and f.IsActive = ? and f.IsAutoCreate = ?";
                                IList<FlowMaster> transferFlows = genericMgr.FindAll<FlowMaster>(hql, new object[] { OrderType.Transfer, (string)transferLoc[0], orderBomDetail.Location, true, false });
                                if (transferFlows == null || transferFlows.Count == 0)
                                {
                                    // Reported as "procurement location:item" so the missing
                                    // transfer leg can be identified.
                                    resultItems += string.IsNullOrEmpty(resultItems) ? (string)transferLoc[0] + ":" + orderBomDetail.Item : "," + (string)transferLoc[0] + ":" + orderBomDetail.Item;
                                }
                                else
                                {
                                    // The first matching transfer flow is used when several exist.
                                    transferFlow = transferFlows[0];
                                    // The shipping scan flag comes from the procurement flow's
                                    // receive-scan setting; the receiving one from the transfer flow.
                                    isShipScanHu = (bool)transferLoc[1];
                                    isReceiveScanHu = transferFlow.IsReceiveScanHu;
                                    // Same reuse by flow code as above, so routed and fallback
                                    // items on one flow share an order.
                                    transferOrderMaster = transferOrderMasters.Where(o => o.Flow == transferFlow.Code).ToList().SingleOrDefault();
                                    if (transferOrderMaster == null)
                                    {
                                        OrderMaster requisitionOrderMaster = genericMgr.FindById<OrderMaster>(orderMaster.OrderNo);
                                        transferOrderMaster = TransferFlow2Order(transferFlow, null);
                                        transferOrderMaster.ReferenceOrderNo = orderMaster.OrderNo;
                                        transferOrderMaster.StartTime = System.DateTime.Now;
                                        transferOrderMaster.WindowTime = System.DateTime.Now;
                                        transferOrderMaster.TraceCode = requisitionOrderMaster.TraceCode;
                                        transferOrderMaster.IsShipScanHu = isShipScanHu;
                                        transferOrderMaster.IsReceiveScanHu = isReceiveScanHu;
                                        transferOrderMaster.IsOrderFulfillUC = false;
                                        transferOrderMaster.IsShipFulfillUC = false;
                                        transferOrderMaster.IsReceiveFulfillUC = false;

                                        if (transferOrderMaster.OrderDetails == null)
                                        {
                                            transferOrderMaster.OrderDetails = new List<OrderDetail>();
                                        }
                                        transferOrderMasters.Add(transferOrderMaster);
                                    }

                                    // Built from the BOM line itself rather than copied from the
                                    // order, so it is filled with the item's data and the order
                                    // header's locations here.
                                    OrderDetail transferOrderDetail = new OrderDetail();
                                    Mapper.Map<OrderBomDetail, OrderDetail>(orderBomDetail, transferOrderDetail);
                                    var item = genericMgr.FindById<Item>(orderBomDetail.Item);
                                    transferOrderDetail.ItemDescription = item.Description;
                                    transferOrderDetail.UnitCount = item.UnitCount;
                                    transferOrderDetail.BaseUom = item.Uom;
                                    transferOrderDetail.LocationFrom = transferOrderMaster.LocationFrom;
                                    transferOrderDetail.LocationTo = transferOrderMaster.LocationTo;
                                    transferOrderDetail.LocationFromName = transferOrderMaster.LocationFromName;
                                    transferOrderDetail.LocationToName = transferOrderMaster.LocationToName;
                                    transferOrderMaster.OrderDetails.Add(transferOrderDetail);
                                }
                            }
                        }
                    }
                }
                // Each order number is read only after CreateOrder has run for that order.
                foreach (OrderMaster transferOrderMaster in transferOrderMasters)
                {
                    CreateOrder(transferOrderMaster);
                    resultOrderNo += string.IsNullOrEmpty(resultOrderNo) ? transferOrderMaster.OrderNo : "," + transferOrderMaster.OrderNo;
                }
            }
            else
            {
                // The message shows the order number and the description of its current status.
                throw new BusinessException("状态为{1}的试制生产单{0}不能产生拉料单。", orderMaster.OrderNo, systemMgr.GetCodeDetailDescription(CodeMaster.CodeMaster.OrderStatus, (int)orderMaster.Status));
            }
            // Index 0 holds created order numbers and index 1 holds unroutable items; either may
            // be empty.
            return new string[] { resultOrderNo, resultItems };
        }
        #endregion
    }
}
