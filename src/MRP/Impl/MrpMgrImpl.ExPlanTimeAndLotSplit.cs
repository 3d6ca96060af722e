/*
 * Works out, for each production line and date index, the switch time the section plans need and
 * the working minutes left after a snapshot, and splits a section plan into a lot-sized part and a
 * remainder. GetMrpPlanTime groups the plans, sums their switch time, then adds up UpTime from the
 * working calendar. SplitMrpExPlanByLot scales the given plan down to the lot and returns a copy
 * that holds the rounded-up remainder.
 */
using System;
using System.Collections.Generic;
using com.Daldezo.Entity.SYS;
using com.Daldezo.CodeMaster;
using System.Linq;
using NHibernate.SqlCommand;
using com.Daldezo.Utility;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.VIEW;
using AutoMapper;
using com.Daldezo.Entity;
using Castle.Services.Transaction;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        private List<MrpExPlanTime> GetMrpPlanTime(DateTime snapTime, IList<MrpExSectionPlan> mrpExSectionPlanList)
        {
            // Each plan adds SwitchTime once per full lot of ShiftQuota*MaxLotSize; for example
            // Qty 250, ShiftQuota 10 and MaxLotSize 10 give floor(2.5) = 2 switches.
            List<MrpExPlanTime> mrpPlanTimeList = (from p in mrpExSectionPlanList
                                                   group p by new { p.ProductLine, p.DateIndex } into g
                                                   select new MrpExPlanTime
                                                   {
                                                       ProductLine = g.Key.ProductLine,
                                                       DateIndex = g.Key.DateIndex,
                                                       SwitchTime = g.Sum(p => Math.Floor(p.Qty / (p.ShiftQuota * p.MaxLotSize)) * p.SwitchTime)
                                                   }).ToList();

            foreach (var mrpPlanTime in mrpPlanTimeList)
            {
                // The calendar is read from midnight of the snapshot day to the end of the
                // DateIndex week, so windows that end before the snapshot must be skipped below.
                IList<WorkingCalendarView> workingCalendarViewList = workingCalendarMgr.GetWorkingCalendarViewList
                    (null, mrpPlanTime.ProductLine, snapTime.Date, DateTimeHelper.GetWeekIndexDateTo(mrpPlanTime.DateIndex));
                foreach (var workingCalendarView in workingCalendarViewList)
                {
                    if (workingCalendarView.Type == WorkingCalendarType.Work)
                    {
                        // A working window that starts at or after the snapshot counts in full;
                        // one that straddles it counts only the minutes after the snapshot.
                        if (workingCalendarView.DateFrom >= snapTime)
                        {
                            var timeDiff = workingCalendarView.DateTo - workingCalendarView.DateFrom;
                            mrpPlanTime.UpTime += timeDiff.TotalMinutes;
                        }
                        else if (workingCalendarView.DateFrom < snapTime && workingCalendarView.DateTo > snapTime)
                        {
                            var timeDiff = workingCalendarView.DateTo - snapTime;
                            mrpPlanTime.UpTime += timeDiff.TotalMinutes;
                        }
                    }
                }
                // UsedTime starts at the summed switch time; nothing else is added to it here.
                mrpPlanTime.UsedTime = mrpPlanTime.SwitchTime;
            }

            return mrpPlanTimeList;
        }

        private MrpExSectionPlan SplitMrpExPlanByLot(MrpExSectionPlan plan, double lotQty)
        {
            double totalQty = plan.TotalQty;
            // The ratios keep the shares of Qty, CorrectionQty and AdjustQty: TotalQty 100 with
            // 60/30/10 and lotQty 50 gives 30/15/5.
            double planQtyRatio = plan.Qty / totalQty;
            double correctionQtyRatio = plan.CorrectionQty / totalQty;
            double adjustQtyRatio = plan.AdjustQty / totalQty;

            //更新已排部分主拆分
            plan.Qty = lotQty * planQtyRatio;
            plan.CorrectionQty = lotQty * correctionQtyRatio;
            plan.AdjustQty = lotQty * adjustQtyRatio;
            plan.Logs = plan.Logs + " 批量圆整" + lotQty * adjustQtyRatio;

            //复制未排部分从拆分
            MrpExSectionPlan splitPlan = Mapper.Map<MrpExSectionPlan, MrpExSectionPlan>(plan);
            // The copy is made after the plan was scaled, so its quantities are overwritten below.
            splitPlan.Sequence = 1000;

            //圆整未排部分班产,分配产输到从拆分
            double AdjustSplitPlanQty = MrpExPlanCeilingLotSize(splitPlan, 0, totalQty - lotQty);
            // The remainder is rounded up by MrpExPlanCeilingLotSize before it is shared out by
            // the same ratios.
            splitPlan.Qty = AdjustSplitPlanQty * planQtyRatio;
            splitPlan.CorrectionQty = AdjustSplitPlanQty * correctionQtyRatio;
            splitPlan.AdjustQty = AdjustSplitPlanQty * adjustQtyRatio;
            // The copy gets a new plan number taken from the original plan.
            splitPlan.PlanNo = GetExPlanNo(plan, planNoType.Section);
            splitPlan.Logs = splitPlan.Logs + " 批量圆整" + AdjustSplitPlanQty * adjustQtyRatio;

            // The new plan is only returned; the caller must store it.
            return splitPlan;
        }
    }
}
