/*
 * A receipt of an item at ReceiveTime: its OrderType, the supplying location plus an extra one,
 * the quantity, and its origin as an MrpSourceType with SourceId, party, flow, parent item and
 * Bom. The class has no Id.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpReceivePlan
    {
        public OrderType OrderType { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string ExtraLocationFrom { get; set; }
        public DateTime ReceiveTime { get; set; }
        public double Qty { get; set; }
        public MrpSourceType SourceType { get; set; }
        public int SourceId { get; set; }
        public string SourceParty { get; set; }
        public string SourceFlow { get; set; }
        public string ParentItem { get; set; }
        public string Bom { get; set; }
    }
}
