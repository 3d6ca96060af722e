/*
 * Reworks the cross-section plans of one product line and one week index in MrpMgrImpl.
 * AdjustMrpExSectionPlanList checks the edited rows and merges rows that share a section and
 * sequence. It then recomputes each row's quantities from shift capacity, rewrites the row's item
 * plans, and lays the rows back to back on the working calendar. Last, it renumbers the rows and
 * deletes the rows absorbed by the merge. GetNewExPlanList splits one plan over successive
 * calendar periods by recursion, sharing the calendar position, the output list and the unused
 * switch time with its caller through ref parameters. AdjustMrpExItemPlanList derives each item
 * plan's adjustment from the quantity the user entered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Service.MRP;
using com.Daldezo.Utility;
using com.Daldezo.Entity.Exception;
using System.Data;
using com.Daldezo.Entity.VIEW;
using com.Daldezo.Entity;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.SYS;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using System.IO;
using NHibernate.Engine.Query;
using com.Daldezo.Entity.ACC;
using AutoMapper;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Recursively places the workMinutes a plan still needs into the calendar periods after
        /// workIndex, adding one copy of the plan per period used. The Left* quantities of each
        /// copy feed the next call. On return, dateFrom holds the end of the last placed period and
        /// workIndex points at it.
        /// </summary>
        private void GetNewExPlanList(MrpExSectionPlan plan, WorkingCalendarView[] workingCalendarViewArray, double workMinutes
            , ref DateTime dateFrom, ref int workIndex, ref List<MrpExSectionPlan> newMrpExSectionPlanList, ref double leftSwitchTime)
        {

            // The index is advanced before use, so the caller passes the index of the period
            // already consumed, not the next one.
            workIndex++;
            if (workIndex < workingCalendarViewArray.Length)
            {
                //有工厂日历的
                WorkingCalendarView workCalendar = workingCalendarViewArray[workIndex];
                // AutoMapper builds a new object here, so each period gets its own plan. The Left*
                // values copied from plan are what this period splits up.
                var newExPlan = Mapper.Map<MrpExSectionPlan, MrpExSectionPlan>(plan);
                //记录新切分后计划
                newExPlan.StartTime = workCalendar.DateFrom;
                // Provisional end. It stays the full period end unless the remaining minutes fit.
                newExPlan.WindowTime = workCalendar.DateTo;
                newMrpExSectionPlanList.Add(newExPlan);


                //工厂日历的分钟数
                var totalWorkMinutes = (workCalendar.DateTo - workCalendar.DateFrom).TotalMinutes;

                //计算漏的折扣时间
                newExPlan.CurrentSwitchTime = (newExPlan.SwitchTime < totalWorkMinutes) ? leftSwitchTime : totalWorkMinutes;

                // If the remaining minutes fit into this period, the plan ends here, counted from
                // the period's start, and takes all of the remaining quantities. The Left* amounts
                // are then cleared so that nothing carries further.
                if (totalWorkMinutes >= workMinutes)
                {
                    //当天工作时间大于等于漏的工作时间
                    //初始本月结束时间= 本月开始时间+ 漏的工作时间(分钟数)
                    dateFrom = workCalendar.DateFrom.AddMinutes(workMinutes);
                    //漏计划的结束时间
                    newExPlan.WindowTime = dateFrom;

                    //计划数赋值
                    newExPlan.CorrectionQty = plan.LeftCorrectionQty;
                    newExPlan.Qty = plan.LeftQty;
                    newExPlan.AdjustQty = plan.LeftAdjustQty;

                    //剩余计划数清0
                    newExPlan.LeftQty = 0;
                    newExPlan.LeftAdjustQty = 0;
                    newExPlan.LeftCorrectionQty = 0;
                }
                else
                {

                    //总需求数
                    var totalQty = ((newExPlan.WindowTime - newExPlan.StartTime).TotalMinutes - newExPlan.CurrentSwitchTime) * newExPlan.Speed * newExPlan.SpeedTimes;
                    // Taken from the copy, which holds the values of plan carried over by the
                    // mapping.
                    var leftQty = newExPlan.LeftQty + newExPlan.LeftAdjustQty;
                    // If capacity exceeds what is left, this period takes all remaining planned
                    // and adjusted quantities. The surplus goes to CorrectionQty. Example:
                    // capacity 900 with LeftQty 600 and LeftAdjustQty 100 gives CorrectionQty 200,
                    // and 200 is taken off the LeftCorrectionQty passed on.
                    if (totalQty > leftQty)
                    {
                        //总需求数
                        newExPlan.Qty = plan.LeftQty;
                        newExPlan.AdjustQty = plan.LeftAdjustQty;
                        //校正数
                        newExPlan.CorrectionQty = totalQty - leftQty;

                        //修正下个最新计划的数量
                        newExPlan.LeftQty = 0; //下个最新计划的数量 计划数
                        newExPlan.LeftAdjustQty = 0; //下个最新计划的数量 调整数
                        newExPlan.LeftCorrectionQty = plan.LeftCorrectionQty - newExPlan.CorrectionQty; //下个最新计划的数量 校正数
                    }
                    else
                    {
                        // The carried amounts are saved first because the Left* fields of the copy
                        // are overwritten below.
                        var oldLeftQty = plan.LeftQty;
                        var oldLeftAdjustQty = plan.LeftAdjustQty;
                        var oldLeftCorrectionQty = plan.LeftCorrectionQty;

                        //调整数大于0
                        if (newExPlan.AdjustQty > 0)
                        {
                            // With an adjustment present, the adjustment absorbs capacity beyond
                            // the remaining planned quantity. Example: capacity 500 with LeftQty
                            // 300 gives AdjustQty 200. If LeftQty exceeds capacity, the period
                            // gets capacity as Qty and no adjustment.
                            if (oldLeftQty > totalQty)
                            {
                                //总需求数
                                newExPlan.Qty = totalQty;
                                //调整数为0
                                newExPlan.AdjustQty = 0;
                            }
                            else
                            {
                                //调整数
                                newExPlan.AdjustQty = totalQty - oldLeftQty;
                            }
                        }
                        else
                        {
                            //总需求数
                            newExPlan.Qty = totalQty;
                            //调整数为0
                            newExPlan.AdjustQty = 0;
                        }

                        //校正数=0
                        newExPlan.CorrectionQty = 0;


                        //修正下个最新计划的数量
                        newExPlan.LeftQty = oldLeftQty - newExPlan.Qty; //下个最新计划的数量
                        // What this period did not take is carried into the copy and passed down
                        // by the recursive call below.
                        newExPlan.LeftAdjustQty = oldLeftAdjustQty - newExPlan.AdjustQty; //下个最新计划的数量
                        newExPlan.LeftCorrectionQty = oldLeftCorrectionQty; //下个最新计划的数量
                    }

                    // Only reached when the period is too short, so workMinutes stays positive for
                    // the next call.
                    workMinutes -= totalWorkMinutes; //剩余工作时间
                    dateFrom = workCalendar.DateTo; //从下一个时间开始分配

                    // The switch time charged here is removed from the pool. The next period then
                    // draws only on what is left.
                    leftSwitchTime = leftSwitchTime - newExPlan.CurrentSwitchTime;//剩余折扣时间全部增加到下一个计划中

                    // The recursion stops when the minutes fit into a period or the periods run
                    // out. Afterwards each frame sets ShiftQty for its own copy.
                    GetNewExPlanList(newExPlan, workingCalendarViewArray, workMinutes, ref dateFrom, ref workIndex, ref newMrpExSectionPlanList, ref leftSwitchTime);
                }

                //换班设置的变更 
                newExPlan.ShiftQty = (newExPlan.WindowTime - newExPlan.StartTime).TotalHours / (24 / (int)newExPlan.ShiftType);

            }
            else
            {
                //没有工厂日历的
                dateFrom = dateFrom.AddMinutes(workMinutes);
                // This writes to the plan passed in, which is the last copy added by the previous
                // call, or the caller's plan if no copy was made.
                plan.WindowTime = dateFrom;

                //换班设置的变更 
                plan.ShiftQty = Math.Round(plan.TotalQty / plan.ShiftQuota + plan.SwitchTime / (24 / (int)plan.ShiftType * 60), 2);
            }
        }

        #region 断面需求 调整

        /// <summary>
        /// Castle's Requires mode joins a running transaction or starts one. All creates, updates
        /// and deletes below then commit or roll back together.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExSectionPlanList(IList<MrpExSectionPlan> mrpExSectionPlanList)
        {
            #region 基础验证
            // Every row must belong to one product line, because the calendar, item plans and
            // release check below are all read for the first row only.
            if (mrpExSectionPlanList.Select(p => p.ProductLine).Distinct().Count() > 1)
            {
                throw new BusinessException("不支持多条生产线同时调整");
            }

            // Every row must share one week index, for the same reason: the release check and item
            // plan query use the first row's DateIndex.
            if (mrpExSectionPlanList.Select(p => p.DateIndex).Distinct().Count() > 1)
            {
                throw new BusinessException("不支持多周同时调整");
            }

            #endregion 基础验证

            #region 初始化
            //取第一个班换班设置作为班的时间设置
            var firstSectionPlan = mrpExSectionPlanList.First();
            // The first row's shift type sets the shift length for every row.
            int shiftType = (int)firstSectionPlan.ShiftType;
            shiftType = shiftType == 0 ? 3 : shiftType;// 0为没有设置换班 默认为3班
            // Integer minutes per shift. Example: ShiftType 3 gives 24 / 3 × 60 = 480, and 2 gives
            // 720.
            int shiftMinutes = 24 / shiftType * 60; //每个班的分钟数


            //取生产线的生产开始时间
            mrpExSectionPlanList = mrpExSectionPlanList.OrderBy(p => p.Sequence).ToList();
            // The schedule restarts from the earliest start among the edited rows, in Sequence
            // order.
            var dateFrom = mrpExSectionPlanList.Min(p => p.StartTime);

            //最后一个切分日期-最早班 时间段的分钟数
            var dateTo = DateTimeHelper.GetWeekIndexDateTo(firstSectionPlan.DateIndex);


            // An active MrpExDateIndex for this week and version blocks the adjustment, and
            // nothing has been written yet when it throws.
            var dateIndexEx = genericMgr.FindAll<MrpExDateIndex>(" from MrpExDateIndex where DateIndex =? and PlanVersion = ? and IsActive=? ", new object[] { firstSectionPlan.DateIndex, firstSectionPlan.PlanVersion, true });
            if (dateIndexEx.Count > 0)
            {
                throw new BusinessException("当前计划版本{0}已经释放,此计划版本不能调整.", firstSectionPlan.PlanVersion);
            }

            //新增的断面必须有此需求
            foreach (var newMrpExSectionPlan in mrpExSectionPlanList.Where(p => p.Id == 0 && p.Section != BusinessConstants.VIRTUALSECTION))
            {
                var existSectionPlanList = mrpExSectionPlanList.Where(p => p.Section == newMrpExSectionPlan.Section && p.Id != 0);
                if (existSectionPlanList == null || existSectionPlanList.Count() == 0)
                {
                    throw new BusinessException("没有需求的断面{0}不能手动新增需求", newMrpExSectionPlan.Section);
                }
            }

            #endregion 初始化

            #region 合并

            var newMrpExSectionPlanList = new List<MrpExSectionPlan>();
            var deleteMrpExSectionPlanList = new List<MrpExSectionPlan>();

            //合并同一个断面相邻的不同班
            var mrpExSectionPlanGroupBys = mrpExSectionPlanList.GroupBy(p => new { p.Section, p.Sequence }, (k, g) => new { Section = k.Section, Sequence = k.Sequence, List = g });
            foreach (var summaryExPlan in mrpExSectionPlanGroupBys)
            {
                var sectionExPlan = summaryExPlan.List.First();
                sectionExPlan.ShiftQty = summaryExPlan.List.Sum(p => p.ShiftQty);
                sectionExPlan.Qty = summaryExPlan.List.Sum(p => p.Qty);
                sectionExPlan.CorrectionQty = summaryExPlan.List.Sum(p => p.CorrectionQty);
                newMrpExSectionPlanList.Add(sectionExPlan);

                // The extra rows are only deleted at the end, after all updates.
                var otherSectionPlanList = summaryExPlan.List.Skip(1);
                deleteMrpExSectionPlanList.AddRange(otherSectionPlanList);
            }

            //按断面重组分成新的班次需求
            var summarySectionPlanGroupList = newMrpExSectionPlanList.GroupBy(p => p.Section, (Section, List) => new { Section = Section, List = List.ToList() });

            #endregion 合并

            #region 按生产和下线速度等因数重新计算需求数
            #region 最新的零件计划.

            //日的零件计划.
            var itemExPlanList = genericMgr.FindAll<MrpExItemPlan>("from MrpExItemPlan where DateIndex = ? and PlanVersion=? and ProductLine=? ", new object[] { firstSectionPlan.DateIndex, firstSectionPlan.PlanVersion, firstSectionPlan.ProductLine });

            foreach (var groupPlan in summarySectionPlanGroupList)
            {
                MrpExSectionPlan firstPlan = groupPlan.List.First();
                #region 每个断面的总数
                var totalPlanQty = groupPlan.List.Sum(p => p.Qty);
                // Keeps only item plans whose own EffectiveDate falls inside their own window,
                // after DateTimeFrom and up to DateTimeTo.
                var sectionItemExPlanList = itemExPlanList.Where(p => p.Section == firstPlan.Section).Where(p => p.EffectiveDate <= p.DateTimeTo && p.EffectiveDate > p.DateTimeFrom);

                // Total quantity per item for the section, used as the base that is spread over
                // the rows by capacity share.
                var itemMapQty = (
                                    from itemPlan in
                                        (
                                            from i1 in sectionItemExPlanList
                                            select new { Item = i1.Item, Qty = i1.Qty }
                                        )
                                    group itemPlan by itemPlan.Item into g
                                    select new { Item = g.Key, Qty = g.Sum(p => p.Qty) }
                                ).ToDictionary(d => d.Item, d => d.Qty);

                int index = 0;
                var totalSectionSpeedQty = groupPlan.List.Sum(p => p.Qty);


                foreach (var sectionExPlan in groupPlan.List)
                {
                    // Only the first merged row overall, if economic, gets index 0. Every other
                    // row counts up within its section. Example: three rows of a non-economic
                    // section get 1, 2, 3.
                    if (sectionExPlan.Id == newMrpExSectionPlanList.First().Id && sectionExPlan.IsEconomic)
                    {
                        index = 0;
                    }
                    else
                    {
                        index++;
                    }

                    sectionExPlan.PlanNo = this.GetExPlanNo(sectionExPlan, index);

                    //抹零 + 权重
                    var shiftCapacityQty = (shiftMinutes * sectionExPlan.ShiftQty - sectionExPlan.SwitchTime) * sectionExPlan.Speed * sectionExPlan.SpeedTimes;
                    shiftCapacityQty = shiftCapacityQty < 0 ? 0 : shiftCapacityQty;
                    // totalSectionSpeedQty and totalPlanQty are the same sum, so for a non-zero
                    // total this works out to shiftCapacityQty. Example: 1000 × (450 / 1000) =
                    // 450. A section totalling 0 gets 0.
                    sectionExPlan.Qty = totalPlanQty == 0 ? 0 : totalSectionSpeedQty * (shiftCapacityQty / totalPlanQty); //(权重)
                    // Example: Qty 450 with Correction 1.1 gives 45, and AdjustQty below then
                    // becomes 450 − 450 − 45 = −45.
                    sectionExPlan.CorrectionQty = sectionExPlan.Qty * (sectionExPlan.Correction - 1); //(修正额度)
                    // AdjustQty takes whatever capacity Qty and CorrectionQty leave over, so Qty +
                    // CorrectionQty + AdjustQty always equals shiftCapacityQty for the plan.
                    sectionExPlan.AdjustQty = shiftCapacityQty - sectionExPlan.Qty - sectionExPlan.CorrectionQty;


                    // Create runs before the item plans are built because they take
                    // sectionExPlan.Id as their SectionId.
                    if (sectionExPlan.Id == 0)
                    {
                        //新增的情况
                        genericMgr.Create(sectionExPlan);

                        //按比例
                        if (sectionExPlan.Section != BusinessConstants.VIRTUALSECTION)
                        {
                            // One item plan per item of the section is copied for the new row.
                            var itemPlanListTemp = itemExPlanList.Where(p => p.Section == sectionExPlan.Section).Where(p => p.EffectiveDate <= p.DateTimeTo && p.EffectiveDate > p.DateTimeFrom).GroupBy(p => p.Item, (k, g) => g.First());
                            foreach (var itemPlan in itemPlanListTemp)
                            {
                                var newMrpExItemPlan = Mapper.Map<MrpExItemPlan, MrpExItemPlan>(itemPlan);
                                newMrpExItemPlan.SectionId = sectionExPlan.Id;
                                // The item's section total scaled by this row's capacity share.
                                // Example: item total 200, capacity 450 and section total 1000
                                // give 90.
                                newMrpExItemPlan.Qty = totalPlanQty == 0 ? 0 : (itemMapQty.ValueOrDefault(newMrpExItemPlan.Item) * (shiftCapacityQty / totalPlanQty));
                                newMrpExItemPlan.CorrectionQty = newMrpExItemPlan.Qty * (sectionExPlan.Correction - 1);
                                // The item gets the same adjustment-to-quantity ratio as its
                                // section row, or 0 when the row's Qty is 0.
                                newMrpExItemPlan.AdjustQty = sectionExPlan.Qty == 0 ? 0 : (newMrpExItemPlan.Qty * (sectionExPlan.AdjustQty / sectionExPlan.Qty));
                                genericMgr.Create(newMrpExItemPlan);

                                sectionExPlan.AddMrpExPlanItem(newMrpExItemPlan);
                            }
                        }
                        else
                        {
                            // A virtual section has no real items. One item plan named after the
                            // section carries the whole TotalQty as plan and adjustment, with zero
                            // planned Qty.
                            var vitrualPlanItem = new MrpExItemPlan();
                            vitrualPlanItem.AdjustQty = sectionExPlan.TotalQty;
                            vitrualPlanItem.CorrectionQty = 0;
                            vitrualPlanItem.DateIndex = sectionExPlan.DateIndex;
                            vitrualPlanItem.Item = sectionExPlan.Section;
                            vitrualPlanItem.PlanQty = sectionExPlan.TotalQty;
                            vitrualPlanItem.PlanQtyRate = 1;
                            vitrualPlanItem.PlanVersion = sectionExPlan.PlanVersion;
                            vitrualPlanItem.ProductLine = sectionExPlan.ProductLine;
                            vitrualPlanItem.Qty = 0;
                            vitrualPlanItem.RateQty = 1;
                            vitrualPlanItem.Section = sectionExPlan.Section;
                            vitrualPlanItem.SectionId = sectionExPlan.Id;
                            vitrualPlanItem.UnitCount = 1;

                            genericMgr.Create(vitrualPlanItem);
                            sectionExPlan.AddMrpExPlanItem(vitrualPlanItem);
                        }

                    }
                    else
                    {
                        //修改的情况
                        var itemPlanListTemp = itemExPlanList.Where(p => p.SectionId == sectionExPlan.Id).Where(p => p.EffectiveDate <= p.DateTimeTo && p.EffectiveDate > p.DateTimeFrom);
                        foreach (var itemPlan in itemPlanListTemp)
                        {
                            itemPlan.Qty = totalPlanQty == 0 ? 0 : (itemMapQty.ValueOrDefault(itemPlan.Item) * (shiftCapacityQty / totalPlanQty));
                            itemPlan.CorrectionQty = itemPlan.Qty * (sectionExPlan.Correction - 1);
                            itemPlan.AdjustQty = sectionExPlan.Qty == 0 ? 0 : (itemPlan.Qty * (sectionExPlan.AdjustQty / sectionExPlan.Qty));
                            genericMgr.Update(itemPlan);

                            sectionExPlan.AddMrpExPlanItem(itemPlan);
                        }
                    }
                }
                #endregion
            }
            #endregion
            #endregion 按生产和下线速度等因数重新计算需求数

            #region 重新按工厂日历生成需求的[开始时间] [完成时间]
            //limits:
            //最新计划的 窗口时间+最短切换时间(换模 停线 开工 手工) 是新计划的开始时间
            //开始时间要在车间的工作日内
            //窗口时间是开始时间按照已分配班次 顺延工作日计算所得到的

            var plantFrom = genericMgr.FindById<FlowMaster>(firstSectionPlan.ProductLine).PartyFrom;
            // The calendar is read with margins of 4 days before the start and 14 days after the
            // week's end. This leaves room for plans that run past the week.
            var workCalendars = workingCalendarMgr.GetWorkingCalendarViewList(plantFrom, firstSectionPlan.ProductLine, dateFrom.AddDays(-4), dateTo.AddDays(14));
            // The start time is first moved onto a working period. The index of the matching
            // Work-type period then drives the scheduling. If no period matches, IndexOf returns
            // -1 and the plans are laid out without the calendar.
            dateFrom = workingCalendarMgr.GetStartTimeAtWorkingDate(dateFrom, plantFrom, firstSectionPlan.ProductLine, workCalendars);
            var firstPlanWorkCalendar = workCalendars.FirstOrDefault(d => d.DateFrom <= dateFrom && d.DateTo > dateFrom);
            var workCalendarArray = workCalendars.Where(p => p.Type == WorkingCalendarType.Work).ToArray();
            int workIndex = Array.IndexOf(workCalendarArray, firstPlanWorkCalendar);

            //Sequence系数
            var sectionPlanSequence = 10;
            // Section and item sequences are renumbered 10, 20, 30… in schedule order. The item
            // counter runs on across all section rows.
            var itemPlanSequence = 10;

            // Each row starts where the previous one ended, so the rows are laid back to back with
            // no gap between them.
            foreach (var newMrpExSectionPlan in newMrpExSectionPlanList)
            {
                newMrpExSectionPlan.Sequence = sectionPlanSequence;
                newMrpExSectionPlan.StartTime = dateFrom;
                // Example: ShiftQty 1.5 with 480-minute shifts needs 720 working minutes.
                var workMinutes = newMrpExSectionPlan.ShiftQty * shiftMinutes;//当前计划的工作分钟数

                if (workIndex >= 0 && workIndex < workCalendarArray.Length)
                {
                    //有工厂日历的
                    firstPlanWorkCalendar = workCalendarArray[workIndex];

                    // 首次工作日的时间段-首次的计划开始时间= 首次当前计划分钟数
                    var totalTimes = (firstPlanWorkCalendar.DateTo - dateFrom).TotalMinutes;
                    if (totalTimes >= workMinutes)
                    {
                        //当天工作时间大于等于 当前计划的工作分钟数
                        dateFrom = dateFrom.AddMinutes(workMinutes);
                    }
                    else
                    {
                        workMinutes -= totalTimes; //剩余工作时间
                        dateFrom = firstPlanWorkCalendar.DateTo; //从下一个时间开始分配

                        // dateFrom and workIndex are passed by reference. Whatever this call
                        // leaves in dateFrom becomes this row's window end and the next row's
                        // start.
                        GetExPlanWindowTime(workCalendarArray, workMinutes, ref dateFrom, ref workIndex);
                    }
                    newMrpExSectionPlan.WindowTime = dateFrom;
                }
                else
                {
                    //没有工厂日历的 直接顺延时间
                    newMrpExSectionPlan.WindowTime = dateFrom.AddMinutes(workMinutes);
                    dateFrom = newMrpExSectionPlan.WindowTime;
                }

                // Only rows that got item plans in the recalculation are renumbered here.
                if (newMrpExSectionPlan.MrpExItemPlanList != null)
                {
                    foreach (var itemPlan in newMrpExSectionPlan.MrpExItemPlanList)
                    {
                        itemPlan.Sequence = itemPlanSequence;
                        itemPlanSequence += 10;
                        genericMgr.Update(itemPlan);
                    }
                }

                genericMgr.Update(newMrpExSectionPlan);
                sectionPlanSequence += 10;
            }
            #endregion 按工厂日历生成需求的[开始时间] [完成时间]			

            //合并后 被删除的需求
            foreach (var deleteSectionPlan in deleteMrpExSectionPlanList)
            {
                // Rows absorbed by the merge are removed only after the survivors have been saved.
                genericMgr.Delete(deleteSectionPlan);
                // Only the deleted row's own item plans go; the surviving merged row keeps its
                // item plans, which now carry the merged quantities.
                var itemPlanListTemp = itemExPlanList.Where(p => p.SectionId == deleteSectionPlan.Id);
                foreach (var itemPlan in itemPlanListTemp)
                {
                    genericMgr.Delete(itemPlan);
                }
            }
        }

        #endregion 断面需求 调整

        #region 零件需求 调整


        /// <summary>
        /// Castle's Requires mode keeps all the item updates in one transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExItemPlanList(IList<MrpExItemPlan> mrpExItemPlanList)
        {
            foreach (var mrpExItemPlan in mrpExItemPlanList)
            {
                //调整数 = 微调后数值-需求数-校正数
                mrpExItemPlan.AdjustQty = mrpExItemPlan.CurrentQty - mrpExItemPlan.Qty - mrpExItemPlan.CorrectionQty;

                genericMgr.Update(mrpExItemPlan);
            }
        }


        #endregion 零件需求 调整
    }
}
