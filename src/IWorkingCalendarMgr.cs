using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service
{
    public interface IWorkingCalendarMgr
    {
        IList<WorkingCalendarView> GetWorkingCalendarViewList(string partyFrom, string flow, DateTime dateFrom, DateTime dateTo);

        DateTime GetStartTimeAtWorkingDate(DateTime windowTime, double leadTime, TimeUnit timeUnit, string partyFrom, string flow, IList<WorkingCalendarView> workingCalendarViewList);

        /// <summary>
        /// Merges the special times of the company, a region and a line: a more specific level
        /// replaces the special times of the wider levels that overlap it.
        /// </summary>
        IList<SpecialTime> GetSpecialTime(List<SpecialTime> companySpecialTimes, List<SpecialTime> regionSpecialTimes, List<SpecialTime> lineSpecialTimes);
    }
}
