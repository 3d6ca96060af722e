/*
 * Figures of one item for a section in a plan version and DateIndex: item quantity, unit count,
 * inventory, safe stock, planned in and out quantities, rate, net, section and current quantities,
 * with StartTime and LatestStartTime. Except for UsedQty, all of these are properties.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string DateIndex { get; set; }
        public string Item { get; set; }
        public string Section { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime LatestStartTime { get; set; }
        public double ItemQty { get; set; }
        public double UnitCount { get; set; }
        public double InvQty { get; set; }
        public double SafeStock { get; set; }
        public double PlanInQty { get; set; }
        public double PlanOutQty { get; set; }
        public double RateQty { get; set; }
        public double NetQty { get; set; }
        public double SectionQty { get; set; }
        public double CurrentQty { get; set; }

        /// <summary>
        /// What the released shift plans already make of the item; not stored.
        /// </summary>
        public double UsedQty;
    }
}
