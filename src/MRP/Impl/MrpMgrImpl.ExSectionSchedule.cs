/*
 * Schedules a week of flexible section plans on each product line's working calendar and merges
 * them with the schedule already in force. The caller's plans are reordered so a section still
 * running on a line goes first with no switch time. Quantities are rounded up to the lot size and
 * shared out per section, and each line's plans are laid end to end through its Work periods, with
 * overflow past a period collected as extra rows. For the start week, stored plans that begin no
 * later than the new schedule are copied in as old rows, cut at the new start where they overlap
 * it. Rows are then merged per section and production day and renumbered, and the rebuilt list
 * replaces the caller's through ref.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AutoMapper;
using Castle.Services.Transaction;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Persistence;
using com.Daldezo.Utility;
using NHibernate.Transform;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region private method 排程 柔性生产
        /// <summary>
        /// The list must hold at least one plan, and its first plan's PlanVersion is taken as the
        /// moment scheduling starts. weekIndex may not be earlier than that moment's week, or a
        /// TechnicalException is thrown before anything is changed.
        /// </summary>
        private void ProcessMrpExSectionPlan(ref List<MrpExSectionPlan> mrpExSectionPlanList,
             MrpPlanMaster mrpPlanMaster, string weekIndex)
        {
            // The master's version selects stored rows, both in the running-section query and in
            // the old-schedule copy further down.
            DateTime planVersion = mrpPlanMaster.PlanVersion;
            DateTime mrpStartDate = mrpExSectionPlanList.First().PlanVersion;
            string queryWeekIndex = weekIndex;
            DateTime dateFrom = DateTimeHelper.GetWeekIndexDateFrom(weekIndex);
            string mrpStartWeekIndex = DateTimeHelper.GetWeekOfYear(mrpStartDate);

            // Week indexes are compared as strings. In the start week the query looks up to now.
            // For a later week it looks at the week before, up to the later week's start. An
            // earlier week is rejected.
            int compareResult = string.Compare(mrpStartWeekIndex, weekIndex);
            if (compareResult == 0)
            {
                dateFrom = DateTime.Now;
            }
            else if (compareResult < 0)
            {
                queryWeekIndex = DateTimeHelper.GetWeekOfYear(dateFrom.AddDays(-7));
            }
            else
            {
                throw new TechnicalException("不能排过期的计划");
            }
            // For each product line that has plans in the queried week ending by dateFrom, takes
            // its latest of those rows by WindowTime. That row gives the line and section still
            // running on the line.
            IList<object[]> oldList = genericMgr.FindAllWithNativeSql<object[]>(@"SELECT T.ProductLine,T.Section FROM
                (select distinct ProductLine from MRP_MrpExSectionPlan where PlanVersion =? and DateIndex =? and WindowTime<=?) AS E
                CROSS APPLY (SELECT TOP(1)* FROM MRP_MrpExSectionPlan AS T1 WHERE E.ProductLine = T1.ProductLine AND T1.PlanVersion =? AND T1.DateIndex =? AND T1.WindowTime<=? ORDER BY T1.WindowTime DESC) AS T ",
                mrpPlanMaster.PlanVersion, queryWeekIndex, dateFrom, mrpPlanMaster.PlanVersion, queryWeekIndex, dateFrom);
            foreach (object[] oldPlan in oldList)
            {
                // Line and section must both match, so a running section that is not among the new
                // plans is left alone.
                MrpExSectionPlan mrpExSectionPlan = mrpExSectionPlanList.FirstOrDefault(p => p.ProductLine == oldPlan[0].ToString() && p.Section == (string)oldPlan[1]);
                //主线切到锁定线上的切换时间
                if (mrpExSectionPlan != null)
                {
                    // Sequence -1 sorts this plan ahead of every plan on its line with a sequence
                    // of zero or more in the ordering below. Marking it economic makes the
                    // scheduling loop charge it no switch time.
                    mrpExSectionPlan.Sequence = -1;
                    mrpExSectionPlan.IsEconomic = true;
                    mrpExSectionPlan.CurrentSwitchTime = 0;
                    mrpExSectionPlan.PlanNo = GetExPlanNo(mrpExSectionPlan, 0);
                }
            }

            #region 调整数量
            foreach (MrpExSectionPlan mrpExSectionPlan in mrpExSectionPlanList)
            {
                // Every plan's product type is looked up here and its description is stored as the
                // remark.
                mrpExSectionPlan.Remark = this.genericMgr.FindById<ProductType>(mrpExSectionPlan.ProductType).Description;
                // Rounds the scheduled total (demand, correction and the adjustment of the
                // scheduling) up to the lot size. AdjustQty then holds what lies beyond demand plus
                // correction. For example, with Qty 100, CorrectionQty 5 and a ceiling of 120,
                // AdjustQty is 15.
                double ceilingQty = MrpExPlanCeilingLotSize(mrpExSectionPlan, 0, mrpExSectionPlan.TotalQty);//调整数量
                mrpExSectionPlan.AdjustQty = ceilingQty - mrpExSectionPlan.Qty - mrpExSectionPlan.CorrectionQty;//修正数量+ 调整数量

            }
            #endregion
            //按生产线分组 
            mrpExSectionPlanList = mrpExSectionPlanList.OrderBy(p => p.DateIndex).ThenBy(p => p.ProductLine).ThenBy(p => p.Sequence).ThenBy(p => p.LatestStartTime).ToList();
            // Each week and line forms its own timeline, scheduled independently of the other
            // lines.
            var groupByList = mrpExSectionPlanList.GroupBy(p => new { p.DateIndex, p.ProductLine }).Select(p => new { k = p.Key, List = p }).ToList();
            List<MrpExSectionPlan> exceedList = new List<MrpExSectionPlan>();
            foreach (var group in groupByList)
            {
                var groupBySectionList = group.List.GroupBy(p => p.Section).Select(p => new { Section = p.Key, List = p.ToList() });
                foreach (var groupBySection in groupBySectionList)
                {
                    // Within a section, the summed Qty is shared out in proportion to each plan's
                    // TotalQty. For example, TotalQty 60 and 40 with Qty summing to 80 give Qty 48
                    // and 32. A Correction of 1.1 then gives 4.8 correction and 60 - 48 - 4.8 =
                    // 7.2 adjustment. Sections whose TotalQty sums to zero or less are skipped.
                    double totalQty = groupBySection.List.Sum(p => p.TotalQty);//按段比例调整量
                    if (totalQty > 0)
                    {
                        double originalQty = groupBySection.List.Sum(p => p.Qty);
                        foreach (var p in groupBySection.List)
                        {
                            // TotalQty is read before Qty, CorrectionQty and AdjustQty are
                            // rewritten, so the three new parts add back up to it.
                            double newTotalQty = p.TotalQty;
                            p.Qty = originalQty * (newTotalQty / totalQty);
                            p.CorrectionQty = p.Qty * (p.Correction - 1);
                            p.AdjustQty = newTotalQty - p.Qty - p.CorrectionQty;
                            p.Logs = p.Logs + " 按比例调整" + p.AdjustQty;
                        }
                    }
                }

                // Sequence restarts at 10 for each week and line and steps by 10. The dateFrom
                // computed before the query is discarded here: the start week begins at the list's
                // version time and a later week 7.75 hours after its week start date.
                int sequence = 10;
                dateFrom = mrpStartDate;
                if (group.k.DateIndex != mrpStartWeekIndex)
                {
                    dateFrom = DateTimeHelper.GetWeekIndexDateFrom(group.k.DateIndex).AddHours(7.75);
                }
                //根据序号排序开始排上班窗口时间

                string partyFrom = genericMgr.FindById<FlowMaster>(group.k.ProductLine).PartyFrom;
                // The calendar window reaches 4 days back, so a shift already running at dateFrom
                // is found, and 30 days forward, so runs can spill over. Only Work periods are
                // used to place runs, from the Work period that holds the start.
                var workingCalendarViewList = workingCalendarMgr.GetWorkingCalendarViewList(partyFrom, group.k.ProductLine, dateFrom.AddDays(-4), dateFrom.AddDays(30));
                // The start is moved onto working time before the Work period holding it is looked
                // up.
                dateFrom = workingCalendarMgr.GetStartTimeAtWorkingDate(dateFrom, partyFrom, group.k.ProductLine, workingCalendarViewList);

                var firstWorkingCalendarView = workingCalendarViewList.FirstOrDefault(d => d.Type == CodeMaster.WorkingCalendarType.Work && dateFrom >= d.DateFrom && dateFrom <= d.DateTo);//开始日期的工作中日历
                var workingCalendarViewArray = workingCalendarViewList.Where(p => p.Type == CodeMaster.WorkingCalendarType.Work).ToArray();
                // The index is -1 when no Work period holds the start, which sends every plan of
                // the line to the continuous layout below.
                int workingCalendarViewIndex = Array.IndexOf(workingCalendarViewArray, firstWorkingCalendarView);


                foreach (var p in group.List)
                {
                    p.Sequence = sequence;
                    // Each plan starts where the previous plan of the line left dateFrom.
                    p.StartTime = dateFrom;
                    // A plan with TotalQty of 50 or less takes no time: its window equals its
                    // start and the clock does not move, though it still gets a sequence.
                    if (p.TotalQty > 50)
                    {
                        double aSwitchTime = p.SwitchTime;
                        if (p.IsEconomic)
                        {
                            p.CurrentSwitchTime = 0;
                            aSwitchTime = 0;
                        }
                        else
                        {
                            p.CurrentSwitchTime = p.SwitchTime;
                        }
                        // Run minutes are quantity over effective speed plus switch time. For
                        // example, 600 at Speed 2 and SpeedTimes 1.5 with a 20-minute switch gives
                        // 200 + 20 = 220 minutes.
                        double mins = p.TotalQty / p.Speed / p.SpeedTimes + p.CurrentSwitchTime;
                        // When the calendar is used up, or holds no Work period from the start on,
                        // the run is laid out continuously past the calendar, and ShiftQty is
                        // estimated from the shift quota instead.
                        if (workingCalendarViewIndex >= 0 && workingCalendarViewIndex < workingCalendarViewArray.Length)
                        {
                            #region 后面的循环
                            WorkingCalendarView workingCalendar = workingCalendarViewArray[workingCalendarViewIndex];
                            p.WindowTime = workingCalendar.DateTo;
                            // The minutes left in the current Work period bound the switch time
                            // charged to this part of the run.
                            double lastResidueMins = (workingCalendar.DateTo - dateFrom).TotalMinutes;
                            p.CurrentSwitchTime = p.CurrentSwitchTime < lastResidueMins ? p.CurrentSwitchTime : lastResidueMins;
                            if (lastResidueMins >= mins)
                            {
                                #region 当天做完
                                dateFrom = dateFrom.AddMinutes(mins);
                                p.WindowTime = dateFrom;
                                #endregion
                            }
                            else
                            {
                                #region 当天做不完
                                // This is the quantity the rest of the period can make after the
                                // switch. For example, 120 minutes left, 20 minutes switch and an
                                // effective speed of 3 give (120 - 20) * 3 = 300.
                                double minTotalResidueQty = ((p.WindowTime - p.StartTime).TotalMinutes - p.CurrentSwitchTime) * p.Speed * p.SpeedTimes;
                                double resaveSchedulingQty = p.Qty + p.AdjustQty;
                                // Here only the correction is cut. With capacity 300, Qty 250,
                                // AdjustQty 30 and CorrectionQty 50, the period keeps 20
                                // correction and LeftCorrectionQty is 30.
                                if (minTotalResidueQty >= resaveSchedulingQty)
                                {
                                    p.LeftQty = 0;
                                    p.LeftAdjustQty = 0;
                                    double originalCorrectionQty = p.CorrectionQty;
                                    p.CorrectionQty = minTotalResidueQty - resaveSchedulingQty;
                                    p.LeftCorrectionQty = originalCorrectionQty - p.CorrectionQty;
                                }
                                else
                                {
                                    double originalQty = p.Qty;
                                    double originalAdjustQty = p.AdjustQty;
                                    double originalCorrectionQty = p.CorrectionQty;
                                    // Capacity goes first to Qty, then to AdjustQty, and no
                                    // correction stays in this period. With capacity 300, Qty 250
                                    // and AdjustQty 80, AdjustQty becomes 50, LeftAdjustQty 30,
                                    // and LeftQty 0.
                                    if (p.AdjustQty > 0)
                                    {
                                        if (originalQty > minTotalResidueQty)
                                        {
                                            p.Qty = minTotalResidueQty;
                                            p.AdjustQty = 0;
                                        }
                                        else
                                        {
                                            p.AdjustQty = minTotalResidueQty - originalQty;
                                        }
                                    }
                                    else
                                    {
                                        p.Qty = minTotalResidueQty;
                                        p.AdjustQty = 0;
                                    }
                                    p.CorrectionQty = 0;

                                    p.LeftQty = originalQty - p.Qty;
                                    p.LeftAdjustQty = originalAdjustQty - p.AdjustQty;
                                    p.LeftCorrectionQty = originalCorrectionQty;
                                }
                                // The remaining minutes, the period end and the switch time not
                                // yet charged pass on to GetNewExPlanList. Because dateFrom and
                                // workingCalendarViewIndex go by ref, the next plan of the line
                                // starts from whatever values it leaves in them.
                                mins -= lastResidueMins;
                                dateFrom = workingCalendar.DateTo;
                                double newAswitchTime = aSwitchTime - p.CurrentSwitchTime;
                                GetNewExPlanList(p, workingCalendarViewArray, mins, ref dateFrom, ref workingCalendarViewIndex, ref exceedList, ref newAswitchTime);
                                #endregion
                            }
                            // A shift's length in hours is 24 divided, with integer division, by
                            // the integer value of ShiftType. For example, with value 3 a shift is
                            // 8 hours, and a 12-hour window gives 1.5 shifts.
                            p.ShiftQty = (p.WindowTime - p.StartTime).TotalHours / (24 / (int)p.ShiftType);
                            #endregion
                        }
                        else
                        {
                            // With no usable Work period, the run is laid out straight from
                            // dateFrom through its full length, ignoring the calendar.
                            dateFrom = dateFrom.AddMinutes(mins);
                            p.WindowTime = dateFrom;
                            // SwitchTime minutes are turned into shifts by dividing by the shift
                            // length in minutes. For example, with value 3 a shift is 8 * 60 = 480
                            // minutes.
                            p.ShiftQty = Math.Round((p.TotalQty / p.ShiftQuota) + (p.SwitchTime / (24 / (int)p.ShiftType * 60)), 2);
                        }
                    }
                    else
                    {
                        p.WindowTime = p.StartTime;
                    }
                    sequence += 10;
                }
            }
            // Overflow rows are appended only after every line is scheduled, so they take part in
            // the merge below.
            mrpExSectionPlanList.AddRange(exceedList);

            #region 添加老排程
            // Old rows are brought in only when scheduling the week the list's version falls in.
            if (weekIndex == mrpStartWeekIndex)
            {
                //按生产线分开的排程开始时间，排程结束时间
                var sectionPlanGroup = from p in mrpExSectionPlanList
                                       where !p.IsNew
                                       orderby p.StartTime
                                       group p by new { p.PlanVersion, p.DateIndex, p.ProductLine } into g
                                       select new { k = g.Key, List = g.ToList() };

                // Stored section plans and their item plans are read for the master's version and
                // this week. Item plans are keyed by section id and section plans by product line.
                var oldMrpExSectionPlan = genericMgr.FindAll<MrpExSectionPlan>("from MrpExSectionPlan where PlanVersion =? and DateIndex =? ", planVersion, weekIndex);
                var oldMrpExItemPlan = (from d in genericMgr.FindAll<MrpExItemPlan>("from MrpExItemPlan where PlanVersion =? and DateIndex =? ", planVersion, weekIndex)
                                        group d by d.SectionId into g
                                        select new { k = g.Key, List = g.ToList() }).ToDictionary(d => d.k, d => d.List.ToList());
                var oldPlanGroupByProductLine = (from p in oldMrpExSectionPlan
                                                 orderby p.StartTime
                                                 group p by new { p.ProductLine } into g
                                                 select new { k = g.Key, List = g.ToList() }).ToDictionary(d => d.k.ProductLine, d => d.List.ToList());

                var oldMrpExPlanList = new List<MrpExSectionPlan>();
                DateTime newPlanVersion = mrpExSectionPlanList.First().PlanVersion;
                foreach (var l in sectionPlanGroup)
                {
                    // minStartTime is the earliest start among the line's plans not marked new.
                    // Only stored plans of that line starting no later than it are copied, and a
                    // line with no stored plans yields none.
                    DateTime minStartTime = l.List.Min(q => q.StartTime);
                    var oldPlan = (oldPlanGroupByProductLine.ValueOrDefault(l.k.ProductLine) ?? new List<MrpExSectionPlan>())
                        .Where(q => q.StartTime <= minStartTime);
                    foreach (var o in oldPlan)
                    {
                        // Each stored plan becomes a row marked old with the new version, and
                        // mapped copies of its item plans are attached to it.
                        MrpExSectionPlan oldMrpExSectionPlan1 = Mapper.Map<MrpExSectionPlan, MrpExSectionPlan>(o);
                        oldMrpExSectionPlan1.PlanVersion = newPlanVersion;
                        oldMrpExSectionPlan1.IsOld = true;
                        var itemplans = oldMrpExItemPlan.ValueOrDefault(o.Id);
                        if (itemplans != null)
                        {
                            foreach (var item in itemplans)
                            {
                                var mrpExItemPlan = Mapper.Map<MrpExItemPlan, MrpExItemPlan>(item);
                                oldMrpExSectionPlan1.AddMrpExPlanItem(mrpExItemPlan);
                            }
                        }
                        //处理老的计划最后一笔
                        if (minStartTime.Date == o.PlanDate.Date)
                        {
                            if (o.StartTime > minStartTime) continue;
                            // Only a stored plan whose plan date is the new start's date and which
                            // spans that start is cut. For example, a run from 08:00 to 12:00 cut
                            // at 10:00 gives a rate of 0.5, so a Qty of 200 becomes 100 and the
                            // window ends at 10:00.
                            if (o.WindowTime > minStartTime && o.StartTime < minStartTime)
                            {
                                //hours 
                                double rate = (minStartTime - o.StartTime).TotalHours / (o.WindowTime - o.StartTime).TotalHours;
                                oldMrpExSectionPlan1.WindowTime = minStartTime;
                                oldMrpExSectionPlan1.AdjustQty = o.AdjustQty * rate;
                                oldMrpExSectionPlan1.CorrectionQty = o.CorrectionQty * rate;
                                oldMrpExSectionPlan1.CurrentSwitchTime = o.CurrentSwitchTime * rate;
                                oldMrpExSectionPlan1.Qty = o.Qty * rate;
                                oldMrpExSectionPlan1.ShiftQty = o.ShiftQty * rate;
                                // Item quantities are scaled by the same rate so they stay in line
                                // with the shortened section row.
                                if (oldMrpExSectionPlan1.MrpExItemPlanList != null)
                                {
                                    foreach (var item in oldMrpExSectionPlan1.MrpExItemPlanList)
                                    {
                                        item.CorrectionQty *= rate;
                                        item.Qty *= rate;
                                        item.AdjustQty *= rate;
                                    }
                                }
                            }
                        }
                        oldMrpExPlanList.Add(oldMrpExSectionPlan1);
                    }
                }
                mrpExSectionPlanList.AddRange(oldMrpExPlanList);
            }
            #endregion

            // Rows are merged per section and production day, and the day runs from 07:45 to
            // 07:45. For example, a run starting at 02:00 on the 2nd shifts back to 18:15 on the
            // 1st and falls in the 1st. Old and new rows stay apart because IsOld is part of the
            // key.
            mrpExSectionPlanList = mrpExSectionPlanList.GroupBy(p => new { p.PlanVersion, p.DateIndex, p.ProductLine, p.Section
                , PlanDate = p.StartTime.AddHours(-7.75).Date,p.IsOld}).Select(p =>
            {
                // The first row of each group is kept and takes the sums, the earliest start and
                // the latest window. The other rows of the group are dropped from the list.
                var first = p.First();
                first.PlanDate = p.Key.PlanDate;
                first.Qty = p.Sum(q => q.Qty);
                first.CorrectionQty = p.Sum(q => q.CorrectionQty);
                first.AdjustQty = p.Sum(q => q.AdjustQty);
                first.ShiftQty = p.Sum(q => q.ShiftQty);
                first.CurrentSwitchTime = p.Sum(q => q.CurrentSwitchTime);
                first.StartTime = p.Min(q => q.StartTime);
                first.WindowTime = p.Max(q => q.WindowTime);
                first.IsOld = p.Key.IsOld;
                return first;
            }).OrderBy(p => p.DateIndex).ThenBy(p => p.ProductLine).ThenBy(p => p.StartTime).ToList();

            // Groups are built after ordering by StartTime, so numbering below follows start time
            // within each line and production day.
            var glist = from p in mrpExSectionPlanList
                        orderby p.StartTime
                        group p by new { p.PlanVersion, p.DateIndex, p.ProductLine, p.PlanDate } into g
                        select new { k = g.Key, List = g.ToList() };
            foreach (var group in glist)
            {
                // Final sequences restart at 10 for each line and production day and step by 10,
                // replacing the scheduling sequences set above.
                int sequence = 10;
                foreach (MrpExSectionPlan p in group.List)
                {
                    p.Sequence = sequence;
                    // The section description is read from the item cache for each row.
                    p.SectionDescription = itemMgr.GetCacheItem(p.Section).Description;
                    p.LastModifyDate = DateTime.Now;
                    sequence += 10;
                }
            }

        }
        #endregion

    }
}
