using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class OrderDetail
    {
        public int Id { get; set; }
        public int Sequence { get; set; }
        public QualityType QualityType { get; set; }
    }
}
