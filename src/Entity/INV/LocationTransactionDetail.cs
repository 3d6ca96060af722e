/*
 * One lot-level change within a LocationTransaction, whose long Id the LocationTransaction field
 * holds. It repeats the lot, handling unit, quantity, bill, quality, ATP, freeze and occupation
 * fields of an InventoryTransaction. It adds the transaction type, direction, and who made it
 * when.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// One stock movement summed up in a LocationTransaction, with the lot it changed.
    /// </summary>
    public class LocationTransactionDetail
    {
        public long Id { get; set; }
        public long LocationTransaction { get; set; }
        public TransactionType TransactionType { get; set; }
        public TransactionIOType IOType { get; set; }
        /// <summary>
        /// The LocationLotDetail.Id of the lot this change altered.
        /// </summary>
        public int LocationLotDetailId { get; set; }
        public string Location { get; set; }
        public string Bin { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public decimal Qty { get; set; }
        public bool IsConsignment { get; set; }
        /// <summary>
        /// Nullable here, unlike the plain int bill ids of LocationTransaction.
        /// </summary>
        public int? PlanBill { get; set; }
        public decimal PlanBillQty { get; set; }
        public int? ActingBill { get; set; }
        public decimal ActingBillQty { get; set; }
        public int BillTransactionId { get; set; }
        public QualityType QualityType { get; set; }
        public bool IsATP { get; set; }
        public bool IsFreeze { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int CreateUserId { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
