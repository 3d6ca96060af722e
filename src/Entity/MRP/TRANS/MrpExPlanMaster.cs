using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    /// <summary>
    /// A release of the extrusion plan of one line, date and shift: the shift plans of the line
    /// and shift with its ReleaseVersion. The active one is in force.
    /// </summary>
    public class MrpExPlanMaster
    {
        public int Id { get; set; }
        public string ProductLine { get; set; }
        public DateTime PlanDate { get; set; }
        public string Shift { get; set; }
        public string DateIndex { get; set; }
        public DateTime PlanVersion { get; set; }
        public DateTime ReleaseVersion { get; set; }
        public bool IsActive { get; set; }
    }
}
