using System;

namespace com.Daldezo.Entity.MD
{
    /// <summary>
    /// A finance period; stock may not be booked before the start of the open one.
    /// </summary>
    public class FinanceCalendar
    {
        public int Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsClose { get; set; }
    }
}
