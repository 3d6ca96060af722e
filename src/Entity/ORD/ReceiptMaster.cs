using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class ReceiptMaster
    {
        public string ReceiptNo { get; set; }
        public QualityType QualityType { get; set; }
        public OrderType OrderType { get; set; }
        public OrderSubType OrderSubType { get; set; }
    }
}
