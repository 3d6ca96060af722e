/*
 * A per-period copy of a machine, keyed by DateType and a DateIndex string rather than a date
 * range. It carries the shift and work-day figures of Machine, plus the island's description and
 * quantity, the flow, manual-create and release flags, and TrailTime, HaltTime and Holiday for
 * that period.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class MachineInstance
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The period is named by a TimeUnit and a text index, so two rows match on both values,
        /// not on a date.
        /// </summary>
        public TimeUnit DateType { get; set; }
        public string DateIndex { get; set; }
        public string Island { get; set; }
        public string IslandDescription { get; set; }
        public double IslandQty { get; set; }
        public string Region { get; set; }
        public string Flow { get; set; }
        public bool IsManualCreate { get; set; }
        public bool IsRelease { get; set; }
        public MachineType MachineType { get; set; }
        public ShiftType ShiftType { get; set; }
        public int ShiftPerDay { get; set; }
        public double ShiftQuota { get; set; }
        public double Qty { get; set; }
        public double MaxWorkDayPerWeek { get; set; }
        public double NormalWorkDayPerWeek { get; set; }
        public double TrailTime { get; set; }
        public double HaltTime { get; set; }
        public double Holiday { get; set; }
    }
}
