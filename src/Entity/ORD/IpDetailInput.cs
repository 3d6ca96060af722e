using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// One shipped quantity of an IpDetail (ShipQty in the detail's Uom), with its HU, lot and bills.
    /// </summary>
    public class IpDetailInput
    {
        public decimal ShipQty { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string SequenceNo { get; set; }
        public string WMSIpSeq { get; set; }
        public string ManufactureParty { get; set; }
        public bool IsCreatePlanBill { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public int? ActingBill { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
    }
}
