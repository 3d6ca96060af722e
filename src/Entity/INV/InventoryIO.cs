/*
 * Describes one stock movement for the location ledger: its lot, handling unit and maker, quality
 * and flags, bill links, occupation, transaction type and effective date.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// One movement to book: positive in, negative out, in base units.
    /// </summary>
    public class InventoryIO
    {
        public string Location { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string ManufactureParty { get; set; }
        /// <summary>
        /// The sign gives the direction: receiving 20 EA is Qty 20, and shipping 6 EA is Qty -6.
        /// </summary>
        public decimal Qty { get; set; }
        public QualityType QualityType { get; set; }
        public bool IsATP { get; set; }
        public bool IsFreeze { get; set; }
        public bool IsCreatePlanBill { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public int? ActingBill { get; set; }
        public TransactionType TransactionType { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public bool IsVoid { get; set; }
        public DateTime EffectiveDate { get; set; }
        /// <summary>
        /// Nullable, so a movement may name no particular lot row.
        /// </summary>
        public int? LocationLotDetailId { get; set; }
    }
}
