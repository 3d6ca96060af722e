/*
 * A stock ledger record of one movement of an item. It names the order, IP, receipt and sequence
 * lines it came from and the quantity in Uom with UnitQty and BaseUom. It also carries the
 * consignment and bill links, quality, handling unit and lot, transaction type and direction,
 * parties and locations from and to, and the user and dates.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class LocationTransaction
    {
        /// <summary>
        /// The Id is long, matching LocationTransactionDetail.LocationTransaction, which points
        /// back to it.
        /// </summary>
        public long Id { get; set; }
        public string OrderNo { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public int OrderDetailSequence { get; set; }
        public int OrderDetailId { get; set; }
        public int OrderBomDetailId { get; set; }
        public int OrderBomDetailSequence { get; set; }
        public string IpNo { get; set; }
        public int IpDetailId { get; set; }
        public int IpDetailSequence { get; set; }
        public string ReceiptNo { get; set; }
        public int ReceiptDetailId { get; set; }
        public int ReceiptDetailSequence { get; set; }
        public string SequenceNo { get; set; }
        public string TraceCode { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal Qty { get; set; }
        public decimal UnitQty { get; set; }
        public bool IsConsignment { get; set; }
        /// <summary>
        /// Unlike InventoryTransaction, PlanBill and ActingBill are plain int here, so an absent
        /// bill can only be held as 0.
        /// </summary>
        public int PlanBill { get; set; }
        public decimal PlanBillQty { get; set; }
        public int ActingBill { get; set; }
        public decimal ActingBillQty { get; set; }
        public QualityType QualityType { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public TransactionType TransactionType { get; set; }
        /// <summary>
        /// In and IN are the same value, as are Out and OUT.
        /// </summary>
        public TransactionIOType IOType { get; set; }
        public string PartyFrom { get; set; }
        public string PartyTo { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string LocationIOReason { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int CreateUserId { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
