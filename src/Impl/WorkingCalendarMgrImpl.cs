using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service.Impl
{
    public class WorkingCalendarMgrImpl : BaseMgr, IWorkingCalendarMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// The periods of the party's, the flow's and the general calendar that overlap the dates.
        /// </summary>
        public IList<WorkingCalendarView> GetWorkingCalendarViewList(string partyFrom, string flow, DateTime dateFrom, DateTime dateTo)
        {
            return genericMgr.FindAll<WorkingCalendarView>("from WorkingCalendarView where (Region = ? or Region is null) and (Flow = ? or Flow is null) and DateTo > ? and DateFrom < ? order by DateFrom",
                new object[] { partyFrom, flow, dateFrom, dateTo });
        }

        /// <summary>
        /// The lead time counted back from windowTime on working time: the periods of the given
        /// calendar (read for the party and flow) that are not Work are skipped.
        /// </summary>
        public DateTime GetStartTimeAtWorkingDate(DateTime windowTime, double leadTime, TimeUnit timeUnit, string partyFrom, string flow, IList<WorkingCalendarView> workingCalendarViewList)
        {
            DateTime startTime = windowTime;
            TimeSpan remain = timeUnit == TimeUnit.Hour ? TimeSpan.FromHours(leadTime) : TimeSpan.FromDays(leadTime);
            foreach (WorkingCalendarView rest in workingCalendarViewList.Where(v => v.Type != WorkingCalendarType.Work).OrderByDescending(v => v.DateTo))
            {
                if (rest.DateTo <= startTime - remain)
                {
                    break;
                }
                if (rest.DateFrom < startTime)
                {
                    remain -= startTime - (rest.DateTo < startTime ? rest.DateTo : startTime);
                    startTime = rest.DateFrom;
                }
            }
            return startTime - remain;
        }

        public IList<SpecialTime> GetSpecialTime(List<SpecialTime> companySpecialTimes, List<SpecialTime> regionSpecialTimes, List<SpecialTime> lineSpecialTimes)
        {
            List<SpecialTime> specialTimes = new List<SpecialTime>(lineSpecialTimes);
            foreach (List<SpecialTime> widerSpecialTimes in new[] { regionSpecialTimes, companySpecialTimes })
            {
                specialTimes.AddRange(widerSpecialTimes.Where(s => !specialTimes.Any(t => t.StartTime < s.EndTime && s.StartTime < t.EndTime)).ToList());
            }
            return specialTimes;
        }
    }
}
