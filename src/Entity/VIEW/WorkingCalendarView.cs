using System;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Entity.VIEW
{
    public class WorkingCalendarView
    {
        public WorkingCalendarType Type { get; set; }
        public string ShiftCode { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
    }
}
