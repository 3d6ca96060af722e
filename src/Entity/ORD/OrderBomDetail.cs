using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderBomDetail
    {
        public int Id { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
        public FeedMethod FeedMethod { get; set; }
        public BackFlushMethod BackFlushMethod { get; set; }
    }
}
