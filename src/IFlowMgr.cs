using System.Collections.Generic;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service
{
    public interface IFlowMgr
    {
        /// <summary>
        /// Copies of the details of the flow, which the caller may fill without changing the flow:
        /// the active ones unless includeInactive; with isEffectiveOnly, those in effect now.
        /// </summary>
        IList<FlowDetail> GetFlowDetailList(string flow, bool includeInactive, bool isEffectiveOnly);
    }
}
