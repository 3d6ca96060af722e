using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class SequenceDetail
    {
        public int Id { get; set; }
        public QualityType QualityType { get; set; }
    }
}
