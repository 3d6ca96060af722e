using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class ReceiptDetail
    {
        public int Id { get; set; }
        public IpDetailType IpDetailType { get; set; }
        public QualityType QualityType { get; set; }
    }
}
