using System;

namespace com.Daldezo.Entity.ORD
{
    /// <summary>
    /// The need of another order line (RefId) that an order line (OrderDetailId) covers.
    /// </summary>
    public class OrderTracer
    {
        public int Id { get; set; }
        public int OrderDetailId { get; set; }
        public string Code { get; set; }
        public string Item { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal Qty { get; set; }
        public int RefId { get; set; }
        public DateTime ReqTime { get; set; }
    }
}
