/*
 * An order line captured at SnapTime: its flow, OrderType, item, locations, receiving party, start
 * and window times, the order detail Id it refers to, the demand quantity, and whether that demand
 * is flagged independent.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.ORD
{
    public class ActiveOrder
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
        public string Flow { get; set; }
        public OrderType OrderType { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string PartyTo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public int OrderDetId { get; set; }
        public double DemandQty { get; set; }
        public bool IsIndepentDemand { get; set; }
    }
}
