namespace com.Daldezo.Entity.SCM
{
    /// <summary>
    /// The ordering strategy of a flow; lead times in days.
    /// </summary>
    public class FlowStrategy
    {
        public string Flow { get; set; }
        public com.Daldezo.CodeMaster.FlowStrategy Strategy { get; set; }
        public decimal LeadTime { get; set; }
        public decimal EmergencyLeadTime { get; set; }
        public bool IsCheckMrpDailyPlan { get; set; }
    }
}
