using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service.Impl
{
    public class WorkingCalendarMgrImpl : BaseMgr, IWorkingCalendarMgr
    {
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
