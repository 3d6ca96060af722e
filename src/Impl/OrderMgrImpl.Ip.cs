using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Utility;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// The members of the receipt of notices that the other pieces of OrderMgrImpl call and none of
    /// them declares.
    /// </summary>
    public partial class OrderMgrImpl
    {
        /// <summary>
        /// Receives the inputs of production or subcontract-transfer order lines: raises the lines'
        /// received quantity, stores a receipt booked into stock and, for a production order,
        /// backflushes the material of what each order received.
        /// </summary>
        private ReceiptMaster ReceiveOrder(IList<OrderDetail> orderDetailList, string ipNo)
        {
            DateTime effectiveDate = DateTime.Now;
            IList<OrderMaster> orderMasterList = LoadOrderMasters(orderDetailList.Select(d => d.OrderNo).Distinct().ToArray(), false);
            OrderMaster firstOrderMaster = orderMasterList.First();
            ReceiptMaster receiptMaster = new ReceiptMaster
            {
                IpNo = ipNo,
                QualityType = firstOrderMaster.QualityType,
                OrderType = firstOrderMaster.Type,
                OrderSubType = firstOrderMaster.SubType,
                PartyFrom = firstOrderMaster.PartyFrom,
                PartyTo = firstOrderMaster.PartyTo,
                ReceiptDetails = new List<ReceiptDetail>()
            };
            foreach (OrderDetail orderDetail in orderDetailList)
            {
                OrderMaster orderMaster = orderMasterList.Single(o => o.OrderNo == orderDetail.OrderNo);
                orderDetail.ReceivedQty += orderDetail.OrderDetailInputs.Sum(i => i.ReceiveQty);
                genericMgr.Update(orderDetail);
                receiptMaster.ReceiptDetails.Add(new ReceiptDetail
                {
                    QualityType = orderDetail.QualityType,
                    OrderNo = orderDetail.OrderNo,
                    OrderType = orderMaster.Type,
                    OrderSubType = orderMaster.SubType,
                    OrderDetailId = orderDetail.Id,
                    OrderDetailSequence = orderDetail.Sequence,
                    IpNo = ipNo,
                    IpDetailId = orderDetail.OrderDetailInputs.First().IpDetId,
                    Item = orderDetail.Item,
                    Uom = orderDetail.Uom,
                    BaseUom = orderDetail.BaseUom,
                    UnitQty = orderDetail.UnitQty,
                    ReceivedQty = orderDetail.OrderDetailInputs.Sum(i => i.ReceiveQty),
                    LocationFrom = orderDetail.LocationFrom ?? orderMaster.LocationFrom,
                    LocationTo = orderDetail.LocationTo ?? orderMaster.LocationTo,
                    CurrentPartyFrom = orderMaster.PartyFrom,
                    CurrentPartyTo = orderMaster.PartyTo,
                    ReceiptDetailInputs = orderDetail.OrderDetailInputs.Select(i => new ReceiptDetailInput
                    {
                        ReceiveQty = i.ReceiveQty,
                        HuId = i.HuId,
                        LotNo = i.LotNo,
                        ManufactureParty = i.ManufactureParty,
                        OccupyType = i.OccupyType,
                        OccupyReferenceNo = i.OccupyReferenceNo
                    }).ToList()
                });
            }
            receiptMgr.CreateReceipt(receiptMaster, effectiveDate);

            foreach (OrderMaster orderMaster in orderMasterList.Where(o => o.Type == OrderType.Production))
            {
                IList<OrderDetail> receivedOrderDetailList = orderDetailList.Where(d => d.OrderNo == orderMaster.OrderNo).ToList();
                foreach (OrderDetail orderDetail in receivedOrderDetailList)
                {
                    foreach (OrderDetailInput orderDetailInput in orderDetail.OrderDetailInputs)
                    {
                        orderDetailInput.ReceiptDetails = receiptMaster.ReceiptDetails.Where(r => r.OrderDetailId == orderDetail.Id).ToList();
                    }
                }
                productionLineMgr.BackflushProductOrder(receivedOrderDetailList, orderMaster, effectiveDate);
            }
            return receiptMaster;
        }

        /// <summary>
        /// Closes an order in process or complete whose lines are all received (see CloseOrder);
        /// leaves any other order as it is.
        /// </summary>
        private void TryCloseOrder(OrderMaster orderMaster)
        {
            if (orderMaster.Status == OrderStatus.InProcess || orderMaster.Status == OrderStatus.Complete)
            {
                CloseOrder(orderMaster, false);
            }
        }

        /// <summary>
        /// Settles gap lines, with their inputs: AdjustBack returns the gap to the location it was
        /// shipped from by voiding that much of the shipment. The gap lines and their location lines
        /// are closed as received.
        /// </summary>
        private void AdjustIpGap(IList<IpDetail> gapIpDetailList, IpGapAdjustOption ipGapAdjustOption)
        {
            foreach (IpDetail gapIpDetail in gapIpDetailList)
            {
                if (ipGapAdjustOption == IpGapAdjustOption.AdjustBack)
                {
                    IpDetail voidIpDetail = Mapper.Map<IpDetail, IpDetail>(gapIpDetail);
                    voidIpDetail.IsVoid = true;
                    voidIpDetail.IpDetailInputs = gapIpDetail.IpDetailInputs.Select(i => new IpDetailInput { ShipQty = -i.ReceiveQty, HuId = i.HuId, LotNo = i.LotNo }).ToList();
                    locationDetailMgr.InventoryOut(voidIpDetail);
                }
                gapIpDetail.ReceivedQty = gapIpDetail.Qty;
                gapIpDetail.IsClose = true;
                genericMgr.Update(gapIpDetail);
                foreach (IpLocationDetail gapIpLocationDetail in gapIpDetail.IpLocationDetails)
                {
                    gapIpLocationDetail.ReceivedQty = gapIpLocationDetail.Qty;
                    gapIpLocationDetail.IsClose = true;
                    genericMgr.Update(gapIpLocationDetail);
                }
            }
        }

        /// <summary>
        /// Matches the inputs to the open location lines in their order: each input takes what the
        /// lines still have to receive (recorded on the input) and a line it fills is closed. What
        /// the inputs bring beyond the lines gives a gap line of that quantity with a negative sign;
        /// without any, null.
        /// </summary>
        private IpDetail CycleMatchIpDetailInput(IpDetail ipDetail, IList<IpDetailInput> ipDetailInputList, IList<IpLocationDetail> ipLocationDetailList)
        {
            decimal gapQty = 0;
            foreach (IpDetailInput ipDetailInput in ipDetailInputList)
            {
                decimal remainQty = ipDetailInput.ReceiveQty * ipDetail.UnitQty;
                foreach (IpLocationDetail ipLocationDetail in ipLocationDetailList.Where(l => !l.IsClose))
                {
                    if (remainQty == 0)
                    {
                        break;
                    }
                    decimal qty = Math.Abs(remainQty) < Math.Abs(ipLocationDetail.RemainReceiveQty) ? remainQty : ipLocationDetail.RemainReceiveQty;
                    ipLocationDetail.ReceivedQty += qty;
                    ipLocationDetail.IsClose = ipLocationDetail.RemainReceiveQty == 0;
                    genericMgr.Update(ipLocationDetail);
                    IpLocationDetail receivedIpLocationDetail = Mapper.Map<IpLocationDetail, IpLocationDetail>(ipLocationDetail);
                    receivedIpLocationDetail.Qty = qty;
                    ipDetailInput.AddReceivedIpLocationDetail(receivedIpLocationDetail);
                    remainQty -= qty;
                }
                gapQty += remainQty;
            }
            if (gapQty == 0)
            {
                return null;
            }
            IpDetail gapIpDetail = Mapper.Map<IpDetail, IpDetail>(ipDetail);
            gapIpDetail.Type = IpDetailType.Gap;
            gapIpDetail.GapReceiptNo = string.Empty;
            gapIpDetail.Qty = -gapQty / ipDetail.UnitQty;
            gapIpDetail.ReceivedQty = 0;
            gapIpDetail.IsClose = false;
            gapIpDetail.GapIpDetailId = ipDetail.Id;
            gapIpDetail.IpLocationDetails = new List<IpLocationDetail>
            {
                new IpLocationDetail
                {
                    IpNo = ipDetail.IpNo,
                    OrderType = ipDetail.OrderType,
                    OrderDetailId = ipDetail.OrderDetailId,
                    Item = ipDetail.Item,
                    QualityType = ipDetail.QualityType,
                    Qty = -gapQty
                }
            };
            return gapIpDetail;
        }

        /// <summary>
        /// The orders; with isCheckPermission, each must be one the current user may operate.
        /// </summary>
        private IList<OrderMaster> LoadOrderMasters(string[] orderNoArray, bool isCheckPermission)
        {
            IList<OrderMaster> orderMasterList = genericMgr.FindAllIn<OrderMaster>("from OrderMaster where OrderNo in (?", orderNoArray);
            OrderMaster deniedOrderMaster = orderMasterList.FirstOrDefault(o => isCheckPermission && !SecurityHelper.HasPermission(o, false));
            if (deniedOrderMaster != null)
            {
                throw new BusinessException("No permission to operate order {0}.", deniedOrderMaster.OrderNo);
            }
            return orderMasterList;
        }

        private IList<OrderDetail> LoadOrderDetails(int[] orderDetailIdArray)
        {
            return genericMgr.FindAllIn<OrderDetail>("from OrderDetail where Id in (?", orderDetailIdArray.Cast<object>());
        }

        private IList<IpLocationDetail> LoadIpLocationDetails(int[] ipDetailIdArray)
        {
            return genericMgr.FindAllIn<IpLocationDetail>("from IpLocationDetail where IpDetailId in (?", ipDetailIdArray.Cast<object>());
        }

        /// <summary>
        /// The open lines of the notice other than those listed.
        /// </summary>
        private IList<IpDetail> LoadExceptIpDetails(string ipNo, int[] ipDetailIdArray)
        {
            return genericMgr.FindAllIn<IpDetail>("from IpDetail where IpNo = ? and IsClose = ? and Id not in (?", ipDetailIdArray.Cast<object>(), new object[] { ipNo, false });
        }

        /// <summary>
        /// The open location lines of the notice other than those of the lines listed.
        /// </summary>
        private IList<IpLocationDetail> LoadExceptIpLocationDetails(string ipNo, int[] ipDetailIdArray)
        {
            return genericMgr.FindAllIn<IpLocationDetail>("from IpLocationDetail where IpNo = ? and IsClose = ? and IpDetailId not in (?", ipDetailIdArray.Cast<object>(), new object[] { ipNo, false });
        }

        private IList<SequenceDetail> TryLoadSequenceDetails(SequenceMaster sequenceMaster)
        {
            if (sequenceMaster.SequenceDetails == null)
            {
                sequenceMaster.SequenceDetails = genericMgr.FindAll<SequenceDetail>("from SequenceDetail where SequenceNo = ?", sequenceMaster.SequenceNo);
            }
            return sequenceMaster.SequenceDetails;
        }
    }
}
