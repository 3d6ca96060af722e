/*
 * A route row captured at SnapTime: flow, OrderType, ResourceGroup, supplying party, item, from
 * and to locations plus an extra destination, machine and Bom. It also holds the weight, lead,
 * halt and trial times, unit count, stock limits, sequence, priority and batch size that apply
 * between StartDate and EndDate. MrpInContainer groups lists of these by item, and MrpShipPlan
 * holds one while a run computes it.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class MrpFlowDetail
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
        public string Flow { get; set; }
        public OrderType Type { get; set; }
        public ResourceGroup ResourceGroup { get; set; }
        public string PartyFrom { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string ExtraLocationTo { get; set; }
        public string Machine { get; set; }
        public string Bom { get; set; }
        public double MrpWeight { get; set; }
        public double LeadTime { get; set; }
        public double HaltTime { get; set; }
        public double TrialTime { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double UnitCount { get; set; }
        public double SafeStock { get; set; }
        public double MaxStock { get; set; }
        public int Sequence { get; set; }
        public int MrpPriority { get; set; }
        public double BatchSize { get; set; }
    }
}
