using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderDetail
    {
        public int Id { get; set; }
        public int Sequence { get; set; }
        public QualityType QualityType { get; set; }
        public string OrderNo { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public decimal OrderedQty { get; set; }
        public decimal ShippedQty { get; set; }
        public decimal ReceivedQty { get; set; }
    }
}
