using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class IpDetail
    {
        public int Id { get; set; }
        public QualityType QualityType { get; set; }
    }
}
