/*
 * Turns ship-plan demand on route flows into one MrpFiPlan row per flow detail, machine and day,
 * from the start of the target week up to a horizon of 15 to 30 days from today. Each row carries
 * machine capacity data from the MachineInstance records for that day. It also carries an
 * inventory figure: current stock, plus released shift-plan quantities before the target week,
 * minus remaining MrpPlan quantities in that span. Missing day or machine instances are added as
 * errors to the caller's businessException. Flow details with no machine are only logged, once
 * each. Rows are returned without being saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP.MD;
using System.Collections;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Persistence;
using com.Daldezo.Service.MRP;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.CodeMaster;
using com.Daldezo.Utility;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using log4net;
using Castle.Services.Transaction;

namespace com.Daldezo.Service.MRP.Impl
{
    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Shared logger for the MRP run; used here for progress steps and for flow details that
        /// have no machine.
        /// </summary>
        private static ILog logRunMrp = LogManager.GetLogger("MrpLog");

        #region 后加工计划

        private List<MrpFiPlan> GetMrpFiPlanList(IList<MrpShipPlan> shipPlanList,
            IList<MrpFlowDetail> mrpFlowDetailList, string dateIndex,
            IList<InventoryBalance> inventoryBalances, DateTime newPlanVersion, BusinessException businessException)
        {
            // Only route flow details with a positive weight count; ship plans on any other flow
            // are dropped from planList below.
            var fiFlowDetailDic = (from f in mrpFlowDetailList
                                   where f.ResourceGroup == ResourceGroup.Route && f.MrpWeight > 0
                                   group f by f.Flow into d
                                   select new { Key = d.Key, List = d }).ToDictionary(p => p.Key, p => p.List);

            // Sums balances across locations per item; for example, balances of 30 and 20 for one
            // item give Qty 50, and safe and max stock are summed the same way.
            var inventoryBalanceDic = (from p in inventoryBalances
                                       group p by p.Item into d
                                       select new { Key = d.Key, List = d })
                         .ToDictionary(d => d.Key, d => new { Qty = d.List.Sum(p => p.Qty), SafeStock = d.List.Sum(p => p.SafeStock), MaxStock = d.List.Sum(p => p.MaxStock) });

            // Start date of the target week; demand is taken from this date on, and the adjustment
            // queries below stop just before it.
            var dateFrom = DateTimeHelper.GetWeekIndexDateFrom(dateIndex);

            var weekIndex = DateTimeHelper.GetWeekOfYear(DateTime.Now);
            // Ordering by PlanVersion descending before taking First keeps the highest released
            // version for each week between the current week and the target week.
            var mrpPlanMasterList = (from x in genericMgr.FindAll<MrpPlanMaster>(" from MrpPlanMaster where ResourceGroup = ? and IsRelease=? and DateIndex>=? and DateIndex<? order by PlanVersion desc", new object[] { ResourceGroup.Route, true, weekIndex, dateIndex })
                                     group x by x.DateIndex into d
                                     select d.First()).ToList();

            var mrpSchedulingPlanList = new List<MrpFiShiftPlan>();
            foreach (var mrpPlanMaster in mrpPlanMasterList)
            {
                if (!string.IsNullOrWhiteSpace(mrpPlanMaster.DateIndex))
                {
                    // The window starts no earlier than today and spans seven days from that
                    // start. It is capped at dateFrom, so planned quantities from the target week
                    // or later are never counted twice.
                    var weekIndexDateFrom = DateTimeHelper.GetWeekIndexDateFrom(mrpPlanMaster.DateIndex).Date;
                    weekIndexDateFrom = weekIndexDateFrom > DateTime.Now.Date ? weekIndexDateFrom : DateTime.Now.Date;
                    var weekIndexDateTo = weekIndexDateFrom.AddDays(7);
                    weekIndexDateTo = weekIndexDateTo < dateFrom ? weekIndexDateTo : dateFrom;

                    var SchedulingPlanList = genericMgr.FindAll<MrpFiShiftPlan>
                        (" from MrpFiShiftPlan where PlanDate>=? and PlanDate<? and PlanVersion =?",
                        new object[] { weekIndexDateFrom, weekIndexDateTo, mrpPlanMaster.PlanVersion });

                    mrpSchedulingPlanList.AddRange(SchedulingPlanList);
                }
            }

            // Total released shift-plan quantity per item; it is added to stock when InvQty is
            // computed.
            var mrpSchedulingPlanDic = (from x in mrpSchedulingPlanList
                                        group x by x.Item)
                         .ToDictionary(d => d.Key, d => d.Sum(q => q.Qty));

            // Remaining quantity of existing plans between today and dateFrom, per item; it is
            // subtracted when InvQty is computed.
            var planDic = (from x in genericMgr.FindAll<MrpPlan>(" from MrpPlan where PlanDate>=? and PlanDate<? ", new object[] { DateTime.Now.Date, dateFrom })
                           group x by x.Item)
                         .ToDictionary(d => d.Key, d => d.Sum(q => q.LeftQty));

            logRunMrp.Info(string.Format("-{0} - 后加工排产数据准备 - 对象转换 按物料,天汇总数量", newPlanVersion));
            // Deferred query: demand from dateFrom on, grouped by flow, then summed per item and
            // calendar day. It is evaluated again on each Count, Max and foreach below.
            var planList = from d in shipPlanList
                           orderby d.Flow, d.StartTime
                           where d.Flow != null && fiFlowDetailDic.ContainsKey(d.Flow) && d.StartTime >= dateFrom
                           group d by new { d.Flow } into m
                           select new
                           {
                               Flow = m.Key.Flow,
                               List = from n in m
                                      group n by new { n.Item, PlanDate = n.StartTime.Date } into g1
                                      select new
                                      {
                                          Item = g1.Key.Item,
                                          PlanDate = g1.Key.PlanDate,
                                          Qty = g1.Sum(s => s.Qty),
                                      },
                           };

            logRunMrp.Info(string.Format("-{0} - 后加工排产数据准备 - 查询MachineInstance", newPlanVersion));
            var planFinishDate = String.Empty;
            // The latest demand date, or today when there is no demand, bounds the machine query.
            // Both ends are yyyy-MM-dd strings, which sort the same way as the dates they hold.
            if (planList.Count() > 0)
            {
                planFinishDate = planList.Max(p => p.List.Max(q => q.PlanDate)).ToString("yyyy-MM-dd");
            }
            else
            {
                planFinishDate = DateTime.Now.ToString("yyyy-MM-dd");
            }
            // Day-type machine instances, keyed by date string and then by machine code; where a
            // code repeats on one day, the first instance is kept.
            var machineDic = (from x in genericMgr.FindAll<MachineInstance>("from MachineInstance where DateType = ? and DateIndex between ? and ? ", new object[] { TimeUnit.Day, DateTime.Now.Date.ToString("yyyy-MM-dd"), planFinishDate })
                              group x by x.DateIndex into d
                              select new { Key = d.Key, List = d.GroupBy(p => p.Code).Select(b => b.First()).ToDictionary(p => p.Code, p => p) }).ToDictionary(d => d.Key, d => d.List);

            logRunMrp.Info(string.Format("-{0} - 后加工排产数据准备 - 补齐 MrpProdFiPlan", newPlanVersion));
            var FiPlanList = new List<MrpFiPlan>();
            var couldnotFindMachineList = new List<MrpFlowDetail>();
            foreach (var planRes in planList)
            {
                var flowDetailList = fiFlowDetailDic[planRes.Flow];
                // Anonymous-type keys compare by value, so the lookup built from a new anonymous
                // object further down finds the matching date and item.
                var reqDataDic = planRes.List.ToDictionary(d => new { PlanDate = d.PlanDate, Item = d.Item }, d => d.Qty);

                //取计划的最大时间，不满15天补足15天，超过30天只取30天
                var theMaxDate = planRes.List.Max(p => p.PlanDate);
                // Example: if the latest demand is today plus 10 days, the horizon becomes today
                // plus 15; if it is today plus 40, it is cut to today plus 30.
                if (theMaxDate < DateTime.Today.AddDays(15))
                {
                    theMaxDate = DateTime.Today.AddDays(15);
                }
                if (theMaxDate > DateTime.Today.AddDays(30))
                {
                    theMaxDate = DateTime.Today.AddDays(30);
                }

                // The end date is exclusive; if dateFrom is already past the horizon, this flow
                // yields no rows.
                for (DateTime day = dateFrom; day < theMaxDate; day = day.AddDays(1))
                {
                    // The key format must match the DateIndex strings used in the machine query.
                    var machineInstanceDic = machineDic.ValueOrDefault(day.ToString("yyyy-MM-dd"));
                    if (machineInstanceDic != null)
                    {
                        foreach (var flowDetail in flowDetailList)
                        {
                            // A flow detail is active on days in the half-open range from
                            // StartDate up to, but not including, EndDate.
                            if (flowDetail.StartDate <= day && flowDetail.EndDate > day)
                            {
                                if (!string.IsNullOrWhiteSpace(flowDetail.Machine))
                                {
                                    //mrpprodfiplan需要存储物料的库存 
                                    var machineRes = machineInstanceDic.ValueOrDefault(flowDetail.Machine);

                                    // The machine must have an instance on this exact day;
                                    // otherwise one error is added per flow detail per day.
                                    if (machineRes != null)
                                    {
                                        MrpFiPlan mrpFiPlan = new MrpFiPlan();
                                        mrpFiPlan.ProductLine = flowDetail.Flow;
                                        mrpFiPlan.Item = flowDetail.Item;
                                        mrpFiPlan.LocationTo = flowDetail.LocationTo;
                                        mrpFiPlan.LocationFrom = flowDetail.LocationFrom;
                                        mrpFiPlan.Bom = flowDetail.Bom;
                                        mrpFiPlan.PlanDate = day;
                                        mrpFiPlan.Machine = machineRes.Code;
                                        mrpFiPlan.MachineDescription = machineRes.Description;
                                        mrpFiPlan.Island = machineRes.Island;
                                        mrpFiPlan.IslandDescription = machineRes.IslandDescription;
                                        mrpFiPlan.MachineType = machineRes.MachineType;
                                        mrpFiPlan.ShiftQuota = machineRes.ShiftQuota;
                                        mrpFiPlan.ShiftType = machineRes.ShiftType;
                                        mrpFiPlan.WorkDayPerWeek = machineRes.NormalWorkDayPerWeek;
                                        mrpFiPlan.ShiftPerDay = machineRes.ShiftPerDay;
                                        mrpFiPlan.UnitCount = flowDetail.UnitCount;
                                        mrpFiPlan.MachineQty = machineRes.Qty;
                                        mrpFiPlan.IslandQty = machineRes.IslandQty;
                                        mrpFiPlan.IsRelease = machineRes.IsRelease;
                                        mrpFiPlan.PlanVersion = newPlanVersion;
                                        // A row is created for every active day, even one with no
                                        // demand; Qty is whatever the lookup returns for that date
                                        // and item.
                                        mrpFiPlan.Qty = reqDataDic.ValueOrDefault(new { PlanDate = day, Item = flowDetail.Item });
                                        // These defaults come from the flow detail and are
                                        // replaced by the summed inventory values when the item
                                        // has a balance.
                                        mrpFiPlan.SafeStock = flowDetail.SafeStock;
                                        mrpFiPlan.MaxStock = flowDetail.MaxStock;
                                        var inventoryRes = inventoryBalanceDic.ValueOrDefault(mrpFiPlan.Item);
                                        if (inventoryRes != null)
                                        {
                                            // Example: stock 100, plus released shift plans 40,
                                            // minus remaining plans 30, gives InvQty 110. When the
                                            // item has no balance, InvQty is left unset.
                                            mrpFiPlan.InvQty = inventoryRes.Qty + mrpSchedulingPlanDic.ValueOrDefault(mrpFiPlan.Item) - planDic.ValueOrDefault(mrpFiPlan.Item);
                                            mrpFiPlan.SafeStock = inventoryRes.SafeStock;
                                            mrpFiPlan.MaxStock = inventoryRes.MaxStock;
                                        }
                                        FiPlanList.Add(mrpFiPlan);

                                    }
                                    else
                                    {
                                        // Reported once for each flow detail and day where the
                                        // machine has no instance.
                                        businessException.AddMessage(new Message(MessageType.Error, "没有找到物料{0}的模具{1}", flowDetail.Item, flowDetail.Machine));
                                    }
                                }
                                else
                                {
                                    // The same flow detail is added again on each day it is
                                    // active.
                                    couldnotFindMachineList.Add(flowDetail);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reported once per flow and day, so a date with no machine instances can
                        // appear several times.
                        businessException.AddMessage(new Message(MessageType.Error, "没有找到此日期{0}的模具", day.ToString("yyyy-MM-dd")));
                    }
                }
            }
            // The repeats come from the same flowDetail object added on several days, so Distinct
            // logs each one once.
            foreach (var flowDetail in couldnotFindMachineList.Distinct())
            {
                logRunMrp.Info(string.Format("物料{0}在生产线{1}上没有维护模具", flowDetail.Item, flowDetail.Flow));
            }
            // The rows are only built here; saving them is left to the caller.
            return FiPlanList;
        }
        #endregion
    }
}
