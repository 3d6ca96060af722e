/*
 * Builds and adjusts extrusion plans per section, production line and week. GetMrpExSectionPlan
 * totals extrusion demand per week and section, then turns each of that section's weekly line
 * calendar entries into a plan with sequence 1. SplitMaxMrpExSectionPlan cuts plans above their
 * maximum lot into a first part and an appended second part with sequence 1000.
 * ScheduleMrpExSectionPlan fits one plan into the free time of its line's week, sharing the time
 * entries' UsedTime and a running remaining quantity across calls. MrpExPlanCeilingLotSize rounds
 * a quantity up to the minimum lot and to quarter-shift steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Service.MRP;
using com.Daldezo.Service.MRP.Impl;
using com.Daldezo.Utility;
using Castle.Services.Transaction;
using NHibernate.Linq;
using NHibernate.Stat;
using NHibernate.Criterion;
using com.Daldezo.Entity;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {

        #region MRP挤出计划排程

        /// <summary>
        /// 对某个断面进行排计划
        /// </summary>
        /// <param name="businessException"></param>
        /// <param name="exPlanTimes"></param>
        /// <param name="currentQty"></param>
        /// <param name="mrpExSectionPlans"></param>
        /// <param name="plan"></param>
        /// <returns></returns>
        private double ScheduleMrpExSectionPlan(BusinessException businessException, List<MrpExPlanTime> exPlanTimes,
            double currentQty, IEnumerable<MrpExSectionPlan> mrpExSectionPlans, MrpExSectionPlan plan)
        {
            // The time entry of the plan's line and week is used. No entry at all leaves the plan
            // unchanged and only records a message.
            var currExPlanTime = exPlanTimes.FirstOrDefault(e => e.ProductLine == plan.ProductLine && e.DateIndex == plan.DateIndex);

            if (currExPlanTime != null)
            {
                plan.UpTime = currExPlanTime.UpTime;
                // Only free time counts; once UsedTime has reached UpTime, the else branch cancels
                // the plan's quantity instead.
                if (currExPlanTime.UsedTime < currExPlanTime.UpTime)
                {
                    //可生产时间*量=新的生产量
                    var surplusQty = (currExPlanTime.UpTime - currExPlanTime.UsedTime) * plan.Speed * plan.SpeedTimes;
                    //新量和实际需求量比较，取较小的
                    var lastPlan = mrpExSectionPlans.Last();
                    // The running remaining quantity caps the grant only when the last plan in the
                    // sequence is on this plan's line; otherwise the plan's own TotalQty is the
                    // cap. mrpExSectionPlans must not be empty, since Last() throws on an empty
                    // sequence.
                    double currQty = lastPlan.ProductLine == plan.ProductLine ? currentQty : plan.TotalQty;
                    // Example: UpTime 1000, UsedTime 400, Speed 2 and SpeedTimes 1 give 1200. A
                    // cap of 500 lowers this to 500, and with Qty 450 and CorrectionQty 0,
                    // AdjustQty rises by 50.
                    surplusQty = surplusQty > currQty ? currQty : surplusQty;
                    //调整量=新量-计划量
                    plan.AdjustQty += surplusQty - plan.Qty - plan.CorrectionQty;
                    // The granted amount is taken off the running quantity that is returned to the
                    // caller. The UsedTime update below books this plan's run time plus its
                    // SwitchTime on the shared entry, so later plans for the same line and week
                    // see less free time.
                    currentQty -= surplusQty;
                    //已用时间=量/（速度*速度时间）+切换时间
                    currExPlanTime.UsedTime += (plan.TotalQty / (plan.Speed * plan.SpeedTimes)) + plan.SwitchTime;
                    plan.Logs += " 第一次分配" + plan.ApsPriority + (surplusQty - plan.Qty - plan.CorrectionQty);
                }
                else
                {
                    // Qty plus CorrectionQty is taken off through AdjustQty, cancelling the
                    // planned amount, while currentQty stays as it was.
                    plan.AdjustQty += -(plan.Qty + plan.CorrectionQty);//原有量减去
                    plan.Logs += " 没有工时" + (-(plan.Qty + plan.CorrectionQty));
                }
            }
            else
            {
                //没有找到此断面{0}的工作日历
                businessException.AddMessage("没有找到此断面{0}的工作日历", new string[] { plan.Section });
            }
            // When there is no time entry or no free time, currentQty comes back exactly as passed
            // in.
            return currentQty;
        }
        /// <summary>
        /// 按最小批量取整
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="lotSize">最小批量(时间)</param>
        /// <param name="qty"></param>
        /// <returns></returns>
        private double MrpExPlanCeilingLotSize(MrpExSectionPlan plan, double lotSize, double qty)
        {
            // Zero or negative quantities need no lot; they yield 0 without setting
            // CurrentSwitchTime.
            if (qty <= 0)
            {
                return 0;
            }

            // Economic plans run without switch time. CurrentSwitchTime is stored on the plan as a
            // side effect; it is added to the run time and taken off again at the end.
            if (plan.IsEconomic)
            {
                plan.CurrentSwitchTime = 0;
            }
            else
            {
                plan.CurrentSwitchTime = plan.SwitchTime;
            }

            //班次时间
            int shiftTime = (24 / (int)plan.ShiftType) * 60;
            //最小批量(数量)
            double minLotSize = lotSize * shiftTime;
            //所需时间(切换时间+本身生产时间)
            double qtyRunTime = (qty / (plan.Speed * plan.SpeedTimes)) + plan.CurrentSwitchTime;
            // minLotSize is lotSize shifts expressed in the same time unit as shiftTime, and it
            // raises any shorter run time to that length.
            qtyRunTime = qtyRunTime > minLotSize ? qtyRunTime : minLotSize;
            // Rounds up to quarter-shift steps. Rounding to two decimals first stops a tiny
            // floating excess from adding a whole extra step. Example: shiftTime 480 gives steps
            // of 120; qty 1000 at Speed 5, SpeedTimes 1 with switch time 30 needs 230, 230/120 is
            // 1.92, the ceiling is 2, so 240.
            qtyRunTime = Math.Ceiling(Math.Round(qtyRunTime / (shiftTime * 0.25), 2)) * (shiftTime * 0.25);
            // The switch time is removed before converting back to quantity, so the example yields
            // (240 - 30) * 5 = 1050.
            return (qtyRunTime - plan.CurrentSwitchTime) * plan.Speed * plan.SpeedTimes;
        }


        /// <summary>
        /// 断面的生产计划超出最大批量，需要拆计划
        /// </summary>
        /// <param name="sectionExPlanList"></param>
        private void SplitMaxMrpExSectionPlan(List<MrpExSectionPlan> sectionExPlanList)
        {
            // Second parts are collected here and appended after the loop, because adding to the
            // list while enumerating it would throw.
            var splitPlanList = new List<MrpExSectionPlan>();
            foreach (var sectionExPlan in sectionExPlanList)
            {
                // Sequence 1000 marks a second part, so parts already split are skipped, including
                // those appended by an earlier call.
                if (sectionExPlan.Sequence < 1000)
                {
                    // The cap is ShiftQuota times MaxLotSize, minus the quantity that would be
                    // produced during the switch time.
                    var maxQty = sectionExPlan.ShiftQuota * sectionExPlan.MaxLotSize - sectionExPlan.SwitchTime * sectionExPlan.Speed * sectionExPlan.SpeedTimes;
                    // A zero or negative cap turns splitting off for that plan.
                    if (sectionExPlan.TotalQty > 0 && maxQty > 0 && sectionExPlan.TotalQty > maxQty)
                    {
                        sectionExPlan.Sequence = 1;
                        sectionExPlan.PlanNo = GetExPlanNo(sectionExPlan, 1);
                        // Qty, CorrectionQty and AdjustQty are scaled by their shares of the old
                        // TotalQty, so both parts keep the same mix. For example, with TotalQty
                        // 3000, Qty 2400 and a cap of 2000, the first part gets Qty 1600 and the
                        // second part gets 800.
                        double total = sectionExPlan.TotalQty;
                        double qtypercent = sectionExPlan.Qty / total;
                        double correctPercent = sectionExPlan.CorrectionQty / total;
                        double adjustPercent = sectionExPlan.AdjustQty / total;
                        sectionExPlan.Qty = maxQty * qtypercent;
                        sectionExPlan.CorrectionQty = maxQty * correctPercent;
                        sectionExPlan.AdjustQty = maxQty * adjustPercent;
                        sectionExPlan.Logs += " 最大批量(1)" + (maxQty * adjustPercent);
                        // The copy is taken after the first part's quantities were rewritten, so
                        // its other fields match the first part and its quantities are set below.
                        var assistantPlan = AutoMapper.Mapper.Map<MrpExSectionPlan, MrpExSectionPlan>(sectionExPlan);
                        assistantPlan.Sequence = 1000;
                        // The whole remainder goes to a single second part, even when it still
                        // exceeds the cap.
                        double secondQty = total - maxQty;
                        assistantPlan.Qty = secondQty * qtypercent;
                        assistantPlan.CorrectionQty = secondQty * correctPercent;
                        assistantPlan.AdjustQty = secondQty * adjustPercent;
                        assistantPlan.PlanNo = GetExPlanNo(sectionExPlan, 2);
                        assistantPlan.Logs += " 最大批量(2)" + (secondQty * adjustPercent);
                        splitPlanList.Add(assistantPlan);
                    }
                }
            }
            sectionExPlanList.AddRange(splitPlanList);
        }

        public string GetExPlanNo(MrpExSectionPlan exSectionPlan, object sequence)
        {
            // Joins characters 2–3 and 5–6 of DateIndex, the sequence, the product line and the
            // section. DateIndex must have at least seven characters, or Substring throws.
            return exSectionPlan.DateIndex.Substring(2, 2)
                   + exSectionPlan.DateIndex.Substring(5, 2)
                   + sequence
                   + exSectionPlan.ProductLine
                   + exSectionPlan.Section;
        }

        /// <summary>
        /// 获取计算断面生产计划
        /// </summary>
        /// <param name="newPlanVersion"></param>
        /// <param name="exPlanList"></param>
        /// <param name="businessException"></param>
        /// <returns></returns>
        private List<MrpExSectionPlan> GetMrpExSectionPlan(DateTime newPlanVersion, IList<MrpExPlan> exPlanList, BusinessException businessException)
        {
            //挤出计划：取到某一天下每个品名的最早起始时间，该品名所有断面量的合计
            var tempMinExPlanList = from p in exPlanList
                                    group p by new { p.DateIndex, p.Section } into g
                                    select new
                                    {
                                        DateIndex = g.Key.DateIndex,
                                        Section = g.Key.Section,
                                        LatestStartTime = g.OrderBy(p => p.LatestStartTime).First().LatestStartTime,
                                        Qty = g.Sum(q => q.SectionQty),
                                    };
            // Materialises the grouping: one entry per week and section, with the summed
            // SectionQty and the earliest LatestStartTime.
            var minExPlanList = tempMinExPlanList.ToList();

            //断面排产计划
            var sectionExPlanList = new List<MrpExSectionPlan>();
            //获取生产线日历
            IList<ProdLineExInstance> prodLineExInstanceList = genericMgr.FindAll<ProdLineExInstance>
                     ("from ProdLineExInstance where DateType = ? and DateIndex between ? and ? ",
                     new object[] { TimeUnit.Week, exPlanList.Min(p => p.DateIndex), exPlanList.Max(p => p.DateIndex) });
            // Calendar entries are grouped by week and item. The lookup below builds an anonymous
            // key with the same property names and types, and such keys compare by value, so
            // Section matches Item.
            var prodLineExInstanceDictionary = prodLineExInstanceList.GroupBy(p =>
                new { p.DateIndex, p.Item }).ToDictionary(p => p.Key, p => p.Select(g => g)); //生产线日历详细Dictionary 
            foreach (var minExPlan in minExPlanList)
            {
                // When a section has no calendar entries for that week, it gets no plans and an
                // error is recorded with its code description.
                IEnumerable<ProdLineExInstance> detailList = prodLineExInstanceDictionary.ValueOrDefault(new { DateIndex = minExPlan.DateIndex, Item = minExPlan.Section });
                if (detailList != null)
                {
                    //取得当前断面所有APS优先级之和
                    var totalaps = detailList.Sum(p => (int)p.ApsPriority);
                    // Only Priority5 lines receive a share of the section's demand, in proportion
                    // to their Quota. For example, demand 900 with Priority5 quotas 2 and 1 gives
                    // 600 and 300. Other lines keep whatever quantities the mapping gave them.
                    var totalPriority5 = detailList.Where(p => p.ApsPriority == ApsPriorityType.Priority5).Sum(p => p.Quota);
                    //取得优先级之和
                    var totalQuota = detailList.Sum(p => p.Quota);
                    //分配计划量
                    foreach (var subPlan in detailList)
                    {
                        // Each calendar entry of the section becomes one plan, copied field by
                        // field by AutoMapper.
                        var sectionExPlan = AutoMapper.Mapper.Map<ProdLineExInstance, MrpExSectionPlan>(subPlan);
                        // A shift type of 0 means no shift setting, so 3 shifts are assumed.
                        if (sectionExPlan.ShiftType == 0)
                        {
                            sectionExPlan.ShiftType = ShiftType._3;
                        }
                        sectionExPlan.Section = minExPlan.Section;
                        if (subPlan.ApsPriority == ApsPriorityType.Priority5)
                        {
                            sectionExPlan.Qty = minExPlan.Qty * subPlan.Quota / totalPriority5;
                            
                            // Correction acts as a factor: a Correction of 1.1 on a Qty of 600
                            // gives a CorrectionQty of 60.
                            sectionExPlan.CorrectionQty = sectionExPlan.Qty * (sectionExPlan.Correction - 1);
                        }
                        sectionExPlan.DateIndex = minExPlan.DateIndex; //每天
                        sectionExPlan.PlanVersion = newPlanVersion; //排产时间
                        sectionExPlan.TotalAps = totalaps; //当天总优先级
                        sectionExPlan.TotalQuota = totalQuota; //当天总实际优先级
                        sectionExPlan.LatestStartTime = minExPlan.LatestStartTime; //挤出计划最早时间
                        sectionExPlan.PlanNo = this.GetExPlanNo(sectionExPlan, 1); //一条计划
                        sectionExPlan.Sequence = 1;                           //顺序
                        sectionExPlanList.Add(sectionExPlan);
                    }
                }
                else
                {
                    //没有找到断面:{0} 对应的挤出资源.
                    businessException.AddMessage(new Message(MessageType.Error, "没有找到断面:{0} 对应的挤出资源.", new string[] { itemMgr.GetCacheItem(minExPlan.Section).CodeDescription }));
                }
            }
            // Every returned plan has sequence 1; no plan is split here.
            return sectionExPlanList;
        }
        #endregion

    }
}
