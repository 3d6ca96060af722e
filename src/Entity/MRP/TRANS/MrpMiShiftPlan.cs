/*
 * Per-shift row with the line, item, Uom, Bom, location, HuTo and quantity fields of MrpMiPlan,
 * plus Shift, StartTime and WindowTime. It has no priority, batch, stock or source fields, and its
 * CreateDate has no default.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpMiShiftPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public DateTime CreateDate { get; set; }
        public string ProductLine { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string Bom { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string HuTo { get; set; }
        public DateTime PlanDate { get; set; }
        public int Sequence { get; set; }
        public string Shift { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public double Qty { get; set; }
        public double AdjustQty { get; set; }
        public double CurrentCheQty { get; set; }
        public double UnitCount { get; set; }
        public double WorkHour { get; set; }

        /// <summary>
        /// The same sum as MrpMiPlan.TotalQty: Qty plus AdjustQty, with CurrentCheQty left out.
        /// </summary>
        public double TotalQty
        {
            get { return Qty + AdjustQty; }
        }
    }
}
