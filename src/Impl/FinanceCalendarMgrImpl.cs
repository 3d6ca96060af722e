/*
 * Picks the open finance period: among calendars with IsClose false, the one with the earliest
 * StartDate. It returns null when every calendar is closed.
 */
using System.Linq;
using com.Daldezo.Entity.MD;

namespace com.Daldezo.Service.Impl
{
    public class FinanceCalendarMgrImpl : BaseMgr, IFinanceCalendarMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public FinanceCalendar GetNowEffectiveFinanceCalendar()
        {
            return genericMgr.FindAll<FinanceCalendar>("from FinanceCalendar where IsClose = ? order by StartDate", false).FirstOrDefault();
        }
    }
}
