/*
 * Receives goods against one shipping notice (IpMaster) in a single transaction. It checks the
 * entered receive quantities, writes them back to order lines, and matches the entries against the
 * notice's location lines to collect gap lines for any difference. It then creates a receipt.
 * Production and subcontract-transfer orders are received through ReceiveOrder, with the notice
 * inputs copied onto order-line inputs; every other type goes through receiptMgr and then tries to
 * close each order. Gap lines are saved only after the receipt exists, because they carry its
 * receipt number. The notice itself is updated last and passed to ipMgr.TryCloseIp.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Castle.Services.Transaction;


using com.Daldezo.Entity.ORD;

using com.Daldezo.Entity.Exception;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Service.Impl
{
    [Transactional]
    public partial class OrderMgrImpl : BaseMgr, IOrderMgr
    {
        /// <summary>
        /// With TransactionMode.Requires, the updates below run inside one Castle transaction. This
        /// includes the sequence, order and location updates that happen before the later gap and
        /// sequence checks, so an exception thrown by a later check ends that transaction without a
        /// commit.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public ReceiptMaster ReceiveIp(IList<IpDetail> ipDetailList, bool isCheckKitTraceItem, DateTime effectiveDate)
        {
            // Every entered line must belong to the same notice. For example, lines with IpNo A, A
            // and B give two distinct numbers and are rejected.
            if (ipDetailList.Select(det=>det.IpNo).Distinct().Count() > 1)
            {
                throw new TechnicalException("送货单不能合并收货。");
            }
            if (ipDetailList == null || ipDetailList.Count == 0)
            {
                throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.OrderMaster.Errors_ReceiveDetailIsEmpty);
            }

            // Lines with zero input are dropped, but negative inputs are kept. Everything from
            // here on works on validIpDetailList only, so untouched lines of the notice are never
            // updated here.
            IList<IpDetail> validIpDetailList = ipDetailList.Where(o => o.ReceiveQtyInput != 0).ToList();
            if (validIpDetailList.Count == 0)
            {
                throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.OrderMaster.Errors_ReceiveDetailIsEmpty);
            }

            // Single cannot fail at this point: the earlier checks leave exactly one distinct IpNo
            // in a non-empty list.
            string ipNo = validIpDetailList.Select(det => det.IpNo).Distinct().Single();
            IpMaster ipMaster = genericMgr.FindById<IpMaster>(ipNo);
            // The notice's details are replaced with only the lines being received. The same
            // ipMaster is later passed to receiptMgr.TransferIp2Receipt.
            ipMaster.IpDetails = validIpDetailList;

            //业务参数
            IList<OrderMaster> orderMasterList = LoadOrderMasters(validIpDetailList.Select(det => det.OrderNo).Distinct().ToArray(), false);
            // Collects the distinct order types behind the received lines; more than one type is
            // rejected just below. The single remaining type then selects the write-back branch
            // and the receipt branch.
            IList<OrderType> orderTypeList = orderMasterList.GroupBy(orderMaster => orderMaster.Type).Select(result => result.Key).ToList();

            if (orderTypeList.Count > 1)
            {
                throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.OrderMaster.Errors_CannotMixOrderTypeReceive);
            }
            OrderType orderType = orderTypeList.First();

            // Lines without an OrderDetailId add nothing to this list. Only the loaded order lines
            // get ReceivedQty write-back or receipt inputs later.
            IList<OrderDetail> orderDetailList = LoadOrderDetails(validIpDetailList.Where(det => det.OrderDetailId != null).Select(det => det.OrderDetailId.Value).Distinct().ToArray());

            // These location lines are used for three things: matching inputs, deciding when a
            // notice line closes, and building gap lines for unique receipt.
            IList<IpLocationDetail> locationDetailList = LoadIpLocationDetails(validIpDetailList.Select(det => det.Id).ToArray());

            #region 输入合法行检查
            foreach (IpDetail ipDetail in validIpDetailList)
            {
                //判断该发货单需要收货的UC与输入的数是否匹配
                if (ipMaster.IsReceiveFulfillUC)
                {
                    // When the notice demands full unit counts, the input must be a whole multiple
                    // of UnitCount. For example, UnitCount 10 rejects 25 (remainder 5) and accepts
                    // 30.
                    if (ipDetail.ReceiveQtyInput % ipDetail.UnitCount != 0)
                    {
                        throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.OrderMaster.Errors_ReceiveQtyNotFulfillUnitCount, ipDetail.Item, ipDetail.UnitCount.ToString());
                    }
                }

                // Schedule-line orders skip these limits; an excess on them is caught later, when
                // the input cannot be spread over open schedule lines. Absolute values let
                // negative (return) quantities be checked the same way as positive ones.
                if (orderType != OrderType.ScheduleLine)
                {
                    // A line whose received quantity has already reached its shipped quantity
                    // accepts no further receipt, even when over-receipt is allowed.
                    if (Math.Abs(ipDetail.ReceivedQty) >= Math.Abs(ipDetail.Qty))
                    {
                        throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.IpMaster.Errors_ReceiveQtyExcceedOrderQty, ipMaster.IpNo, ipDetail.Item);
                    }
                    // Without IsReceiveExceed, received plus input may not pass Qty. For example,
                    // Qty 100, received 60 and input 50 gives 110 > 100, so it throws; with
                    // IsReceiveExceed the same input passes.
                    if (!ipMaster.IsReceiveExceed && Math.Abs(ipDetail.ReceivedQty + ipDetail.ReceiveQtyInput) > Math.Abs(ipDetail.Qty))
                    {
                        throw new com.Daldezo.Entity.Exception.BusinessException(Resources.ORD.IpMaster.Errors_ReceiveQtyExcceedOrderQty, ipMaster.IpNo, ipDetail.Item);
                    }
                }

                // A line that is already closed cannot be received again.
                if (ipDetail.IsClose)
                {
                    throw new BusinessException("送货单{0}零件{1}已经关闭，不能进行收货。", ipMaster.IpNo, ipDetail.Item);
                }
            }
            #endregion

            // A normal notice tied to a sequence closes that sequence and its open details here.
            // This happens before any gap is known, and a gap on such a notice throws later.
            if (ipMaster.Type == IpType.Normal && !string.IsNullOrWhiteSpace(ipMaster.SequenceNo))
            {
                SequenceMaster sequenceMaster = genericMgr.FindById<SequenceMaster>(ipMaster.SequenceNo);
                sequenceMaster.Status = SequenceStatus.Close;
                sequenceMaster.CloseDate = DateTime.Now;
                // The closing user is taken from the current security context, and the close date
                // is the local clock, not effectiveDate.
                sequenceMaster.CloseUserId = SecurityContextHolder.Get().Id;
                sequenceMaster.CloseUserName = SecurityContextHolder.Get().FullName;
                this.genericMgr.Update(sequenceMaster);
                foreach (SequenceDetail sequenceDetail in this.TryLoadSequenceDetails(sequenceMaster).Where(s => !s.IsClose))
                {
                    sequenceDetail.IsClose = true;
                    this.genericMgr.Update(sequenceDetail);
                }
            }

            #region 回写定单上已经发货数

            //生产类型订单在ReceiveOrder后去执行（已经定单明细就已经回写了记录）
            if (orderType == OrderType.Production || orderType == OrderType.SubContractTransfer)
            {
            }
            else if (orderType != OrderType.ScheduleLine)
            {
                // For ordinary order types, each order line adds the inputs of every received
                // notice line pointing to it. For example, inputs 5 and 3 on the same order line
                // raise its ReceivedQty by 8.
                foreach (OrderDetail orderDetail in orderDetailList)
                {
                    orderDetail.ReceivedQty += validIpDetailList.Where(det => det.OrderDetailId == orderDetail.Id).Sum(det => det.ReceiveQtyInput);
                    this.genericMgr.Update(orderDetail);
                }
            }
            else
            {
                // For schedule lines, each input is spread over aggregate order lines with the
                // same external number whose sequence starts with the notice line's external
                // sequence followed by a hyphen. Only lines shipped beyond what they have received
                // are considered, earliest EndDate first.
                foreach (IpDetail ipDetail in validIpDetailList)
                {

                    decimal qtyToClose = ipDetail.ReceiveQtyInput;
                    IList<OrderDetail> orderDetails = this.genericMgr.FindEntityWithNativeSql<OrderDetail>("select * from ORD_OrderDet_8 where ExtNo = ? and ExtSeq like ? and ScheduleType = ? and ShipQty > RecQty order by EndDate"
                        , new object[] { ipDetail.ExternalOrderNo, ipDetail.ExternalSequence + "-%", ScheduleType.Aggregate });
                    if (orderDetails != null && orderDetails.Count > 0)
                    {
                        foreach (OrderDetail orderDetail in orderDetails)
                        {
                            // For example, input 30 over open amounts of 20 and 15: the first line
                            // is filled up to its shipped quantity, leaving 10. The second line
                            // takes those 10, and the loop stops.
                            if (qtyToClose > orderDetail.ShippedQty - orderDetail.ReceivedQty)
                            {
                                qtyToClose -= orderDetail.ShippedQty - orderDetail.ReceivedQty;
                                orderDetail.ReceivedQty = orderDetail.ShippedQty;
                            }
                            else
                            {
                                orderDetail.ReceivedQty += qtyToClose;
                                qtyToClose = 0;
                                // The line that absorbs the last part is saved before the break.
                                this.genericMgr.Update(orderDetail);
                                break;
                            }
                            // A line that the input filled completely is saved here before moving
                            // to the next line.
                            this.genericMgr.Update(orderDetail);
                        }
                    }

                    // Any quantity left over means the input was larger than all
                    // shipped-but-unreceived quantity. This includes the case where no matching
                    // line was found at all, so it throws.
                    if (qtyToClose > 0)
                    {
                        throw new BusinessException(Resources.ORD.IpMaster.Errors_ReceiveQtyExcceedOrderQty, ipMaster.IpNo, ipDetail.Item);
                    }
                }
            }
            #endregion

            #region 回写发货单上已经发货数;生成差异发货单

            IList<IpDetail> gapIpDetailList = new List<IpDetail>();

            foreach (IpDetail targetIpDetail in validIpDetailList)
            {
                // Location lines for this notice line, with consignment lines first because true
                // sorts above false under descending order. That order also decides which line the
                // procurement correction below adjusts.
                IList<IpLocationDetail> ipLocationList = locationDetailList.Where(d => d.IpDetailId == targetIpDetail.Id).OrderByDescending(d => d.IsConsignment).ToList();

                // True when any location line already carries a barcode, meaning the shipped stock
                // was assigned to specific handling units.
                bool isNotConsume = ipLocationList.Where(ipLocDet => !string.IsNullOrWhiteSpace(ipLocDet.HuId)).Count() > 0;

                if (ipMaster.IsReceiveScanHu)
                {
                    //扫描条码
                    if (isNotConsume)
                    {
                        //已分配
                        IList<IpLocationDetail> consumeLocationDetailList = new List<IpLocationDetail>();
                        // Each scanned input is matched to the location line with the same HuId
                        // and LotNo. SingleOrDefault throws if two lines match. A matched line is
                        // marked fully received and closed whatever quantity was entered.
                        foreach (var ipDetailInput in targetIpDetail.IpDetailInputs)
                        {
                            IpLocationDetail consumeLocationDetail = ipLocationList.Where(temp =>
                                temp.HuId == ipDetailInput.HuId &&
                                temp.LotNo == ipDetailInput.LotNo).SingleOrDefault();
                            if (consumeLocationDetail != null)
                            {
                                ipDetailInput.AddReceivedIpLocationDetail(consumeLocationDetail);
                                consumeLocationDetailList.Add(consumeLocationDetail);
                                consumeLocationDetail.ReceivedQty = consumeLocationDetail.Qty;
                                consumeLocationDetail.IsClose = true;
                                this.genericMgr.Update(consumeLocationDetail);
                            }
                        }
                        var matchedHuIdList = consumeLocationDetailList.Select(locDet => locDet.HuId);
                        // Scanned barcodes that matched no shipped location line become the gap.
                        IEnumerable<IpDetailInput> gapIpDetailInputs = targetIpDetail.IpDetailInputs.Where(g => !matchedHuIdList.Contains(g.HuId));
                        if (gapIpDetailInputs != null && gapIpDetailInputs.Count() > 0)
                        {
                            // The gap line is a copy of the received line. For example, unmatched
                            // inputs of 10 and 5 give a gap Qty of -15.
                            IpDetail gapIpDetail = AutoMapper.Mapper.Map<IpDetail, IpDetail>(targetIpDetail);
                            gapIpDetail.Type = IpDetailType.Gap;
                            gapIpDetail.GapReceiptNo = string.Empty;
                            // Gap Qty is in the detail's unit; the location lines below carry the
                            // negated inputs in the base unit, times UnitQty.
                            gapIpDetail.Qty = gapIpDetailInputs.Sum(gap => -gap.ReceiveQty);
                            gapIpDetail.ReceivedQty = 0;
                            gapIpDetail.IsClose = false;

                            // Links the gap back to the notice line it was found on.
                            gapIpDetail.GapIpDetailId = targetIpDetail.Id;
                            gapIpDetail.IpLocationDetails = gapIpDetailInputs.Select(gap => new IpLocationDetail
                            {
                                IpNo = gap.IpNo,
                                OrderType = gap.OrderType,
                                OrderDetailId = gap.OrderDetailId,
                                Item = gap.Item,
                                HuId = gap.HuId,
                                LotNo = gap.LotNo,
                                IsCreatePlanBill = gap.IsCreatePlanBill,
                                IsConsignment = gap.IsConsignment,
                                PlanBill = gap.PlanBill,

                                IsFreeze = gap.IsFreeze,
                                IsATP = false,
                                QualityType = gap.QualityType,
                                OccupyType = gap.OccupyType,
                                OccupyReferenceNo = gap.OccupyReferenceNo,
                                Qty = -gap.ReceiveQty * targetIpDetail.UnitQty,
                                ReceivedQty = 0,
                                IsClose = false
                            }).ToList();

                            gapIpDetailList.Add(gapIpDetail);
                        }
                    }
                    else
                    {
                        //不分配且无消耗库存
                        //判断是否有差异行
                        IpDetail gapIpDetail = CycleMatchIpDetailInput(targetIpDetail, targetIpDetail.IpDetailInputs, ipLocationList);
                        // CycleMatchIpDetailInput returns either a gap line or null; only non-null
                        // results are collected.
                        if (gapIpDetail != null)
                        {
                            gapIpDetailList.Add(gapIpDetail);
                        }
                    }
                }
                else
                {
                    //不扫描条码 
                    if (isNotConsume)
                    {
                        //已分配:直接计算差异行

                        IpDetail gapIpDetail = CycleMatchIpDetailInput(targetIpDetail, targetIpDetail.IpDetailInputs, ipLocationList);
                        if (gapIpDetail != null)
                        {
                            gapIpDetailList.Add(gapIpDetail);
                        }
                    }
                    else
                    {
                        //未分配：
                        //采购需校正发货单准确数：发货单准确数 += (所有需要收货的数 - 库存中所有剩余收货数)
                        if (ipMaster.OrderType == OrderType.Procurement)
                        {
                            // For procurement notices without assigned barcodes, the first
                            // location line is raised when the entered total exceeds what remains
                            // to receive. For example, remaining 40 and input 50 add 10 to that
                            // line's Qty before matching runs.
                            decimal remainTotal = ipLocationList.Sum(t => t.RemainReceiveQty);
                            decimal inputTotal = targetIpDetail.IpDetailInputs.Sum(t => t.ReceiveQty);
                            if (remainTotal < inputTotal)
                            {
                                var ipLoc = ipLocationList.FirstOrDefault();
                                ipLoc.Qty = ipLoc.Qty + (inputTotal - remainTotal);
                                this.genericMgr.Update(ipLoc);
                            }
                        }

                        IpDetail gapIpDetail = CycleMatchIpDetailInput(targetIpDetail, targetIpDetail.IpDetailInputs, ipLocationList);
                        if (gapIpDetail != null)
                        {
                            gapIpDetailList.Add(gapIpDetail);
                        }
                    }
                }
                // The line closes only when none of its location lines is still open, counting the
                // closes made above on these same objects. A line with no location lines at all
                // also closes.
                targetIpDetail.ReceivedQty += targetIpDetail.ReceiveQtyInput;
                if (ipLocationList.Where(i => !i.IsClose).Count() == 0)
                {
                    targetIpDetail.IsClose = true;
                }
                this.genericMgr.Update(targetIpDetail);
            }

            #endregion
            //如果唯一提货，则需要取出所有未生成差异行，并且没有收货完的发货单，在收货完成后生成差异行
            if (ipMaster.IsAsnUniqueReceive)
            {
                // With unique receipt, a notice is received only once. Open received lines, plus
                // the notice's other lines not in this receipt, each get a gap for what remains,
                // and then everything is closed.
                var openIpDetailList = validIpDetailList.Where(det => det.IsClose == false).ToList();

                var exceptIpDetails = LoadExceptIpDetails(ipMaster.IpNo, validIpDetailList.Select(det => det.Id).ToArray());
                if (exceptIpDetails != null && exceptIpDetails.Count > 0)
                {
                    openIpDetailList.AddRange(exceptIpDetails);
                }

                List<IpLocationDetail> openIpLocationDetailList = locationDetailList.Where(det => det.IsClose == false).ToList();
                var exceptIpLocationDetails = LoadExceptIpLocationDetails(ipMaster.IpNo, validIpDetailList.Select(det => det.Id).ToArray());
                if (exceptIpLocationDetails != null && exceptIpLocationDetails.Count > 0)
                {
                    openIpLocationDetailList.AddRange(exceptIpLocationDetails);
                }

                if (openIpDetailList != null && openIpDetailList.Count > 0)
                {
                    foreach (var openIpDetail in openIpDetailList)
                    {
                        var openIpLocationDetails = openIpLocationDetailList.Where(det => det.IpDetailId == openIpDetail.Id);

                        IpDetail gapIpDetail = AutoMapper.Mapper.Map<IpDetail, IpDetail>(openIpDetail);
                        gapIpDetail.Type = IpDetailType.Gap;
                        gapIpDetail.GapReceiptNo = string.Empty;
                        // Location quantities are in the base unit, so each remainder is divided
                        // by UnitQty. For example, remainders 24 and 12 with UnitQty 12 give a gap
                        // Qty of 3. Unlike scanned gaps, this Qty is positive.
                        gapIpDetail.Qty = openIpLocationDetails.Sum(locDet => locDet.RemainReceiveQty / openIpDetail.UnitQty);
                        gapIpDetail.ReceivedQty = 0;
                        gapIpDetail.IsClose = false;
                        gapIpDetail.GapIpDetailId = openIpDetail.Id;
                        gapIpDetail.IpLocationDetails = openIpLocationDetails.Select(locDet => new IpLocationDetail()
                        {
                            IpNo = locDet.IpNo,
                            OrderType = locDet.OrderType,
                            OrderDetailId = locDet.OrderDetailId,
                            Item = locDet.Item,
                            HuId = locDet.HuId,
                            LotNo = locDet.LotNo,
                            IsCreatePlanBill = locDet.IsCreatePlanBill,
                            IsConsignment = locDet.IsConsignment,
                            PlanBill = locDet.PlanBill,
                            ActingBill = locDet.ActingBill,
                            IsFreeze = locDet.IsFreeze,
                            IsATP = false,
                            QualityType = locDet.QualityType,
                            OccupyType = locDet.OccupyType,
                            OccupyReferenceNo = locDet.OccupyReferenceNo,
                            Qty = locDet.RemainReceiveQty,
                            ReceivedQty = 0,
                            IsClose = false
                        }).ToList();
                        gapIpDetailList.Add(gapIpDetail);
                    }
                }

                // Closing happens only after the gap lines above were built from the still-open
                // state.
                if (openIpDetailList != null && openIpDetailList.Count > 0)
                {
                    foreach (IpDetail ipDetail in openIpDetailList)
                    {
                        ipDetail.IsClose = true;
                        this.genericMgr.Update(ipDetail);
                    }
                }

                // Location lines are closed together with their details so that none stays
                // receivable once the unique receipt is done.
                if (openIpLocationDetailList != null && openIpLocationDetailList.Count > 0)
                {
                    foreach (IpLocationDetail ipLocationDetail in openIpLocationDetailList)
                    {
                        ipLocationDetail.IsClose = true;
                        this.genericMgr.Update(ipLocationDetail);
                    }
                }
            }
            else
            {
                // Without unique receipt the notice stays submitted; TryCloseIp below closes it
                // once all of its lines are closed.
                ipMaster.Status = IpStatus.Submit;
            }

            #region 生成收货单
            ReceiptMaster receiptMaster = null;
            // Production and subcontract-transfer orders get their quantities through
            // ReceiveOrder, which receives the inputs copied here onto each order line.
            if (orderType == OrderType.Production || orderType == OrderType.SubContractTransfer)
            {
                foreach (OrderDetail orderDetail in orderDetailList)
                {
                    // First takes the first received notice line for this order detail, and only
                    // that line's inputs are copied.
                    IpDetail ipDetail = validIpDetailList.First(det => det.OrderDetailId == orderDetail.Id);
                    foreach (IpDetailInput ipDetailInput in ipDetail.IpDetailInputs)
                    {
                        OrderDetailInput orderDetailInput = new OrderDetailInput();
                        //把条码带过去
                        orderDetailInput.Bin = ipDetailInput.Bin;
                        orderDetailInput.HuId = ipDetailInput.HuId;
                        orderDetailInput.LotNo = ipDetailInput.LotNo;
                        orderDetailInput.ManufactureParty = ipDetailInput.ManufactureParty;
                        orderDetailInput.OccupyReferenceNo = ipDetailInput.OccupyReferenceNo;
                        orderDetailInput.OccupyType = ipDetailInput.OccupyType;
                        orderDetailInput.ReceiveQty = ipDetailInput.ReceiveQty;
                        // The notice number and line id are carried only when the line has a
                        // non-zero Id.
                        if (ipDetail.Id != 0)
                        {
                            orderDetailInput.IpNo = ipDetail.IpNo;
                            orderDetailInput.IpDetId = ipDetail.Id;
                        }
                        orderDetail.AddOrderDetailInput(orderDetailInput);
                    }
                }
                receiptMaster = ReceiveOrder(orderDetailList, ipNo);
            }
            else
            {
                // Other order types build the receipt from the notice, whose details were narrowed
                // to the received lines, and create it with effectiveDate.
                receiptMaster = receiptMgr.TransferIp2Receipt(ipMaster);
                receiptMgr.CreateReceipt(receiptMaster, effectiveDate);

                foreach (OrderMaster orderMaster in orderMasterList)
                {
                    //关闭定单
                    TryCloseOrder(orderMaster);
                }
            }
            #endregion

            #region 处理差异行

            // Gap lines are saved only now, because each one stores the receipt number. A notice
            // with a sequence number accepts no gap and throws.
            if (gapIpDetailList != null && gapIpDetailList.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(ipMaster.SequenceNo))
                {
                    throw new BusinessException("排序单装箱单{0}的收货数和发货数不一致。", ipMaster.SequenceNo);
                }
                foreach (IpDetail gapIpDetail in gapIpDetailList)
                {
                    gapIpDetail.GapReceiptNo = receiptMaster.ReceiptNo;
                    // The gap detail is created first so its Id exists before its location lines
                    // are created with that Id as their parent.
                    this.genericMgr.Create(gapIpDetail);
                    foreach (IpLocationDetail gapIpLocationDetail in gapIpDetail.IpLocationDetails)
                    {
                        gapIpLocationDetail.IpDetailId = gapIpDetail.Id;
                        this.genericMgr.Create(gapIpLocationDetail);
                    }
                }
                // For StandardPack, inputs are rebuilt from the gap's location lines in the detail
                // unit. For example, Qty -20 with UnitQty 2 gives an input of -10. The gap is then
                // passed to AdjustIpGap with AdjustBack.
                if (ipMaster.ReceiveGapTo == ReceiveGapTo.StandardPack)
                {
                    foreach (IpDetail gapIpDetail in gapIpDetailList)
                    {
                        gapIpDetail.IpDetailInputs = null;
                        foreach (IpLocationDetail gapIpLocationDetail in gapIpDetail.IpLocationDetails)
                        {
                            IpDetailInput ipDetailInput = new IpDetailInput();
                            ipDetailInput.ReceiveQty = gapIpLocationDetail.Qty / gapIpDetail.UnitQty;
                            // Barcode and lot are carried into the rebuilt inputs only when the
                            // notice receives by scanning.
                            if (ipMaster.IsReceiveScanHu)
                            {
                                ipDetailInput.HuId = gapIpLocationDetail.HuId;
                                ipDetailInput.LotNo = gapIpLocationDetail.LotNo;
                            }
                            gapIpDetail.AddIpDetailInput(ipDetailInput);
                        }
                    }

                    AdjustIpGap(gapIpDetailList, IpGapAdjustOption.AdjustBack);
                }
            }
            #endregion
            #region 单据是否全部生成 Defect-11-10
            // A unique-receipt notice ends Closed here; otherwise its status stays Submit, as set
            // above.
            if (ipMaster.IsAsnUniqueReceive)
            {
                ipMaster.Status = IpStatus.Closed;
            }
            // The notice is saved only after every branch above has changed it, and is then handed
            // to TryCloseIp.
            this.genericMgr.Update(ipMaster);
            this.ipMgr.TryCloseIp(ipMaster);
            #endregion
            // Returns the receipt from ReceiveOrder or from receiptMgr, depending on the order
            // type.
            return receiptMaster;
        }
    }
}
