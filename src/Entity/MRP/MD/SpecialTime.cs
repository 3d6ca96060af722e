/*
 * A span from StartTime to EndTime with its HolidayType, the involved date as text, and the region
 * and flow it applies to.
 */
using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.MRP.MD
{
    public class SpecialTime
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string InvolvedDate { get; set; }
        public HolidayType HolidayType { get; set; }
        public string Region { get; set; }
        public string Flow { get; set; }
    }
}
