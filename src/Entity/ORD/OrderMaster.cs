using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderMaster
    {
        public string OrderNo { get; set; }
        public OrderType Type { get; set; }
        public OrderSubType SubType { get; set; }
        public OrderStatus Status { get; set; }
        public OrderPriority Priority { get; set; }
        public QualityType QualityType { get; set; }
        public FlowStrategy OrderStrategy { get; set; }
        public string Flow { get; set; }
        public string PartyTo { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public System.DateTime StartTime { get; set; }
        public System.DateTime WindowTime { get; set; }
    }
}
