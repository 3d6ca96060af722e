/*
 * Places MrpExShiftPlan records on a production line's working calendar and builds new ones.
 * AdjustMrpExShiftPlanWorkingCalendar loads one line's plans for the active plan version of a date
 * index. It keeps those whose MrpExOrder is still in Create status and lays them end to end
 * through the line's work periods in Sequence order, rewriting StartTime, Shift, WindowTime and
 * Sequence. When a run outlasts the current period, GetExPlanWindowTime carries the leftover
 * minutes into later work periods, sharing the time and period index with the caller by ref.
 * GetExShiftPlan separately builds one plan from a section plan and an item plan, with a window
 * time that ignores the calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Utility;
using Castle.Services.Transaction;
using com.Daldezo.Service.MRP;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.SCM;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.VIEW;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 时间排产
        /// <summary>
        /// All changes run in one transaction; the loaded entities are only modified here, and this
        /// method makes no save call itself.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExShiftPlanWorkingCalendar(string dateIndex, string flow)
        {
            // Only active date index rows count, and the first one's PlanVersion chooses which
            // plans are rescheduled.
            IList<MrpExDateIndex> mrpExDateIndexList = genericMgr.FindAll<MrpExDateIndex>("from MrpExDateIndex where DateIndex =? and IsActive=? ", new object[] { dateIndex, true });
            if (mrpExDateIndexList == null || mrpExDateIndexList.Count == 0)
            {
                throw new BusinessException("没有找到释放的生产单");
            }
            // The arguments are checked only after the date index query, so an empty dateIndex
            // that matches no row reaches the not-found error first.
            if (!string.IsNullOrEmpty(flow)
                    && !string.IsNullOrEmpty(dateIndex))
            {
                DateTime dateFrom = DateTimeHelper.GetWeekIndexDateFrom(dateIndex);
                // Scheduling never starts in the past: a week whose start is already over begins
                // now.
                dateFrom = dateFrom < DateTime.Now ? DateTime.Now : dateFrom;

                DateTime planVersion = mrpExDateIndexList.First().PlanVersion;

                string hql = "from MrpExShiftPlan where ProductLine = ? and DateIndex =? and PlanVersion = ? order by Sequence";
                List<Object> param = new List<Object>();
                param.Add(flow); param.Add(dateIndex); param.Add(planVersion);
                IList<MrpExShiftPlan> mrpExShiftPlanList = this.genericMgr.FindAll<MrpExShiftPlan>(hql, param.ToArray());

                // ToDictionary throws if two orders share a PlanNo, and the indexer below throws
                // if a plan has no order.
                var mrpExOrderListDic = this.genericMgr.FindAllIn<MrpExOrder>(" from MrpExOrder where PlanNo in(?",
                    mrpExShiftPlanList.Select(p => p.PlanNo).Distinct(), null).ToDictionary<MrpExOrder, string, MrpExOrder>(d => d.PlanNo, d => d);

                foreach (MrpExShiftPlan det in mrpExShiftPlanList)
                {
                    det.MrpExOrder = mrpExOrderListDic[det.PlanNo];
                }

                // Only plans whose order is still in Create status are moved; the rest keep their
                // times but are still used below to measure in-process work.
                var mrpExShiftPlans = mrpExShiftPlanList.Where(p => p.MrpExOrder.Status == CodeMaster.OrderStatus.Create).ToList();

                // The query already fixes one ProductLine, so this grouping yields at most one
                // group.
                var mrpExShiftPlanGroup = mrpExShiftPlans.GroupBy(p => p.ProductLine, (k, g) => new { Flow = k, List = g });

                foreach (var mrpExShiftPlanGroupFlow in mrpExShiftPlanGroup)
                {
                    int sequence = 10;
                    var partyFrom = genericMgr.FindById<FlowMaster>(mrpExShiftPlanGroupFlow.Flow).PartyFrom;
                    var inProcessMrpExOrder = mrpExOrderListDic.Select(p => p.Value).FirstOrDefault(p => p.Status == CodeMaster.OrderStatus.InProcess);
                    if (inProcessMrpExOrder != null)
                    {
                        // Minutes of the line's other INP plans, outside the running order, are
                        // queued after now, replacing the week-start value; e.g. two such plans of
                        // 90 and 30 minutes push the start to now plus 120 minutes.
                        var inProcessSum = mrpExShiftPlanList.Where(p => p.ProductLine == mrpExShiftPlanGroupFlow.Flow
                            && p.Status == CodeMaster.MrpShiftPlanStatus.INP
                            && p.PlanNo != inProcessMrpExOrder.PlanNo).Sum(p => (p.WindowTime - p.StartTime).TotalMinutes);
                        dateFrom = DateTime.Now.AddMinutes(inProcessSum);

                        // New sequences continue after the highest-sequenced INP plan, so a last
                        // INP sequence of 40 makes the first rescheduled plan 50.
                        var lastInProcessMrpExShiftPlan = mrpExShiftPlanList.Where(p => p.ProductLine == mrpExShiftPlanGroupFlow.Flow
                            && p.Status == CodeMaster.MrpShiftPlanStatus.INP)
                            .OrderBy(p => p.Sequence).LastOrDefault();
                        if (lastInProcessMrpExShiftPlan != null)
                        {
                            sequence = lastInProcessMrpExShiftPlan.Sequence + 10;
                        }
                    }

                    #region 计算每个排产计划的窗口时间
                    // The calendar runs from four days before to fourteen days after the start,
                    // which bounds how far plans can be placed.
                    IList<WorkingCalendarView> totalWorkingCalendarViewList = workingCalendarMgr.GetWorkingCalendarViewList(partyFrom, mrpExShiftPlanGroupFlow.Flow, dateFrom.AddDays(-4), dateFrom.AddDays(14));
                    dateFrom = workingCalendarMgr.GetStartTimeAtWorkingDate(dateFrom, partyFrom, mrpExShiftPlanGroupFlow.Flow, totalWorkingCalendarViewList);

                    var workingCalendarViewList = totalWorkingCalendarViewList.Where(p => p.Type == CodeMaster.WorkingCalendarType.Work).ToArray();

                    // Index, in the work-only array, of the period containing dateFrom; it is -1
                    // when none contains it, and then no plan gets new times.
                    var startIndex = Array.IndexOf(workingCalendarViewList, totalWorkingCalendarViewList.FirstOrDefault(p => p.DateFrom <= dateFrom
                        && dateFrom <= p.DateTo && p.Type == CodeMaster.WorkingCalendarType.Work));
                    // Holds the Section of the previous scheduled plan so switch time is charged
                    // once per change of section.
                    var currentSectionItem = string.Empty;
                    foreach (MrpExShiftPlan mrpExShiftPlanEntity in mrpExShiftPlanGroupFlow.List)
                    {
                        mrpExShiftPlanEntity.Sequence = sequence;

                        // Plans beyond the last work period, or on a line without work periods,
                        // keep their old times but still get a new sequence.
                        if (startIndex >= 0 && startIndex < workingCalendarViewList.Length)
                        {
                            var workingCalendarViewEntity = workingCalendarViewList[startIndex];

                            mrpExShiftPlanEntity.StartTime = dateFrom;

                            mrpExShiftPlanEntity.Shift = workingCalendarViewEntity.ShiftCode;

                            // Run minutes are Qty times RateQty divided by Speed; e.g. 500 × 1.2 /
                            // 10 gives 60 minutes.
                            double requireRunTime = mrpExShiftPlanEntity.Qty * mrpExShiftPlanEntity.RateQty / mrpExShiftPlanEntity.Speed;

                            // The first scheduled plan pays switch time unless its Section is
                            // empty, since the tracker starts empty.
                            if (currentSectionItem != mrpExShiftPlanEntity.Section)
                            {
                                requireRunTime = requireRunTime + mrpExShiftPlanEntity.SwitchTime;
                                currentSectionItem = mrpExShiftPlanEntity.Section;
                            }

                            // Minutes left in the current period from dateFrom; when the previous
                            // plan ended exactly at DateTo this is zero and the whole run spills
                            // on.
                            var periodMinutes = (workingCalendarViewEntity.DateTo - dateFrom).TotalMinutes;
                            if (periodMinutes >= requireRunTime)
                            {
                                dateFrom = dateFrom.AddMinutes(requireRunTime);
                            }
                            else
                            {
                                // E.g. with the period ending 12:00, dateFrom 10:00 and a
                                // 180-minute run, 120 minutes fit here and 60 carry over; a next
                                // period of 13:00 to 17:00 puts the window at 14:00.
                                requireRunTime = requireRunTime - periodMinutes;
                                dateFrom = workingCalendarViewEntity.DateTo;
                                GetExPlanWindowTime(workingCalendarViewList, requireRunTime, ref dateFrom, ref startIndex);
                            }

                            // dateFrom now holds this plan's end and becomes the next plan's
                            // start, and startIndex may have moved forward by ref.
                            mrpExShiftPlanEntity.WindowTime = dateFrom;
                        }

                        // Sequence steps by 10 for every plan in the group, scheduled or not.
                        sequence = sequence + 10;
                    }
                    #endregion
                }
            }
            else
            {
                throw new BusinessException("生产线和断面都不能为空");
            }
        }

        /// <summary>
        /// Recursive: each call advances one work period, so the depth grows with the number of
        /// periods a run spans. If the array runs out, dateFrom stays at the last period's DateTo,
        /// workIndex ends equal to the array length and the leftover minutes are dropped, so later
        /// plans in the caller keep their old times.
        /// </summary>
        private void GetExPlanWindowTime(WorkingCalendarView[] workingCalendarViewArray, double workMinutes, ref DateTime dateFrom, ref int workIndex)
        {
            workIndex = workIndex + 1;
            if (workIndex < workingCalendarViewArray.Length)
            {

                var workingCalendarViewEntity = workingCalendarViewArray[workIndex];
                // Unlike the caller, the full period length counts, since the run resumes at the
                // period's start.
                var periodMinutes = (workingCalendarViewEntity.DateTo - workingCalendarViewEntity.DateFrom).TotalMinutes;
                if (periodMinutes >= workMinutes)
                {

                    // The run ends inside this period, counted from its start, so a gap before
                    // the period's DateFrom is not worked.
                    dateFrom = workingCalendarViewEntity.DateFrom.AddMinutes(workMinutes);
                }
                else
                {
                    workMinutes = workMinutes - periodMinutes;
                    dateFrom = workingCalendarViewEntity.DateTo;
                    GetExPlanWindowTime(workingCalendarViewArray, workMinutes, ref dateFrom, ref workIndex);
                }
            }
        }
        #endregion

        #region 产生排产计划
        /// <summary>
        /// Returns a list of exactly one plan, whose quantity comes from qty rather than the item
        /// plan and whose times run straight on the clock from startTime.
        /// </summary>
        private List<MrpExShiftPlan> GetExShiftPlan(MrpExSectionPlan mrpExSectionPlan, MrpExItemPlan mrpExPlan, double qty, DateTime startTime, double requireTime
            , Dictionary<string, MrpFlowDetail> mrpFlowDetailDic, bool isFreeze, double switchTime = 0)
        {
            List<MrpExShiftPlan> list = new List<MrpExShiftPlan>();

            // Switch time is included both in the window and in ShiftQty.
            double runMinute = requireTime + switchTime;

            // Description and Uom come from the cached item, not from the item plan.
            var item = this.itemMgr.GetCacheItem(mrpExPlan.Item);

            MrpExShiftPlan mrpExShiftPlanDetail = new MrpExShiftPlan();
            mrpExShiftPlanDetail.PlanVersion = mrpExPlan.PlanVersion;
            mrpExShiftPlanDetail.PlanNo = mrpExSectionPlan.PlanNo;
            mrpExShiftPlanDetail.ItemId = mrpExPlan.Id;
            mrpExShiftPlanDetail.ProductLine = mrpExSectionPlan.ProductLine;
            mrpExShiftPlanDetail.DateIndex = mrpExPlan.DateIndex;
            mrpExShiftPlanDetail.Item = mrpExPlan.Item;
            mrpExShiftPlanDetail.ItemDescription = item.Description;
            mrpExShiftPlanDetail.TurnQty = mrpExSectionPlan.TurnQty;
            mrpExShiftPlanDetail.Qty = qty;
            mrpExShiftPlanDetail.UnitCount = mrpExPlan.UnitCount;
            mrpExShiftPlanDetail.Uom = item.Uom;
            mrpExShiftPlanDetail.RateQty = mrpExPlan.RateQty;
            mrpExShiftPlanDetail.StartTime = startTime;
            mrpExShiftPlanDetail.WindowTime = startTime.AddMinutes(runMinute);
            mrpExShiftPlanDetail.Section = mrpExPlan.Section;
            mrpExShiftPlanDetail.IsNew = false;
            mrpExShiftPlanDetail.Remark = mrpExSectionPlan.Remark;
            // PlanStartTime and PlanWindowTime keep these first times, while the calendar
            // adjustment rewrites only StartTime and WindowTime.
            mrpExShiftPlanDetail.PlanStartTime = mrpExShiftPlanDetail.StartTime;
            mrpExShiftPlanDetail.PlanWindowTime = mrpExShiftPlanDetail.WindowTime;
            // Effective speed is the section speed times its multiplier; e.g. 10 × 1.5 gives 15.
            mrpExShiftPlanDetail.Speed = mrpExSectionPlan.Speed * mrpExSectionPlan.SpeedTimes;
            mrpExShiftPlanDetail.SwitchTime = switchTime;
            var mrpFlowDetail = mrpFlowDetailDic.ValueOrDefault(mrpExPlan.Item);
            if (mrpFlowDetail == null)
            {

                logRunMrp.Warn(string.Format("在物流路线中{0}没有找到物料{1},CreaterExShiftPlanDetail", mrpExSectionPlan.ProductLine, mrpExPlan.Item));
                // When the item is not on the route, the first route detail supplies the locations,
                // or the flow master when the route has no details, and the item itself is used as
                // the BOM.
                mrpFlowDetail = mrpFlowDetailDic.Values.FirstOrDefault();
                mrpExShiftPlanDetail.Bom = mrpExPlan.Item;
            }
            else
            {
                mrpExShiftPlanDetail.Bom = mrpFlowDetail.Bom;
            }

            // mrpFlowDetail is null here only when the item is missing from the route and the
            // route dictionary is empty.
            if (mrpFlowDetail != null)
            {
                mrpExShiftPlanDetail.LocationFrom = mrpFlowDetail.LocationFrom;
                mrpExShiftPlanDetail.LocationTo = mrpFlowDetail.LocationTo;
            }
            else
            {
                FlowMaster flow = genericMgr.FindById<FlowMaster>(mrpExShiftPlanDetail.ProductLine);
                mrpExShiftPlanDetail.LocationFrom = flow.LocationFrom;
                mrpExShiftPlanDetail.LocationTo = flow.LocationTo;
            }
            //ShiftCode 班次名称
            mrpExShiftPlanDetail.Shift = mrpExSectionPlan.Shift;
            mrpExShiftPlanDetail.ShiftType = (int)mrpExSectionPlan.ShiftType;
            // 24 / ShiftType is used as hours per shift; e.g. ShiftType 2 and 360 run minutes give
            // 6 / 12 = 0.5 shifts.
            mrpExShiftPlanDetail.ShiftQty = runMinute / 60 / (24 / mrpExShiftPlanDetail.ShiftType);
            mrpExShiftPlanDetail.PlanDate = mrpExSectionPlan.PlanDate;
            mrpExShiftPlanDetail.IsFreeze = isFreeze;
            mrpExShiftPlanDetail.ProductType = mrpExSectionPlan.ProductType;

            list.Add(mrpExShiftPlanDetail);
            return list;
        }
        #endregion
    }
}
