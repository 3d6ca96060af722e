/*
 * Reads a flow's details ordered by Sequence and filters them in memory by IsActive and by their
 * date window. It returns new FlowDetail objects mapped by AutoMapper from the loaded ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service.Impl
{
    public class FlowMgrImpl : BaseMgr, IFlowMgr
    {
        public IGenericMgr genericMgr { get; set; }

        public IList<FlowDetail> GetFlowDetailList(string flow, bool includeInactive, bool isEffectiveOnly)
        {
            // Now is read once, so every detail is judged against the same instant. StartDate is
            // inclusive and EndDate exclusive, so a detail ending at 10:00 is already out at
            // 10:00.
            DateTime now = DateTime.Now;
            return genericMgr.FindAll<FlowDetail>("from FlowDetail where Flow = ? order by Sequence", flow)
                .Where(d => includeInactive || d.IsActive)
                .Where(d => !isEffectiveOnly || ((d.StartDate == null || d.StartDate <= now) && (d.EndDate == null || d.EndDate > now)))
                .Select(d => Mapper.Map<FlowDetail, FlowDetail>(d))
                .ToList();
        }
    }
}
