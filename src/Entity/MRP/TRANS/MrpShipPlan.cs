/*
 * Shipment plan of an item under a flow and OrderType for a plan version, between StartTime and
 * WindowTime, with the source type, id, party, flow, parent item and Bom, and an IsMes flag.
 * MrpShipPlanGroup keeps the same figures but drops Id, SourceType, SourceId and Bom.
 */
using System;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpShipPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string Flow { get; set; }
        public OrderType OrderType { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public double Qty { get; set; }
        public MrpSourceType SourceType { get; set; }
        public int SourceId { get; set; }
        public string SourceParty { get; set; }
        public string SourceFlow { get; set; }
        public string ParentItem { get; set; }
        public string Bom { get; set; }
        public bool IsMes { get; set; }

        /// <summary>
        /// The route of the plan while the run computes it; not stored.
        /// </summary>
        public MrpFlowDetail MrpFlowDetail;
    }
}
