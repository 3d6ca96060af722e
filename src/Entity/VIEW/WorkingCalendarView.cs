using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.VIEW
{
    /// <summary>
    /// A period of the working calendar of a region (party) and flow; null ones apply to all.
    /// </summary>
    public class WorkingCalendarView
    {
        public int Id { get; set; }
        public string Region { get; set; }
        public string Flow { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }

        /// <summary>
        /// The working day the period belongs to; a night shift's is the day it starts.
        /// </summary>
        public DateTime Date { get; set; }
        public WorkingCalendarType Type { get; set; }
        public string ShiftCode { get; set; }
    }
}
