/*
 * Header of a misc order keyed by MiscOrderNo, with its status, type and stock quality type.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.INV
{
    public class MiscOrderMaster
    {
        public string MiscOrderNo { get; set; }
        public MiscOrderStatus Status { get; set; }
        public MiscOrderType Type { get; set; }
        public QualityType QualityType { get; set; }
    }
}
