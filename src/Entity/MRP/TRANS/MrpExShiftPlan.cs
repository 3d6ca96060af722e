/*
 * One item's row of a section plan for a shift: line, section, item, Bom, locations, the shift and
 * its type, planned, received and op quantities, rate, unit count, turn quantity, speed and switch
 * time. PlanStartTime and PlanWindowTime sit beside StartTime and WindowTime. Flags mark new,
 * frozen and correction rows, and Status holds an MrpShiftPlanStatus. MrpExOrder and CalShiftQty
 * are public fields, filled in memory.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpExShiftPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string DateIndex { get; set; }
        public string PlanNo { get; set; }
        public string ProductLine { get; set; }
        public string Section { get; set; }
        public int ItemId { get; set; }
        public string Item { get; set; }
        public string ItemDescription { get; set; }
        public string Uom { get; set; }
        public string Bom { get; set; }
        public string ProductType { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string Remark { get; set; }
        public int Sequence { get; set; }
        public DateTime PlanDate { get; set; }
        public DateTime ReleaseVersion { get; set; }
        public string Shift { get; set; }
        /// <summary>
        /// Stored as an int, while MrpExSectionPlan holds the ShiftType enum and divides 24 by its
        /// value to get the hours per shift. Copying between the two needs an explicit cast.
        /// </summary>
        public int ShiftType { get; set; }
        public double ShiftQty { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public DateTime PlanStartTime { get; set; }
        public DateTime PlanWindowTime { get; set; }
        public double Qty { get; set; }
        public double ReceivedQty { get; set; }
        public double OpQty { get; set; }
        public double RateQty { get; set; }
        public double UnitCount { get; set; }
        public double TurnQty { get; set; }
        public double Speed { get; set; }
        public double SwitchTime { get; set; }
        public bool IsNew { get; set; }
        public bool IsFreeze { get; set; }
        public bool IsCorrection { get; set; }
        public MrpShiftPlanStatus Status { get; set; }

        /// <summary>
        /// The order of the plan, found by PlanNo; not stored with it.
        /// </summary>
        public MrpExOrder MrpExOrder;

        /// <summary>
        /// The shifts that the quantity needs with its switch time; computed, not stored.
        /// </summary>
        public double CalShiftQty;
    }
}
