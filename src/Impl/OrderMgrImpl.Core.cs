using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using log4net;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// The members that the other pieces of OrderMgrImpl call and none of them declares.
    /// </summary>
    public partial class OrderMgrImpl
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OrderMgrImpl));

        /// <summary>
        /// Numbers the order, drops the lines without quantity, stores the master and the lines
        /// under its number (a line without UnitQty gets it from its Uom and BaseUom, by default
        /// the same; a line with a routing, its operations; a line's tracers, with its id), and
        /// releases the order when IsAutoRelease is set. A quick order (IsQuick) is released,
        /// shipped and received at once: a notice made from its lines issues their inputs from
        /// stock and ReceiveIp receives it.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void CreateOrder(OrderMaster orderMaster)
        {
            orderMaster.OrderNo = numberControlMgr.GetOrderNo(orderMaster);
            orderMaster.OrderDetails = orderMaster.OrderDetails.Where(d => d.OrderedQty != 0).ToList();
            if (orderMaster.IsAutoRelease || orderMaster.IsQuick)
            {
                User user = SecurityContextHolder.Get();
                orderMaster.Status = OrderStatus.Submit;
                orderMaster.ReleaseDate = DateTime.Now;
                orderMaster.ReleaseUserId = user.Id;
                orderMaster.ReleaseUserName = user.FullName;
            }
            genericMgr.Create(orderMaster);
            foreach (OrderDetail orderDetail in orderMaster.OrderDetails)
            {
                orderDetail.OrderNo = orderMaster.OrderNo;
                orderDetail.OrderType = orderMaster.Type;
                if (orderDetail.UnitQty == 0)
                {
                    orderDetail.BaseUom = orderDetail.BaseUom ?? orderDetail.Uom;
                    orderDetail.UnitQty = orderDetail.Uom == orderDetail.BaseUom ? 1 : itemMgr.ConvertItemUomQty(orderDetail.Item, orderDetail.Uom, 1, orderDetail.BaseUom);
                }
                GenerateOrderOperation(orderDetail, orderMaster);
                genericMgr.Create(orderDetail);
                foreach (OrderOperation orderOperation in orderDetail.OrderOperations ?? new List<OrderOperation>())
                {
                    orderOperation.OrderNo = orderMaster.OrderNo;
                    orderOperation.OrderDetailId = orderDetail.Id;
                    genericMgr.Create(orderOperation);
                }
                foreach (OrderTracer orderTracer in orderDetail.OrderTracerList ?? new List<OrderTracer>())
                {
                    orderTracer.OrderDetailId = orderDetail.Id;
                    genericMgr.Create(orderTracer);
                }
            }
            if (orderMaster.IsQuick)
            {
                DateTime effectiveDate = orderMaster.EffectiveDate ?? DateTime.Now;
                IpMaster ipMaster = ipMgr.TransferOrder2Ip(orderMaster);
                ipMgr.CreateIp(ipMaster, effectiveDate);
                foreach (OrderDetail orderDetail in orderMaster.OrderDetails)
                {
                    orderDetail.ShippedQty = ipMaster.IpDetails.Where(d => d.OrderDetailId == orderDetail.Id).Sum(d => d.Qty);
                    genericMgr.Update(orderDetail);
                }
                orderMaster.Status = OrderStatus.InProcess;
                genericMgr.Update(orderMaster);
                foreach (IpDetailInput ipDetailInput in ipMaster.IpDetails.SelectMany(d => d.IpDetailInputs))
                {
                    ipDetailInput.ReceiveQty = ipDetailInput.ShipQty;
                }
                ReceiveIp(ipMaster.IpDetails, effectiveDate);
            }
        }

        /// <summary>
        /// Adds the handling units to the lines: a line per item and Uom, with an input per unit
        /// that carries its HU, lot and quantity.
        /// </summary>
        private void AddHuToOrderDetailInput(IList<OrderDetail> orderDetailList, IList<string> huIdList)
        {
            foreach (com.Daldezo.Entity.VIEW.HuStatus huStatus in huMgr.GetHuStatus(huIdList))
            {
                OrderDetail orderDetail = orderDetailList.FirstOrDefault(d => d.Item == huStatus.Item && d.Uom == huStatus.Uom);
                if (orderDetail == null)
                {
                    orderDetail = new OrderDetail { Sequence = orderDetailList.Count + 1, Item = huStatus.Item, Uom = huStatus.Uom, BaseUom = huStatus.BaseUom, UnitQty = huStatus.UnitQty, QualityType = huStatus.QualityType };
                    orderDetailList.Add(orderDetail);
                }
                orderDetail.OrderedQty += huStatus.Qty;
                orderDetail.AddOrderDetailInput(new OrderDetailInput { HuId = huStatus.HuId, LotNo = huStatus.LotNo, ReceiveQty = huStatus.Qty, QualityType = huStatus.QualityType });
            }
        }

        private OrderMaster TransferFlow2Order(FlowMaster flowMaster, IList<string> itemCodeList)
        {
            return TransferFlow2Order(flowMaster, itemCodeList, DateTime.Now);
        }

        /// <summary>
        /// With isTransferDetail a line per detail of the flow, otherwise the header only.
        /// </summary>
        private OrderMaster TransferFlow2Order(FlowMaster flowMaster, bool isTransferDetail)
        {
            return TransferFlow2Order(flowMaster, isTransferDetail ? null : new List<string>(), DateTime.Now);
        }

        /// <summary>
        /// An order built from the flow: the header from the flow master, a line per flow detail of
        /// the items listed (of all items when the list is null). A flow without details in hand
        /// gets those in effect at effectiveDate.
        /// </summary>
        private OrderMaster TransferFlow2Order(FlowMaster flowMaster, IList<string> itemCodeList, DateTime effectiveDate)
        {
            OrderMaster orderMaster = new OrderMaster
            {
                Flow = flowMaster.Code,
                Type = flowMaster.Type,
                OrderStrategy = flowMaster.FlowStrategy,
                PartyFrom = flowMaster.PartyFrom,
                PartyTo = flowMaster.PartyTo,
                LocationFrom = flowMaster.LocationFrom,
                LocationTo = flowMaster.LocationTo,
                EffectiveDate = effectiveDate
            };
            orderMaster.OrderDetails = (flowMaster.FlowDetails ?? LoadFlowDetails(flowMaster.Code, effectiveDate))
                .Where(d => itemCodeList == null || itemCodeList.Contains(d.Item))
                .Select(d => new OrderDetail
                {
                    Sequence = d.Sequence,
                    Item = d.Item,
                    Uom = d.Uom,
                    BaseUom = d.BaseUom,
                    UnitQty = d.Uom == d.BaseUom ? 1 : itemMgr.ConvertItemUomQty(d.Item, d.Uom, 1, d.BaseUom),
                    UnitCount = d.UnitCount,
                    MinLotSize = d.MinLotSize,
                    RoundUpOption = d.RoundUpOption,
                    LocationFrom = d.LocationFrom ?? flowMaster.LocationFrom,
                    LocationTo = d.LocationTo ?? flowMaster.LocationTo,
                    OrderedQty = d.OrderQty,
                    BindDemand = d.BindDemand
                }).ToList();
            return orderMaster;
        }

        private IList<FlowDetail> LoadFlowDetails(string flow, DateTime effectiveDate)
        {
            return genericMgr.FindAll<FlowDetail>("from FlowDetail where Flow = ? and (StartDate is null or StartDate <= ?) and (EndDate is null or EndDate > ?) order by Sequence",
                new object[] { flow, effectiveDate, effectiveDate });
        }

        /// <summary>
        /// The bound flows with their details in effect at effectiveDate.
        /// </summary>
        private IList<FlowMaster> LoadFlowMaster(IList<OrderBinding> orderBindingList, DateTime effectiveDate)
        {
            IList<FlowMaster> flowMasterList = new List<FlowMaster>();
            foreach (string flow in orderBindingList.Select(b => b.BindFlow).Distinct())
            {
                FlowMaster flowMaster = genericMgr.FindById<FlowMaster>(flow);
                flowMaster.FlowDetails = LoadFlowDetails(flow, effectiveDate);
                flowMasterList.Add(flowMaster);
            }
            return flowMasterList;
        }

        /// <summary>
        /// Deletes an order with its lines, their BOM and operations, and its bindings.
        /// </summary>
        private void DeleteOrder(string orderNo)
        {
            OrderMaster orderMaster = genericMgr.FindById<OrderMaster>(orderNo);
            IList<int> orderDetailIds = TryLoadOrderDetails(orderMaster).Select(d => d.Id).ToList();
            if (orderDetailIds.Count > 0)
            {
                ProcessDeleteOrderDetails(orderMaster, orderDetailIds);
            }
            genericMgr.Delete(TryLoadOrderBindings(orderMaster));
            genericMgr.Delete(orderMaster);
        }

        private void CancelOrder(OrderMaster orderMaster)
        {
            User user = SecurityContextHolder.Get();
            orderMaster.Status = OrderStatus.Cancel;
            orderMaster.CancelDate = DateTime.Now;
            orderMaster.CancelUserId = user.Id;
            orderMaster.CancelUserName = user.FullName;
            genericMgr.Update(orderMaster);
        }

        private IList<OrderDetail> TryLoadOrderDetails(OrderMaster orderMaster)
        {
            if (orderMaster.OrderDetails == null)
            {
                orderMaster.OrderDetails = genericMgr.FindAll<OrderDetail>("from OrderDetail where OrderNo = ? order by Sequence", orderMaster.OrderNo);
            }
            return orderMaster.OrderDetails;
        }

        private IList<OrderBomDetail> TryLoadOrderBomDetails(OrderDetail orderDetail)
        {
            if (orderDetail.OrderBomDetails == null)
            {
                orderDetail.OrderBomDetails = genericMgr.FindAll<OrderBomDetail>("from OrderBomDetail where OrderDetailId = ?", orderDetail.Id);
            }
            return orderDetail.OrderBomDetails;
        }

        private void TryLoadOrderBomDetails(OrderMaster orderMaster)
        {
            foreach (OrderDetail orderDetail in TryLoadOrderDetails(orderMaster))
            {
                TryLoadOrderBomDetails(orderDetail);
            }
        }

        private IList<OrderOperation> TryLoadOrderOperations(OrderDetail orderDetail)
        {
            if (orderDetail.OrderOperations == null)
            {
                orderDetail.OrderOperations = genericMgr.FindAll<OrderOperation>("from OrderOperation where OrderDetailId = ?", orderDetail.Id);
            }
            return orderDetail.OrderOperations;
        }

        private void TryLoadOrderOperations(OrderMaster orderMaster)
        {
            foreach (OrderDetail orderDetail in TryLoadOrderDetails(orderMaster))
            {
                TryLoadOrderOperations(orderDetail);
            }
        }

        private IList<OrderBinding> TryLoadOrderBindings(OrderMaster orderMaster)
        {
            if (orderMaster.OrderBindings == null)
            {
                orderMaster.OrderBindings = genericMgr.FindAll<OrderBinding>("from OrderBinding where OrderNo = ?", orderMaster.OrderNo);
            }
            return orderMaster.OrderBindings;
        }

        private void UpdateOrderBinding(OrderBinding orderBinding, OrderMaster bindOrderMaster)
        {
            orderBinding.BindOrderNo = bindOrderMaster.OrderNo;
            genericMgr.Update(orderBinding);
        }

        /// <summary>
        /// The bindings of the order that have made their order, and those of these orders in turn.
        /// </summary>
        private IList<OrderBinding> NestGetOrderBinding(string orderNo)
        {
            List<OrderBinding> orderBindingList = genericMgr.FindAll<OrderBinding>("from OrderBinding where OrderNo = ? and BindOrderNo is not null", orderNo).ToList();
            foreach (OrderBinding orderBinding in orderBindingList.ToList())
            {
                orderBindingList.AddRange(NestGetOrderBinding(orderBinding.BindOrderNo));
            }
            return orderBindingList;
        }

        /// <summary>
        /// Pauses a bound order: closes its open lines of the pick sequences and takes them off
        /// sequenceDetailList, and adds the location it delivers from to the paused locations.
        /// </summary>
        private void DoPauseOrder(OrderMaster orderMaster, IList<SequenceMaster> sequenceMasterList, IList<SequenceDetail> sequenceDetailList, IList<string> pauseLocationList, DateTime now)
        {
            orderMaster.IsPause = true;
            orderMaster.PauseTime = now;
            genericMgr.Update(orderMaster);
            if (sequenceDetailList != null)
            {
                foreach (SequenceDetail sequenceDetail in sequenceDetailList.Where(d => d.OrderNo == orderMaster.OrderNo).ToList())
                {
                    sequenceDetail.IsClose = true;
                    genericMgr.Update(sequenceDetail);
                    sequenceDetailList.Remove(sequenceDetail);
                }
            }
            pauseLocationList.Add(orderMaster.LocationFrom);
        }

        /// <summary>
        /// Pauses the orders given that deliver to a paused location; returns the locations these
        /// pauses add.
        /// </summary>
        private IList<string> NestPauseUnDirectBindOrder(List<OrderMaster> orderMasterList, IList<string> pauseLocationList, IList<OrderBinding> orderBindingList, IList<SequenceMaster> sequenceMasterList, IList<SequenceDetail> sequenceDetailList, DateTime now)
        {
            IList<string> nestPauseLocationList = new List<string>();
            foreach (OrderMaster orderMaster in orderMasterList.Where(o => pauseLocationList.Contains(o.LocationTo)))
            {
                DoPauseOrder(orderMaster, sequenceMasterList, sequenceDetailList, nestPauseLocationList, now);
            }
            return nestPauseLocationList;
        }

        /// <summary>
        /// Takes a packed (Submit) pick sequence back to Create.
        /// </summary>
        private void UnPackSequenceOrder(SequenceMaster sequenceMaster)
        {
            sequenceMaster.Status = SequenceStatus.Create;
            genericMgr.Update(sequenceMaster);
        }
    }
}
