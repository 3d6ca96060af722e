/*
 * Builds and books advance shipping notices. TransferOrder2Ip maps an order and its lines onto an
 * unsaved notice in Submit status. CreateIp then numbers the notice, stores it with its lines,
 * issues each line's stock through ILocationDetailMgr.InventoryOut and stores one location line
 * per resulting transaction. TryCloseIp closes the notice once no line is open. CreateIp and
 * TryCloseIp use TransactionMode.Requires, so they join a running transaction or start one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// Castle's transaction facility acts on the Transaction attributes of methods only in a class
    /// marked Transactional.
    /// </summary>
    [Transactional]
    public class IpMgrImpl : BaseMgr, IIpMgr
    {
        public IGenericMgr genericMgr { get; set; }
        public INumberControlMgr numberControlMgr { get; set; }
        public ILocationDetailMgr locationDetailMgr { get; set; }

        public IpMaster TransferOrder2Ip(OrderMaster orderMaster)
        {
            IpMaster ipMaster = new IpMaster
            {
                Status = IpStatus.Submit,
                QualityType = orderMaster.QualityType,
                OrderType = orderMaster.Type,
                OrderSubType = orderMaster.SubType,
                PartyFrom = orderMaster.PartyFrom,
                PartyTo = orderMaster.PartyTo,
                IsReceiveScanHu = orderMaster.IsReceiveScanHu,
                IsReceiveFulfillUC = orderMaster.IsReceiveFulfillUC,
                IpDetails = new List<IpDetail>()
            };
            // Notice lines are numbered from 1 in the order of the order lines, so three order
            // lines become 1, 2 and 3.
            int sequence = 1;
            foreach (OrderDetail orderDetail in orderMaster.OrderDetails)
            {
                // A line's own from and to locations win over the order's defaults, while the
                // current parties always come from the order.
                IpDetail ipDetail = new IpDetail
                {
                    Sequence = sequence++,
                    QualityType = orderDetail.QualityType,
                    OrderNo = orderMaster.OrderNo,
                    OrderType = orderMaster.Type,
                    OrderSubType = orderMaster.SubType,
                    OrderDetailId = orderDetail.Id,
                    OrderDetailSequence = orderDetail.Sequence,
                    Item = orderDetail.Item,
                    Uom = orderDetail.Uom,
                    BaseUom = orderDetail.BaseUom,
                    UnitQty = orderDetail.UnitQty,
                    UnitCount = orderDetail.UnitCount,
                    LocationFrom = orderDetail.LocationFrom ?? orderMaster.LocationFrom,
                    LocationTo = orderDetail.LocationTo ?? orderMaster.LocationTo,
                    CurrentPartyFrom = orderMaster.PartyFrom,
                    CurrentPartyTo = orderMaster.PartyTo
                };
                // A null input list gives one input with the ordered quantity. An empty but
                // non-null list gives no inputs, so the line's Qty is 0.
                foreach (OrderDetailInput orderDetailInput in orderDetail.OrderDetailInputs ?? new List<OrderDetailInput> { new OrderDetailInput { ReceiveQty = orderDetail.OrderedQty } })
                {
                    ipDetail.AddIpDetailInput(new IpDetailInput
                    {
                        ShipQty = orderDetailInput.ReceiveQty,
                        HuId = orderDetailInput.HuId,
                        LotNo = orderDetailInput.LotNo,
                        ManufactureParty = orderDetailInput.ManufactureParty,
                        OccupyType = orderDetailInput.OccupyType,
                        OccupyReferenceNo = orderDetailInput.OccupyReferenceNo
                    });
                }
                // Qty is the sum of the inputs' ShipQty; inputs of 4 and 6 give 10.
                ipDetail.Qty = ipDetail.IpDetailInputs.Sum(input => input.ShipQty);
                ipMaster.IpDetails.Add(ipDetail);
            }
            return ipMaster;
        }

        [Transaction(TransactionMode.Requires)]
        public void CreateIp(IpMaster ipMaster, DateTime effectiveDate)
        {
            // The number is taken before the notice is stored, and every line copies it.
            ipMaster.IpNo = numberControlMgr.GetIpNo(ipMaster);
            genericMgr.Create(ipMaster);
            foreach (IpDetail ipDetail in ipMaster.IpDetails)
            {
                ipDetail.IpNo = ipMaster.IpNo;
                // The line is stored before its stock is issued, because the location lines below
                // copy its Id.
                genericMgr.Create(ipDetail);
                // One location line is stored per issued transaction, and its Qty is the
                // transaction's quantity with the sign flipped, so -5 becomes 5.
                foreach (InventoryTransaction inventoryTransaction in locationDetailMgr.InventoryOut(ipDetail, effectiveDate))
                {
                    genericMgr.Create(new IpLocationDetail
                    {
                        IpNo = ipMaster.IpNo,
                        IpDetailId = ipDetail.Id,
                        OrderType = ipDetail.OrderType,
                        OrderDetailId = ipDetail.OrderDetailId,
                        Item = ipDetail.Item,
                        HuId = inventoryTransaction.HuId,
                        LotNo = inventoryTransaction.LotNo,
                        IsCreatePlanBill = inventoryTransaction.IsCreatePlanBill,
                        IsConsignment = inventoryTransaction.IsConsignment,
                        PlanBill = inventoryTransaction.PlanBill,
                        ActingBill = inventoryTransaction.ActingBill,
                        IsFreeze = inventoryTransaction.IsFreeze,
                        IsATP = inventoryTransaction.IsATP,
                        QualityType = inventoryTransaction.QualityType,
                        OccupyType = inventoryTransaction.OccupyType,
                        OccupyReferenceNo = inventoryTransaction.OccupyReferenceNo,
                        Qty = -inventoryTransaction.Qty
                    });
                }
            }
        }

        [Transaction(TransactionMode.Requires)]
        public void TryCloseIp(IpMaster ipMaster)
        {
            // Flushing first makes the count below see line closures still pending in the session.
            genericMgr.FlushSession();
            // The count query returns a single row holding a long.
            long openCount = genericMgr.FindAll<long>("select count(*) from IpDetail where IpNo = ? and IsClose = ?", new object[] { ipMaster.IpNo, false })[0];
            // While any line remains open, the notice is left unchanged.
            if (openCount == 0)
            {
                // Closing stamps the current time and the id and full name of the user from the
                // security context.
                User user = SecurityContextHolder.Get();
                ipMaster.Status = IpStatus.Closed;
                ipMaster.CloseDate = DateTime.Now;
                ipMaster.CloseUserId = user.Id;
                ipMaster.CloseUserName = user.FullName;
                genericMgr.Update(ipMaster);
            }
        }
    }
}
