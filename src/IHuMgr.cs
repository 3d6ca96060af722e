using System.Collections.Generic;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service
{
    public interface IHuMgr
    {
        /// <summary>
        /// The status of each handling unit that exists; unknown ids give no entry.
        /// </summary>
        IList<HuStatus> GetHuStatus(IList<string> huIdList);

        /// <summary>
        /// The status of the handling unit; never null.
        /// </summary>
        HuStatus GetHuStatus(string huId);
    }
}
