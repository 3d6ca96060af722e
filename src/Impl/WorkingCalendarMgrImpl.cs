/*
 * Builds and queries working calendars made of WorkingCalendarView periods.
 * GetWorkingCalendarViewList merges stored periods with Work periods cut from the shift records,
 * and its result feeds the two GetStartTimeAtWorkingDate overloads. One overload counts a lead
 * time backwards across rest periods; the other moves a time forward to the next Work period.
 * GetShiftTime turns a shift record and a day into concrete times, and GetSpecialTime merges
 * special times from three levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.PRD;

namespace com.Daldezo.Service.Impl
{
    public class WorkingCalendarMgrImpl : BaseMgr, IWorkingCalendarMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// The lead time counted back from windowTime on working time: the periods of the given
        /// calendar (read for the party and flow) that are not Work are skipped.
        /// </summary>
        public DateTime GetStartTimeAtWorkingDate(DateTime windowTime, double leadTime, TimeUnit timeUnit, string partyFrom, string flow, IList<WorkingCalendarView> workingCalendarViewList)
        {
            DateTime startTime = windowTime;
            // Lead time is read as hours for TimeUnit.Hour and as days for every other unit.
            TimeSpan remain = timeUnit == TimeUnit.Hour ? TimeSpan.FromHours(leadTime) : TimeSpan.FromDays(leadTime);
            // Rests are visited latest-ending first, so once one ends at or before the candidate
            // start (startTime - remain), no later one can matter. For example, with a window of
            // 18:00, 4 hours and a rest of 15:00–16:00, remain drops by 2h, startTime becomes
            // 15:00 and the result is 13:00.
            foreach (WorkingCalendarView rest in workingCalendarViewList.Where(v => v.Type != WorkingCalendarType.Work).OrderByDescending(v => v.DateTo))
            {
                if (rest.DateTo <= startTime - remain)
                {
                    break;
                }
                // A rest starting at or after the current start is skipped. Otherwise the work
                // between its end (capped at startTime) and startTime is used up, and counting
                // resumes from its start.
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
            // Line times come first and win. Region times are added next and company times last,
            // each only if it overlaps none already kept.
            List<SpecialTime> specialTimes = new List<SpecialTime>(lineSpecialTimes);
            foreach (List<SpecialTime> widerSpecialTimes in new[] { regionSpecialTimes, companySpecialTimes })
            {
                // Overlap is strict, so times that only touch both stay. With a line time of
                // 08–10, a region time of 09–11 is dropped, but a company time of 10–12 is kept.
                // Times within one wider list are not checked against each other.
                specialTimes.AddRange(widerSpecialTimes.Where(s => !specialTimes.Any(t => t.StartTime < s.EndTime && s.StartTime < t.EndTime)).ToList());
            }
            return specialTimes;
        }

        public void GetStartTimeAndWindowTime(string shiftCode, DateTime date, out DateTime startTime, out DateTime windowTime)
        {
            ShiftDetail shiftDetail = genericMgr.FindAll<ShiftDetail>("from ShiftDetail where Shift = ?", shiftCode).FirstOrDefault();
            if (shiftDetail == null)
            {
                throw new BusinessException("没有找到班次{0}", shiftCode);
            }
            GetShiftTime(shiftDetail, date, out startTime, out windowTime);
        }

        /// <summary>
        /// The calendar between the dates: the periods stored for the region's and the flow's
        /// calendar (null ones apply to all), and the working shifts of the shift records less
        /// the stored rest periods.
        /// </summary>
        public IList<WorkingCalendarView> GetWorkingCalendarViewList(string region, string flow, DateTime dateFrom, DateTime dateTo)
        {
            List<WorkingCalendarView> workingCalendarViewList = genericMgr.FindAll<WorkingCalendarView>("from WorkingCalendarView where (Region = ? or Region is null) and (Flow = ? or Flow is null) and DateTo > ? and DateFrom < ?",
                new object[] { region, flow, dateFrom, dateTo }).ToList();
            IList<ShiftDetail> shiftDetailList = genericMgr.FindAll<ShiftDetail>("from ShiftDetail where IsActive = ? and (Flow = ? or Flow is null)", new object[] { true, flow });
            List<WorkingCalendarView> restList = workingCalendarViewList.Where(w => w.Type != WorkingCalendarType.Work).ToList();
            // A shift of the day before may still run into dateFrom.
            for (DateTime date = dateFrom.Date.AddDays(-1); date <= dateTo; date = date.AddDays(1))
            {
                foreach (ShiftDetail shiftDetail in shiftDetailList)
                {
                    DateTime startTime, windowTime;
                    GetShiftTime(shiftDetail, date, out startTime, out windowTime);
                    // A shift that overlaps the range at all is kept whole; it is not clipped to
                    // dateFrom and dateTo.
                    if (windowTime > dateFrom && startTime < dateTo)
                    {
                        // Only the parts of the shift that no stored rest period covers are worked.
                        IEnumerable<DateTime[]> parts = new[] { new[] { startTime, windowTime } };
                        foreach (WorkingCalendarView rest in restList)
                        {
                            // Each rest splits every part it overlaps into the pieces before and
                            // after it, and empty pieces are dropped. For example, a shift of
                            // 08–17 with a rest of 12–13 gives 08–12 and 13–17, and a rest
                            // covering a whole part removes it.
                            parts = parts.SelectMany(p => rest.DateTo <= p[0] || rest.DateFrom >= p[1] ? new[] { p } : new[] { new[] { p[0], rest.DateFrom }, new[] { rest.DateTo, p[1] } }.Where(q => q[0] < q[1])).ToList();
                        }
                        // Generated periods keep the shift's own day as Date, which may be the day
                        // before dateFrom. They are added alongside the stored Work periods.
                        workingCalendarViewList.AddRange(parts.Select(p => new WorkingCalendarView { Type = WorkingCalendarType.Work, ShiftCode = shiftDetail.Shift, Date = date, DateFrom = p[0], DateTo = p[1] }));
                    }
                }
            }
            return workingCalendarViewList.OrderBy(w => w.DateFrom).ToList();
        }

        public DateTime GetStartTimeAtWorkingDate(DateTime date, string region, string flow, IList<WorkingCalendarView> workingCalendarViewList)
        {
            // Picks the earliest Work period still running after date. If date falls inside it, or
            // no such period exists, date is returned unchanged; with 08–12 and 13–17, 12:30
            // becomes 13:00.
            WorkingCalendarView workingCalendarView = workingCalendarViewList.Where(w => w.Type == WorkingCalendarType.Work && w.DateTo > date).OrderBy(w => w.DateFrom).FirstOrDefault();
            return workingCalendarView == null || workingCalendarView.DateFrom <= date ? date : workingCalendarView.DateFrom;
        }

        private static void GetShiftTime(ShiftDetail shiftDetail, DateTime date, out DateTime startTime, out DateTime windowTime)
        {
            // An end at or before the start moves to the next day. So 22:00–06:00 ends at 06:00
            // the following day, and equal times give a 24-hour shift.
            startTime = date.Date.Add(TimeSpan.Parse(shiftDetail.StartTime));
            windowTime = date.Date.Add(TimeSpan.Parse(shiftDetail.EndTime));
            if (windowTime <= startTime)
            {
                windowTime = windowTime.AddDays(1);
            }
        }
    }
}
