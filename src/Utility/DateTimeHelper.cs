using System;
using System.Globalization;
using System.Linq;
using com.Daldezo.CodeMaster;

namespace com.Daldezo.Utility
{
    /// <summary>
    /// Period arithmetic of the planning: weeks are ISO weeks (Monday first) written "yyyy-ww",
    /// so that week indexes sort as text in date order.
    /// </summary>
    public static class DateTimeHelper
    {
        public static string GetWeekOfYear(DateTime date)
        {
            return string.Format("{0:0000}-{1:00}", ISOWeek.GetYear(date), ISOWeek.GetWeekOfYear(date));
        }

        /// <summary>
        /// The Monday of a week index "yyyy-ww".
        /// </summary>
        public static DateTime GetWeekIndexDateFrom(string weekIndex)
        {
            return ISOWeek.ToDateTime(int.Parse(weekIndex.Substring(0, 4)), int.Parse(weekIndex.Substring(5, 2)), DayOfWeek.Monday);
        }

        /// <summary>
        /// The Monday after the week index "yyyy-ww", where the week ends.
        /// </summary>
        public static DateTime GetWeekIndexDateTo(string weekIndex)
        {
            return GetWeekIndexDateFrom(weekIndex).AddDays(7);
        }

        /// <summary>
        /// The start of the day, week or month that holds the date.
        /// </summary>
        public static DateTime GetStartTime(TimeUnit dateType, DateTime date)
        {
            if (dateType == TimeUnit.Week)
            {
                return ISOWeek.ToDateTime(ISOWeek.GetYear(date), ISOWeek.GetWeekOfYear(date), DayOfWeek.Monday);
            }
            return dateType == TimeUnit.Month ? new DateTime(date.Year, date.Month, 1) : date.Date;
        }

        /// <summary>
        /// Whether today is one of the days of the week (0 = Sunday … 6 = Saturday, separated by
        /// ',' or '|') on which a special time of that type is involved.
        /// </summary>
        public static bool IsDayOfTheWeek(string involvedDate, HolidayType holidayType)
        {
            return involvedDate.Split(',', '|').Select(d => d.Trim()).Contains(((int)DateTime.Today.DayOfWeek).ToString());
        }
    }
}
