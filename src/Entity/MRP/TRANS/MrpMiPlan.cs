/*
 * Plan of an item on a product line for PlanDate: locations, HuTo, sequence and priority, planned,
 * adjusted and current quantities, unit count, batch size, work hours and stock limits, plus the
 * parent item, source flow and source party. Its detail rows go in MrpMiPlanDetailList, which
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpMiPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string ProductLine { get; set; }
        public string Item { get; set; }
        public string Uom { get; set; }
        public string Bom { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string HuTo { get; set; }
        public DateTime PlanDate { get; set; }
        public int Sequence { get; set; }
        public double MrpPriority { get; set; }
        public double Qty { get; set; }
        public double AdjustQty { get; set; }
        public double CurrentCheQty { get; set; }
        public double UnitCount { get; set; }
        public double BatchSize { get; set; }
        public double WorkHour { get; set; }
        public double SafeStock { get; set; }
        public double MaxStock { get; set; }
        public string ParentItem { get; set; }
        public string SourceFlow { get; set; }
        public string SourceParty { get; set; }
        public string Logs { get; set; }

        /// <summary>
        /// Qty plus AdjustQty; for example, 200 planned with an adjustment of -20 gives 180.
        /// CurrentCheQty is not part of the sum.
        /// </summary>
        public double TotalQty
        {
            get { return Qty + AdjustQty; }
        }

        /// <summary>
        /// The details of the plan; not stored with it.
        /// </summary>
        public IList<MrpMiPlanDetail> MrpMiPlanDetailList = new List<MrpMiPlanDetail>();
    }
}
