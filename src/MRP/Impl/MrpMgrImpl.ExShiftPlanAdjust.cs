/*
 * Reschedules extrusion shift plans for one production line. AdjustMrpExShiftPlan saves a batch
 * for one line and one week. It gives each new plan a plan number, a time window chained from its
 * neighbours and speeds from the line's resource record, and opens an order when none exists for
 * that plan number. The working-calendar path loads the released plans of a date through
 * GetMrpExShiftPlanList and splits them by shift. Each shift goes to the list overload, which
 * pools switch times per section, lays unfinished plans end to end from the shift's start, and
 * fills any time left before the shift's end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Utility;
using System.IO;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.VIEW;

using com.Daldezo.CodeMaster;
using System.Data;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.MRP.MD;
using AutoMapper;
using com.Daldezo.Service.MRP;
using System.Xml.Serialization;
namespace com.Daldezo.Service.MRP.Impl
{
    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region Customzied Public Methods
        /// <summary>
        /// Inserts unsaved plans with computed times and updates saved ones as they are. Every plan
        /// must share one product line and one DateIndex, and the resource lookup treats that
        /// DateIndex as a week.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExShiftPlan(IList<MrpExShiftPlan> mrpExShiftPlanList)
        {
            if (mrpExShiftPlanList.Select(p => p.ProductLine).Distinct().Count() > 1)
            {
                throw new BusinessException("不支持多条生产线同时调整");
            }

            if (mrpExShiftPlanList.Select(p => p.DateIndex).Distinct().Count() > 1)
            {
                throw new BusinessException("不支持多周同时调整");
            }

            // Grouping by Section only sets the order of the walk, section by section; each plan
            // in the list is still visited exactly once.
            var mrpExShiftPlanSections = mrpExShiftPlanList.GroupBy(p => p.Section, (k, g) => new { Section = k, List = g });
            foreach (var mrpExShiftPlanSection in mrpExShiftPlanSections)
            {
                foreach (var shiftPlan in mrpExShiftPlanSection.List)
                {
                    // Id 0 marks an unsaved plan; plans that already exist skip all computation
                    // and are only updated.
                    if (shiftPlan.Id == 0)
                    {
                        // Takes characters 2–3 and 5–6 of DateIndex, so DateIndex needs at least 7
                        // characters or Substring throws. Plans with the same week, line and
                        // section get the same PlanNo, which lets the order check further down
                        // find an existing order.
                        shiftPlan.PlanNo = shiftPlan.DateIndex.Substring(2, 2) + shiftPlan.DateIndex.Substring(5, 2) + "N" + shiftPlan.ProductLine + shiftPlan.Section;
                        // Takes the highest Sequence below this plan that has quantity. It reads
                        // the in-memory list, so a new plan handled earlier in this batch
                        // contributes whatever WindowTime it holds at that moment.
                        var previousPlan = mrpExShiftPlanList.OrderBy(p => p.Sequence)
                            .Where(p => p.Sequence < shiftPlan.Sequence && p.Qty > 0)
                            .LastOrDefault();

                        var prodLineExInstance = genericMgr.FindAll<ProdLineExInstance>(" from ProdLineExInstance where ProductLine =? and Item =? and DateIndex=? and DateType=? ",
                         new object[] { shiftPlan.ProductLine, shiftPlan.Section, shiftPlan.DateIndex, TimeUnit.Week }).FirstOrDefault();

                        // For the virtual section any query result is replaced, so no resource
                        // record is required for it.
                        if (shiftPlan.Item == BusinessConstants.VIRTUALSECTION)
                        {
                            prodLineExInstance = LoadVirtualProdLineExInstance();
                        }
                        else if (prodLineExInstance == null)
                        {
                            throw new BusinessException("没有找到断面{0}对应的挤出资源", shiftPlan.Section);
                        }

                        // With no earlier plan, the start aligns with the next later plan that has
                        // quantity; if neither exists the times stay as supplied.
                        if (previousPlan == null)
                        {
                            previousPlan = mrpExShiftPlanList.OrderBy(p => p.Sequence)
                              .Where(p => p.Sequence > shiftPlan.Sequence && p.Qty > 0)
                              .FirstOrDefault();
                            if (previousPlan != null)
                            {
                                shiftPlan.StartTime = previousPlan.StartTime;
                                // Duration in minutes is Qty × RateQty / SpeedTimes / MrpSpeed,
                                // e.g. 100 × 3 / 1 / 2 = 150 minutes after StartTime.
                                shiftPlan.WindowTime = shiftPlan.StartTime.AddMinutes(shiftPlan.Qty * shiftPlan.RateQty / prodLineExInstance.SpeedTimes / prodLineExInstance.MrpSpeed);
                                shiftPlan.PlanStartTime = shiftPlan.StartTime;
                                shiftPlan.PlanWindowTime = shiftPlan.WindowTime;
                            }
                        }
                        else
                        {
                            shiftPlan.StartTime = previousPlan.WindowTime;
                            shiftPlan.WindowTime = shiftPlan.StartTime.AddMinutes(shiftPlan.Qty * shiftPlan.RateQty / prodLineExInstance.SpeedTimes / prodLineExInstance.MrpSpeed);
                            shiftPlan.PlanStartTime = shiftPlan.StartTime;
                            shiftPlan.PlanWindowTime = shiftPlan.WindowTime;
                        }
                        // Stored as the product of both factors, so later formulas that divide by
                        // Speed give the same minutes as the window computed here.
                        shiftPlan.Speed = prodLineExInstance.MrpSpeed * prodLineExInstance.SpeedTimes;
                        shiftPlan.SwitchTime = prodLineExInstance.SwitchTime;

                        genericMgr.Create(shiftPlan);

                        // At most one order is opened per PlanNo; a second plan with the same
                        // number reuses the existing one.
                        var mrpExOrderList = genericMgr.FindAll<MrpExOrder>(" from MrpExOrder where PlanNo=? ", shiftPlan.PlanNo);
                        if (mrpExOrderList == null || mrpExOrderList.Count == 0)
                        {
                            MrpExOrder mrpExOrder = new MrpExOrder();
                            mrpExOrder.DateIndex = shiftPlan.DateIndex;
                            mrpExOrder.PlanNo = shiftPlan.PlanNo;
                            mrpExOrder.PlanVersion = shiftPlan.PlanVersion;
                            mrpExOrder.ProductLine = shiftPlan.ProductLine;
                            mrpExOrder.Section = shiftPlan.Section;
                            mrpExOrder.StartTime = shiftPlan.StartTime;
                            mrpExOrder.Status = OrderStatus.Create;
                            mrpExOrder.WindowTime = shiftPlan.WindowTime;

                            genericMgr.Create(mrpExOrder);
                        }
                    }
                    else
                    {
                        genericMgr.Update(shiftPlan);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unsaved resource with every speed factor at 1 and no switch time, so a virtual
        /// plan's window is simply Qty × RateQty minutes; all three lot sizes equal qty.
        /// </summary>
        public ProdLineExInstance LoadVirtualProdLineExInstance(Double qty = 1)
        {

            return new ProdLineExInstance()
            {
                ApsPriority = ApsPriorityType.Qualified,
                Correction = 1.2,
                EconomicLotSize = qty,
                IsManualCreate = true,
                IsRelease = true,
                Item = BusinessConstants.VIRTUALSECTION,
                MaxLotSize = qty,
                MinLotSize = qty,
                MrpSpeed = 1,
                ProductType = "C",
                Quota = 100,
                RccpSpeed = 1,
                ShiftType = ShiftType.Three,
                SpeedTimes = 1,
                SwitchTime = 0,
                TurnQty = 1
            };
        }
        #endregion

        /// <summary>
        /// Rebuilds timing for every released shift of one line on one date, shift by shift.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExShiftPlanWorkingCalendar(DateTime planDate, string flow)
        {
            if (string.IsNullOrEmpty(flow))
            {
                throw new BusinessException("生产线不能为空");
            }

            var mrpExShiftPlanList = this.GetMrpExShiftPlanList(planDate, flow);
            // Null arises only when no active master exists; masters without plans yield an empty
            // list and nothing is adjusted.
            if (mrpExShiftPlanList == null)
            {
                throw new BusinessException("没有找到释放的生产单");
            }

            // Each group is non-empty and holds one shift, which meets the list overload's
            // one-shift check and its use of Last.
            var mrpExShiftPlanShifts = mrpExShiftPlanList.GroupBy(p => p.Shift, (k, g) => new { Shift = k, List = g.ToList() }).ToList();


            foreach (var mrpExShiftPlanShift in mrpExShiftPlanShifts)
            {
                AdjustMrpExShiftPlanWorkingCalendar(mrpExShiftPlanShift.List);
            }
        }

        [Transaction(TransactionMode.Requires)]
        public void AdjustMrpExShiftPlanWorkingCalendar(List<MrpExShiftPlan> mrpExShiftPlanList)
        {
            // All plans must share line, shift and date. An empty list passes this check but then
            // throws at the Last call below.
            int shiftCount = mrpExShiftPlanList.GroupBy(p => new { p.ProductLine, p.Shift, p.PlanDate }, (k, g) => new { k }).Count();
            if (shiftCount > 1)
            {
                throw new BusinessException("不能跨班调整");
            }

            // Per section, the summed switch time moves onto the first plan by Sequence that has
            // quantity, else onto the first plan. Switch times 30, 30 and 0 become 60, 0 and 0.
            var switchTimeGroupBy = mrpExShiftPlanList.GroupBy(p => new { p.Shift, p.PlanDate, p.Section });
            foreach (var g in switchTimeGroupBy)
            {
                var firstPlan = g.Where(p => p.Qty > 0).OrderBy(p => p.Sequence).FirstOrDefault();
                if (firstPlan == null)
                {
                    firstPlan = g.OrderBy(p => p.Sequence).FirstOrDefault();
                }

                double switchTime = g.Sum(p => p.SwitchTime);

                foreach (var p in g)
                {
                    p.SwitchTime = 0;
                }

                firstPlan.SwitchTime = switchTime;
            }

            // Every plan shares Shift and PlanDate here, so the last one serves. The working
            // calendar replaces both initial values with the shift's start and end.
            var lastPlan = mrpExShiftPlanList.Last();
            var planDate = lastPlan.PlanDate;
            var sequence = 10;

            DateTime startTime = planDate;
            DateTime planWindowTime = planDate;
            workingCalendarMgr.GetStartTimeAndWindowTime(lastPlan.Shift, planDate, out startTime, out planWindowTime);

            // Running total of shift fractions, capped at one whole shift. ShiftQty 0.6 then 0.5
            // trims the second to 0.4; any later plan is trimmed to 0.
            Double realSum = 0;
            foreach (var plan in mrpExShiftPlanList.OrderBy(p => p.Sequence))
            {
                // Fully received plans with quantity keep their times and do not advance the
                // cursor; they are only resequenced.
                if (plan.ReceivedQty < plan.Qty || plan.Qty == 0)
                {
                    realSum += plan.ShiftQty;
                    if (realSum > 1)
                    {
                        plan.ShiftQty = plan.ShiftQty - (realSum - 1);
                        realSum = 1;
                    }
                    plan.Sequence = sequence;
                    plan.StartTime = startTime;
                    // Hours per shift are 24 / ShiftType, so ShiftType 3 gives 8 hours and
                    // ShiftQty 0.5 advances the cursor 4 hours.
                    startTime = startTime.AddHours(plan.ShiftQty * (24 / plan.ShiftType));
                    plan.WindowTime = startTime;
                    // A plan trimmed to roughly nothing loses its quantity as well.
                    if (Math.Round(plan.ShiftQty, 2) == 0)
                    {
                        plan.Qty = 0;
                        plan.ShiftQty = 0;
                    }
                }

                plan.Sequence = sequence;
                sequence += 10;
                // Fraction of a shift needed, unrounded here. Qty 120, RateQty 2, Speed 1,
                // SwitchTime 60, ShiftType 3 gives (240 + 60) / 60 / 8 = 0.625.
                plan.CalShiftQty = (plan.Qty * plan.RateQty / plan.Speed + plan.SwitchTime) / 60 / (24 / plan.ShiftType);
                genericMgr.Update(plan);
            }

            // Time left before the shift's end is filled in two stages. First the last plan with
            // quantity is stretched, up to what it still needs. Any remainder becomes an extra
            // plan.
            // With no plan of quantity in the shift there is nothing to stretch or copy.
            if (startTime < planWindowTime && mrpExShiftPlanList.Any(p => p.Qty > 0))
            {
                // Hours between the end of the laid plans and the shift's end.
                var beyondSum = (planWindowTime - startTime).TotalHours;
                var spreadablePlan = mrpExShiftPlanList.Where(p => p.Qty > 0).Last();
                // Hours the plan still lacks; for example CalShiftQty 0.625 and ShiftQty 0.5 on
                // 8-hour shifts gives 1 hour.
                var beyondSpreadableSum = (spreadablePlan.CalShiftQty - spreadablePlan.ShiftQty) * (24 / spreadablePlan.ShiftType);

                //可铺的时间
                if (beyondSpreadableSum > 0)
                {
                    beyondSpreadableSum = beyondSum < beyondSpreadableSum ? beyondSum : beyondSpreadableSum;
                    startTime = startTime.AddHours(beyondSpreadableSum);
                    spreadablePlan.WindowTime = startTime;
                    // ShiftQty is recomputed from the span from the plan's start to the stretched
                    // end.
                    spreadablePlan.ShiftQty = (startTime - spreadablePlan.StartTime).TotalHours / (24 / spreadablePlan.ShiftType);
                }
                else
                {
                    beyondSpreadableSum = 0;
                }

                var beyondUnSpreadableSum = beyondSum - beyondSpreadableSum;

                if (beyondUnSpreadableSum > 0)
                {
                    // The extra plan copies the stretched plan. Its Qty is the remaining hours
                    // turned into units and rounded to a multiple of UnitCount: 2 hours, Speed 1,
                    // RateQty 2, UnitCount 10 gives round(120 / 2 / 10) × 10 = 60.
                    var beyondPlan = Mapper.Map<MrpExShiftPlan, MrpExShiftPlan>(spreadablePlan);
                    beyondPlan.StartTime = startTime;
                    beyondPlan.WindowTime = planWindowTime;
                    beyondPlan.ShiftQty = beyondUnSpreadableSum / (24 / beyondPlan.ShiftType);
                    beyondPlan.Qty = Math.Round(beyondUnSpreadableSum * 60 * beyondPlan.Speed / beyondPlan.RateQty / beyondPlan.UnitCount) * beyondPlan.UnitCount;
                    beyondPlan.IsNew = true;
                    beyondPlan.SwitchTime = 0;
                    beyondPlan.Sequence = beyondPlan.Sequence + 10;

                    // A remainder too short to yield one unit count is dropped.
                    if (beyondPlan.Qty > 0)
                    {
                        genericMgr.Create(beyondPlan);
                    }
                }
            }
        }



        /// <summary>
        /// Returns null when the line has no active master for the date; otherwise it returns the
        /// plans of the masters' release versions, with CalShiftQty filled in.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public List<MrpExShiftPlan> GetMrpExShiftPlanList(DateTime planDate, string flow, string shift = null)
        {
            //根据生产线/计划日期 找到的计划主表，可能会有多个班次
            IList<MrpExPlanMaster> mrpExPlanMasterList = this.genericMgr.FindAll<MrpExPlanMaster>("from MrpExPlanMaster where PlanDate =? and ProductLine=? and IsActive=? ",
                new object[] { planDate, flow, true });

            if (mrpExPlanMasterList == null || mrpExPlanMasterList.Count == 0)
            {
                return null;
            }

            List<MrpExShiftPlan> mrpExShiftPlanList = new List<MrpExShiftPlan>();

            //查出计划主表 对应的子表
            foreach (MrpExPlanMaster mrpExPlanMaster in mrpExPlanMasterList)
            {
                // A blank shift takes every master; otherwise only the matching shift is read.
                if (string.IsNullOrWhiteSpace(shift) || shift == mrpExPlanMaster.Shift)
                {
                    string hql = "from MrpExShiftPlan s where s.ProductLine = ? and s.ReleaseVersion =? and Shift=? order by s.Shift,s.Sequence ";
                    List<Object> paraList = new List<object>() { flow, mrpExPlanMaster.ReleaseVersion, mrpExPlanMaster.Shift };

                    IList<MrpExShiftPlan> childList = this.genericMgr.FindAll<MrpExShiftPlan>(hql, paraList.ToArray());

                    mrpExShiftPlanList.AddRange(childList);
                }
            }

            //计算小时数
            foreach (var mrpExShiftPlan in mrpExShiftPlanList)
            {
                //计算所需班制
                if (mrpExShiftPlan.Item != BusinessConstants.VIRTUALSECTION)
                {
                    // Rounded to two decimals here. The virtual section instead copies its
                    // ShiftQty, since its speed fields need not describe real output.
                    mrpExShiftPlan.CalShiftQty = (mrpExShiftPlan.Qty * mrpExShiftPlan.RateQty / mrpExShiftPlan.Speed + mrpExShiftPlan.SwitchTime) / 60 / (24 / mrpExShiftPlan.ShiftType); //加换模时间
                    mrpExShiftPlan.CalShiftQty = Math.Round(mrpExShiftPlan.CalShiftQty, 2);
                }
                else
                {
                    mrpExShiftPlan.CalShiftQty = mrpExShiftPlan.ShiftQty;
                }
            }

            return mrpExShiftPlanList.ToList();
        }
    }
}
