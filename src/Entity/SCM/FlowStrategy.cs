namespace com.Daldezo.Entity.SCM
{
    public class FlowStrategy
    {
        public string Flow { get; set; }
        public decimal LeadTime { get; set; }
        public bool IsCheckMrpDailyPlan { get; set; }
    }
}
