/*
 * A log line for a plan version, holding the error level, message and logger name as text.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpLog
    {
        public int Id { get; set; }
        public DateTime PlanVersion { get; set; }
        public string ErrorLevel { get; set; }
        public string Message { get; set; }
        public string Logger { get; set; }
    }
}
