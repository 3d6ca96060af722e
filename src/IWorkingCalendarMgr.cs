using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service
{
    public interface IWorkingCalendarMgr
    {
        DateTime GetStartTimeAtWorkingDate(DateTime windowTime, double leadTime, TimeUnit timeUnit, string partyFrom, string flow, IList<WorkingCalendarView> workingCalendarViewList);

        /// <summary>
        /// Merges the special times of the company, a region and a line: a more specific level
        /// replaces the special times of the wider levels that overlap it.
        /// </summary>
        IList<SpecialTime> GetSpecialTime(List<SpecialTime> companySpecialTimes, List<SpecialTime> regionSpecialTimes, List<SpecialTime> lineSpecialTimes);

        /// <summary>
        /// The start and end of a shift on a date.
        /// </summary>
        void GetStartTimeAndWindowTime(string shiftCode, DateTime date, out DateTime startTime, out DateTime windowTime);

        /// <summary>
        /// The calendar from dateFrom to dateTo: the periods stored for the region and the flow,
        /// and the working shifts of every day, in time order.
        /// </summary>
        IList<WorkingCalendarView> GetWorkingCalendarViewList(string region, string flow, DateTime dateFrom, DateTime dateTo);

        /// <summary>
        /// The date itself when it falls in a working period of the calendar, else the start of
        /// the next one.
        /// </summary>
        DateTime GetStartTimeAtWorkingDate(DateTime date, string region, string flow, IList<WorkingCalendarView> workingCalendarViewList);
    }
}
