/*
 * Holds one line of a sequence, linking SequenceNo to an order, with a close flag and a quality.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.ORD
{
    public class SequenceDetail
    {
        public int Id { get; set; }
        public string SequenceNo { get; set; }
        public string OrderNo { get; set; }
        public bool IsClose { get; set; }
        public QualityType QualityType { get; set; }
    }
}
