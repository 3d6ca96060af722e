/*
 * Expands a plan into section demand per item and week, then spreads section plans back over their
 * items. GetMrpExPlan groups shipment plans inside a two-week horizon by item and week. For the
 * current week it nets that demand against stock, planned receipts, planned shipments and safe
 * stock, scales it by the item's section BOM, and walks daily demand to find a latest start date;
 * it bulk-inserts every row and returns only rows with a section. GetMrpExItemPlanList takes those
 * rows with section plans keyed by the same DateIndex and Section, saves item rows of old section
 * plans again, and builds new item rows that split each row's NetQty by each section plan's share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Persistence;
using com.Daldezo.Utility;
using Castle.Services.Transaction;
using NHibernate;
using NHibernate.Criterion;
using System.Collections;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.CodeMaster;
using log4net;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity;
using System.IO;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        private List<MrpExPlan> GetMrpExPlan(MrpPlanMaster mrpPlanMaster, IList<MrpShipPlanGroup> groupShipPlans,
                                                IList<MrpFlowDetail> mrpFlowDetailList, IList<InventoryBalance> inventoryBalanceList,
                                                                                    DateTime newPlanVersion, string weekIndex, BusinessException businessException)
        {
            // Stock per item is the sum of Qty over all its balances, but SafeStock is taken from
            // the first balance only.
            var inventoryDic = inventoryBalanceList.GroupBy(p => p.Item).ToDictionary(d => d.Key, d => new { InvQty = d.Sum(b => b.Qty), SafeStock = d.First().SafeStock });

            var planDateFrom = DateTimeHelper.GetWeekIndexDateFrom(weekIndex);
            // The parameter is overwritten here, so every later dictionary and the week filter see
            // only ship plans up to day 13 after the week start.
            groupShipPlans = groupShipPlans.Where(p => p.WindowTime <= planDateFrom.AddDays(13))
                                            .ToList();

            // Groups keep first-seen order, so rows follow Flow then StartTime; StartTime becomes
            // the latest date in the group. The current week's row is always kept; a row of
            // another week is kept only when the item has zero quantity windowed after day 7.
            var mrpExPlanList = groupShipPlans.OrderBy(p => p.Flow).ThenBy(p => p.StartTime)
                                                .GroupBy(p => new { Item = p.Item, DateIndex = DateTimeHelper.GetWeekOfYear(p.StartTime.Date) })
                                                .Select(g => new MrpExPlan
                                                {
                                                    Item = g.Key.Item,
                                                    DateIndex = g.Key.DateIndex,
                                                    ItemQty = g.Sum(s => s.Qty),
                                                    StartTime = g.Max(s => s.StartTime.Date),
                                                    UnitCount = Convert.ToDouble(itemMgr.GetCacheItem(g.Key.Item).UnitCount)
                                                }).Where(p => p.DateIndex == weekIndex || groupShipPlans.Where(g => g.Item == p.Item && g.WindowTime > planDateFrom.AddDays(7)).Sum(b=>b.Qty) == 0).ToList();

            // Planned receipts are gathered from today; the next step cuts them at the same day 13
            // horizon and sums them per item.
            var mrpShipPlanlist = GetProductPlanInList(mrpPlanMaster, DateTime.Today, planDateFrom, mrpFlowDetailList);

            var planInDic = mrpShipPlanlist.Where(p => p.WindowTime <= planDateFrom.AddDays(13))
                                            .GroupBy(p => p.Item).ToDictionary(d => d.Key, d => d.Sum(q => q.Qty));

            // Planned out is what ships before the planning week, as planned in is what comes in
            // before it.
            var planOutDic = groupShipPlans.Where(p => p.WindowTime < planDateFrom)
                                            .GroupBy(p => p.Item).ToDictionary(d => d.Key, d => d.Sum(q => q.Qty));

            // Only shipments from the week start onward feed the daily walk below, while earlier
            // ones count as planned out.
            var groupShipPlanDic = groupShipPlans.Where(p => p.WindowTime >= planDateFrom)
                                            .GroupBy(p => p.Item).ToDictionary(d => d.Key, d => d.ToList());

            foreach (MrpExPlan mrpExPlan in mrpExPlanList)
            {
                var mrpBomList = GetMrpBomList(mrpExPlan.Item, mrpExPlan.Item, mrpExPlan.StartTime, businessException, true);

                // Only the first section entry of the BOM is used for rate, scrap and section.
                var sectionBom = mrpBomList.FirstOrDefault(p => p.IsSection);

                if (sectionBom != null)
                {
                    var invPair = inventoryDic.ValueOrDefault(mrpExPlan.Item);
                    // With no balance for the item, InvQty and SafeStock keep the values they
                    // already had.
                    if (invPair != null)
                    {
                        mrpExPlan.InvQty = invPair.InvQty;
                        mrpExPlan.SafeStock = invPair.SafeStock;
                    }

                    var planIn = planInDic.ValueOrDefault(mrpExPlan.Item);
                    mrpExPlan.PlanInQty = planIn;

                    var planOut = planOutDic.ValueOrDefault(mrpExPlan.Item);

                    // Scrap inflates both planned out and demand: with ScrapPercentage 0.05,
                    // ItemQty 100 becomes 105 and PlanOutQty 10 becomes 10.5.
                    mrpExPlan.PlanOutQty = planOut * (1 + sectionBom.ScrapPercentage);
                    mrpExPlan.ItemQty = mrpExPlan.ItemQty * (1 + sectionBom.ScrapPercentage);

                    mrpExPlan.Section = sectionBom.Item;
                    mrpExPlan.RateQty = sectionBom.RateQty;

                    if (mrpExPlan.DateIndex == weekIndex)
                    {
                        // Example: 105 - (40 + 20 - 10.5) + 15 = 70.5. Other weeks skip netting
                        // and use gross demand.
                        mrpExPlan.NetQty = mrpExPlan.ItemQty - (mrpExPlan.InvQty
                                                                               + mrpExPlan.PlanInQty
                                                                               - mrpExPlan.PlanOutQty) + (mrpExPlan.SafeStock);
                    }
                    else
                    {
                        mrpExPlan.NetQty = mrpExPlan.ItemQty;
                    }

                    // Zero or negative net gives no section quantity; otherwise 70.5 with RateQty
                    // 2 gives 141.
                    if (mrpExPlan.NetQty <= 0)
                    {
                        mrpExPlan.SectionQty = 0;
                    }
                    else
                    {
                        mrpExPlan.SectionQty = mrpExPlan.RateQty * mrpExPlan.NetQty;
                    }

                    mrpExPlan.PlanVersion = newPlanVersion;

                    // MaxValue stays on rows of later weeks, which get no computed start; in the
                    // sort of the second method they come after dated rows.
                    mrpExPlan.LatestStartTime = DateTime.MaxValue;

                    if (mrpExPlan.DateIndex == weekIndex)
                    {
                        var groupShipPlanList = groupShipPlanDic.ValueOrDefault(mrpExPlan.Item) ?? new List<MrpShipPlanGroup>();
                        // Daily demand keyed by window date, used to draw down projected stock.
                        var tempDic = groupShipPlanList.GroupBy(p => p.WindowTime.Date)
                                                        .ToDictionary(d => d.Key, d => d.Sum(q => q.Qty));

                        mrpExPlan.LatestStartTime = planDateFrom;
                        var toDate = planDateFrom.AddDays(14);
                        // Projected stock at week start: stock plus receipts minus earlier
                        // shipments.
                        mrpExPlan.CurrentQty = mrpExPlan.InvQty + mrpExPlan.PlanInQty - mrpExPlan.PlanOutQty;
                        // Steps day by day for at most 14 days, stopping once stock falls to safe
                        // stock. Example: stock 50, safe stock 15, demand 20 on each of the first
                        // two days gives 30, then 10, and the loop stops at day 2; if stock never
                        // drops that low it ends at day 14.
                        while (mrpExPlan.LatestStartTime < toDate)
                        {
                            if (mrpExPlan.CurrentQty <= mrpExPlan.SafeStock)
                            {
                                break;
                            }

                            mrpExPlan.CurrentQty = mrpExPlan.CurrentQty - tempDic.ValueOrDefault(mrpExPlan.LatestStartTime);
                            mrpExPlan.LatestStartTime = mrpExPlan.LatestStartTime.AddDays(1);
                        }

                        var itemInfo = itemMgr.GetCacheItem(mrpExPlan.Item);
                        // The found day is pulled back two days for IOC items and one day for all
                        // others, so the example above ends at day 0 or day 1.
                        if (itemInfo.ItemOption == ItemOption.IOC)
                        {
                            mrpExPlan.LatestStartTime = mrpExPlan.LatestStartTime.AddDays(-2);
                        }
                        else
                        {
                            mrpExPlan.LatestStartTime = mrpExPlan.LatestStartTime.AddDays(-1);
                        }
                    }
                }
                else
                {
                    // Items without a section still get a version and MaxValue start so they can
                    // be inserted; the error is collected rather than thrown.
                    mrpExPlan.PlanVersion = newPlanVersion;
                    mrpExPlan.LatestStartTime = DateTime.MaxValue;
                    businessException.AddMessage(new Message(MessageType.Error, "没有找到物料:{0}对应的断面.", mrpExPlan.Item));
                }
            }

            // All rows are inserted, including those with no section, but only sectioned rows are
            // returned.
            genericMgr.BulkInsert(mrpExPlanList);
            return mrpExPlanList.Where(p => !string.IsNullOrWhiteSpace(p.Section)).ToList();

        }

        private IList<MrpExItemPlan> GetMrpExItemPlanList(IList<MrpExSectionPlan> sectionExPlanList,
                                                              IList<MrpExPlan> exPlanList)
        {
            var result = new List<MrpExItemPlan>();

            // Old section plans are not recalculated: their existing item rows are pointed at the
            // section plan's Id and created again, and are not added to the result.
            var oldSectionExPlanList = sectionExPlanList.Where(p => p.IsOld).ToList();

            foreach (var oldSectionExPlan in oldSectionExPlanList)
            {
                if (oldSectionExPlan.MrpExItemPlanList != null)
                {
                    foreach (var exItemPlan in oldSectionExPlan.MrpExItemPlanList)
                    {
                        exItemPlan.SectionId = oldSectionExPlan.Id;
                        genericMgr.Create(exItemPlan);
                    }
                }
            }

            var waitCalculateSectionExPlanList = sectionExPlanList
               .Where(p => !p.IsOld).ToList();

            var waitSectionByDateIndexList = waitCalculateSectionExPlanList
                .GroupBy(p => p.DateIndex, (k, g) => new { k, g }).ToList();

            // Ex plans keyed by week; the indexer below throws if a new section plan's week has no
            // ex plan at all.
            var exPlanDic = exPlanList.GroupBy(p => p.DateIndex, (k, g) => new { k, g })
                                      .ToDictionary(d => d.k, d => d.g);

            foreach (var waitSectionByDateIndex in waitSectionByDateIndexList)
            {
                var exPlanListQuery = exPlanDic[waitSectionByDateIndex.k];

                var waitSectionBySectionList = waitSectionByDateIndex.g
                                                    .GroupBy(p => p.Section, (k, g) => new { k, g }).ToList();

                // Within the week, ex plans are grouped again by section to match the section
                // plans.
                var exPlanBySectionDic = exPlanListQuery.GroupBy(p => p.Section, (k, g) => new { k, g })
                                                        .ToDictionary(d => d.k, d => d.g);

                foreach (var waitSectionBySection in waitSectionBySectionList)
                {
                    // The denominator is the total Qty of all new section plans for this section
                    // and week, so shares across them add up to the ex plan's NetQty.
                    var sectionQtyTotal = waitSectionBySection.g.Sum(p => p.Qty);

                    if (exPlanBySectionDic.ContainsKey(waitSectionBySection.k))
                    {
                        var exPlanBySectionQuery = exPlanBySectionDic[waitSectionBySection.k]
                                                            .OrderBy(p => p.LatestStartTime);

                        // Every section plan gets one row per ex plan of its section; Sequence
                        // restarts at 10 for each section plan and rises by 10 in order of
                        // LatestStartTime.
                        foreach (var waitSection in waitSectionBySection.g)
                        {
                            var sequence = 10;
                            foreach (var findExPlan in exPlanBySectionQuery)
                            {
                                MrpExItemPlan exItemPlan = new MrpExItemPlan();

                                // Example: NetQty 70.5 with a section plan Qty of 300 out of 600
                                // gives 35.25. AdjustQty and CorrectionQty use the same total, and
                                // when it is zero all three stay at their defaults.
                                if (sectionQtyTotal > 0)
                                {
                                    exItemPlan.Qty = findExPlan.NetQty * waitSection.Qty / sectionQtyTotal;
                                    exItemPlan.AdjustQty = findExPlan.NetQty * waitSection.AdjustQty / sectionQtyTotal;
                                    exItemPlan.CorrectionQty = findExPlan.NetQty * waitSection.CorrectionQty / sectionQtyTotal;
                                }
                                exItemPlan.DateIndex = findExPlan.DateIndex;
                                exItemPlan.Item = findExPlan.Item;
                                var itemObj = itemMgr.GetCacheItem(findExPlan.Item);
                                exItemPlan.ItemDescription = itemObj.Description;
                                // PlanQty keeps the whole net quantity of the ex plan, before the
                                // split.
                                exItemPlan.PlanQty = findExPlan.NetQty;
                                exItemPlan.PlanVersion = findExPlan.PlanVersion;
                                exItemPlan.ProductLine = waitSection.ProductLine;
                                exItemPlan.RateQty = findExPlan.RateQty;
                                exItemPlan.Section = findExPlan.Section;
                                // Links the item row to the section plan it was split from.
                                exItemPlan.SectionId = waitSection.Id;
                                exItemPlan.Sequence = sequence;
                                exItemPlan.UnitCount = findExPlan.UnitCount;
                                exItemPlan.PlanDate = waitSection.PlanDate;
                                exItemPlan.IsOld = waitSection.IsOld;
                                sequence = sequence + 10;
                                result.Add(exItemPlan);
                            }
                        }
                    }
                    else
                    {
                        // A section plan with no matching ex plan only produces a log entry and no
                        // item rows.
                        logRunMrp.Info((string.Format("在周{0}没有找到对应的断面{1}", waitSectionByDateIndex.k, waitSectionBySection.k)));
                    }
                }
            }
            // Only the new rows are returned; unlike the old ones they are not persisted in this
            // method.
            return result;
        }
    }
}
