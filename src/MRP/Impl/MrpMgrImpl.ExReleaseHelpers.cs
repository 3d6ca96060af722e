/*
 * Private helpers of the MRP manager for shift-based release planning. They pick the next item
 * plan by sequence, work out the running shift and its plan date from the working calendar, and
 * merge and renumber shift plan rows. They also split section plans across the shifts whose codes
 * start with "EX", and build per-section plan lists whose used quantity comes from shift plans
 * already counted. Database reads go through genericMgr, and shift times come from
 * workingCalendarMgr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity;
using com.Daldezo.Utility;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MRP;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using NPOI.SS.UserModel;
using com.Daldezo.Entity.BIL;
using NHibernate.Transform;
using com.Daldezo.Entity.PRD;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 私有方法
        /// <summary>
        /// 获取该工位剩余列(大于零) 中最小的工序 ,如果没有为零的工序 赋成最小
        /// </summary>
        /// <param name="mrpExItemPlanList"></param>
        /// <param name="maxMrpExItemPlan"></param>
        /// <returns></returns>
        private MrpExItemPlan GetMrpExItemPlan(List<MrpExItemPlan> mrpExItemPlanList, MrpExItemPlan maxMrpExItemPlan)
        {
            // Deferred query of plans still holding quantity, lowest Sequence first. It is run
            // again by each FirstOrDefault below.
            var q = from p in mrpExItemPlanList
                    where p.CurrentQty > 0
                    orderby p.Sequence
                    select p;
            // Prefers the lowest-sequence plan in the same section as maxMrpExItemPlan. The result
            // is null only when no plan has CurrentQty above zero.
            MrpExItemPlan mrpExItemPlan = q.FirstOrDefault(p => p.Section == maxMrpExItemPlan.Section
                && p.CurrentQty > 0);
            if (mrpExItemPlan == null)
            {
                //如果该工位 的都 是0 找比它小的
                mrpExItemPlan = q.FirstOrDefault();
            }
            return mrpExItemPlan;
        }

        /// <summary>
        /// 如果该流水线满足三个班 按照三个班段分分别挑选适合的特殊物料，否则 只 挑选当前段的
        /// </summary>
        /// <param name="mrpExItemPlanList"></param>
        /// <param name="mrpExShiftPlanList"></param>
        private MrpExItemPlan GetMrpExItemPlanAccordingToFlowDetSeq(List<MrpExItemPlan> mrpExItemPlanList, List<MrpExShiftPlan> mrpExShiftPlanList)
        {
            // Filter only; it is enumerated again by each call below.
            var itemPlanList = mrpExItemPlanList.Where(p => p.CurrentQty > 0);
            if (itemPlanList.ToList().Count == 0)
            {
                return null;
            }
            var minSeq = itemPlanList.OrderBy(p => p.Sequence).FirstOrDefault().Sequence;
            // Last EX1, EX2 or EX3 row in list order, which is taken as the shift most recently
            // planned.
            var preMrpExShiftPlan = mrpExShiftPlanList.Where(p => p.Shift == "EX1"
                || p.Shift == "EX2"
                || p.Shift == "EX3").LastOrDefault();
            // Without a matching shift, every remaining plan is above preSeq, so the lowest
            // sequence is chosen.
            var preSeq = minSeq - 1;
            if (preMrpExShiftPlan != null)
            {
                // preSeq is read from the full list, zero-quantity plans included, taking the
                // first match in list order rather than the lowest sequence.
                if (itemPlanList.Where(p => p.Shift == preMrpExShiftPlan.Shift).FirstOrDefault() != null)
                {
                    preSeq = mrpExItemPlanList.Where(p => p.Shift == preMrpExShiftPlan.Shift).FirstOrDefault().Sequence;
                }
            }
            // Picks the next remaining plan after preSeq and wraps to the lowest when none
            // follows. With remaining sequences 10, 20, 30 and preSeq 20, it returns 30; with
            // preSeq 30, it returns 10.
            var firstrecord = itemPlanList.OrderBy(p => p.Sequence).Where(p => p.Sequence > preSeq).OrderBy(p => p.Sequence).FirstOrDefault();
            if (firstrecord == null)
            {
                firstrecord = itemPlanList.OrderBy(p => p.Sequence).FirstOrDefault();
            }
            return firstrecord;
        }

        /// <summary>
        /// Defaults to shift "EX3-3" on the previous day, and keeps them unless planDate is the
        /// current production day and a calendar entry covers the present moment.
        /// </summary>
        private void GetExShift(string flow, DateTime planDate, out string shiftCode, out DateTime prePlanDate)
        {
            shiftCode = "EX3-3";
            prePlanDate = planDate.AddDays(-1);
            // Moving the clock back 7.75 hours makes the production day change at 07:45. At 05:00
            // on day D, the current production day is D-1.
            if (planDate == DateTime.Now.AddHours(-7.75).Date)
            {
                // Reads the calendar over planDate-1 to planDate so that a shift which began the
                // day before is found.
                var t = workingCalendarMgr.GetWorkingCalendarViewList(null, flow, planDate.AddDays(-1), planDate);
                var workingCalendarView = t.FirstOrDefault(p => p.DateFrom <= DateTime.Now && p.DateTo > DateTime.Now);
                if (workingCalendarView != null)
                {
                    shiftCode = workingCalendarView.ShiftCode;
                    prePlanDate = workingCalendarView.Date;
                }
            }
        }

        /// <summary>
        /// Replaces the caller's list through ref with the merged, renumbered rows that have a
        /// positive quantity.
        /// </summary>
        private void SequenceMrpExShiftPlanList(ref List<MrpExShiftPlan> mrpExShiftPlanList, List<string> needTurns)
        {
            var afterMrpExShiftPlanList = new List<MrpExShiftPlan>();
            // Rows of the product types listed in needTurns keep their individual rows. All other
            // rows are merged per shift and item.
            afterMrpExShiftPlanList.AddRange(mrpExShiftPlanList.Where(p => needTurns.Contains(p.ProductType)));
            // Merging writes into the first row of each group, so its other fields are kept. Qty
            // and ShiftQty are summed, the earliest StartTime and latest WindowTime are taken, and
            // IsCorrection is cleared.
            afterMrpExShiftPlanList.AddRange(mrpExShiftPlanList.Where(p => !needTurns.Contains(p.ProductType)).GroupBy(p => new { p.Shift, p.Item, p.ItemDescription }).Select(p =>
            {
                var mrpExShiftPlan = p.First();
                mrpExShiftPlan.Qty = p.Sum(q => q.Qty);
                mrpExShiftPlan.StartTime = p.Select(q => q.StartTime).Min();
                mrpExShiftPlan.WindowTime = p.Select(q => q.WindowTime).Max();
                mrpExShiftPlan.ShiftQty = p.Sum(q => q.ShiftQty);
                mrpExShiftPlan.IsCorrection = false;
                return mrpExShiftPlan;
            }));

            // GroupBy keeps source order inside a group, so each shift and product line group is
            // in StartTime order.
            var t = from p in afterMrpExShiftPlanList
                    orderby p.StartTime
                    group p by new { p.Shift, p.ProductLine } into g
                    select g;
            foreach (var q in t)
            {
                // Rows with positive Qty get 10, 20, 30… per group in StartTime order. The rest
                // get no number here and are dropped at the end.
                var seq = 10;
                foreach (var p in q)
                {
                    if (p.Qty > 0)
                    {
                        p.Sequence = seq;
                        seq += 10;
                    }
                }
            }
            mrpExShiftPlanList = afterMrpExShiftPlanList.Where(p => p.Qty > 0).ToList();
        }

        /// <summary>
        ///  根据时间分组 然后将各个时间 分开
        /// </summary>
        /// <param name="mrpExSectionPlanList"></param>
        /// <returns></returns>
        private List<MrpExSectionPlan> SplitMrpExSectionPlanByShift(IList<MrpExSectionPlan> mrpExSectionPlanList, DateTime planDate)
        {
            // Each group of line, version, plan date and date index is split on its own, and every
            // group fills the shifts from the start.
            var groups = mrpExSectionPlanList.GroupBy(p => new { p.ProductLine, p.PlanVersion, p.PlanDate, p.DateIndex })
                .Select(g => new { g.Key.ProductLine, g.Key.PlanVersion, g.Key.PlanDate, g.Key.DateIndex, List = g.ToList() });
            // Shifts are filled in code order.
            var shiftMasterList = genericMgr.FindAll<ShiftMaster>("from ShiftMaster where Code like ? order by Code", "EX%");
            List<MrpExSectionPlan> mrpExSectionPlanNewList = new List<MrpExSectionPlan>();
            foreach (var d in groups)
            {
                foreach (MrpExSectionPlan mrpExSectionPlan in d.List)
                {
                    // Working counters are reset per group so the source rows can be consumed
                    // across shifts.
                    mrpExSectionPlan.LeftShiftQty = mrpExSectionPlan.ShiftQty;
                    mrpExSectionPlan.LeftSwitchTime = mrpExSectionPlan.CurrentSwitchTime;
                }
                for (int i = 0; i < shiftMasterList.Count; i++)
                {
                    var shiftMaster = shiftMasterList[i];
                    var startTime = planDate;
                    var windowTime = planDate;
                    workingCalendarMgr.GetStartTimeAndWindowTime(shiftMaster.Code, planDate, out startTime, out windowTime);
                    // total is the share of the current shift already filled, from 0 to 1.
                    double total = 0;
                    foreach (MrpExSectionPlan mrpExSectionPlan in d.List)
                    {
                        if (mrpExSectionPlan.LeftShiftQty > 0)
                        {
                            // Each piece is an AutoMapper copy, and NewId points back to the
                            // source row.
                            MrpExSectionPlan mrpExSectionPlanNew = AutoMapper.Mapper.Map<MrpExSectionPlan, MrpExSectionPlan>(mrpExSectionPlan);
                            mrpExSectionPlanNew.NewId = mrpExSectionPlan.Id;
                            var oldShiftType = (int)mrpExSectionPlan.ShiftType;
                            // ShiftType 0 is treated as 3. 24 / oldShiftType is integer division
                            // giving hours per shift, so 3 gives 8.
                            oldShiftType = oldShiftType == 0 ? 3 : oldShiftType;
                            mrpExSectionPlanNew.ShiftType = (ShiftType)oldShiftType;
                            mrpExSectionPlanNew.StartTime = startTime.AddHours(total * (24 / oldShiftType));


                            // If the row does not fit, the piece takes what is left of the shift
                            // and the rest carries to the next shift. With 8-hour shifts, total
                            // 0.5 and 0.6 left, the piece gets 0.5 from +4h to +8h and 0.1 carries
                            // over.
                            if (mrpExSectionPlan.LeftShiftQty + total > 1)
                            {
                                mrpExSectionPlanNew.ShiftQty = 1 - total;
                                total = 1;
                                mrpExSectionPlan.LeftShiftQty = mrpExSectionPlan.LeftShiftQty - mrpExSectionPlanNew.ShiftQty;
                            }
                            else
                            {
                                mrpExSectionPlanNew.ShiftQty = mrpExSectionPlan.LeftShiftQty;
                                total += mrpExSectionPlanNew.ShiftQty;
                                mrpExSectionPlan.LeftShiftQty = 0;
                            }

                            // Switch time, in minutes, is capped at the piece's share of shift
                            // minutes; for 0.5 of 8 hours that is 240. Any excess carries over.
                            if (mrpExSectionPlan.LeftSwitchTime < mrpExSectionPlanNew.ShiftQty * (24 / oldShiftType) * 60)
                            {
                                mrpExSectionPlanNew.CurrentSwitchTime = mrpExSectionPlan.LeftSwitchTime;
                                mrpExSectionPlan.LeftSwitchTime = 0;
                            }
                            else
                            {
                                mrpExSectionPlanNew.CurrentSwitchTime = mrpExSectionPlanNew.ShiftQty * (24 / oldShiftType) * 60;
                                mrpExSectionPlan.LeftSwitchTime = (mrpExSectionPlan.LeftSwitchTime - mrpExSectionPlanNew.CurrentSwitchTime);
                            }
                            mrpExSectionPlanNew.WindowTime = startTime.AddHours(total * (24 / oldShiftType));
                            // The source row is overwritten with the shift of each piece, so it
                            // ends with the last shift it reached.
                            mrpExSectionPlan.Shift = shiftMaster.Code;
                            mrpExSectionPlan.ShiftDateFrom = startTime;
                            mrpExSectionPlan.ShiftDateTo = windowTime;


                            mrpExSectionPlanNew.Shift = shiftMaster.Code;
                            mrpExSectionPlanNew.ShiftDateFrom = startTime;
                            mrpExSectionPlanNew.ShiftDateTo = windowTime;
                            mrpExSectionPlanNewList.Add(mrpExSectionPlanNew);
                            // A full shift stops this pass, and the next shift resumes with rows
                            // that still have quantity.
                            if (total == 1)
                            {
                                break;
                            }
                        }
                    }
                }
            }



            return mrpExSectionPlanNewList;
        }

        private Dictionary<string, List<MrpExPlan>> GetMrpExPlanDic(string dateIndex, DateTime planVersion)
        {
            var dateTimeNow = DateTime.Now;
            // Active masters for the date index with a plan date up to today.
            var mrpExPlanMasterList = genericMgr.FindAll<MrpExPlanMaster>("from MrpExPlanMaster where DateIndex =? and IsActive=? and PlanDate<=? ", new object[] { dateIndex, true, dateTimeNow.Date });
            List<object> param = new List<object>();
            // The 1=0 base lets every master add an "or" condition, and it matches nothing when
            // none does.
            var mrpExShiftHql = "from MrpExShiftPlan where 1=0  ";
            string inprocessShift = string.Empty;
            foreach (var temp in mrpExPlanMasterList)
            {
                if (temp.PlanDate == dateTimeNow.Date)
                {
                    var startTime = temp.PlanDate;
                    var windowTime = temp.PlanDate;
                    workingCalendarMgr.GetStartTimeAndWindowTime(temp.Shift, temp.PlanDate, out startTime, out windowTime);
                    // For today, shifts that have not started yet are skipped, so their quantities
                    // do not count as used.
                    if (startTime > dateTimeNow)
                    {
                        continue;
                    }
                    if (startTime <= dateTimeNow && windowTime > dateTimeNow)
                    {
                        inprocessShift = temp.Shift;
                    }
                }
                // Each master appends its own condition joined by "or", so the shift plans of
                // every master counted are read, and none when no master is counted.
                mrpExShiftHql += " or (ProductLine = ? and ReleaseVersion =? and Shift=?) ";
                param.Add(temp.ProductLine);
                param.Add(temp.ReleaseVersion);
                param.Add(temp.Shift);
            }
            // Total OpQty per item across the shift plans of the counted masters.
            var shiftPlanDicByItem = genericMgr.FindAll<MrpExShiftPlan>(mrpExShiftHql, param.ToArray()).GroupBy(p => p.Item, (k, g) => new { k, Qty = g.Sum(d => d.OpQty) }).ToDictionary(d => d.k, d => d.Qty);
            var mrpExPlanList = genericMgr.FindAll<MrpExPlan>(" from MrpExPlan where PlanVersion=? and DateIndex =? ", new object[] { planVersion, dateIndex });
            foreach (var mrpExPlan in mrpExPlanList)
            {
                mrpExPlan.UsedQty = shiftPlanDicByItem.ValueOrDefault(mrpExPlan.Item);
            }
            // Plans with a blank Section are left out, and the rest are listed per section.
            var changeMrpExPlanDic = mrpExPlanList.Where(p => !string.IsNullOrWhiteSpace(p.Section)).GroupBy(p => p.Section, (k, g) => new { k, g }).ToDictionary(d => d.k, d => d.g.ToList());
            return changeMrpExPlanDic;
        }
        #endregion
    }
}
