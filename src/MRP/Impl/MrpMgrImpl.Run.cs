using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Utility;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Sequences of plan numbers: a split-off section plan is the second part of its plan.
        /// </summary>
        private static class planNoType
        {
            public const int Section = 2;
        }

        /// <summary>
        /// The production planned in a plan version from dateFrom up to dateTo, as ship plans on
        /// the given routes: its extrusion item plans by plan date and its finishing shift plans.
        /// </summary>
        private List<MrpShipPlan> GetProductPlanInList(MrpPlanMaster mrpPlanMaster, DateTime dateFrom, DateTime dateTo, IList<MrpFlowDetail> mrpFlowDetailList)
        {
            object[] values = new object[] { mrpPlanMaster.PlanVersion, dateFrom, dateTo };
            var productPlans = genericMgr.FindAll<MrpExItemPlan>("from MrpExItemPlan where PlanVersion = ? and PlanDate >= ? and PlanDate < ?", values)
                .Select(p => new { Flow = p.ProductLine, p.Item, StartTime = p.PlanDate, WindowTime = p.PlanDate, Qty = p.Qty + p.CorrectionQty + p.AdjustQty })
                .Concat(genericMgr.FindAll<MrpFiShiftPlan>("from MrpFiShiftPlan where PlanVersion = ? and PlanDate >= ? and PlanDate < ?", values)
                .Select(p => new { Flow = p.ProductLine, p.Item, p.StartTime, p.WindowTime, p.Qty }));
            var mrpFlowDetailDic = mrpFlowDetailList.GroupBy(f => new { f.Flow, f.Item }).ToDictionary(g => g.Key, g => g.First());

            List<MrpShipPlan> mrpShipPlanList = new List<MrpShipPlan>();
            foreach (var productPlan in productPlans)
            {
                MrpFlowDetail mrpFlowDetail = mrpFlowDetailDic.ValueOrDefault(new { productPlan.Flow, productPlan.Item });
                if (mrpFlowDetail != null)
                {
                    mrpShipPlanList.Add(new MrpShipPlan
                    {
                        Flow = productPlan.Flow,
                        OrderType = mrpFlowDetail.Type,
                        Item = productPlan.Item,
                        LocationFrom = mrpFlowDetail.LocationFrom,
                        LocationTo = mrpFlowDetail.LocationTo,
                        Bom = mrpFlowDetail.Bom,
                        StartTime = productPlan.StartTime,
                        WindowTime = productPlan.WindowTime,
                        Qty = productPlan.Qty,
                        SourceType = MrpSourceType.P,
                        MrpFlowDetail = mrpFlowDetail
                    });
                }
            }
            return mrpShipPlanList;
        }

        /// <summary>
        /// Walks from each demand back to its supply and collects the demands with every ship
        /// plan found on the way.
        /// </summary>
        private void IterateShipPlan(DateTime newPlanVersion, List<MrpShipPlan> mrpShipPlanList, MrpInContainer mrpInContainer,
            List<MrpFlowDetail> procurementFlowDetailList, List<MrpShipPlan> mrpShipPlanBag)
        {
            mrpInContainer.RouteFlowDetailDic = mrpInContainer.MrpFlowDetailDic;
            mrpInContainer.ProcurementFlowDetailDic = procurementFlowDetailList.GroupBy(p => p.Item).ToDictionary(d => d.Key, d => d.ToList());
            foreach (MrpShipPlan mrpShipPlan in mrpShipPlanList)
            {
                mrpShipPlanBag.Add(mrpShipPlan);
                CalNextReceivePlan(mrpInContainer, mrpShipPlanBag, mrpShipPlan, 0);
            }
            logRunMrp.Info(string.Format("-{0} - {1}个需求得到{2}个发货计划-", newPlanVersion, mrpShipPlanList.Count, mrpShipPlanBag.Count));
        }

        /// <summary>
        /// What a ship plan needs at its source location when it starts: a production plan the
        /// components of its BOM (not the section that its line extrudes), any other plan its own
        /// item. A need that a procurement route brings to that location is bought over it.
        /// Otherwise it is received over the routes into that location (CalNextShipPlan takes
        /// them from their source locations, given as ExtraLocationFrom), and with none it is
        /// reported there. The walk stops after 20 steps, which only a cycle of routes reaches.
        /// </summary>
        private void CalNextReceivePlan(MrpInContainer mrpInContainer, List<MrpShipPlan> mrpShipPlanBag, MrpShipPlan mrpShipPlan, int iterateCount)
        {
            // Bought plans, and plans with no route or no source location, need nothing further.
            if (mrpShipPlan.OrderType == OrderType.Procurement || mrpShipPlan.Flow == null || string.IsNullOrWhiteSpace(mrpShipPlan.LocationFrom))
            {
                return;
            }
            if (iterateCount >= 20)
            {
                mrpInContainer.BusinessException.AddMessage(new Message(MessageType.Error, "物料{0}在库位{1}的路线循环", mrpShipPlan.Item, mrpShipPlan.LocationFrom));
                return;
            }

            var needs = new List<KeyValuePair<string, double>>();
            if (mrpShipPlan.OrderType == OrderType.Production)
            {
                needs.AddRange(GetMrpBomList(mrpShipPlan.Item, mrpShipPlan.Bom ?? mrpShipPlan.Item, mrpShipPlan.StartTime, mrpInContainer.BusinessException, false)
                    .Where(b => !b.IsSection)
                    .Select(b => new KeyValuePair<string, double>(b.Item, mrpShipPlan.Qty * b.RateQty * (1 + b.ScrapPercentage))));
            }
            else
            {
                needs.Add(new KeyValuePair<string, double>(mrpShipPlan.Item, mrpShipPlan.Qty));
            }

            string location = mrpShipPlan.LocationFrom;
            foreach (var need in needs)
            {
                List<MrpFlowDetail> routesInto = (mrpInContainer.RouteFlowDetailDic.ValueOrDefault(need.Key) ?? new List<MrpFlowDetail>())
                    .Where(p => p.LocationTo == location).ToList();
                MrpReceivePlan receivePlan = new MrpReceivePlan
                {
                    OrderType = mrpShipPlan.OrderType,
                    Item = need.Key,
                    LocationFrom = location,
                    ExtraLocationFrom = string.Join("|", routesInto.Select(p => p.LocationFrom).Distinct()),
                    ReceiveTime = mrpShipPlan.StartTime,
                    Qty = need.Value,
                    SourceType = mrpShipPlan.SourceType,
                    SourceId = mrpShipPlan.SourceId,
                    SourceParty = mrpShipPlan.SourceParty,
                    SourceFlow = mrpShipPlan.Flow,
                    ParentItem = mrpShipPlan.Item
                };

                List<MrpFlowDetail> procurementFlowDetails = (mrpInContainer.ProcurementFlowDetailDic.ValueOrDefault(need.Key) ?? new List<MrpFlowDetail>())
                    .Where(p => p.LocationTo == location).ToList();
                double totalWeight = procurementFlowDetails.Sum(p => p.MrpWeight);
                if (totalWeight > 0)
                {
                    // Bought over the procurement routes by their weights, ordered their lead time
                    // (hours) before it is needed.
                    foreach (MrpFlowDetail flowDetail in procurementFlowDetails)
                    {
                        mrpShipPlanBag.Add(new MrpShipPlan
                        {
                            Flow = flowDetail.Flow,
                            OrderType = flowDetail.Type,
                            Item = need.Key,
                            LocationFrom = flowDetail.LocationFrom,
                            LocationTo = flowDetail.LocationTo,
                            StartTime = receivePlan.ReceiveTime.AddHours(-flowDetail.LeadTime),
                            WindowTime = receivePlan.ReceiveTime,
                            Qty = receivePlan.Qty * flowDetail.MrpWeight / totalWeight,
                            SourceType = receivePlan.SourceType,
                            SourceId = receivePlan.SourceId,
                            SourceParty = receivePlan.SourceParty,
                            SourceFlow = receivePlan.SourceFlow,
                            ParentItem = receivePlan.ParentItem,
                            MrpFlowDetail = flowDetail
                        });
                    }
                    continue;
                }

                MrpInContainer receiveContainer = new MrpInContainer
                {
                    MrpFlowDetailDic = new Dictionary<string, List<MrpFlowDetail>> { { need.Key, routesInto } },
                    RouteFlowDetailDic = mrpInContainer.RouteFlowDetailDic,
                    ProcurementFlowDetailDic = mrpInContainer.ProcurementFlowDetailDic,
                    BusinessException = mrpInContainer.BusinessException,
                    ResourceGroup = mrpInContainer.ResourceGroup
                };
                CalNextShipPlan(receiveContainer, mrpShipPlanBag, receivePlan, iterateCount + 1);
            }
        }

        /// <summary>
        /// The lines of a BOM valid at the date. No line is an error unless isAllowEmpty.
        /// </summary>
        private IList<MrpBom> GetMrpBomList(string item, string bom, DateTime effectiveDate, BusinessException businessException, bool isAllowEmpty)
        {
            IList<MrpBom> mrpBomList = genericMgr.FindAll<MrpBom>("from MrpBom where Bom = ? and StartDate <= ? and (EndDate is null or EndDate > ?)",
                new object[] { bom, effectiveDate, effectiveDate });
            if (mrpBomList.Count == 0 && !isAllowEmpty)
            {
                businessException.AddMessage(new Message(MessageType.Error, "没有找到物料{0}的Bom{1}", item, bom));
            }
            return mrpBomList;
        }

        /// <summary>
        /// Stores the daily ship plans of the run.
        /// </summary>
        private void CreateShipPlan(List<MrpShipPlanGroup> mrpShipPlanGroupList)
        {
            genericMgr.BulkInsert(mrpShipPlanGroupList.Select(g => new MrpShipPlan
            {
                PlanVersion = g.PlanVersion,
                Flow = g.Flow,
                OrderType = g.OrderType,
                Item = g.Item,
                LocationFrom = g.LocationFrom,
                LocationTo = g.LocationTo,
                StartTime = g.StartTime,
                WindowTime = g.WindowTime,
                Qty = g.Qty,
                IsMes = g.IsMes
            }).ToList());
        }

        /// <summary>
        /// Adds the transfer ship plans of the newest released plan of the resource group.
        /// </summary>
        private void GetLastReleaseTransferShipPlanGroup(ResourceGroup resourceGroup, List<MrpShipPlanGroup> mrpShipPlanGroupList)
        {
            MrpPlanMaster mrpPlanMaster = genericMgr.FindAll<MrpPlanMaster>("from MrpPlanMaster where IsRelease = ? and ResourceGroup = ? order by PlanVersion desc",
                new object[] { true, resourceGroup }, 0, 1).FirstOrDefault();
            if (mrpPlanMaster != null)
            {
                mrpShipPlanGroupList.AddRange(genericMgr.FindAll<MrpShipPlan>("from MrpShipPlan where PlanVersion = ? and OrderType in (?, ?)",
                    new object[] { mrpPlanMaster.PlanVersion, OrderType.Transfer, OrderType.SubContractTransfer })
                    .Select(p => new MrpShipPlanGroup
                    {
                        PlanVersion = p.PlanVersion,
                        Flow = p.Flow,
                        OrderType = p.OrderType,
                        Item = p.Item,
                        LocationFrom = p.LocationFrom,
                        LocationTo = p.LocationTo,
                        StartTime = p.StartTime,
                        WindowTime = p.WindowTime,
                        Qty = p.Qty,
                        IsMes = p.IsMes
                    }));
            }
        }

        /// <summary>
        /// Schedules the finishing machines day by day from the daily plans of GetMrpFiPlanList.
        /// An item's stock starts at InvQty; each day its demand takes from it and its output adds
        /// to it. Each machine makes one item a day, the one furthest below its safe stock that
        /// MonitorInv lets it keep or start making, with the free machines of its island
        /// (GetMachineQty) at the shift quota. The output is dealt over the shifts, sequenced and
        /// stored with the daily plans.
        /// </summary>
        private void ScheduleFi(List<MrpShipPlan> mrpShipPlanList, IList<MrpFlowDetail> mrpFlowDetailList, string dateIndex,
            IList<InventoryBalance> inventoryBalanceList, DateTime snapTime, DateTime newPlanVersion, BusinessException businessException)
        {
            List<MrpFiPlan> mrpFiPlanList = GetMrpFiPlanList(mrpShipPlanList, mrpFlowDetailList, dateIndex, inventoryBalanceList, newPlanVersion, businessException);
            IList<ShiftDetail> shiftDetailList = genericMgr.FindAll<ShiftDetail>("from ShiftDetail where Shift like ? order by Shift", "FI%");
            Dictionary<string, double> invQtyDic = mrpFiPlanList.GroupBy(p => p.Item).ToDictionary(g => g.Key, g => g.First().InvQty);

            List<MrpFiShiftPlan> mrpFiShiftPlanList = new List<MrpFiShiftPlan>();
            foreach (List<MrpFiPlan> dayPlanList in mrpFiPlanList.GroupBy(p => p.PlanDate).OrderBy(g => g.Key).Select(g => g.ToList()))
            {
                // Every machine row of an item carries the item's demand of the day.
                foreach (var itemPlans in dayPlanList.GroupBy(p => p.Item))
                {
                    invQtyDic[itemPlans.Key] -= itemPlans.First().Qty;
                }
                foreach (MrpFiPlan mrpFiPlan in dayPlanList)
                {
                    mrpFiPlan.CurrentInvQty = invQtyDic[mrpFiPlan.Item];
                }

                foreach (List<MrpFiPlan> machinePlanList in dayPlanList.GroupBy(p => p.Machine).Select(g => g.OrderBy(p => p.CurrentInvQty - p.SafeStock).ToList()))
                {
                    foreach (MrpFiPlan mrpFiPlan in machinePlanList)
                    {
                        int monitor = MonitorInv(machinePlanList, mrpFiPlan, businessException);
                        if (monitor == 1 || monitor == -2)
                        {
                            continue;
                        }
                        mrpFiPlan.OccupyIslandQty = GetMachineQty(dayPlanList, mrpFiPlan);
                        if (mrpFiPlan.OccupyIslandQty > 0)
                        {
                            mrpFiPlan.TotalQty = mrpFiPlan.OccupyIslandQty * mrpFiPlan.ShiftQuota * mrpFiPlan.ShiftPerDay;
                            invQtyDic[mrpFiPlan.Item] += mrpFiPlan.TotalQty;
                            mrpFiPlan.CurrentInvQty = invQtyDic[mrpFiPlan.Item];
                            mrpFiShiftPlanList.AddRange(GetFiShiftPlanList(shiftDetailList, new List<MrpFiPlan> { mrpFiPlan }, snapTime));
                        }
                        break;
                    }
                }
            }

            SequenceFiShiftPlan(mrpFiShiftPlanList, mrpFlowDetailList);
            genericMgr.BulkInsert(mrpFiPlanList);
            genericMgr.BulkInsert(mrpFiShiftPlanList);
        }
    }
}
