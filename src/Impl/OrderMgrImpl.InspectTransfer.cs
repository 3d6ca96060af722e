/*
 * Builds and creates a quick transfer order that moves inspection details into a target location,
 * then records that location on each detail. All details must share one inspect number; header
 * parties and source location come from the first detail and the target's regions. Details are
 * grouped by item and current location into order lines, each summing its details' transfer
 * quantities. CreateOrder runs before the details are updated, inside one required transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INP;

namespace com.Daldezo.Service.Impl
{
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        #region Public Methods
        /// <summary>
        /// Requires joins or starts a transaction, so order creation and the detail updates at the
        /// end commit or roll back together.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void CreateInspectTransfer(Location location, IList<InspectDetail> inspectDetailList)
        {
            OrderMaster orderMaster = new OrderMaster();

            List<string> inspectNoList = inspectDetailList.Select(inp => inp.InspectNo).Distinct().ToList();
            // Details from more than one inspect number are rejected; the list must also be
            // non-empty, since element zero is read next.
            if (inspectNoList.Count() > 1)
            {
                throw new BusinessException("多个报验单待验明细不能合并移库。");
            }

            InspectMaster inspectMaster = genericMgr.FindById<InspectMaster>(inspectNoList[0]);
            Location from = genericMgr.FindById<Location>(inspectDetailList[0].LocationFrom);
            Party fromParty = genericMgr.FindById<Party>(from.Region);
            Party toParty = genericMgr.FindById<Party>(location.Region);
            orderMaster.LocationFrom = from.Code;
            // QM inspections require handling-unit scanning on both ship and receive, matching the
            // HuId and LotNo copied into each input below for QM only.
            orderMaster.IsShipScanHu = inspectMaster.Type == InspectType.QM ? true : false;
            orderMaster.IsReceiveScanHu = inspectMaster.Type == InspectType.QM ? true : false;
            orderMaster.LocationFromName = from.Name;
            orderMaster.LocationTo = location.Code;
            orderMaster.LocationToName = location.Name;
            orderMaster.PartyFrom = fromParty.Code;
            orderMaster.PartyFromName = fromParty.Name;
            orderMaster.PartyTo = toParty.Code;
            orderMaster.PartyToName = toParty.Name;
            orderMaster.Type = OrderType.Transfer;
            orderMaster.StartTime = DateTime.Now;
            orderMaster.WindowTime = DateTime.Now;
            orderMaster.EffectiveDate = DateTime.Now;
            orderMaster.QualityType = QualityType.Qualified;
            orderMaster.IsQuick = true;
            orderMaster.OrderDetails = new List<OrderDetail>();

            int i = 1;
            // Grouping by item and current location makes one order line per pair; e.g. two item-A
            // details at L1 and one at L2 give two lines, sequence 1 and 2.
            var inspectDetailGroup = inspectDetailList.GroupBy(d => new { d.Item, d.CurrentLocation }).Select(result => result);
            foreach (var inspectDetail in inspectDetailGroup)
            {
                List<InspectDetail> inspectDetails = inspectDetailList.Where(p => p.Item == inspectDetail.Key.Item && p.CurrentLocation == inspectDetail.Key.CurrentLocation).ToList();
                OrderDetail orderDetail = new OrderDetail();
                List<OrderDetailInput> orderDetailInputs = new List<OrderDetailInput>();
                // The line's remaining fields are mapped from the group's first detail; the fields
                // set after this override the mapped values.
                Mapper.Map(inspectDetails[0],orderDetail);
                orderDetail.OrderType = OrderType.Transfer;
                orderDetail.QualityType = QualityType.Qualified;
                // Line source is the detail's current location, which can differ from the header's
                // LocationFrom taken from the first detail.
                orderDetail.LocationFrom = inspectDetail.Key.CurrentLocation;
                orderDetail.LocationFromName = genericMgr.FindById<Location>(inspectDetail.Key.CurrentLocation).Name;
                orderDetail.LocationTo = location.Code;
                orderDetail.LocationToName = location.Name;
                orderDetail.Sequence = i++;
                foreach (InspectDetail inspectDetailEntity in inspectDetails)
                {
                    OrderDetailInput orderDetailInput = new OrderDetailInput();
                    if (inspectMaster.Type == InspectType.QM)
                    {
                        orderDetailInput.HuId = inspectDetailEntity.HuId;
                        orderDetailInput.LotNo = inspectDetailEntity.LotNo;
                    }
                    orderDetailInput.QualityType = com.Daldezo.CodeMaster.QualityType.Qualified;
                    // Each input borrows stock occupied under the inspect number.
                    orderDetailInput.OccupyType = OccupyType.Borrow;
                    orderDetailInput.OccupyReferenceNo = inspectMaster.InspectNo;
                    orderDetailInput.ReceiveQty = inspectDetailEntity.CurrentTransferQty;
                    // Requested and ordered quantities accumulate per group, e.g. transfers of 5
                    // and 3 give 8.
                    orderDetail.RequiredQty += inspectDetailEntity.CurrentTransferQty;
                    orderDetail.OrderedQty += inspectDetailEntity.CurrentTransferQty;

                    orderDetailInputs.Add(orderDetailInput);
                }
                orderDetail.OrderDetailInputs = orderDetailInputs;
                orderMaster.OrderDetails.Add(orderDetail);
            }

            CreateOrder(orderMaster);
            // Current locations are overwritten only after the order exists, because grouping
            // above depended on the old values.
            foreach (InspectDetail inspectDetailEntity in inspectDetailList)
            {
                inspectDetailEntity.CurrentLocation = location.Code;
                genericMgr.Update(inspectDetailEntity);
            }
        }


        [Transaction(TransactionMode.Requires)]
        public string[] CreateRequisitionList(string orderNo)
        {
            // Loads the order by number and delegates to the overload taking an order.
            return CreateRequisitionList(genericMgr.FindById<OrderMaster>(orderNo));
        }
        #endregion
    }

}
