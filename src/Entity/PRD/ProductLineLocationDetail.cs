/*
 * Holds one lot of material at a production line, with its source location, quality, bill and
 * consignment values, reference values, and fed and backflushed totals, and derives the quantity
 * still left.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.PRD
{
    /// <summary>
    /// Material fed to a production line from LocationFrom, consumed by backflush. Quantities in
    /// base units.
    /// </summary>
    public class ProductLineLocationDetail
    {
        public int Id { get; set; }
        public string ProductLine { get; set; }
        public string ProductLineFacility { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// Operation is nullable, so a line not tied to an operation reads null rather than 0.
        /// </summary>
        public int? Operation { get; set; }
        public string OpReference { get; set; }
        public string Item { get; set; }
        public string HuId { get; set; }
        public string LotNo { get; set; }
        public string LocationFrom { get; set; }
        public decimal Qty { get; set; }
        public decimal BackFlushQty { get; set; }
        public QualityType QualityType { get; set; }
        public bool IsConsignment { get; set; }
        public int? PlanBill { get; set; }
        public bool IsClose { get; set; }
        public string ReserveNo { get; set; }
        public string ReserveLine { get; set; }
        public string AUFNR { get; set; }
        public string BWART { get; set; }
        public string ICHARG { get; set; }
        public bool NotReport { get; set; }

        public decimal RemainBackFlushQty
        {
            // The value is recomputed on every read. Qty 10 and BackFlushQty 4 leave 6, and
            // because nothing caps it, BackFlushQty 12 gives -2.
            get { return Qty - BackFlushQty; }
        }
    }
}
