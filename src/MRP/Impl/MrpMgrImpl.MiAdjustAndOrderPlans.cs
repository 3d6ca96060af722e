/*
 * Adjusts and releases daily and per-shift production plans for MI lines, and builds purchase and
 * transfer schedule plans from grouped ship-plan rows. AdjustMrpMiPlan and AdjustMrpMiShiftPlan
 * save edited quantities and return the minutes left in the day or shift. ReleaseMiPlan first runs
 * the daily adjustment, then swaps the active date index, splits the day plan across shifts with
 * MrpMiPlanToShiftPlan and GetNewMiShiftPlan, bulk-inserts the shift rows and calls a stored
 * procedure. The day and shift time budgets both subtract the LastShiftTime preference, parsed as
 * minutes. Both schedule methods are private and take already grouped ship-plan rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Utility;
using NHibernate.Transform;
using com.Daldezo.Service.MRP.Impl;
using Castle.Services.Transaction;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using System.Data.SqlClient;
using com.Daldezo.Entity.SYS;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.SCM;

namespace com.Daldezo.Service.MRP.Impl
{
    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region MI
        [Transaction(TransactionMode.Requires)]
        public double AdjustMrpMiPlan(IList<MrpMiPlan> mrpMiPlanList)
        {
            // An empty list passes both checks, saves nothing and returns the full day budget.
            if (mrpMiPlanList.Select(p => p.PlanDate).Distinct().Count() > 1)
            {
                throw new BusinessException("天计划调整只支持一天一天的调");
            }
            if (mrpMiPlanList.Select(p => p.PlanVersion).Distinct().Count() > 1)
            {
                throw new BusinessException("天计划调整只支持同一个版本同时调");
            }

            string lastShiftMinuteStr = systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.LastShiftTime, false);
            // Day budget is 1440 minutes less three times the preference; with a preference of 30
            // that is 1440 - 90 = 1350.
            double planTotalMinute = 24 * 60 - double.Parse(lastShiftMinuteStr) * 3;

            double adjustMinute = 0;
            int mrpMiPlanId = 0;
            // Reads only the row with the highest Id so new rows can be numbered from it; with no
            // rows, numbering starts at 1.
            IList<MrpMiPlan> lastPlanIdList = genericMgr.FindAll<MrpMiPlan>(" from MrpMiPlan Order by Id desc ", 0, 1);
            if (lastPlanIdList != null && lastPlanIdList.Count > 0)
            {
                mrpMiPlanId = lastPlanIdList.First().Id;
            }

            foreach (MrpMiPlan mrpMiPlan in mrpMiPlanList)
            {
                // Adjustment is the newly entered count times the unit count minus the stored
                // quantity; for example 12 * 10 - 100 = 20.
                mrpMiPlan.AdjustQty = mrpMiPlan.CurrentCheQty * mrpMiPlan.UnitCount - mrpMiPlan.Qty;
                if (mrpMiPlan.Id > 0)
                {
                    genericMgr.Update(mrpMiPlan);
                }
                else
                {
                    // New rows get Ids by hand, one above the last one used, so several new rows
                    // in one call stay distinct.
                    mrpMiPlanId++;
                    mrpMiPlan.Id = mrpMiPlanId;
                    genericMgr.Create(mrpMiPlan);
                }
                // Minutes used are the unit count (TotalQty / UnitCount) times the work hour per
                // unit; TotalQty 100, UnitCount 10 and WorkHour 60 give 600.
                adjustMinute = adjustMinute + (mrpMiPlan.TotalQty / mrpMiPlan.UnitCount) * mrpMiPlan.WorkHour;
            }

            // The result can be negative when the plans need more than the day budget; nothing
            // here rejects that.
            double remainingMinutes = planTotalMinute - adjustMinute;
            return remainingMinutes;
        }

        [Transaction(TransactionMode.Requires)]
        public double ReleaseMiPlan(IList<MrpMiPlan> mrpMiPlanList)
        {
            // Saving the adjustment first means the shift split below reads the same saved
            // quantities, and the remaining minutes are returned unchanged.
            double remainingMinutes = this.AdjustMrpMiPlan(mrpMiPlanList);
            //先停用之前释放的日期版本
            IList<MrpMiDateIndex> lastReleaseMrpMiDateIndexList = genericMgr.FindAll<MrpMiDateIndex>(" from MrpMiDateIndex where PlanDate=? and ProductLine=? and IsActive=? ", new object[] { mrpMiPlanList.First().PlanDate, mrpMiPlanList.First().ProductLine, true });
            foreach (MrpMiDateIndex mrpMiDateIndex in lastReleaseMrpMiDateIndexList)
            {
                mrpMiDateIndex.IsActive = false;
                genericMgr.Update(mrpMiDateIndex);
            }
            //创建新的日期版本
            MrpMiDateIndex newMrpMiDateIndex = new MrpMiDateIndex();
            newMrpMiDateIndex.IsActive = true;
            newMrpMiDateIndex.PlanDate = mrpMiPlanList.First().PlanDate;
            newMrpMiDateIndex.PlanVersion = mrpMiPlanList.First().PlanVersion;
            newMrpMiDateIndex.ProductLine = mrpMiPlanList.First().ProductLine;
            genericMgr.Create(newMrpMiDateIndex);
            newMrpMiDateIndex.CreateDate = DateTime.Parse(newMrpMiDateIndex.CreateDate.ToString("yyyy-MM-dd HH:mm:ss"));//防止小时计划没批量插入成功
            //先从天计划转化为班计划然后再插入班版本
            List<MrpMiShiftPlan> mrpMiShiftPlanList = this.MrpMiPlanToShiftPlan(mrpMiPlanList, newMrpMiDateIndex);
            //插入班版本
            genericMgr.BulkInsert<MrpMiShiftPlan>(mrpMiShiftPlanList);
            // Pushes the pending index updates, the new index and the bulk rows to the database
            // before the stored procedure runs with the new index's Id.
            genericMgr.FlushSession();
            //最后释放小时计划
            SqlParameter[] parm = new SqlParameter[1]
            {
                new SqlParameter("@MrpMiDateIndexId",newMrpMiDateIndex.Id)
            };
            genericMgr.ExecuteStoredProcedure("USP_Busi_MRP_ReleaseMiPlan", parm);
            return remainingMinutes;
        }

        #region 天计划转化为班计划
        private List<MrpMiShiftPlan> MrpMiPlanToShiftPlan(IList<MrpMiPlan> mrpMiPlanList, MrpMiDateIndex mrpMiDateIndex)
        {
            // Date and product line must be shared by all plans, in addition to the single date
            // and version already enforced by AdjustMrpMiPlan.
            if (mrpMiPlanList.Select(p => new { p.PlanDate, p.ProductLine }).Distinct().Count() > 1)
            {
                throw new BusinessException("天计划转班产计划只支持同一生产线一天一天的转");
            }
            //先排序
            mrpMiPlanList = mrpMiPlanList.OrderBy(p => p.Sequence).ToList();
            // Shift rows are used in the order the query returns them, and the running index i
            // picks the shift for each plan.
            IList<ShiftDetail> shiftDetailList = genericMgr.FindAll<ShiftDetail>("from ShiftDetail where Shift like ? ", "MI%");
            List<MrpMiShiftPlan> mrpMiShiftPlanList = new List<MrpMiShiftPlan>();
            string lastShiftMinuteStr = systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.LastShiftTime, false);
            //计算出班次计划时间-休息时间
            double shiftMinutes = 8 * 60 - double.Parse(lastShiftMinuteStr);
            // The shift index i is not reset between plans, so each plan starts in the shift where
            // the previous one ended.
            int i = 0;
            foreach (MrpMiPlan mrpMiPlan in mrpMiPlanList)
            {
                MrpMiShiftPlan mrpMiShiftPlan = new MrpMiShiftPlan();
                mrpMiShiftPlan.CreateDate = mrpMiDateIndex.CreateDate;
                mrpMiShiftPlan.Bom = mrpMiPlan.Bom;
                mrpMiShiftPlan.UnitCount = mrpMiPlan.UnitCount;
                mrpMiShiftPlan.HuTo = mrpMiPlan.HuTo;
                mrpMiShiftPlan.Item = mrpMiPlan.Item;
                mrpMiShiftPlan.LocationFrom = mrpMiPlan.LocationFrom;
                mrpMiShiftPlan.LocationTo = mrpMiPlan.LocationTo;
                mrpMiShiftPlan.PlanDate = mrpMiPlan.PlanDate;
                mrpMiShiftPlan.PlanVersion = mrpMiPlan.PlanVersion;
                mrpMiShiftPlan.ProductLine = mrpMiPlan.ProductLine;
                mrpMiShiftPlan.Sequence = mrpMiPlan.Sequence;
                mrpMiShiftPlan.Uom = mrpMiPlan.Uom;
                mrpMiShiftPlan.WorkHour = mrpMiPlan.WorkHour;
                mrpMiShiftPlan.Shift = shiftDetailList[i].Shift;
                // The zero check comes after the fields are copied but before any division by
                // WorkHour.
                if (mrpMiPlan.WorkHour <= 0)
                {
                    throw new BusinessException("物料{0}工时为0", mrpMiPlan.Item);
                }

                //获取班次的开始时间和窗口时间
                DateTime shiftStartTime = mrpMiShiftPlan.PlanDate;
                DateTime shiftWindowTime = mrpMiShiftPlan.PlanDate;
                workingCalendarMgr.GetStartTimeAndWindowTime(mrpMiShiftPlan.Shift, mrpMiShiftPlan.PlanDate, out shiftStartTime, out shiftWindowTime);
                mrpMiShiftPlan.StartTime = shiftStartTime;
                mrpMiShiftPlan.WindowTime = shiftWindowTime;

                //计算出当前物料需要的时间
                double requiredTime = (mrpMiPlan.TotalQty / mrpMiPlan.UnitCount) * mrpMiPlan.WorkHour;
                // If the item fits, it takes its whole quantity and uses up part of the shift
                // budget; otherwise the current shift is filled and the rest moves on to later
                // shifts.
                if (requiredTime > shiftMinutes)
                {
                    //计算出班次里能生产的数量
                    mrpMiShiftPlan.Qty = (shiftMinutes / mrpMiPlan.WorkHour) * mrpMiPlan.UnitCount;
                    // shiftMinutes and i come back changed, so the next plan continues in the
                    // later shift with its leftover minutes.
                    this.GetNewMiShiftPlan(shiftDetailList, mrpMiShiftPlanList, lastShiftMinuteStr, ref shiftMinutes, ref i, mrpMiPlan, mrpMiShiftPlan, requiredTime);
                }
                else
                {
                    mrpMiShiftPlan.Qty = mrpMiPlan.TotalQty;
                    shiftMinutes = shiftMinutes - requiredTime;
                }
                // The split-off rows are added inside GetNewMiShiftPlan, so they come before this
                // original row in the list.
                mrpMiShiftPlanList.Add(mrpMiShiftPlan);
            }

            return mrpMiShiftPlanList;
        }

        /// <summary>
        /// Recursively creates copies of a plan row for later shifts until the item's remaining
        /// minutes are covered, updating the caller's shift index and remaining minutes.
        /// </summary>
        private void GetNewMiShiftPlan(IList<ShiftDetail> shiftDetailList, List<MrpMiShiftPlan> shiftPlanList, string lastShiftMinuteStr, ref double shiftMinutes, ref int i, MrpMiPlan mrpMiPlan, MrpMiShiftPlan mrpMiShiftPlan, double requiredTime)
        {
            //计算出班次里能生产的时间
            double shiftMinute = 24 / shiftDetailList.Count() * 60 - double.Parse(lastShiftMinuteStr);
            // Removes the minutes already placed in the previous shift, for example 600 - 450 =
            // 150.
            requiredTime = requiredTime - shiftMinutes;

            //最多循环2(tryCount)次,防止无线循环
            i += 1;
            // Only indexes 1 and 2 can be reached, so a plan that would need a fourth shift throws
            // and the whole release is rolled back with the transaction.
            if (i > 2)
            {
                throw new BusinessException("工时超出,天计划释放失败");
            }

            // The copy starts from the row being split, so it keeps the item, BOM, locations and
            // version; only the shift, times and quantity are replaced.
            MrpMiShiftPlan fillMrpMiShiftPlan = AutoMapper.Mapper.Map<MrpMiShiftPlan, MrpMiShiftPlan>(mrpMiShiftPlan);
            fillMrpMiShiftPlan.Shift = shiftDetailList[i].Shift;
            //获取班次的开始时间和窗口时间
            DateTime shiftStartTime = mrpMiShiftPlan.PlanDate;
            DateTime shiftWindowTime = mrpMiShiftPlan.PlanDate;
            //可能跨天
            workingCalendarMgr.GetStartTimeAndWindowTime(fillMrpMiShiftPlan.Shift, mrpMiShiftPlan.PlanDate, out shiftStartTime, out shiftWindowTime);
            fillMrpMiShiftPlan.StartTime = shiftStartTime;
            fillMrpMiShiftPlan.WindowTime = shiftWindowTime;
            if (mrpMiPlan.WorkHour <= 0)
            {
                throw new BusinessException("工时不能为0");
            }
            // A shift budget of zero or less goes to the else branch, so all the remaining time is
            // put in this shift.
            if (requiredTime > shiftMinute && shiftMinute > 0)
            {
                //计算出班次里能生产的数量
                fillMrpMiShiftPlan.Qty = (shiftMinute / mrpMiPlan.WorkHour) * mrpMiPlan.UnitCount;
                shiftMinutes = shiftMinute;
                GetNewMiShiftPlan(shiftDetailList, shiftPlanList, lastShiftMinuteStr, ref shiftMinutes, ref i, mrpMiPlan, fillMrpMiShiftPlan, requiredTime);
            }
            else
            {
                // Remaining quantity: 150 / 60 * 10 = 25, which with the 75 from the first shift
                // gives the full 100.
                fillMrpMiShiftPlan.Qty = (requiredTime / mrpMiPlan.WorkHour) * mrpMiPlan.UnitCount;
                // Leaves 450 - 150 = 300 minutes in this shift for the next plan.
                shiftMinutes = shiftMinute - requiredTime;
            }
            // In nested calls, the deepest copy is added first, so the copies end up in reverse
            // shift order.
            shiftPlanList.Add(fillMrpMiShiftPlan);
        }

        #endregion 天计划转化为班计划

        #endregion MI

        #region MIShift

        [Transaction(TransactionMode.Requires)]
        public double AdjustMrpMiShiftPlan(IList<MrpMiShiftPlan> mrpMiShiftPlanList)
        {
            //1.找到当前rp的信息并复制其他rp的信息
            MrpMiShiftPlan mrpMiShiftPlan = mrpMiShiftPlanList.Where(p => p.Id > 0).First();
            IEnumerable<MrpMiShiftPlan> newRpList = mrpMiShiftPlanList.Where(p => p.Id == 0);
            foreach (MrpMiShiftPlan p in newRpList)
            {
                p.Shift = mrpMiShiftPlan.Shift;
                p.StartTime = mrpMiShiftPlan.StartTime;
                p.WindowTime = mrpMiShiftPlan.WindowTime;
                p.CreateDate = mrpMiShiftPlan.CreateDate;
            }
            // New rows were just given the first saved row's shift, so this check only fails when
            // the saved rows themselves are in different shifts.
            if (mrpMiShiftPlanList.Select(p => p.Shift).Distinct().Count() > 1)
            {
                throw new BusinessException("天计划调整只支持一班一班的调");
            }
            if (mrpMiShiftPlanList.Select(p => p.PlanVersion).Distinct().Count() > 1)
            {
                throw new BusinessException("天计划调整只支持同一个版本同时调");
            }
            string lastShiftMinuteStr = systemMgr.GetEntityPreferenceValue(EntityPreference.CodeEnum.LastShiftTime, false);
            // Shift budget is 480 minutes less the preference, without the day budget's multiplier
            // of three.
            double planTotalMinute = 8 * 60 - double.Parse(lastShiftMinuteStr);

            double adjustMinute = 0;

            foreach (MrpMiShiftPlan mrpMiShiftPlan2 in mrpMiShiftPlanList)
            {
                mrpMiShiftPlan2.AdjustQty = mrpMiShiftPlan2.CurrentCheQty * mrpMiShiftPlan2.UnitCount - mrpMiShiftPlan2.Qty;
                if (mrpMiShiftPlan2.Id > 0)
                {
                    genericMgr.Update(mrpMiShiftPlan2);
                }
                else
                {
                    // Unlike the day plan, new shift rows are created without an Id being set
                    // here.
                    genericMgr.Create(mrpMiShiftPlan2);
                }
                adjustMinute = adjustMinute + (mrpMiShiftPlan2.TotalQty / mrpMiShiftPlan2.UnitCount) * mrpMiShiftPlan2.WorkHour;
            }

            // Same time formula as the day plan; for example 450 - 600 = -150 when the shift is
            // overbooked.
            double remainingMinutes = planTotalMinute - adjustMinute;
            return remainingMinutes;
        }

        #endregion MIShiftPlan

        #region 要货计划

        #region 采购要货计划
        public void RunMrpPurchasePlan(User user)
        {
            // Uses the newest released MES plan as source; First throws if none has been released.
            // The Order run makes the purchase and transfer plans.
            MrpPlanMaster lastMrpPlanMaster = genericMgr.FindAll<MrpPlanMaster>("from MrpPlanMaster where IsRelease = ? and ResourceGroup=? order by PlanVersion desc", new object[] { true, ResourceGroup.MES }, 0, 1).First();
            // The current time becomes the new version, and the latest released MES version is
            // passed on as the source version.
            DateTime newPlanVersion = DateTime.Now;
            this.RunMrp(newPlanVersion, lastMrpPlanMaster.PlanVersion, ResourceGroup.Order, null, user);
        }

        private void SchedulePurchasePlan(IList<MrpShipPlanGroup> groupShipPlanList, DateTime newPlanVersion, DateTime snapTime, DateTime sourcePlanVersion, User user)
        {
            // Deferred query: each enumeration builds new PurchasePlan objects with new
            // DateTime.Now values. Rows with the same flow, item, order type, destination and
            // start and window dates are merged, and their quantities are summed.
            IEnumerable<PurchasePlan> purchasePlanList = groupShipPlanList.Where(p => !string.IsNullOrWhiteSpace(p.Flow) && (p.OrderType == CodeMaster.OrderType.Purchase || p.OrderType == CodeMaster.OrderType.ScheduleLine || p.OrderType == CodeMaster.OrderType.Procurement || p.OrderType == CodeMaster.OrderType.SubContractPurchase)).OrderBy(p => p.Flow).ThenBy(p => p.StartTime).GroupBy(p => new { p.Flow, p.Item, p.OrderType, p.LocationTo, StartTime = p.StartTime.Date, WindowTime = p.WindowTime.Date }).Select(isg =>
            {
                PurchasePlan purchasePlan = new PurchasePlan();
                purchasePlan.Flow = isg.Key.Flow;
                purchasePlan.Item = isg.Key.Item;
                purchasePlan.OrderType = isg.Key.OrderType;
                purchasePlan.LocationTo = isg.Key.LocationTo;
                purchasePlan.Qty = isg.Sum(p => p.Qty);
                purchasePlan.StartTime = isg.Key.StartTime;
                purchasePlan.WindowTime = isg.Key.WindowTime;
                purchasePlan.PlanVersion = newPlanVersion;
                purchasePlan.SnapTime = snapTime;
                purchasePlan.SourcePlanVersion = sourcePlanVersion;
                purchasePlan.CreateUserId = user.Id;
                purchasePlan.CreateUserName = user.FullName;
                purchasePlan.CreateDate = DateTime.Now;
                purchasePlan.LastModifyUserId = user.Id;
                purchasePlan.LastModifyUserName = user.FullName;
                purchasePlan.LastModifyDate = DateTime.Now;
                return purchasePlan;
            });

            //生成计划协议（PlanMaster）
            IEnumerable<string> flowList = purchasePlanList.Select(p => p.Flow).Distinct();
            // Masters are created only for flows whose strategy has IsCheckMrpDailyPlan set, while
            // detail rows are inserted for every flow.
            var flowStrategies = genericMgr.FindAllIn<com.Daldezo.Entity.SCM.FlowStrategy>("from FlowStrategy where IsCheckMrpDailyPlan =? and Flow in(?", flowList, new object[] { true });
            var flowDescDic = genericMgr.FindAllIn<FlowMaster>("from FlowMaster where Code in(?", flowList).GroupBy(p => p.Code, (k, g) => new { k, Description = g.First().Description }).ToDictionary(d => d.k, d => d.Description);
            foreach (var flowStrategy in flowStrategies)
            {
                PurchasePlanMaster purchasePlanMaster = new PurchasePlanMaster();
                purchasePlanMaster.DateType = TimeUnit.Day;
                purchasePlanMaster.Flow = flowStrategy.Flow;
                // The indexer throws if a flow has no FlowMaster row; when a code has duplicates,
                // the first description wins.
                purchasePlanMaster.FlowDescription = flowDescDic[flowStrategy.Flow];
                purchasePlanMaster.PlanVersion = newPlanVersion;
                purchasePlanMaster.SnapTime = snapTime;
                purchasePlanMaster.SourcePlanVersion = sourcePlanVersion;
                purchasePlanMaster.IsRelease = true;
                purchasePlanMaster.CreateUserId = user.Id;
                purchasePlanMaster.CreateUserName = user.FullName;
                purchasePlanMaster.CreateDate = DateTime.Now;
                purchasePlanMaster.LastModifyUserId = user.Id;
                purchasePlanMaster.LastModifyUserName = user.FullName;
                purchasePlanMaster.LastModifyDate = DateTime.Now;
                genericMgr.Create(purchasePlanMaster);
            }

            // Zero totals are dropped only from the detail rows; the masters created above are not
            // affected.
            purchasePlanList = purchasePlanList.Where(p => p.Qty != 0);

            //计划协议明细（PurchasePlan）
            genericMgr.BulkInsert<PurchasePlan>(purchasePlanList.ToList());
        }
        #endregion 采购要货计划

        #region 周转计划
        private void ScheduleTransferPlan(List<MrpShipPlanGroup> shipPlanGroupList, DateTime newPlanVersion, DateTime snapTime, DateTime sourcePlanVersion, User user)
        {
            // Only transfer and subcontract-transfer rows that have a flow are kept; ToList gives
            // a list that the next two calls receive.
            List<MrpShipPlanGroup> transferShipPlanList = shipPlanGroupList.Where(p => !string.IsNullOrWhiteSpace(p.Flow) && (p.OrderType == CodeMaster.OrderType.Transfer || p.OrderType == CodeMaster.OrderType.SubContractTransfer)).ToList();
            // The grouping below runs after both calls, so any rows these calls add to the list
            // are included in it.
            this.GetLastReleaseTransferShipPlanGroup(ResourceGroup.MES, transferShipPlanList);
            this.GetLastReleaseTransferShipPlanGroup(ResourceGroup.LC, transferShipPlanList);
            // Grouped by flow, item and the two dates only; unlike purchase plans, order type and
            // destination are not part of the key, so their quantities are summed together.
            IEnumerable<TransferPlan> transferPlanList = transferShipPlanList.OrderBy(p => p.Flow).ThenBy(p => p.StartTime).GroupBy(p => new { p.Flow, p.Item, StartTime = p.StartTime.Date, WindowTime = p.WindowTime.Date }).Select(isg =>
           {
               TransferPlan transferPlan = new TransferPlan();
               transferPlan.Flow = isg.Key.Flow;
               transferPlan.Item = isg.Key.Item;
               transferPlan.Qty = isg.Sum(p => p.Qty);
               transferPlan.StartTime = isg.Key.StartTime;
               transferPlan.WindowTime = isg.Key.WindowTime;
               transferPlan.PlanVersion = newPlanVersion;
               transferPlan.SnapTime = snapTime;
               transferPlan.SourcePlanVersion = sourcePlanVersion;
               transferPlan.CreateDate = DateTime.Now;
               transferPlan.CreateUserId = user.Id;
               transferPlan.CreateUserName = user.FullName;
               return transferPlan;
           });

            //创建transferPlanMaster
            IEnumerable<string> flowList = transferShipPlanList.Select(p => p.Flow).Distinct();
            // One master is made per distinct flow, with no strategy filter and no description.
            foreach (string flow in flowList)
            {
                TransferPlanMaster transferPlanMaster = new TransferPlanMaster();
                transferPlanMaster.Flow = flow;
                transferPlanMaster.PlanVersion = newPlanVersion;
                transferPlanMaster.SnapTime = snapTime;
                transferPlanMaster.SourcePlanVersion = sourcePlanVersion;
                transferPlanMaster.CreateDate = DateTime.Now;
                transferPlanMaster.CreateUserId = user.Id;
                transferPlanMaster.CreateUserName = user.FullName;
                genericMgr.Create(transferPlanMaster);
            }

            // Zero-quantity transfer rows are not filtered out before the insert.
            genericMgr.BulkInsert<TransferPlan>(transferPlanList.ToList());
        }
        #endregion 周转计划

        #endregion 要货计划
    }
}
