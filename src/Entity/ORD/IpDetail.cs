using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class IpDetail
    {
        public int Id { get; set; }
        public QualityType QualityType { get; set; }
        public string Item { get; set; }
        public decimal Qty { get; set; }
        public decimal ReceivedQty { get; set; }
        public bool IsClose { get; set; }
    }
}
