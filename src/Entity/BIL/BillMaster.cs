/*
 * Header of a bill, keyed by BillNo, with its status, sub-type and type codes.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.BIL
{
    public class BillMaster
    {
        public string BillNo { get; set; }
        public BillStatus Status { get; set; }
        public BillSubType SubType { get; set; }
        public BillType Type { get; set; }
    }
}
