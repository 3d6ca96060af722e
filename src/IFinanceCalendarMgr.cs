using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service
{
    public interface IFinanceCalendarMgr
    {
        /// <summary>
        /// The open finance period that stock is booked into: the earliest one not closed.
        /// </summary>
        FinanceCalendar GetNowEffectiveFinanceCalendar();
    }
}
