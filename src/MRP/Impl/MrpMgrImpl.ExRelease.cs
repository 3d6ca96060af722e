/*
 * Turns the MrpExSectionPlan rows of one plan version and plan date, optionally for one product
 * line, into a new release of MrpExShiftPlan rows, with one new active MrpExPlanMaster per line
 * and shift that has not yet started. ReleaseExPlan first reads the last row of the previous
 * release so each line can continue the item it had in progress. It then resets the item plans'
 * running quantities, splits the section plans by shift, and walks each line's shifts and
 * sections, using up item quantity one turn at a time and building rows through GetExShiftPlan.
 * Rows that run past a section's window are cut back, and the excess is carried into the line's
 * next shift. Earlier masters for the date are then deactivated, except for shifts already under
 * way, and the rows are sequenced, bulk inserted and passed to a stored procedure.
 */
namespace com.Daldezo.Service.MRP.Impl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using com.Daldezo.Entity;
    using com.Daldezo.Entity.BIL;
    using com.Daldezo.Entity.MD;
    using com.Daldezo.Entity.MRP.MD;
    using com.Daldezo.Entity.MRP.TRANS;
    using com.Daldezo.Entity.ORD;
    using com.Daldezo.Entity.SCM;
    using com.Daldezo.Utility;
    using Castle.Services.Transaction;
    using AutoMapper;
    using System.Data.SqlClient;

    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Castle's Requires mode runs the method inside a transaction, so the master creates and
        /// updates, the bulk insert and the stored procedure call commit or roll back together.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void ReleaseExPlan(string flow, DateTime planVersion, DateTime planDate)
        {
            // Releases that share this lock object run one at a time, so two runs cannot
            // deactivate and recreate the same masters at once.
            lock (ReleaseExPlanLock)
            {
                // The week-of-year string of planDate is the DateIndex used to match section plans
                // here and is also passed to the stored procedure at the end.
                string planDateIndex = DateTimeHelper.GetWeekOfYear(planDate);
                IList<object> parm = new List<object> { planVersion, planDateIndex, planDate };
                string hql = " from MrpExSectionPlan p where p.PlanVersion=? and p.DateIndex=? and p.PlanDate=? ";
                if (!string.IsNullOrEmpty(flow))
                {
                    hql += " and p.ProductLine=? ";
                    parm.Add(flow);
                }
                // Sorting by line, date and Sequence fixes the order that the grouping below
                // keeps, which is the order in which shifts and sections are scheduled and in
                // which IndexOf finds the next shift.
                hql += " order by p.ProductLine,p.PlanDate,p.Sequence";
                IList<MrpExSectionPlan> mrpExSectionPlanList = this.genericMgr.FindAll<MrpExSectionPlan>(hql, parm.ToArray());
                // Only masters that are still active for planDate are loaded; these are the ones
                // the new release replaces.
                parm = new List<object> { planDate, true };
                hql = "from MrpExPlanMaster where PlanDate =? and IsActive=? ";
                if (!string.IsNullOrEmpty(flow))
                {
                    hql += " and ProductLine=? ";
                    parm.Add(flow);
                }
                IList<MrpExPlanMaster> mrpExPlanMasterList = this.genericMgr.FindAll<MrpExPlanMaster>(hql, parm.ToArray());

                #region mrpExPlanMaster判空
                // With no section plans to release, the active masters for the date are switched
                // off and the method returns before any rows are built or the stored procedure
                // runs.
                if (mrpExSectionPlanList == null || mrpExSectionPlanList.Count == 0)
                {
                    if (mrpExPlanMasterList != null && mrpExPlanMasterList.Count > 0)
                    {
                        foreach (MrpExPlanMaster mrpExPlanMaster in mrpExPlanMasterList)
                        {
                            mrpExPlanMaster.IsActive = false;
                            this.genericMgr.Update(mrpExPlanMaster);
                        }
                    }
                    return;
                }
                #endregion

                string currentShift = "EX3-3";
                DateTime currentShiftDate = planDate.AddDays(-1);
                // GetExShift sets both out values from the first section plan's line and planDate,
                // so the initial values above are always replaced.
                GetExShift(mrpExSectionPlanList[0].ProductLine, planDate, out currentShift, out currentShiftDate);
                IList<MrpExPlanMaster> lastExPlanMasterList = mrpExPlanMasterList;
                // When the current shift falls on an earlier date than planDate, the active
                // masters of that date and shift are queried. Otherwise the planDate masters
                // already loaded stand in as the previous release.
                if (currentShiftDate != planDate)
                {
                    parm = new List<object> { currentShiftDate, true, currentShift };
                    hql = "from MrpExPlanMaster where PlanDate =? and IsActive=? and Shift =? ";
                    if (!string.IsNullOrEmpty(flow))
                    {
                        hql += " and ProductLine=? ";
                        parm.Add(flow);
                    }
                    lastExPlanMasterList = this.genericMgr.FindAll<MrpExPlanMaster>(hql, parm.ToArray());
                }
                List<MrpExShiftPlan> preAllMrpExShiftPlanList = new List<MrpExShiftPlan>();
                if (lastExPlanMasterList != null)
                {
                    foreach (MrpExPlanMaster lastExPlanMaster in lastExPlanMasterList)
                    {
                        // The previous release of each line is queried with the line of its master.
                        parm = new List<object> { lastExPlanMaster.ProductLine, lastExPlanMaster.ReleaseVersion, currentShift };
                        // Descending Shift and Sequence order puts the last scheduled row of the
                        // previous release with a positive quantity first.
                        hql = @"from MrpExShiftPlan s where s.ProductLine = ? and s.ReleaseVersion =? and s.Shift =? and s.Qty>0
                                order by s.Shift desc,s.Sequence desc ";
                        // The trailing 0 and 1 limit the result to the first row of that ordering,
                        // so each previous master adds at most one row to
                        // preAllMrpExShiftPlanList.
                        IList<MrpExShiftPlan> preMrpExShiftPlanList = this.genericMgr.FindAll<MrpExShiftPlan>(hql, parm.ToArray(), 0, 1);
                        preAllMrpExShiftPlanList.AddRange(preMrpExShiftPlanList);
                    }
                }

                // Formatting and parsing drops fractions of a second, so every master and row of
                // this run shares one ReleaseVersion. A later run matches that value exactly when
                // it looks up this run's last rows.
                DateTime releaseVersion = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                IList<ProductType> allProductType = this.genericMgr.FindAll<ProductType>();
                // Product types flagged NeedTurn drive SequenceMrpExShiftPlanList at the end, and
                // those flagged NeedFreeze set isFreeze for each section.
                List<string> productTypeList = allProductType.Where(p => p.NeedTurn).Select(p => p.Code).ToList();
                List<string> productTypeForFreezeList = allProductType.Where(p => p.NeedFreeze).Select(p => p.Code).ToList();

                #region 找出需求释放的快照时间点
                // The newest released order snapshot provides the time for the flow detail lookup
                // and for the stored procedure. First throws InvalidOperationException when no
                // such snapshot exists, and at that point nothing has been written yet.
                var snapTime = this.genericMgr.FindAll<MrpSnapMaster>("from MrpSnapMaster m where m.IsRelease =? and m.Type=? order by m.SnapTime desc", new object[] { true, CodeMaster.SnapType.Order }, 0, 1).First().SnapTime; 
                #endregion
                IList<MrpExItemPlan> allItemList = this.genericMgr.FindAllIn<MrpExItemPlan>(@" from MrpExItemPlan where SectionId in(? ", mrpExSectionPlanList.Select(p => p.Id as object).Distinct()); //释放出需要的物料快照信息
                // The item plans are looked up below by each split section plan's NewId. Because
                // every list comes from a group, no value in this dictionary is empty.
                Dictionary<int, List<MrpExItemPlan>> allItemDic = allItemList.GroupBy(p => p.SectionId).ToDictionary(d => d.Key, d => d.ToList());
                // Within each section, CurrentQty restarts from TotalQty and PlanQtyRate becomes
                // PlanQty relative to the largest PlanQty. For example, PlanQty values 30 and 60
                // give rates 0.5 and 1, and a section whose largest PlanQty is 0 gets rate 0
                // throughout.
                var updateItemGroupList = allItemList.GroupBy(p => p.Section);
                foreach (var itemGroup in updateItemGroupList)
                {
                    double currentMaxItemPlanQty = itemGroup.Max(p => p.PlanQty);
                    foreach (var itemPlan in itemGroup)
                    {
                        itemPlan.CurrentQty = Math.Round(itemPlan.TotalQty, 2);
                        if (currentMaxItemPlanQty == 0)
                        {
                            itemPlan.PlanQtyRate = 0;
                        }
                        else
                        {
                            itemPlan.PlanQtyRate = Math.Round(itemPlan.PlanQty / currentMaxItemPlanQty, 2);
                        }
                    }
                }
                // The split rows carry the Shift and ShiftDateFrom values that the grouping below
                // relies on, and from here on their StartTime, WindowTime and CurrentSwitchTime
                // are read and changed.
                List<MrpExSectionPlan> realMrpExSectionPlanList = this.SplitMrpExSectionPlanByShift(mrpExSectionPlanList, planDate);  //按班次切分成新的数据

                // The flow details of the snapshot for the EX resource group are keyed by flow,
                // which is matched against each shift's ProductLine.
                Dictionary<string, List<MrpFlowDetail>> flowDic = genericMgr.FindAll<MrpFlowDetail>
                (" from MrpFlowDetail where SnapTime = ? and ResourceGroup=? ", new object[] { snapTime, CodeMaster.ResourceGroup.EX })
                   .GroupBy(p => p.Flow, (Flow, List) => new { Flow = Flow, List = List })
                   .ToDictionary(d => d.Flow, d => d.List.ToList());

                // LINQ grouping keeps the order of first appearance, so each line's shifts stay in
                // the section plan order. That lets productLine.List[index + 1] serve as the
                // following shift when quantity is carried over.
                var allMrpSectionPlanList = (from p in realMrpExSectionPlanList
                                             group p by p.ProductLine into g
                                             select new
                                             {
                                                 Key = g.Key,
                                                 List = (from p in g
                                                         group p by new { p.ProductLine, p.PlanVersion, p.PlanDate, p.Shift, p.ShiftDateFrom, p.DateIndex } into r
                                                         select new
                                                         {
                                                             ProductLine = r.Key.ProductLine,
                                                             PlanVersion = r.Key.PlanVersion,
                                                             PlanDate = r.Key.PlanDate,
                                                             Shift = r.Key.Shift,
                                                             ShiftDateFrom = r.Key.ShiftDateFrom,
                                                             DateIndex = r.Key.DateIndex,
                                                             List = r.ToList()
                                                         }).ToList()
                                             }).ToList();
                List<MrpExShiftPlan> allMrpExShiftPlanList = new List<MrpExShiftPlan>(); //本次需要最新插入的MrpExShiftPlan
                List<string> dontUpdateShiftList = new List<string>(); //本次不需要释放的Shift
                foreach (var productLine in allMrpSectionPlanList)
                {
                    // The line's last row from the previous release, if any. It is set to null
                    // once it has been used, so only the first section scheduled for the line
                    // continues from it.
                    MrpExShiftPlan preShiftPlan = preAllMrpExShiftPlanList.FirstOrDefault(p => p.ProductLine == productLine.Key);
                    // itemCode and lastSection persist across all shifts of the line, so an item
                    // running at the end of one shift counts as still running at the start of the
                    // next shift in the same section.
                    string itemCode = null;
                    string lastSection = null;
                    foreach (var shift in productLine.List)
                    {
                        // A shift that has already started is not rebuilt. Its shift code is
                        // recorded so that its existing masters stay active during the
                        // deactivation step.
                        if (shift.ShiftDateFrom < System.DateTime.Now)
                        {
                            dontUpdateShiftList.Add(shift.Shift);
                            continue;
                        }

                        // Each shift that is still to come gets a new active master stamped with
                        // this run's release version. The master is created before its rows are
                        // built.
                        MrpExPlanMaster mrpExPlanMaster = new MrpExPlanMaster();
                        mrpExPlanMaster.Shift = shift.Shift;
                        mrpExPlanMaster.ProductLine = shift.ProductLine;
                        mrpExPlanMaster.PlanDate = shift.PlanDate;
                        mrpExPlanMaster.DateIndex = shift.DateIndex;
                        mrpExPlanMaster.PlanVersion = shift.PlanVersion;

                        mrpExPlanMaster.ReleaseVersion = releaseVersion;
                        mrpExPlanMaster.IsActive = true;
                        this.genericMgr.Create(mrpExPlanMaster);

                        #region 计算ampShift
                        List<MrpFlowDetail> curFlowList = flowDic.ValueOrDefault(shift.ProductLine) ?? new List<MrpFlowDetail>();
                        // When several flow details share an item, the first one is kept for the
                        // GetExShiftPlan lookup.
                        Dictionary<string, MrpFlowDetail> flowDetailDic = curFlowList.GroupBy(p => p.Item, (k, g) => new { k, g })
                                                                                .ToDictionary(d => d.k, d => d.g.First());
                        #endregion

                        #region 循环每个物料排班
                        foreach (MrpExSectionPlan mrpSectionPlan in shift.List)
                        {
                            // Clearing itemCode when the section changes means the first item of a
                            // new section is not handled as a switch from the previous section's
                            // item.
                            if (lastSection != mrpSectionPlan.Section)
                            {
                                itemCode = null;
                            }
                            lastSection = mrpSectionPlan.Section;
                            bool isFreeze = productTypeForFreezeList.Contains(mrpSectionPlan.ProductType);
                            var itemPlanList = allItemDic.ValueOrDefault(mrpSectionPlan.NewId);
                            if (itemPlanList == null)
                            {
                                // The virtual section has no item plans. It becomes a single
                                // placeholder row of Qty 1 spanning the section window, and it
                                // takes its locations from the line's first flow detail, or from
                                // the line itself when the snapshot holds no flow details for it.
                                if (mrpSectionPlan.Section == BusinessConstants.VIRTUALSECTION)
                                {
                                    mrpSectionPlan.PlanNo = this.GetExPlanNo(mrpSectionPlan, 1);
                                    MrpExShiftPlan mrpShiftPlan = new MrpExShiftPlan();
                                    mrpShiftPlan.PlanVersion = mrpSectionPlan.PlanVersion;
                                    mrpShiftPlan.PlanNo = mrpSectionPlan.PlanNo;
                                    mrpShiftPlan.ItemId = mrpSectionPlan.NewId;
                                    mrpShiftPlan.ProductLine = mrpSectionPlan.ProductLine;
                                    mrpShiftPlan.DateIndex = mrpSectionPlan.DateIndex;
                                    mrpShiftPlan.Item = mrpSectionPlan.Section;
                                    mrpShiftPlan.ItemDescription = mrpSectionPlan.SectionDescription;
                                    Item item = itemMgr.GetCacheItem(mrpSectionPlan.Section);
                                    mrpShiftPlan.TurnQty = mrpSectionPlan.TurnQty;
                                    // With Qty and RateQty both 1, the placeholder holds one unit
                                    // and takes the time span of the whole section window instead
                                    // of a time worked out from speed.
                                    mrpShiftPlan.Qty = 1;
                                    mrpShiftPlan.UnitCount = (double)item.UnitCount;
                                    mrpShiftPlan.Uom = item.Uom;
                                    mrpShiftPlan.RateQty = 1;

                                    mrpShiftPlan.StartTime = mrpSectionPlan.StartTime;
                                    mrpShiftPlan.WindowTime = mrpSectionPlan.WindowTime;

                                    mrpShiftPlan.Section = mrpSectionPlan.Section;
                                    mrpShiftPlan.IsCorrection = false;
                                    mrpShiftPlan.IsNew = true;
                                    mrpShiftPlan.Remark = mrpSectionPlan.Remark;
                                    mrpShiftPlan.PlanStartTime = mrpSectionPlan.StartTime;
                                    mrpShiftPlan.PlanWindowTime = mrpSectionPlan.WindowTime;
                                    mrpShiftPlan.Speed = mrpSectionPlan.Speed * mrpSectionPlan.SpeedTimes;
                                    mrpShiftPlan.SwitchTime = 0;
                                    mrpShiftPlan.Bom = mrpSectionPlan.Section;

                                    MrpFlowDetail flowDetail = curFlowList.FirstOrDefault();
                                    if (flowDetail != null)
                                    {
                                        mrpShiftPlan.LocationFrom = flowDetail.LocationFrom;
                                        mrpShiftPlan.LocationTo = flowDetail.LocationTo;
                                    }
                                    else
                                    {
                                        FlowMaster flowMaster = genericMgr.FindById<FlowMaster>(mrpSectionPlan.ProductLine);
                                        mrpShiftPlan.LocationFrom = flowMaster.LocationFrom;
                                        mrpShiftPlan.LocationTo = flowMaster.LocationTo;
                                    }

                                    mrpShiftPlan.Shift = mrpSectionPlan.Shift;
                                    mrpShiftPlan.ShiftType = (int)mrpSectionPlan.ShiftType;
                                    // ShiftQty expresses the row's length in shifts: with
                                    // ShiftType 3, one shift is 24 / 3 = 8 hours, so a window of 4
                                    // hours gives 0.5.
                                    mrpShiftPlan.ShiftQty = (mrpShiftPlan.WindowTime - mrpShiftPlan.StartTime).TotalHours / (24 / mrpShiftPlan.ShiftType);
                                    mrpShiftPlan.PlanDate = mrpSectionPlan.PlanDate;
                                    mrpShiftPlan.ReleaseVersion = releaseVersion;
                                    mrpShiftPlan.ProductType = mrpSectionPlan.ProductType;
                                    allMrpExShiftPlanList.Add(mrpShiftPlan);
                                }
                                else//如果没有找到断面替代的物料从bom上取得半成品
                                {
                                    // A non-virtual section without item plans is logged and
                                    // skipped, and no row is produced for it.
                                    logRunMrp.Warn(string.Format("没有找到此断面{0}对应的半制品", mrpSectionPlan.Section));
                                }
                                continue;
                            }
                            DateTime startTime = mrpSectionPlan.StartTime;
                            int whileCount = 0;
                            bool isFirst = true;
                            // Each pass takes one turn of an item, builds its rows and moves
                            // startTime forward. The loop ends when startTime reaches the
                            // section's WindowTime, when no item can be chosen, when the quantity
                            // is not positive, or after 10000 passes.
                            while (true)
                            {
                                // The highest RequirePlanRate is preferred, with ties broken by
                                // higher Sequence and then higher Id. When even that top rate is
                                // negative, no item in the section still needs planning and the
                                // section is finished.
                                var nextItemPlan = itemPlanList.OrderByDescending(p => p.RequirePlanRate)
                                                    .ThenByDescending(p => p.Sequence).ThenByDescending(p => p.Id).FirstOrDefault();

                                if (nextItemPlan.RequirePlanRate < 0)
                                {
                                    break;
                                }
                                MrpExItemPlan usedItemPlan = null;
                                double remainQty = 0;
                                bool isChangeBom = false;
                                // This branch continues the previous release. When that release
                                // ended in the same section, isFirst is cleared so no switch time
                                // is charged, and the item plan whose Bom matches the previous
                                // row's item and product type finishes the partly filled turn.
                                if (preShiftPlan != null)
                                {
                                    if (itemPlanList.Count > 0)
                                    {
                                        if (preShiftPlan.Section == itemPlanList.FirstOrDefault().Section)
                                        {
                                            isFirst = false;
                                        }
                                    }
                                    usedItemPlan = itemPlanList.FirstOrDefault(p => p.Bom == preShiftPlan.Item
                                                                                 && p.ProductType == mrpSectionPlan.ProductType);
                                    if (usedItemPlan != null)
                                    {
                                        // The unfilled rest of one turn is UnitCount times TurnQty
                                        // minus the quantity already released. For example,
                                        // UnitCount 50 and TurnQty 2 give 100, and a previous Qty
                                        // of 40 leaves 60. A negative result is clamped to 0.
                                        remainQty = usedItemPlan.UnitCount * mrpSectionPlan.TurnQty - preShiftPlan.Qty;
                                        if (remainQty < 0)
                                        {
                                            remainQty = 0;
                                        }
                                        isChangeBom = remainQty >= 0;
                                        itemCode = usedItemPlan.Item;
                                    }
                                    if (remainQty <= 0 && !isChangeBom)
                                    {
                                        // When no item plan continues the previous row,
                                        // GetMrpExItemPlanAccordingToFlowDetSeq chooses the item
                                        // from the item plans and the rows built so far. A null
                                        // result ends the section.
                                        usedItemPlan = GetMrpExItemPlanAccordingToFlowDetSeq(itemPlanList, allMrpExShiftPlanList);
                                        if (usedItemPlan == null)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // The leftover quantity of the continued turn is taken off
                                        // the item's CurrentQty. isChangeBom then keeps the
                                        // full-turn step below from adding a second quantity in
                                        // this pass.
                                        usedItemPlan.CurrentQty -= remainQty;
                                    }
                                    preShiftPlan = null;
                                }
                                else
                                {
                                    usedItemPlan = GetMrpExItemPlanAccordingToFlowDetSeq(itemPlanList, allMrpExShiftPlanList);
                                    if (usedItemPlan == null)
                                    {
                                        break;
                                    }
                                }
                                if (usedItemPlan == null)//如果都不符合条件，则按订单模式排班
                                {
                                    usedItemPlan = nextItemPlan;
                                }
                                // A fresh turn is TurnQty times UnitCount, for example 2 × 50 =
                                // 100, taken off the item's CurrentQty. A non-positive turn ends
                                // the section because the time span would be zero.
                                if (remainQty <= 0 && !isChangeBom) //如果用完了
                                {
                                    if ((itemCode == usedItemPlan.Item) || itemCode == null)
                                    {
                                        remainQty = mrpSectionPlan.TurnQty * usedItemPlan.UnitCount;
                                        if (remainQty <= 0)
                                        {
                                            break;
                                        }
                                        usedItemPlan.CurrentQty -= remainQty;
                                        itemCode = usedItemPlan.Item;
                                    }
                                    else
                                    {
                                        // When the chosen item differs from the one in progress,
                                        // the loop body runs only once and takes one full turn,
                                        // which is at least one minimum package. itemCode keeps
                                        // the earlier item in this branch.
                                        for (int i = 1; ; i++) //取到能使用的下一个物料为止说明之前的物料已经用完 因为这个函数只针对计划的
                                        {
                                            usedItemPlan.CurrentQty -= (usedItemPlan.UnitCount * mrpSectionPlan.TurnQty); //必须用掉一个最小包装
                                            remainQty += (usedItemPlan.UnitCount * mrpSectionPlan.TurnQty);
                                            break;
                                        }
                                    }
                                }
                                isChangeBom = false;
                                // The time span is in minutes because startTime later advances
                                // with AddMinutes. For example, 100 units at RateQty 1, Speed 5
                                // and SpeedTimes 1 take 20 minutes.
                                double timeSpan = (remainQty * usedItemPlan.RateQty) / mrpSectionPlan.Speed / mrpSectionPlan.SpeedTimes;
                                // Switch time is charged only on the first pass of a section and
                                // is taken off the section's CurrentSwitchTime so it is not
                                // charged twice. Any part that does not fit in the window is added
                                // back below.
                                double currentSwitchTime = isFirst ? mrpSectionPlan.CurrentSwitchTime : 0;
                                mrpSectionPlan.CurrentSwitchTime -= currentSwitchTime;
                                IList<MrpExShiftPlan> mrpShiftPlanList = this.GetExShiftPlan(mrpSectionPlan, usedItemPlan, remainQty, startTime,
                                    timeSpan, flowDetailDic, isFreeze, currentSwitchTime);

                                // Adding the switch time means the next pass starts after both the
                                // changeover and the production time.
                                timeSpan = timeSpan + currentSwitchTime;
                                var lastMrpShiftPlan = allMrpExShiftPlanList.LastOrDefault();

                                // Passes that start at or before the current time still use up
                                // quantity and time, but their rows are not kept.
                                if (startTime > DateTime.Now)
                                {
                                    foreach (MrpExShiftPlan mrpExShiftPlan in mrpShiftPlanList)
                                    {
                                        // A row that repeats the last row's item, shift,
                                        // correction flag and product type is merged into that row
                                        // instead of being added as a new one.
                                        if (lastMrpShiftPlan != null && lastMrpShiftPlan.Item == mrpExShiftPlan.Item && lastMrpShiftPlan.Shift == mrpExShiftPlan.Shift
                                            && lastMrpShiftPlan.IsCorrection == mrpExShiftPlan.IsCorrection && lastMrpShiftPlan.ProductType == mrpExShiftPlan.ProductType)
                                        {
                                            lastMrpShiftPlan.WindowTime = mrpExShiftPlan.WindowTime;
                                            // Once the merged row runs past the section window, it
                                            // is clamped to the window. Only the quantity that
                                            // fits in the minutes between the new row's start and
                                            // the window end is added, and the rest is carried
                                            // into the next shift.
                                            if (lastMrpShiftPlan.WindowTime > mrpSectionPlan.WindowTime)
                                            {
                                                lastMrpShiftPlan.WindowTime = mrpSectionPlan.WindowTime;
                                                lastMrpShiftPlan.ShiftQty = (lastMrpShiftPlan.WindowTime - lastMrpShiftPlan.StartTime).TotalHours / (24 / lastMrpShiftPlan.ShiftType);

                                                var timeSpanTotal = (mrpSectionPlan.WindowTime - mrpExShiftPlan.StartTime).TotalMinutes;
                                                // A new row shorter than a hundredth of a shift is
                                                // given no time, so all of its switch time becomes
                                                // restSwitchTime and none of its quantity is added.
                                                if (mrpExShiftPlan.ShiftQty < 0.01)
                                                {
                                                    timeSpanTotal = 0;
                                                }
                                                // Switch time comes out of the available minutes
                                                // first. With 30 minutes left and a SwitchTime of
                                                // 10, nothing is left over and 20 minutes remain for
                                                // production.
                                                var restSwitchTime = timeSpanTotal > mrpExShiftPlan.SwitchTime ? 0 : mrpExShiftPlan.SwitchTime - timeSpanTotal;
                                                var qtyTimeSpan = timeSpanTotal > mrpExShiftPlan.SwitchTime ? timeSpanTotal - mrpExShiftPlan.SwitchTime : 0;
                                                var leftQty = qtyTimeSpan * mrpExShiftPlan.Speed / mrpExShiftPlan.RateQty;
                                                //向上取整更新用量
                                                leftQty = Math.Ceiling(Math.Round(leftQty / mrpExShiftPlan.UnitCount, 2)) * mrpExShiftPlan.UnitCount;
                                                lastMrpShiftPlan.Qty += leftQty;
                                                // Switch time that did not fit goes back onto the
                                                // section, and the carried row below adds it to its
                                                // own window.
                                                mrpSectionPlan.CurrentSwitchTime += restSwitchTime;

                                                int currentindex = productLine.List.IndexOf(shift);
                                                // A carry row is made only when the line has a
                                                // following shift that contains a section plan with
                                                // a positive TurnQty. Otherwise, nothing past the
                                                // window is recorded.
                                                if (currentindex < productLine.List.Count - 1)
                                                {
                                                    var nextshift = productLine.List[currentindex + 1];
                                                    var nextmrpSectionPlan = nextshift.List.Where(p => p.ProductLine == mrpExShiftPlan.ProductLine && p.TurnQty > 0).FirstOrDefault();
                                                    if (nextmrpSectionPlan != null)
                                                    {
                                                        var leftShiftExshiftPlan = AutoMapper.Mapper.Map<MrpExShiftPlan, MrpExShiftPlan>(mrpExShiftPlan);
                                                        leftShiftExshiftPlan.SwitchTime = 0;
                                                        leftShiftExshiftPlan.ReleaseVersion = releaseVersion;
                                                        leftShiftExshiftPlan.Shift = nextshift.Shift;
                                                        // The carry row holds what did not fit, starts at
                                                        // the window end, and runs for Qty × RateQty / Speed
                                                        // minutes plus the unused switch time. The next
                                                        // shift's section is then moved to start where the
                                                        // carry row ends.
                                                        leftShiftExshiftPlan.Qty = mrpExShiftPlan.Qty - leftQty;
                                                        leftShiftExshiftPlan.StartTime = mrpSectionPlan.WindowTime;
                                                        leftShiftExshiftPlan.WindowTime = leftShiftExshiftPlan.StartTime.AddMinutes(
                                                                                          leftShiftExshiftPlan.Qty * mrpExShiftPlan.RateQty / mrpExShiftPlan.Speed + restSwitchTime);
                                                        leftShiftExshiftPlan.ShiftQty = (leftShiftExshiftPlan.WindowTime - leftShiftExshiftPlan.StartTime).TotalHours / (24 / lastMrpShiftPlan.ShiftType);
                                                        nextmrpSectionPlan.StartTime = leftShiftExshiftPlan.WindowTime;
                                                        allMrpExShiftPlanList.Add(leftShiftExshiftPlan);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // If the merged row still fits inside the window,
                                                // its quantity is added, and ShiftQty is recomputed
                                                // from the window that was already extended above.
                                                lastMrpShiftPlan.Qty += mrpExShiftPlan.Qty;
                                                lastMrpShiftPlan.ShiftQty = (lastMrpShiftPlan.WindowTime - lastMrpShiftPlan.StartTime).TotalHours / (24 / lastMrpShiftPlan.ShiftType);
                                            }
                                        }
                                        else
                                        {
                                            mrpExShiftPlan.ReleaseVersion = releaseVersion;
                                            // The row is added to the list before it is clamped,
                                            // so the changes made below to the same object are
                                            // part of what gets inserted.
                                            allMrpExShiftPlanList.Add(mrpExShiftPlan);
                                            if (mrpExShiftPlan.WindowTime > mrpSectionPlan.WindowTime)
                                            {
                                                mrpExShiftPlan.WindowTime = mrpSectionPlan.WindowTime;
                                                mrpExShiftPlan.ShiftQty = (mrpExShiftPlan.WindowTime - mrpExShiftPlan.StartTime).TotalHours / (24 / mrpExShiftPlan.ShiftType);

                                                // The same overflow split as in the merge branch
                                                // applies here, but measured from this row's own
                                                // start to the section's window end.
                                                var timeSpanTotal = (mrpExShiftPlan.WindowTime - mrpExShiftPlan.StartTime).TotalMinutes;
                                                if (mrpExShiftPlan.ShiftQty < 0.01)
                                                {
                                                    timeSpanTotal = 0;
                                                }
                                                var restSwitchTime = timeSpanTotal > mrpExShiftPlan.SwitchTime ? 0 : mrpExShiftPlan.SwitchTime - timeSpanTotal;

                                                var qtyTimeSpan = timeSpanTotal > mrpExShiftPlan.SwitchTime ? timeSpanTotal - mrpExShiftPlan.SwitchTime : 0;
                                                var leftQty = qtyTimeSpan * mrpExShiftPlan.Speed / mrpExShiftPlan.RateQty;
                                                //向上取整更新切量的量
                                                leftQty = Math.Ceiling(Math.Round(leftQty / mrpExShiftPlan.UnitCount, 2)) * mrpExShiftPlan.UnitCount;

                                                int currentindex = productLine.List.IndexOf(shift);
                                                //切出来的量分配给下一班
                                                if (currentindex < productLine.List.Count - 1)
                                                {
                                                    var nextshift = productLine.List[currentindex + 1];
                                                    var allnextmrpSectionPlan = nextshift.List.Where(p => p.ProductLine == mrpExShiftPlan.ProductLine && p.TurnQty > 0);
                                                    var nextmrpSectionPlan = allnextmrpSectionPlan.FirstOrDefault();
                                                    if (nextmrpSectionPlan != null)
                                                    {
                                                        // The copy inherits the ReleaseVersion set on the
                                                        // source row above, and it holds the original Qty
                                                        // minus the fitting part. For example, Qty 200 with
                                                        // 120 fitting carries 80, which at RateQty 1 and
                                                        // Speed 5 runs 16 minutes plus restSwitchTime.
                                                        var leftShiftExshiftPlan = AutoMapper.Mapper.Map<MrpExShiftPlan, MrpExShiftPlan>(mrpExShiftPlan);
                                                        leftShiftExshiftPlan.SwitchTime = 0;
                                                        leftShiftExshiftPlan.Shift = nextshift.Shift;
                                                        leftShiftExshiftPlan.Qty = mrpExShiftPlan.Qty - leftQty;
                                                        leftShiftExshiftPlan.StartTime = mrpExShiftPlan.WindowTime;
                                                        leftShiftExshiftPlan.WindowTime = leftShiftExshiftPlan.StartTime.AddMinutes(
                                                                                          leftShiftExshiftPlan.Qty * mrpExShiftPlan.RateQty / mrpExShiftPlan.Speed + restSwitchTime);
                                                        leftShiftExshiftPlan.ShiftQty = (leftShiftExshiftPlan.WindowTime - leftShiftExshiftPlan.StartTime).TotalHours / (24 / leftShiftExshiftPlan.ShiftType);
                                                        nextmrpSectionPlan.StartTime = leftShiftExshiftPlan.WindowTime;
                                                        allMrpExShiftPlanList.Add(leftShiftExshiftPlan);
                                                    }
                                                }
                                                mrpSectionPlan.CurrentSwitchTime += restSwitchTime;
                                                // The row is cut down to the fitting quantity only
                                                // after the carry row has been computed from its
                                                // original Qty.
                                                mrpExShiftPlan.Qty = leftQty;
                                            }
                                        }
                                    }
                                }
                                // startTime moves by production plus switch time whether or not
                                // rows were kept, so the time of passes that have already started
                                // is still used up.
                                startTime = startTime.AddMinutes(timeSpan);
                                if (startTime >= mrpSectionPlan.WindowTime)
                                {
                                    break;
                                }
                                whileCount++;
                                // The pass count guard stops a section whose time span never
                                // reaches its window, for example when every turn yields zero
                                // minutes.
                                if (whileCount > 10000)
                                {
                                    logRunMrp.Error("循环了10000次还没有完成排班,结束循环");
                                    break;
                                }
                                isFirst = false;
                            }
                        }
                        #endregion

                    }
                }

                #region 失效之前释放的计划
                // Only the masters originally loaded for planDate are deactivated here, and those
                // whose shift code was skipped as already started stay active.
                if (mrpExPlanMasterList != null && mrpExPlanMasterList.Count > 0)
                {
                    foreach (MrpExPlanMaster mrpExPlanMaster in mrpExPlanMasterList)
                    {
                        if (!dontUpdateShiftList.Contains(mrpExPlanMaster.Shift))
                        {
                            mrpExPlanMaster.IsActive = false;
                            this.genericMgr.Update(mrpExPlanMaster);
                        }
                    }
                }
                #endregion

                // Sequencing gets the list by reference and uses the NeedTurn product types. The
                // bulk insert then writes the list as it stands after sequencing.
                SequenceMrpExShiftPlanList(ref allMrpExShiftPlanList, productTypeList);
                this.genericMgr.BulkInsert(allMrpExShiftPlanList);
                // The session is flushed after the insert so the master creates and updates made
                // through genericMgr are sent before the stored procedure runs.
                this.genericMgr.FlushSession();
                SqlParameter[] sqlParameters = new SqlParameter[] 
                {
                    new SqlParameter("@SnapTime", snapTime),
                    new SqlParameter("@PlanVersion", planVersion),
                    new SqlParameter("@DateIndex", planDateIndex),
                    new SqlParameter("@PlanDate", planDate)
                };
                // The stored procedure gets the snapshot time, plan version, week index and plan
                // date of this release, after all masters and rows have been written.
                this.genericMgr.ExecuteStoredProcedure("USP_Busi_MRP_ReleaseExPlan", sqlParameters);
            }
        }
    }
}
