using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    /// <summary>
    /// One lot of stock in a location: loose (no HuId) or a handling unit. Negative quantities are
    /// negative stock.
    /// </summary>
    public class LocationLotDetail
    {
        public int Id { get; set; }
        public string Location { get; set; }
        public string Bin { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string BaseUom { get; set; }
        public string ManufactureParty { get; set; }
        public decimal Qty { get; set; }
        public QualityType QualityType { get; set; }
        public bool IsATP { get; set; }
        public bool IsFreeze { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public OccupyType OccupyType { get; set; }
        public string OccupyReferenceNo { get; set; }
        public bool IsPick { get; set; }

        /// <summary>
        /// Copied from the handling unit when read; not stored.
        /// </summary>
        public string ItemVersion;
    }
}
