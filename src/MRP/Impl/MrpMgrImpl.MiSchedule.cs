/*
 * Plans production for MI product lines by turning shipment demand into per-line, per-day plans,
 * rounding them to whole batches, checking them against line capacity and storing the result.
 * ScheduleMi first narrows the ship plans to MI flows and groups them by day and route. It moves
 * demand from discontinued items to their replacement items and joins the groups to flow details
 * to get each line's settings, then merges them into MrpMiPlan rows. It walks each line date by
 * date, carrying per-item inventory forward, adjusting quantities and adding capacity messages to
 * the passed BusinessException. Finally it numbers the plans after the highest stored id,
 * bulk-inserts plans and details, flushes the session and calls a stored procedure with the
 * snapshot time and plan version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Utility;
using AutoMapper;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Service.MRP;
using com.Daldezo.Entity.MRP;
using System.Collections;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.ACC;
using System.Net.Mail;
using Castle.Services.Transaction;
using com.Daldezo.Entity.MD;
using log4net;
using System.Data.SqlClient;
using System.Data;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.SYS;


namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Capacity problems are collected as messages in businessException instead of being
        /// thrown, and every MrpMiPlan produced is stamped with newPlanVersion; snapTime is used
        /// only as a stored procedure parameter.
        /// </summary>
        private void ScheduleMi(List<MrpShipPlan> mrpShipPlanList,
            IList<MrpFlowDetail> mrpFlowDetailList,
            Dictionary<string, double> inventoryBalanceDic,
            IList<ItemDiscontinue> itemDiscontinueList,
            DateTime snapTime,
            DateTime newPlanVersion,
            BusinessException businessException)
        {
            // Only MI flow details with a positive MrpWeight count; this one set decides which
            // ship plans are dropped below and supplies the line settings in the join.
            var miFlows = mrpFlowDetailList.Where(f => f.ResourceGroup == CodeMaster.ResourceGroup.MI && f.MrpWeight >0);
            // Reassigning the parameter on the next line filters only the local list; the caller's
            // list still holds its transfer plans.
            var miFlowCodes = miFlows.Select(t => t.Flow).Distinct();
            //减去MI下线库存
            mrpShipPlanList = mrpShipPlanList.Where(p => !(miFlowCodes.Contains(p.Flow) && p.OrderType == CodeMaster.OrderType.Transfer)).ToList();

            List<MrpShipPlan> mrpShipPlanListCopy = Mapper.Map<List<MrpShipPlan>, List<MrpShipPlan>>(mrpShipPlanList);

            logRunMrp.Info(String.Format("-{0} - Mi汇总ShipPlan-", newPlanVersion));
            // Times are cut to their date before grouping, so ship plans for the same route and
            // item on one day become one group whose Qty is their sum; e.g. 30 at 08:00 and 20 at
            // 14:00 give 50.
            List<MrpShipPlanGroup> miMrpShipPlanGroupList = mrpShipPlanListCopy
                .OrderBy(p => p.WindowTime).GroupBy(p => new
                {
                    WindowTime = p.WindowTime.Date,
                    StartTime = p.StartTime.Date,
                    p.Flow,
                    p.Item,
                    p.LocationFrom,
                    p.LocationTo,
                    p.OrderType,
                    p.ParentItem,
                    p.SourceFlow,
                    p.SourceParty
                })
                .Select(g => new MrpShipPlanGroup
                {
                    WindowTime = g.Key.WindowTime,
                    StartTime = g.Key.StartTime,
                    Flow = g.Key.Flow,
                    Item = g.Key.Item,
                    LocationFrom = g.Key.LocationFrom,
                    LocationTo = g.Key.LocationTo,
                    OrderType = g.Key.OrderType,
                    ParentItem = g.Key.ParentItem,
                    SourceFlow = g.Key.SourceFlow,
                    SourceParty = g.Key.SourceParty,
                    Qty = g.Sum(p => p.Qty)
                }).ToList();


            //add DisItem as MrpShipPlanGroup
            //减掉停产料的供应
            var groupDisShipPlanList = miMrpShipPlanGroupList.Where(p => itemDiscontinueList.Any(d => d.OldItem == p.Item)).ToList();

            // Each group whose item is an OldItem is flagged, and a twin with the replacement item
            // and the same Qty is appended; only unflagged groups reach the join, so that demand
            // is planned under the new item.
            foreach (var groupDisShipPlan in groupDisShipPlanList)
            {
                groupDisShipPlan.IsDiscontinueItem = true;
                // If several discontinue records share this OldItem, only the first one is used.
                var itemDiscontinue = itemDiscontinueList.Where(d => d.OldItem == groupDisShipPlan.Item).First();

                MrpShipPlanGroup disMrpShipPlanGroup = new MrpShipPlanGroup();
                disMrpShipPlanGroup.WindowTime = groupDisShipPlan.WindowTime;
                disMrpShipPlanGroup.StartTime = groupDisShipPlan.StartTime;
                disMrpShipPlanGroup.Flow = groupDisShipPlan.Flow;
                disMrpShipPlanGroup.Item = itemDiscontinue.Item;
                disMrpShipPlanGroup.LocationFrom = groupDisShipPlan.LocationFrom;
                disMrpShipPlanGroup.LocationTo = groupDisShipPlan.LocationTo;
                disMrpShipPlanGroup.OrderType = groupDisShipPlan.OrderType;
                disMrpShipPlanGroup.ParentItem = groupDisShipPlan.ParentItem;
                disMrpShipPlanGroup.SourceFlow = groupDisShipPlan.SourceFlow;
                disMrpShipPlanGroup.SourceParty = groupDisShipPlan.SourceParty;
                disMrpShipPlanGroup.Qty = groupDisShipPlan.Qty;
                disMrpShipPlanGroup.PlanVersion = newPlanVersion;
                disMrpShipPlanGroup.IsDiscontinueItem = false;
                miMrpShipPlanGroupList.Add(disMrpShipPlanGroup);
            }

            IList<HuToMapping> huToMappings = genericMgr.FindAll<HuToMapping>();

            // The left join followed by r != null keeps only groups with a matching MI flow detail
            // on Flow and Item, so it acts as an inner join; a group that matches two flow details
            // yields two plans.
            List<MrpMiPlan> miPlanList = (from q in miMrpShipPlanGroupList
                                              .Where(p => !p.IsDiscontinueItem)
                                              .OrderBy(p => p.Flow)
                                              .ThenBy(p => p.StartTime)
                                          join f in miFlows on new { q.Flow, q.Item } equals new { f.Flow, f.Item } into gj
                                          from r in gj.DefaultIfEmpty()
                                          where r != null
                                          select new MrpMiPlan()
                                          {
                                              ProductLine = q.Flow,
                                              Item = q.Item,
                                              PlanDate = q.StartTime.Date,
                                              Qty = q.Qty,
                                              Sequence = r.Sequence,
                                              UnitCount = r.UnitCount,
                                              MrpPriority = r.MrpPriority,
                                              MaxStock = r.MaxStock,
                                              SafeStock = r.SafeStock,
                                              LocationFrom = r.LocationFrom,
                                              LocationTo = r.LocationTo,
                                              Bom = r.Bom,
                                              BatchSize = r.BatchSize,
                                              ParentItem = q.ParentItem,
                                              SourceFlow = q.SourceFlow,
                                              SourceParty = q.SourceParty
                                          }).ToList();

            // HuTo is not set in the select above, so its default value goes into the key.
            // ParentItem, SourceFlow and SourceParty are kept only when all merged rows agree and
            // are null otherwise; e.g. source flows A and A keep A, while A and B give null.
            miPlanList = miPlanList.GroupBy(p => new
            {
                p.ProductLine,
                p.Item,
                p.HuTo,
                p.PlanDate,
                p.Sequence,
                p.UnitCount,
                p.MrpPriority,
                p.BatchSize,
                p.MaxStock,
                p.SafeStock,
                p.LocationFrom,
                p.LocationTo,
                p.Bom,
            }).Select(g => new MrpMiPlan
            {
                PlanVersion = newPlanVersion,
                ProductLine = g.Key.ProductLine,
                Item = g.Key.Item,
                HuTo = g.Key.HuTo,
                PlanDate = g.Key.PlanDate,
                Sequence = g.Key.Sequence,
                UnitCount = g.Key.UnitCount,
                MrpPriority = g.Key.MrpPriority,
                BatchSize = g.Key.BatchSize,
                MaxStock = g.Key.MaxStock,
                SafeStock = g.Key.SafeStock,
                LocationFrom = g.Key.LocationFrom,
                LocationTo = g.Key.LocationTo,
                Bom = g.Key.Bom,
                Qty = g.Sum(p => p.Qty),
                ParentItem = g.Select(p => p.ParentItem).Distinct().Count() == 1 ? g.FirstOrDefault().ParentItem : null,
                SourceFlow = g.Select(p => p.SourceFlow).Distinct().Count() == 1 ? g.FirstOrDefault().SourceFlow : null,
                SourceParty = g.Select(p => p.SourceParty).Distinct().Count() == 1 ? g.FirstOrDefault().SourceParty : null,
            }).OrderBy(p => p.PlanDate).ThenBy(p => p.ProductLine).ThenBy(p => p.Sequence)
            .ToList();

            var groupByitem = miPlanList.GroupBy(p => p.Item).ToList();

            //写入工作小时，计量单位

            foreach (var plan in groupByitem)
            {
                // WorkHour and UnitCount feed both the capacity and the used-minute formulas
                // below, so they must be set before the capacity loop runs.
                foreach (var miPlan in plan)
                {
                    var item = itemMgr.GetCacheItem(miPlan.Item);
                    miPlan.WorkHour = item.WorkHour;
                    miPlan.Uom = item.Uom;
                }
            }

            // Capacity for each date is three times this daily figure; e.g. a preference value of
            // 60 gives (480 - 60) * 3 = 1260 minutes. double.Parse throws if the stored preference
            // is not a number.
            var dailyMinutes = 480 - double.Parse(systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.MrpTaktTime, true));
            var mrpDay = 3;  //MRP跑三天
            var capacity = dailyMinutes * mrpDay;  //可用产能


            //按产线获取MRP计划
            var miPlanByProductLine = miPlanList.GroupBy(p => new { p.ProductLine }).Select(g => new
            {
                ProductLine = g.Key.ProductLine,
                List = g.ToList()
            }).ToList();

            // Inventory is kept per product line, so surplus on one line never offsets demand on
            // another, even for the same item.
            foreach (var pl in miPlanByProductLine)
            {
                //按时间获取MRP计划
                var miPlanByPlanDateList = pl.List.GroupBy(p => new { p.PlanDate })
                    .Select(g => new { PlanDate = g.Key.PlanDate, List = g.OrderByDescending(q => q.MrpPriority).ToList() })
                    .OrderBy(r => r.PlanDate)
                    .ToList();
                //记录库存变化
                var inventory = new Dictionary<string, double>();
                //按时间开始检测MRP计划投料是否合理
                foreach (var miPlanByPlanDate in miPlanByPlanDateList)
                {
                    // Used minutes restart at zero for each date, while capacity stays the same for
                    // every date.
                    double totalMinutes = 0;

                    // Plans are visited in descending MrpPriority, so higher-priority items use
                    // capacity first and later ones get a smaller cap.
                    foreach (var miPlan in miPlanByPlanDate.List)
                    {
                        if (!inventory.ContainsKey(miPlan.Item))
                        {
                            inventory.Add(miPlan.Item, 0);
                        }

                        var preInventory = inventory[miPlan.Item];

                        // The net requirement is demand minus carried inventory; e.g. Qty 100 with
                        // 40 carried gives 60, and with 120 carried gives -20.
                        var availableQty = 0 - (preInventory - miPlan.Qty);

                        // Turns the minutes left in capacity into units. For example, 600 minutes
                        // left, WorkHour 2 and UnitCount 10 give 600 / 2 * 10 = 3000 units, which
                        // then caps the net requirement.
                        var availableCapacityQty = (capacity - totalMinutes) / miPlan.WorkHour * miPlan.UnitCount;
                        availableQty = availableQty < availableCapacityQty ? availableQty : availableCapacityQty;

                        miPlan.AdjustQty = availableQty - miPlan.Qty;

                        // A negative TotalQty sets AdjustQty to -Qty, which cancels the plan's
                        // demand; the value is recomputed from targetQty further down.
                        if(miPlan.TotalQty < 0)
                        {
                            miPlan.AdjustQty = - miPlan.Qty;
                        }

                        // Logs hold the opening inventory, TotalQty, Qty and the closing stock
                        // before batch rounding, so each plan's result can be traced.
                        miPlan.Logs = String.Format(" 期初{0},待收:{1},待发:{2},期末:{3}",
                            inventory[miPlan.Item],
                            miPlan.TotalQty,
                            miPlan.Qty,
                            inventory[miPlan.Item] + miPlan.AdjustQty
                            );

                        // Rounds TotalQty up to whole batches of BatchSize * UnitCount, and
                        // rounding to two decimals first keeps a tiny excess from adding a batch.
                        // E.g. 125 with BatchSize 2 and UnitCount 50 gives ceil(1.25) * 100 = 200,
                        // while 100.4 rounds to 1.00 and stays at one batch, 100.
                        var targetQty = Math.Ceiling(Math.Round(miPlan.TotalQty / (miPlan.BatchSize * miPlan.UnitCount), 2))
                            * miPlan.BatchSize * miPlan.UnitCount;

                        miPlan.Logs += String.Format(" Round:前{0},后:{1}",
                            inventory[miPlan.Item] + miPlan.AdjustQty,
                            inventory[miPlan.Item] + targetQty - miPlan.Qty
                            );

                        // The rounded target replaces the capacity-capped adjustment, so AdjustQty
                        // ends as targetQty minus Qty.
                        miPlan.AdjustQty = targetQty - miPlan.Qty;

                        // The adjustment carries into the next date for the same item on this
                        // line, where it changes that date's net requirement.
                        inventory[miPlan.Item] += miPlan.AdjustQty;



                        // Minutes are TotalQty / UnitCount * WorkHour, the inverse of the capacity
                        // formula; e.g. 200 units with UnitCount 50 and WorkHour 3 use 12 minutes.
                        var usedMinutes = miPlan.TotalQty / miPlan.UnitCount * miPlan.WorkHour;


                        totalMinutes += usedMinutes;
                    }



                    // Both over-use and under-use are recorded as Error messages, with the gap in
                    // whole minutes; a date that uses exactly the capacity adds no message.
                    if (totalMinutes > capacity)
                    {
                        businessException.AddMessage(new Message(com.Daldezo.CodeMaster.MessageType.Error, "生产线{0}在时间{1}产能不足:缺口:{2}分钟",
                    pl.ProductLine,
                    miPlanByPlanDate.PlanDate.ToString("yyyy-MM-dd"),
                    (totalMinutes - capacity).ToString("0")));
                    }
                    if (totalMinutes < capacity)
                    {
                        businessException.AddMessage(new Message(com.Daldezo.CodeMaster.MessageType.Error, "生产线{0}在时间{1}产能剩余:{2}分钟",
                   pl.ProductLine,
                   miPlanByPlanDate.PlanDate.ToString("yyyy-MM-dd"),
                   (capacity - totalMinutes).ToString("0")));
                    }

                }
            }



            //载入实体NO
            var id = 0;
            // New ids continue after the highest stored MrpMiPlan id, or start at 1 when none is
            // found; the ids are set here, before the bulk insert.
            var lastMrpPlans = genericMgr.FindAll<MrpMiPlan>(" from MrpMiPlan Order by Id desc ", 0, 1);
            if (lastMrpPlans != null && lastMrpPlans.Count > 0)
            {
                id = lastMrpPlans.First().Id;
            }

            List<MrpMiPlanDetail> details = new List<MrpMiPlanDetail>();
            foreach (var miPlan in miPlanList)
            {
                id++;
                miPlan.Id = id;
                // Each detail takes its parent's new id as PlanId, so the details can be inserted
                // separately and still point at their plan.
                foreach (var detail in miPlan.MrpMiPlanDetailList)
                {
                    detail.PlanId = miPlan.Id;
                }

                details.AddRange(miPlan.MrpMiPlanDetailList);
            }

            // Plans are inserted before their details, and the session is flushed before the
            // stored procedure runs.
            genericMgr.BulkInsert(miPlanList);
            genericMgr.BulkInsert(details);

            genericMgr.FlushSession();

            SqlParameter[] spParm;
            #region SpParm
            // The stored procedure receives only the snapshot time and the plan version of this
            // run.
            spParm = new SqlParameter[2];
            spParm[0] = new SqlParameter("@SnapTime", snapTime);
            spParm[1] = new SqlParameter("@PlanVersion", newPlanVersion);
            #endregion

            //生成配货单
            genericMgr.ExecuteStoredProcedure("USP_Busi_MRP_ScheduleMi", spParm);
        }


    }
}
