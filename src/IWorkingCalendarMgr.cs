using System.Collections.Generic;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service
{
    public interface IWorkingCalendarMgr
    {
        /// <summary>
        /// Merges the special times of the company, a region and a line: a more specific level
        /// replaces the special times of the wider levels that overlap it.
        /// </summary>
        IList<SpecialTime> GetSpecialTime(List<SpecialTime> companySpecialTimes, List<SpecialTime> regionSpecialTimes, List<SpecialTime> lineSpecialTimes);
    }
}
