/*
 * The shipped and received quantities of an item at SnapTime, kept as two separate doubles.
 */
using System;

namespace com.Daldezo.Entity.MRP.ORD
{
    public class TransitOrder
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
        public string Item { get; set; }
        public double ShippedQty { get; set; }
        public double ReceivedQty { get; set; }
    }
}
