/*
 * Turns a notice (IpMaster) into a receipt and stores it. TransferIp2Receipt only builds the
 * ReceiptMaster in memory, copying header and line fields and splitting each line's inputs.
 * CreateReceipt then numbers it, saves the master and then each detail in list order, and books
 * each detail into inventory through locationDetailMgr. The three manager properties are never
 * assigned in this class, so they must be set before either method runs.
 */
using System;
using System.Collections.Generic;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;

namespace com.Daldezo.Service.Impl
{
    /// <summary>
    /// The class-level attribute lets Castle's transaction facility honour the [Transaction]
    /// attribute on CreateReceipt.
    /// </summary>
    [Transactional]
    public class ReceiptMgrImpl : BaseMgr, IReceiptMgr
    {
        public IGenericMgr genericMgr { get; set; }
        public INumberControlMgr numberControlMgr { get; set; }
        public ILocationDetailMgr locationDetailMgr { get; set; }

        /// <summary>
        /// A receipt line per notice line. Each input is received as the location lines it matched
        /// (their HU, lot, bills and occupation); what it brings beyond them, as the input itself.
        /// </summary>
        public ReceiptMaster TransferIp2Receipt(IpMaster ipMaster)
        {
            ReceiptMaster receiptMaster = new ReceiptMaster
            {
                IpNo = ipMaster.IpNo,
                QualityType = ipMaster.QualityType,
                OrderType = ipMaster.OrderType,
                OrderSubType = ipMaster.OrderSubType,
                PartyFrom = ipMaster.PartyFrom,
                PartyTo = ipMaster.PartyTo,
                ReceiptDetails = new List<ReceiptDetail>()
            };
            foreach (IpDetail ipDetail in ipMaster.IpDetails)
            {
                ReceiptDetail receiptDetail = new ReceiptDetail
                {
                    IpDetailType = ipDetail.Type,
                    QualityType = ipDetail.QualityType,
                    OrderNo = ipDetail.OrderNo,
                    OrderType = ipDetail.OrderType,
                    OrderSubType = ipDetail.OrderSubType,
                    OrderDetailId = ipDetail.OrderDetailId ?? 0,
                    OrderDetailSequence = ipDetail.OrderDetailSequence,
                    IpNo = ipDetail.IpNo,
                    IpDetailId = ipDetail.Id,
                    IpDetailSequence = ipDetail.Sequence,
                    Item = ipDetail.Item,
                    Uom = ipDetail.Uom,
                    BaseUom = ipDetail.BaseUom,
                    UnitQty = ipDetail.UnitQty,
                    ReceivedQty = ipDetail.ReceiveQtyInput,
                    LocationFrom = ipDetail.LocationFrom,
                    LocationTo = ipDetail.LocationTo,
                    CurrentPartyFrom = ipDetail.CurrentPartyFrom,
                    CurrentPartyTo = ipDetail.CurrentPartyTo,
                    ReceiptDetailInputs = new List<ReceiptDetailInput>()
                };
                foreach (IpDetailInput ipDetailInput in ipDetail.IpDetailInputs)
                {
                    // Starts at the quantity entered for this input. Each matched location line
                    // below subtracts its share, and a nonzero rest becomes one more input.
                    decimal remainQty = ipDetailInput.ReceiveQty;
                    // A null list counts as empty, so the whole ReceiveQty then goes into the
                    // single remainder input built from the IpDetailInput.
                    foreach (IpLocationDetail ipLocationDetail in ipDetailInput.ReceivedIpLocationDetailList ?? new List<IpLocationDetail>())
                    {
                        receiptDetail.ReceiptDetailInputs.Add(new ReceiptDetailInput
                        {
                            ReceiveQty = ipLocationDetail.Qty / ipDetail.UnitQty,
                            HuId = ipLocationDetail.HuId,
                            LotNo = ipLocationDetail.LotNo,
                            ManufactureParty = ipDetailInput.ManufactureParty,
                            IsCreatePlanBill = ipLocationDetail.IsCreatePlanBill,
                            IsConsignment = ipLocationDetail.IsConsignment,
                            PlanBill = ipLocationDetail.PlanBill,
                            ActingBill = ipLocationDetail.ActingBill,
                            OccupyType = ipLocationDetail.OccupyType,
                            OccupyReferenceNo = ipLocationDetail.OccupyReferenceNo
                        });
                        remainQty -= ipLocationDetail.Qty / ipDetail.UnitQty;
                    }
                    // The rest takes its HU, lot, bills and occupation from the IpDetailInput
                    // itself. It is the only input built here that is given a SequenceNo.
                    if (remainQty != 0)
                    {
                        receiptDetail.ReceiptDetailInputs.Add(new ReceiptDetailInput
                        {
                            ReceiveQty = remainQty,
                            HuId = ipDetailInput.HuId,
                            LotNo = ipDetailInput.LotNo,
                            SequenceNo = ipDetailInput.SequenceNo,
                            ManufactureParty = ipDetailInput.ManufactureParty,
                            IsCreatePlanBill = ipDetailInput.IsCreatePlanBill,
                            IsConsignment = ipDetailInput.IsConsignment,
                            PlanBill = ipDetailInput.PlanBill,
                            ActingBill = ipDetailInput.ActingBill,
                            OccupyType = ipDetailInput.OccupyType,
                            OccupyReferenceNo = ipDetailInput.OccupyReferenceNo
                        });
                    }
                }
                receiptMaster.ReceiptDetails.Add(receiptDetail);
            }
            return receiptMaster;
        }

        /// <summary>
        /// Requires runs the method in the caller's transaction or opens a new one, so all the
        /// saves and inventory bookings below belong to one transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void CreateReceipt(ReceiptMaster receiptMaster, DateTime effectiveDate)
        {
            // The number is fetched first because each detail copies it in the loop below.
            receiptMaster.ReceiptNo = numberControlMgr.GetReceiptNo(receiptMaster);
            receiptMaster.EffectiveDate = effectiveDate;
            // The master is saved before any detail, and each detail refers to it by ReceiptNo.
            genericMgr.Create(receiptMaster);
            // Sequences run 1, 2, 3… in ReceiptDetails list order, overwriting any sequence
            // already set.
            int sequence = 1;
            foreach (ReceiptDetail receiptDetail in receiptMaster.ReceiptDetails)
            {
                receiptDetail.ReceiptNo = receiptMaster.ReceiptNo;
                receiptDetail.Sequence = sequence++;
                genericMgr.Create(receiptDetail);
                // Inventory is booked per detail right after that detail is saved, with the
                // master's effectiveDate.
                locationDetailMgr.InventoryIn(receiptDetail, effectiveDate);
            }
        }
    }
}
