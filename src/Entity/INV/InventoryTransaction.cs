/*
 * Records what one movement did to one lot. LocationLotDetailId, Location and Bin identify the lot
 * row, and Qty is the change in base units. The bill, quality, ATP, freeze and occupation fields
 * carry that lot's state, followed by operation and reserve references.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// What one movement did to one lot, in base units.
    /// </summary>
    public class InventoryTransaction
    {
        public int LocationLotDetailId { get; set; }
        public string Location { get; set; }
        public string Bin { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        /// <summary>
        /// In base units: 3 BOX at UnitQty 2 is 6 EA.
        /// </summary>
        public decimal Qty { get; set; }
        public bool IsConsignment { get; set; }
        public bool IsCreatePlanBill { get; set; }
        /// <summary>
        /// PlanBill and ActingBill are nullable ids, each paired with its own quantity field.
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
        public string WMSIpSeq { get; set; }
        public int? Operation { get; set; }
        public string OpReference { get; set; }
        public string OrgLocation { get; set; }
        public string ReserveNo { get; set; }
        public string ReserveLine { get; set; }
        public string AUFNR { get; set; }
        public string BWART { get; set; }
        public string ICHARG { get; set; }
        public bool NotReport { get; set; }
    }
}
