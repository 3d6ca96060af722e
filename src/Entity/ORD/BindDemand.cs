using System;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// A need of an order line that a bound order covers.
    /// </summary>
    public class BindDemand
    {
        public string Item { get; set; }
        public string Uom { get; set; }
        public decimal UnitQty { get; set; }
        public decimal Qty { get; set; }
        public string OrderNo { get; set; }
        public int OrderDetailId { get; set; }
        public DateTime WindowTime { get; set; }
    }
}
