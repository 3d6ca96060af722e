/*
 * Declares the MRP operations that MrpMgrImpl implements: snapshots, MRP runs, and adjusting or
 * releasing the Ex, Mi and shift plans.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;

namespace com.Daldezo.Service.MRP
{
    public interface IMrpMgr
    {
        void GenMrpSnapShot(DateTime snapTime, User user, bool isRelease, SnapType snapType);

        void GenMachineInstance(DateTime snapTime, IList<MrpFlowDetail> mrpFlowDetails);

        IList<InventoryBalance> SnapLocationDetail(DateTime snapTime);

        void RunMrp(DateTime newPlanVersion, DateTime sourcePlanVersion, ResourceGroup resourceGroup, string dateIndex, User user);

        void RunMrpPurchasePlan(User user);

        string GetExPlanNo(MrpExSectionPlan exSectionPlan, object sequence);

        void AdjustMrpExSectionPlanList(IList<MrpExSectionPlan> mrpExSectionPlanList);

        void AdjustMrpExItemPlanList(IList<MrpExItemPlan> mrpExItemPlanList);

        /// <summary>
        /// This operation is overloaded on a dateIndex string, a plan date with a flow, or a list
        /// of shift plans.
        /// </summary>
        void AdjustMrpExShiftPlanWorkingCalendar(string dateIndex, string flow);

        void AdjustMrpExShiftPlan(IList<MrpExShiftPlan> mrpExShiftPlanList);

        /// <summary>
        /// Callers may omit qty, which then defaults to 1.
        /// </summary>
        ProdLineExInstance LoadVirtualProdLineExInstance(Double qty = 1);

        void AdjustMrpExShiftPlanWorkingCalendar(DateTime planDate, string flow);

        void AdjustMrpExShiftPlanWorkingCalendar(List<MrpExShiftPlan> mrpExShiftPlanList);

        /// <summary>
        /// When shift is omitted it defaults to null.
        /// </summary>
        List<MrpExShiftPlan> GetMrpExShiftPlanList(DateTime planDate, string flow, string shift = null);

        void ReleaseExPlan(string flow, DateTime planVersion, DateTime planDate);

        /// <summary>
        /// Each of the three Mi plan operations returns a double.
        /// </summary>
        double AdjustMrpMiPlan(IList<MrpMiPlan> mrpMiPlanList);

        double ReleaseMiPlan(IList<MrpMiPlan> mrpMiPlanList);

        double AdjustMrpMiShiftPlan(IList<MrpMiShiftPlan> mrpMiShiftPlanList);
    }
}
