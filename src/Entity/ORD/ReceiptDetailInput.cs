using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// One received quantity of a ReceiptDetail (ReceiveQty in the detail's Uom), with its HU, lot and bills.
    /// </summary>
    public class ReceiptDetailInput
    {
        public decimal ReceiveQty { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string SequenceNo { get; set; }
        public string ManufactureParty { get; set; }
        public bool IsCreatePlanBill { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public int? ActingBill { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
    }
}
