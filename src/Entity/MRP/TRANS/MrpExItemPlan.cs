/*
 * Quantity plan of one item inside a section run, linked by SectionId, for a plan version and
 * DateIndex. The quantity is split into Qty, CorrectionQty and AdjustQty, which TotalQty adds up,
 * while CurrentQty is compared with that total by RequirePlanRate.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExItemPlan
    {
        public int Id { get; set; }
        public int SectionId { get; set; }
        public DateTime PlanVersion { get; set; }
        public string DateIndex { get; set; }
        public string ProductLine { get; set; }
        public string Section { get; set; }
        public string Item { get; set; }
        public string Bom { get; set; }
        public string ProductType { get; set; }
        public string ItemDescription { get; set; }
        public int Sequence { get; set; }
        public DateTime PlanDate { get; set; }
        public double Qty { get; set; }
        public double CorrectionQty { get; set; }
        public double AdjustQty { get; set; }
        public double CurrentQty { get; set; }
        public double PlanQty { get; set; }
        public double PlanQtyRate { get; set; }
        public double RateQty { get; set; }
        public double UnitCount { get; set; }
        public bool IsOld { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime DateTimeFrom { get; set; }
        public DateTime DateTimeTo { get; set; }

        /// <summary>
        /// The shift the item plan is made in; not stored.
        /// </summary>
        public string Shift;

        /// <summary>
        /// A plain sum with no rounding; for example, Qty 100, CorrectionQty -5 and AdjustQty 10
        /// give 105.
        /// </summary>
        public double TotalQty
        {
            get { return Qty + CorrectionQty + AdjustQty; }
        }

        /// <summary>
        /// The share of the total still to plan; below 0 when more than the total is planned.
        /// </summary>
        public double RequirePlanRate
        {
            // This guards against division by zero: with TotalQty 0 the raw CurrentQty is returned
            // instead of a rate. For example, CurrentQty 30 of TotalQty 120 gives 0.25.
            get { return TotalQty == 0 ? CurrentQty : CurrentQty / TotalQty; }
        }
    }
}
