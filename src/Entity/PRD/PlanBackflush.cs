/*
 * Holds one consumption record that ties a production line and facility to an order, order line,
 * BOM line and receipt line, each with its id and sequence. It also carries the finished item, the
 * component item with its units, a quantity, a close flag and reference values.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.PRD
{
    /// <summary>
    /// A component consumption of a flow line, kept open (IsClose false) until it is backflushed.
    /// </summary>
    public class PlanBackflush
    {
        public int Id { get; set; }
        public string ProductLine { get; set; }
        public string ProductLineFacility { get; set; }
        public string OrderNo { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public int OrderDetailSequence { get; set; }
        public int OrderDetailId { get; set; }
        public int OrderBomDetailId { get; set; }
        public int OrderBomDetailSequence { get; set; }
        public string ReceiptNo { get; set; }
        public int ReceiptDetailId { get; set; }
        /// <summary>
        /// The receipt and BOM links are plain ints and strings, so a record without them reads 0
        /// and null rather than a missing value.
        /// </summary>
        public int ReceiptDetailSequence { get; set; }
        public string Bom { get; set; }
        public string FGItem { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string ReferenceItemCode { get; set; }
        public string Uom { get; set; }
        public string BaseUom { get; set; }
        public decimal UnitQty { get; set; }
        public string ManufactureParty { get; set; }
        public decimal Qty { get; set; }
        /// <summary>
        /// Qty gets no unit conversion here; UnitQty, Uom and BaseUom sit beside it, and nothing in
        /// this class applies them.
        /// </summary>
        public bool IsClose { get; set; }
        public string ReserveNo { get; set; }
        public string ReserveLine { get; set; }
        public string AUFNR { get; set; }
        public string ICHARG { get; set; }
        public string BWART { get; set; }
    }
}
