/*
 * Holds one component line of an order: the order and order line it belongs to, the operation, the
 * item with its unit and location, unit and ordered quantities, feed and backflush methods, and
 * reference values such as ReserveNo and ReserveLine.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderBomDetail
    {
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int OrderDetailId { get; set; }
        public int Operation { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string Location { get; set; }
        public decimal UnitQty { get; set; }
        /// <summary>
        /// Both quantities are plain decimals with no checks, and nothing here ties OrderedQty to
        /// the parent line's quantity.
        /// </summary>
        public decimal OrderedQty { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public FeedMethod FeedMethod { get; set; }
        public BackFlushMethod BackFlushMethod { get; set; }
        public int Sequence { get; set; }
        public string Bom { get; set; }
        public string ItemDescription { get; set; }
        public string ReferenceItemCode { get; set; }
        public string ManufactureParty { get; set; }
        public string ReserveNo { get; set; }
        public string ReserveLine { get; set; }
        public string AUFNR { get; set; }
        public string ICHARG { get; set; }
        public string BWART { get; set; }
    }
}
