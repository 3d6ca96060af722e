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
        public decimal OrderedQty { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public FeedMethod FeedMethod { get; set; }
        public BackFlushMethod BackFlushMethod { get; set; }
    }
}
