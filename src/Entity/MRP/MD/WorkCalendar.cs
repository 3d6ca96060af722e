/*
 * Calendar figures for one DateIndex of a TimeUnit, scoped by flow, ResourceGroup, region and
 * area: halt, trial, holiday and up time, a lock flag and the work year.
 */
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class WorkCalendar
    {
        public int Id { get; set; }
        public string DateIndex { get; set; }
        public TimeUnit DateType { get; set; }
        public string Flow { get; set; }
        public ResourceGroup ResourceGroup { get; set; }
        public string Region { get; set; }
        public double HaltTime { get; set; }
        public double TrialTime { get; set; }
        public double Holiday { get; set; }
        public double UpTime { get; set; }
        public bool IsLock { get; set; }
        public int WorkYear { get; set; }
        public string Area { get; set; }
    }
}
