/*
 * A log line of a snapshot, keyed by SnapTime, with the same level, message and logger texts as
 * MrpLog.
 */
using System;

namespace com.Daldezo.Entity.MRP.TRANS
{
    public class MrpSnapLog
    {
        public int Id { get; set; }
        public DateTime SnapTime { get; set; }
        public string ErrorLevel { get; set; }
        public string Message { get; set; }
        public string Logger { get; set; }
    }
}
