/*
 * Carries the version, route, item, location, time, quantity and source party, flow and
 * parent-item fields of MrpShipPlan, without its Id, SourceType, SourceId and Bom, and adds an
 * IsDiscontinueItem flag.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpShipPlanGroup
    {
        public DateTime PlanVersion { get; set; }
        public string Flow { get; set; }
        public OrderType OrderType { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public double Qty { get; set; }
        public string SourceParty { get; set; }
        public string SourceFlow { get; set; }
        public string ParentItem { get; set; }
        public bool IsMes { get; set; }
        public bool IsDiscontinueItem { get; set; }
    }
}
