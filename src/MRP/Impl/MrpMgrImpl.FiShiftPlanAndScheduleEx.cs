/*
 * Builds shift-level FI plans and schedules EX section plans for the MRP manager. For FI,
 * GetFiShiftPlanList spreads each plan's total over the active shifts in unit-count chunks.
 * GetFiShiftPlan fills each shift row from its parent plan and the working calendar.
 * SequenceFiShiftPlan renumbers rows within each date and shift, while MonitorInv and
 * GetMachineQty supply stock and capacity checks. ScheduleEx loads last week's released EX master
 * and builds item and section plans. It spreads each section group's work over Min-priority and
 * then Stock-priority plans, books leftovers as adjustments, persists everything and then runs a
 * stored procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity.MRP;
using System.Data.SqlClient;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Utility;
using NHibernate;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Persistence;
using com.Daldezo.Entity.PRD;
using Castle.Services.Transaction;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.VIEW;
namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region Public Methods
        /// <summary>
        /// Returns an empty list when there are no FI plans. The shift count comes from the first
        /// plan's ShiftPerDay, and the shifts used are the first that many active entries of
        /// shiftDetailList, in list order.
        /// </summary>
        private List<MrpFiShiftPlan> GetFiShiftPlanList(IList<ShiftDetail> shiftDetailList, IList<MrpFiPlan> mrpFiPlanList, DateTime snapTime)
        {
            List<MrpFiShiftPlan> mrpFiShiftPlanList = new List<MrpFiShiftPlan>();
            if (!(mrpFiPlanList != null && mrpFiPlanList.Count() > 0))
            {
                return mrpFiShiftPlanList;
            }
            int shiftPerDay = mrpFiPlanList.First().ShiftPerDay;
            var useShiftList = shiftDetailList.Where(d => d.IsActive).Take(shiftPerDay);

            // The round-robin index is not reset per plan, so each plan starts on the shift after
            // the one that received the previous plan's last chunk.
            int j = 0;

            // Sequence rises by 10 across every row of every plan, so rows keep plan order and
            // then shift order.
            int sequence = 10;

            foreach (MrpFiPlan mrpProdFiPlan in mrpFiPlanList.OrderBy(p => p.Sequence))
            {
                List<MrpFiShiftPlan> currentMrpFiShiftPlanList = new List<MrpFiShiftPlan>();
                // TotalQty是向下取整的，导致排班表里的班次排序会是5 3 1 6这样，所以在此给班次排整数的SEQ
                foreach (ShiftDetail shiftDetail in useShiftList)
                {
                    // Each row starts at zero quantity and is filled by the chunk loop below.
                    MrpFiShiftPlan mrpFiShiftPlan = GetFiShiftPlan(mrpProdFiPlan, shiftDetail, 0);
                    mrpFiShiftPlan.Sequence = sequence;
                    sequence += 10;
                    currentMrpFiShiftPlanList.Add(mrpFiShiftPlan);
                }

                // Example: TotalQty 250, UnitCount 100, two shifts and j at 0. Chunks 100, 100 and
                // 50 go to shifts 0, 1 and 0, giving 150 and 100, and j ends at 3.
                for (double totalQty = 0; totalQty < mrpProdFiPlan.TotalQty; totalQty += mrpProdFiPlan.UnitCount)
                {
                    // Full chunks add UnitCount, and the final partial chunk adds only what
                    // remains, so the shift totals sum exactly to TotalQty.
                    if (mrpProdFiPlan.TotalQty - totalQty >= mrpProdFiPlan.UnitCount)
                    {
                        currentMrpFiShiftPlanList[j % shiftPerDay].Qty += mrpProdFiPlan.UnitCount;
                    }
                    else
                    {
                        currentMrpFiShiftPlanList[j % shiftPerDay].Qty += mrpProdFiPlan.TotalQty - totalQty;
                    }
                    j++;
                }
                mrpFiShiftPlanList.AddRange(currentMrpFiShiftPlanList);
            }
            return mrpFiShiftPlanList;
        }

        /// <summary>
        /// Copies the plan's item, line, machine, island, shift settings, unit count, version,
        /// locations and BOM onto a new row for one shift, with qty rounded to the nearest whole
        /// number.
        /// </summary>
        private MrpFiShiftPlan GetFiShiftPlan(MrpFiPlan mrpProdFiPlan, ShiftDetail shiftDetail, double qty)
        {
            MrpFiShiftPlan mrpFiShiftPlan = new MrpFiShiftPlan();
            mrpFiShiftPlan.PlanDate = mrpProdFiPlan.PlanDate;
            mrpFiShiftPlan.Item = mrpProdFiPlan.Item;
            mrpFiShiftPlan.ProductLine = mrpProdFiPlan.ProductLine;
            mrpFiShiftPlan.Shift = shiftDetail.Shift;
            mrpFiShiftPlan.Qty = Math.Round(qty);
            mrpFiShiftPlan.Machine = mrpProdFiPlan.Machine;
            mrpFiShiftPlan.MachineDescription = mrpProdFiPlan.MachineDescription;
            mrpFiShiftPlan.MachineQty = mrpProdFiPlan.MachineQty;
            mrpFiShiftPlan.MachineType = mrpProdFiPlan.MachineType;

            mrpFiShiftPlan.Island = mrpProdFiPlan.Island;
            mrpFiShiftPlan.IslandDescription = mrpProdFiPlan.IslandDescription;
            mrpFiShiftPlan.ShiftQuota = mrpProdFiPlan.ShiftQuota;
            mrpFiShiftPlan.ShiftType = mrpProdFiPlan.ShiftType;
            mrpFiShiftPlan.WorkDayPerWeek = mrpProdFiPlan.WorkDayPerWeek;
            mrpFiShiftPlan.ShiftPerDay = mrpProdFiPlan.ShiftPerDay;
            mrpFiShiftPlan.UnitCount = mrpProdFiPlan.UnitCount;
            mrpFiShiftPlan.PlanVersion = mrpProdFiPlan.PlanVersion;

            var startTime = mrpFiShiftPlan.PlanDate;
            var windowTime = mrpFiShiftPlan.PlanDate;
            // Start and window times come from the working calendar for this shift on the plan
            // date, replacing the PlanDate defaults.
            workingCalendarMgr.GetStartTimeAndWindowTime(mrpFiShiftPlan.Shift, mrpFiShiftPlan.PlanDate, out  startTime, out  windowTime);
            mrpFiShiftPlan.StartTime = startTime;
            mrpFiShiftPlan.WindowTime = windowTime;
            mrpFiShiftPlan.LocationFrom = mrpProdFiPlan.LocationFrom;
            mrpFiShiftPlan.LocationTo = mrpProdFiPlan.LocationTo;
            mrpFiShiftPlan.Bom = mrpProdFiPlan.Bom;

            return mrpFiShiftPlan;
        }

        /// <summary>
        /// The low-stock check takes precedence: if any plan in the list is at or below SafeStock,
        /// the max-stock check is skipped. If the current item is among those plans, the result is
        /// -1 and production continues. Otherwise the result is -2, reported against the first low
        /// plan. Both cases append to Logs and add an Error message.
        /// </summary>
        private int MonitorInv(IList<MrpFiPlan> mrpProdFiPlanList, MrpFiPlan mrpProdFiPlan, BusinessException businessException)
        {
            var minStockEx = mrpProdFiPlanList.Where(p => p.CurrentInvQty <= p.SafeStock);
            if (minStockEx.Count() > 0)
            {
                var stockEx = minStockEx.FirstOrDefault(p => p.Item == mrpProdFiPlan.Item);
                if (stockEx == null)
                {
                    stockEx = minStockEx.First();
                    mrpProdFiPlan.Logs += string.Format("模具{0},物料{1}低于最小库存,需要换模", stockEx.Machine, stockEx.Item);
                    businessException.AddMessage(new Message(CodeMaster.MessageType.Error, "模具{0},物料{1}低于最小库存,需要换模", stockEx.Machine, stockEx.Item));
                    return -2;
                }
                else
                {
                    mrpProdFiPlan.Logs += string.Format("模具{0},物料{1}低于最小库存,继续生产", stockEx.Machine, stockEx.Item);
                    businessException.AddMessage(new Message(CodeMaster.MessageType.Error, "模具{0},物料{1}低于最小库存,继续生产", stockEx.Machine, stockEx.Item));
                    return -1;
                }
            }
            //如果物料大于最大库存，而且模具大于最大库存，则换模
            if ((mrpProdFiPlan.MachineType == MachineType.Model && mrpProdFiPlanList.Where(p => p.Machine == mrpProdFiPlan.Machine).Any(p => p.CurrentInvQty >= p.MaxStock))
                    || (mrpProdFiPlan.MachineType == MachineType.Product && mrpProdFiPlan.CurrentInvQty >= mrpProdFiPlan.MaxStock))
            {
                // For Model machines, any plan on the same machine at or above MaxStock triggers
                // this; for Product machines, only this plan's own stock counts. A result of 1
                // means change over, and 0 means no stock condition applied.
                mrpProdFiPlan.Logs += string.Format("超过最大库存,需要换模");
                businessException.AddMessage(new Message(CodeMaster.MessageType.Error, "此模具{0}/{1}在日期{2}的有物料超过最大库存,需要换模", mrpProdFiPlan.Machine, mrpProdFiPlan.MachineDescription, mrpProdFiPlan.PlanDate.ToString("yyyy-MM-dd")));
                return 1;
            }
            return 0;
        }

        private double GetMachineQty(IList<MrpFiPlan> mrpProdFiPlanList, MrpFiPlan mrpProdFiPlan)
        {
            // Filtering by this plan's machine leaves at most one group, so the sum is just the
            // largest OccupyIslandQty among plans on that machine.
            double occupyIslandQty = mrpProdFiPlanList.Where(p => p.Machine == mrpProdFiPlan.Machine)
                .GroupBy(p => p.Machine).Select(g => new { Machine = g.Key, OccupyIslandQty = g.Max(p => p.OccupyIslandQty) })
                .Sum(m => m.OccupyIslandQty);

            // Free island capacity is capped at MachineQty with no lower bound. Example: IslandQty
            // 5, occupied 2 and MachineQty 2 give min(3, 2) = 2, while occupied 6 gives -1.
            double balanceQty = mrpProdFiPlan.IslandQty - occupyIslandQty;
            balanceQty = balanceQty < mrpProdFiPlan.MachineQty ? balanceQty : mrpProdFiPlan.MachineQty;
            return balanceQty;
        }

        private void SequenceFiShiftPlan(IList<MrpFiShiftPlan> mrpFiShiftPlanList, IList<MrpFlowDetail> mrpFlowDetailList)
        {
            // Maps each item to the Sequence of its first FI flow detail with positive MrpWeight;
            // later details for the same item are ignored.
            var mrpFlowDetailSequenceDic = mrpFlowDetailList.Where(f => f.ResourceGroup == ResourceGroup.FI && f.MrpWeight > 0).GroupBy(p => p.Item)
                .ToDictionary(d => d.Key, d => d.First().Sequence);

            foreach (var mrpFiShiftPlan in mrpFiShiftPlanList)
            {
                // The flow sequence serves only as a temporary sort key and is overwritten by the
                // renumbering below.
                mrpFiShiftPlan.Sequence = mrpFlowDetailSequenceDic.ValueOrDefault(mrpFiShiftPlan.Item);
            }

            var mrpFiShiftPlanGroupList = from p in mrpFiShiftPlanList
                                          group p by new { p.PlanDate, p.Shift };

            foreach (var mrpFiShiftPlanGroup in mrpFiShiftPlanGroupList)
            {
                // Numbering restarts at 10 for every plan date and shift pair, ordered by island,
                // then machine, then flow sequence.
                int sequence = 10;
                foreach (var mrpFiShiftPlan in mrpFiShiftPlanGroup.OrderBy(p => p.Island).ThenBy(p => p.Machine).ThenBy(p => p.Sequence))
                {
                    mrpFiShiftPlan.Sequence = sequence;
                    sequence += 10;
                }
            }
        }

        private void ScheduleEx(IList<MrpShipPlanGroup> groupShipPlans, IList<MrpFlowDetail> mrpFlowDetailList, string weekIndex, IList<InventoryBalance> inventoryBalanceList, DateTime snapTime, DateTime newPlanVersion, BusinessException businessException)
        {
            // Only EX flow details with positive weight take part in the rest of the scheduling.
            mrpFlowDetailList = mrpFlowDetailList.Where(q => q.ResourceGroup == ResourceGroup.EX && q.MrpWeight > 0).ToList();

            DateTime frozenDate = DateTimeHelper.GetWeekIndexDateFrom(weekIndex);//冻结日期，零件计划物料需求时冻结日期后减少使用保险库存

            // dateIndex is the week-of-year string for the week before weekIndex.
            string dateIndex = DateTimeHelper.GetWeekOfYear(frozenDate.AddDays(-7));

            // Takes the newest released EX plan master for that previous week; First() throws when
            // none exists, so such a master is a precondition.
            MrpPlanMaster oldMrpPlanMaster = genericMgr.FindAll<MrpPlanMaster>("from MrpPlanMaster where IsRelease = ? and ResourceGroup=? and DateIndex=? order by PlanVersion desc", new object[] { true, ResourceGroup.EX, dateIndex }, 0, 1).First();

            List<MrpExPlan> mrpExPlanList = GetMrpExPlan(oldMrpPlanMaster, groupShipPlans, mrpFlowDetailList, inventoryBalanceList, newPlanVersion, weekIndex, businessException);//零件物料计划

            List<MrpExSectionPlan> mrpExSectionPlanList = GetMrpExSectionPlan(newPlanVersion, mrpExPlanList, businessException);//安排区域的计划详细

            // Section plans sharing Section, DateIndex, TotalAps and TotalQuota are scheduled
            // together, with members ordered by product line, TotalAps, then ApsPriority
            // descending.
            var mrpExSectionPlanGroupList = from p in mrpExSectionPlanList
                                            group p by new { p.Section, p.DateIndex, p.TotalAps, p.TotalQuota } into g
                                            select new
                                            {
                                                Section = g.Key.Section,
                                                DateIndex = g.Key.DateIndex,
                                                TotalAps = g.Key.TotalAps,
                                                TotalQuota = g.Key.TotalQuota,
                                                AvgSpeed = g.Sum(q => q.Speed * q.Quota * q.SpeedTimes / q.TotalQuota),
                                                AvgSwitchTime = g.Sum(q => q.SwitchTime * q.Quota / q.TotalQuota),
                                                ShiftPerDay = g.First().ShiftType,
                                                MinLotSize = g.Min(q => q.MinLotSize) * (24 / (int)(g.First().ShiftType)) * 60,
                                                Qty = g.Sum(q => q.Qty),
                                                CorrectionQty = g.Sum(q => q.Qty * (q.Correction - 1)),
                                                MrpExSectionPlanList = g.OrderBy(p => p.ProductLine).ThenBy(p => p.TotalAps).ThenByDescending(p => (int)p.ApsPriority).ToList()
                                            };

            // The plan-time list is built once from snapTime and all section plans, then passed to
            // every scheduling call below.
            var mrpExPlanTimeList = GetMrpPlanTime(snapTime, mrpExSectionPlanList);

            foreach (var mrpExSectionPlanGroup in mrpExSectionPlanGroupList)
            {
                // The work to place is the group's total quantity plus its correction quantity.
                double workQty = mrpExSectionPlanGroup.Qty + mrpExSectionPlanGroup.CorrectionQty;
                // These are deferred queries over the group's list, so each enumeration sees the
                // plans' current field values.
                var apsMinExSectionPlans = mrpExSectionPlanGroup.MrpExSectionPlanList.Where(p => p.ApsPriority == ApsPriorityType.Min);
                var stockExSectionPlans = mrpExSectionPlanGroup.MrpExSectionPlanList.Where(p => p.ApsPriority == ApsPriorityType.Stock);

                if (workQty > 0)
                {
                    // Min-priority plans are scheduled first; each call returns the work still
                    // unplaced, which feeds the next call.
                    foreach (var apsMinExSectionPlan in apsMinExSectionPlans)
                    {
                        workQty = ScheduleMrpExSectionPlan(businessException, mrpExPlanTimeList, workQty, apsMinExSectionPlans, apsMinExSectionPlan);
                    }

                    if (workQty > 0)
                    {
                        double totalStockQuota = stockExSectionPlans.Sum(p => p.Quota);//同一时间段的所有常备总数
                        totalStockQuota = totalStockQuota == 0 ? 1 : totalStockQuota;//避免零除
                        foreach (var stockExSectionPlan in stockExSectionPlans)
                        {
                            // Stock-priority plans split the remaining work by their share of the
                            // total stock quota, divided by their Correction factor, which the
                            // correction quantity makes up again. Example: quotas 3 and 1 with
                            // workQty 800 and Correction 1 give 600 and 200.
                            stockExSectionPlan.Qty = (stockExSectionPlan.Quota / totalStockQuota) * workQty / stockExSectionPlan.Correction;
                            // The correction quantity restores the part removed by dividing by
                            // Correction, so Qty + CorrectionQty equals the plan's quota share of
                            // workQty.
                            stockExSectionPlan.CorrectionQty = stockExSectionPlan.Qty * (stockExSectionPlan.Correction - 1);
                        }

                        // Stock plans are scheduled only after all their quantities are set, each
                        // consuming from the remaining workQty.
                        foreach (var stockExSectionPlan in stockExSectionPlans)
                        {
                            workQty = ScheduleMrpExSectionPlan(businessException, mrpExPlanTimeList, workQty, stockExSectionPlans, stockExSectionPlan);
                        }
                    }
                    if (workQty > 0)
                    {
                        // Leftover work is added to the first Stock-priority plan, or to the first
                        // Min-priority plan when the section has no Stock-priority plans.
                        var leftoverExSectionPlan = stockExSectionPlans.Concat(apsMinExSectionPlans).First();
                        // Example: TotalQty 500, leftover 120, Qty 400 and CorrectionQty 0 give
                        // AdjustQty 220. First() throws if the group has neither Stock nor Min
                        // plans.
                        var totalQty = leftoverExSectionPlan.TotalQty + workQty;
                        leftoverExSectionPlan.AdjustQty = totalQty - (leftoverExSectionPlan.Qty + leftoverExSectionPlan.CorrectionQty);
                        leftoverExSectionPlan.Logs += " 常备都溢出调整" + (totalQty - leftoverExSectionPlan.Qty - leftoverExSectionPlan.CorrectionQty);
                    }
                }
                else
                {
                    // When there is no work to place (zero or less), each Min and Stock plan gets
                    // an AdjustQty that cancels its Qty plus CorrectionQty.
                    foreach (var apsMinExSectionPlan in apsMinExSectionPlans)
                    {
                        apsMinExSectionPlan.AdjustQty = -(apsMinExSectionPlan.Qty + apsMinExSectionPlan.CorrectionQty);
                    }

                    foreach (var stockExSectionPlan in stockExSectionPlans)
                    {
                        stockExSectionPlan.AdjustQty = -(stockExSectionPlan.Qty + stockExSectionPlan.CorrectionQty);
                    }
                }
            }
            // Post-processing runs before persisting; ProcessMrpExSectionPlan takes the list by
            // ref, so the inserts below use whatever list it leaves.
            SplitMaxMrpExSectionPlan(mrpExSectionPlanList);
            ProcessMrpExSectionPlan(ref mrpExSectionPlanList, oldMrpPlanMaster, weekIndex);

            genericMgr.BatchInsert<MrpExSectionPlan>(mrpExSectionPlanList);
            // Item plans are derived from the final section plans together with the item-level EX
            // plans.
            var mrpExItemPlanList = GetMrpExItemPlanList(mrpExSectionPlanList, mrpExPlanList);
            genericMgr.BulkInsert<MrpExItemPlan>(mrpExItemPlanList);

            // Flushing sends pending session changes to the database before the stored procedure
            // runs there with the week, snapshot time and plan version.
            genericMgr.FlushSession();

            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@DateIndex",weekIndex),
                new SqlParameter("@SnapTime",snapTime),
                new SqlParameter("@PlanVersion",newPlanVersion)
            };
            genericMgr.ExecuteStoredProcedure("USP_Busi_MRP_ScheduleEx", parameters);
        }
        #endregion
    }
}
