/*
 * Per-shift row with the same line, item, location, Bom, machine, island and shift-setup fields as
 * MrpFiPlan, plus Shift, StartTime and WindowTime. It leaves out the release flag, island
 * quantities, total and inventory figures and logs that MrpFiPlan holds.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpFiShiftPlan
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string ProductLine { get; set; }
        public string Item { get; set; }
        public string LocationFrom { get; set; }
        public string LocationTo { get; set; }
        public string Bom { get; set; }
        public DateTime PlanDate { get; set; }
        public string Shift { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime WindowTime { get; set; }
        public int Sequence { get; set; }
        public double Qty { get; set; }
        public string Machine { get; set; }
        public string MachineDescription { get; set; }
        public MachineType MachineType { get; set; }
        public double MachineQty { get; set; }
        public string Island { get; set; }
        public string IslandDescription { get; set; }
        public ShiftType ShiftType { get; set; }
        public int ShiftPerDay { get; set; }
        public double ShiftQuota { get; set; }
        public double WorkDayPerWeek { get; set; }
        public double UnitCount { get; set; }
    }
}
