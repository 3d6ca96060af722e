using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service
{
    public interface IWorkingCalendarMgr
    {
        IList<WorkingCalendarView> GetWorkingCalendarViewList(string partyFrom, string flow, DateTime dateFrom, DateTime dateTo);

        DateTime GetStartTimeAtWorkingDate(DateTime windowTime, double leadTime, TimeUnit timeUnit, string partyFrom, string flow, IList<WorkingCalendarView> workingCalendarViewList);
    }
}
