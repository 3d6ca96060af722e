/*
 * Builds an MRP snapshot for a given moment and records how the run went. GenMrpSnapShot loads
 * flow details and, for automatic snapshots only, bulk-inserts inventory, in-transit and
 * active-order rows. For every snapshot type it then generates machine and extrusion-line
 * instances and work calendars, and finally runs a stored procedure that assembles the snapshot
 * data. Any exception is turned into a message rather than rethrown, so a master row whose status
 * is the worst severity seen, plus log rows, are always written afterwards. GenWorkCalendar builds
 * day, week and month calendar rows through GetWorkCalendar and merges them into the stored
 * calendar with CreateOrUpdateWorkCalendars.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Entity.ACC;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Utility;
using System.Data.SqlClient;
using com.Daldezo.Entity.Exception;
using System.Data;
using com.Daldezo.Entity.VIEW;
using NHibernate.Transform;
using NHibernate.Criterion;
using com.Daldezo.Entity;
using Castle.Services.Transaction;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region 变量定义
        /// <summary>
        /// Used by GetWorkCalendar to merge company, region and line special times into the set
        /// that is summed for each period.
        /// </summary>
        public IWorkingCalendarMgr workingCalendarMgr { get; set; }
        public IFlowMgr flowMgr { get; set; }
        public IOrderMgr orderMgr { get; set; }
        public ISystemMgr systemMgr { get; set; }
        public ICustomizationMgr customizationMgr { get; set; }
        #endregion


        /// <summary>
        /// Castle's Requires mode joins a surrounding transaction if there is one and starts a new
        /// one otherwise, so every insert, update and the stored procedure share one transaction.
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void GenMrpSnapShot(DateTime snapTime, User user, bool isRelease, SnapType snapType)
        {
            // Serializes snapshot runs that lock on the same object, so two runs cannot interleave
            // their inserts or their calendar merges.
            lock (GetMrpSnapShotLock)
            {
                // Formatting and re-parsing drops the fractional seconds, so 10:15:30.789 becomes
                // 10:15:30. Every query, parameter and log row below uses this second-precise
                // value.
                snapTime = DateTime.Parse(snapTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // Puts the caller into the security context before any entity is created or
                // updated.
                SecurityContextHolder.Set(user);

                // Collects failures instead of letting them escape, so the master record and logs
                // below are still written when a step throws.
                BusinessException businessException = new BusinessException();
                try
                {
                    logGenMrpSnapShot.Info("---**------Start GetMrpSnapShot effectivedate:" + snapTime.ToLongDateString() + "------");
                    logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取路线明细-", snapTime));
                    IList<MrpFlowDetail> mrpFlowDetails = this.GetMrpFlowDetails(snapTime);
                    logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取路线明细-", snapTime));


                    // Inventory, transit and active-order capture runs only for automatic
                    // snapshots. Other types skip straight to the calendar steps.
                    if (snapType == SnapType.Automatic)
                    {
                        logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取库存明细-", snapTime));
                        var inventoryBalances = this.GetInventoryBalance(snapTime, mrpFlowDetails);
                        genericMgr.BulkInsert(inventoryBalances);
                        logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取库存明细-", snapTime));

                        logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取在途库存明细-", snapTime));
                        // The named query receives snapTime as its only parameter, and its rows
                        // are bulk-inserted unchanged.
                        IList<TransitOrder> transitOrders = this.genericMgr.FindAllWithNamedQuery<TransitOrder>("USP_Busi_MRP_GetTransitOrder"
                            , new object[] { snapTime });
                        this.genericMgr.BulkInsert(transitOrders);
                        logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取在途库存明细-", snapTime));

                        logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取独立需求明细-", snapTime));
                        IList<ActiveOrder> activeOrders = this.genericMgr.FindAllWithNamedQuery<ActiveOrder>("USP_Busi_MRP_GetActiveOrder"
                            , new object[] { snapTime });
                        this.genericMgr.BulkInsert(activeOrders);
                        logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取独立需求明细-", snapTime));
                    }

                    logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取后加工设备日历-", snapTime));
                    // From here on, each step runs whatever the snapshot type, and each one uses
                    // the same flow details loaded above.
                    GenMachineInstance(snapTime, mrpFlowDetails);
                    logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取后加工设备日历-", snapTime));

                    logGenMrpSnapShot.Info(string.Format("-{0} - 开始获取挤出生产线资源日历-", snapTime));
                    GenProdLineExInstance(snapTime);
                    logGenMrpSnapShot.Info(string.Format("-{0} - 结束获取挤出生产线资源日历-", snapTime));

                    GenWorkCalendar(snapTime, mrpFlowDetails);


                    //执行Sp生成Snap数据
                    SqlParameter[] spParm = new SqlParameter[2];
                    spParm[0] = new SqlParameter("@SnapTime", snapTime);
                    spParm[1] = new SqlParameter("@SnapType", snapType);
                    // Runs last, after every bulk insert and calendar update made earlier in this
                    // try block.
                    genericMgr.ExecuteStoredProcedure("USP_Busi_MRP_SnapData", spParm);
                }
                catch (Exception ex)
                {
                    // Only the stack trace is kept as the message text. Once a step throws, the
                    // steps after it in the try block are skipped.
                    businessException.AddMessage(new Message(MessageType.Error, ex.StackTrace));
                }

                List<MrpSnapLog> mrpSnapLogList = new List<MrpSnapLog>();
                MessageType messageType = MessageType.Info;
                if (businessException.HasMessage)
                {
                    // Grouping by text and type collapses duplicates, so two identical errors
                    // produce a single log row.
                    var messageList = businessException.GetMessages().GroupBy(p => new { Message = p.GetMessageString(), p.MessageType }, (k, g) => new { k.Message, k.MessageType });
                    foreach (var logMessage in messageList)
                    {
                        MrpSnapLog mrpSnapLog = new MrpSnapLog();
                        mrpSnapLog.ErrorLevel = logMessage.MessageType.ToString();
                        mrpSnapLog.Message = logMessage.Message;
                        mrpSnapLog.Logger = "GenMrpSnapShot";
                        mrpSnapLog.SnapTime = snapTime;
                        mrpSnapLogList.Add(mrpSnapLog);

                        if (logMessage.MessageType == MessageType.Warning)
                        {
                            logGenMrpSnapShot.Warn(mrpSnapLog.Message);
                        }
                        else if (logMessage.MessageType == MessageType.Error)
                        {
                            logGenMrpSnapShot.Error(mrpSnapLog.Message);
                        }
                        else
                        {
                            logGenMrpSnapShot.Info(mrpSnapLog.Message);
                        }
                    }

                    // The overall status is the worst severity present: any Error gives Error,
                    // otherwise any Warning gives Warning, otherwise it stays Info.
                    if (messageList.Count(f => f.MessageType == MessageType.Error) > 0)
                    {
                        messageType = MessageType.Error;
                    }
                    else if (messageList.Count(f => f.MessageType == MessageType.Warning) > 0)
                    {
                        messageType = MessageType.Warning;
                    }
                }

                // Written whether or not the run failed. Status carries the outcome, and IsRelease
                // and Type come straight from the caller.
                MrpSnapMaster mrpSnapMaster = new MrpSnapMaster();
                mrpSnapMaster.SnapTime = snapTime;
                mrpSnapMaster.Status = messageType;
                mrpSnapMaster.CreateDate = System.DateTime.Now;
                mrpSnapMaster.IsRelease = isRelease;
                mrpSnapMaster.Type = snapType;
                mrpSnapMaster.CreateUserId = user.Id;
                mrpSnapMaster.CreateUserName = user.FullName;
                mrpSnapMaster.CreateDate = System.DateTime.Now;
                mrpSnapMaster.LastModifyUserId = user.Id;
                mrpSnapMaster.LastModifyUserName = user.FullName;
                mrpSnapMaster.LastModifyDate = System.DateTime.Now;
                genericMgr.Create(mrpSnapMaster);

                // Waits until at least 1001 ms have passed since snapTime. If the master was
                // created 400 ms after snapTime, it sleeps 601 ms. At 1500 ms the result is
                // negative, so it is clamped to zero. The int cast drops any fractional
                // millisecond.
                double sleepTime = 1000 * 1.001 - (mrpSnapMaster.CreateDate - snapTime).TotalMilliseconds;
                sleepTime = sleepTime > 0 ? sleepTime : 0;
                System.Threading.Thread.Sleep((int)sleepTime);
                // The elapsed time is measured from the truncated snapTime, not from when the
                // method was entered, and it includes the sleep above.
                string finishMessage = string.Format("完成时间:{0},时间总计:{1}秒", DateTime.Now.ToLocalTime(), (DateTime.Now - snapTime).TotalSeconds);
                logGenMrpSnapShot.Info(finishMessage);

                MrpSnapLog finishmrpSnapLog = new MrpSnapLog();
                finishmrpSnapLog.ErrorLevel = MessageType.Info.ToString();
                finishmrpSnapLog.Message = finishMessage;
                finishmrpSnapLog.Logger = "GenMrpSnapShot";
                finishmrpSnapLog.SnapTime = snapTime;
                mrpSnapLogList.Add(finishmrpSnapLog);

                // All log rows, including the finish row, go out in one bulk insert. This happens
                // outside the try block, so a failure here propagates to the caller.
                genericMgr.BulkInsert(mrpSnapLogList);
            }
        }

        #region GenWorkCalendar
        private void GenWorkCalendar(DateTime snapTime, IList<MrpFlowDetail> mrpFlowDetails)
        {
            // The week index of the snapshot, used as the lower bound for existing week rows.
            string snapStartWeek = DateTimeHelper.GetWeekOfYear(snapTime);
            // Loads stored rows from the snapshot's own day, week and month onward. DateIndex is
            // compared as text against these formatted strings, which is what the merge below
            // matches against.
            IList<WorkCalendar> oldWorkCalendars =
                genericMgr.FindAll<WorkCalendar>(
                     @"from WorkCalendar where (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) "
                     , new object[] { TimeUnit.Day, snapTime.ToString("yyyy-MM-dd"), TimeUnit.Week, snapStartWeek, TimeUnit.Month, snapTime.ToString("yyyy-MM") });

            // Only the MA, PP and EX resource groups get calendar rows. Flow details in any other
            // group are ignored.
            List<MrpFlowDetail> mrpFlowDetailList = mrpFlowDetails.Where(
                p => p.ResourceGroup == CodeMaster.ResourceGroup.MA ||
                      p.ResourceGroup == CodeMaster.ResourceGroup.PP ||
                     p.ResourceGroup == CodeMaster.ResourceGroup.EX).ToList();

            List<WorkCalendar> workCalendars = new List<WorkCalendar>();

            #region 日
            List<WorkCalendar> workCalendarsByDay = GetWorkCalendar(snapTime, CodeMaster.TimeUnit.Day, mrpFlowDetailList);
            workCalendars.AddRange(workCalendarsByDay);
            #endregion

            #region 周
            List<WorkCalendar> workCalendarsByWeek = GetWorkCalendar(snapTime, CodeMaster.TimeUnit.Week, mrpFlowDetailList);
            workCalendars.AddRange(workCalendarsByWeek);
            #endregion

            #region 月
            List<WorkCalendar> workCalendarsByMonth = GetWorkCalendar(snapTime, CodeMaster.TimeUnit.Month, mrpFlowDetailList);
            workCalendars.AddRange(workCalendarsByMonth);
            #endregion

            // Fresh rows for all three time units are merged in one pass against the rows loaded
            // above.
            CreateOrUpdateWorkCalendars(workCalendars, oldWorkCalendars);
        }

        /// <summary>
        /// Matches each generated row to a stored one by DateIndex, Region, DateType, Flow and
        /// ResourceGroup. Unmatched rows are collected and bulk-inserted together at the end, and
        /// matched rows may be updated in place.
        /// </summary>
        private void CreateOrUpdateWorkCalendars(IList<WorkCalendar> workCalendars, IList<WorkCalendar> oldWorkCalendars)
        {
            List<WorkCalendar> newWorkCalendarList = new List<WorkCalendar>();
            foreach (WorkCalendar workCalendar in workCalendars)
            {
                // A linear search over the stored rows for every generated row. The first match
                // wins if several stored rows share the same key.
                WorkCalendar oldWorkCalendar = oldWorkCalendars.FirstOrDefault(p => p.DateIndex == workCalendar.DateIndex && p.Region == workCalendar.Region && p.DateType == workCalendar.DateType && p.Flow == workCalendar.Flow && p.ResourceGroup == workCalendar.ResourceGroup);
                if (oldWorkCalendar == null)
                {
                    newWorkCalendarList.Add(workCalendar);
                }
                else
                {
                    // A stored row is touched only when at least one of its values differs from
                    // the newly computed row.
                    if (oldWorkCalendar.HaltTime != workCalendar.HaltTime ||
                        oldWorkCalendar.Holiday != workCalendar.Holiday ||
                        oldWorkCalendar.TrialTime != workCalendar.TrialTime ||
                        oldWorkCalendar.UpTime != workCalendar.UpTime ||
                        oldWorkCalendar.ResourceGroup != workCalendar.ResourceGroup
                        )
                    {
                        // Locked rows keep their stored values even when the new computation
                        // differs.
                        if (!oldWorkCalendar.IsLock)
                        {
                            oldWorkCalendar.HaltTime = workCalendar.HaltTime;
                            oldWorkCalendar.Holiday = workCalendar.Holiday;
                            oldWorkCalendar.TrialTime = workCalendar.TrialTime;
                            oldWorkCalendar.UpTime = workCalendar.UpTime;
                            oldWorkCalendar.ResourceGroup = workCalendar.ResourceGroup;
                            genericMgr.Update(oldWorkCalendar);
                        }
                    }

                }
            }
            genericMgr.BulkInsert(newWorkCalendarList);

        }

        /// <summary>
        /// Produces 29 periods of one time unit, starting with the period after the snapshot, with
        /// one row per flow group in each period. The rows are returned unsaved.
        /// </summary>
        private List<WorkCalendar> GetWorkCalendar(DateTime snapTime, CodeMaster.TimeUnit dateType, IList<MrpFlowDetail> mrpFlowDetails)
        {
            List<WorkCalendar> workCalendars = new List<WorkCalendar>();
            IList<SpecialTime> specialTimes = new List<SpecialTime>();
            // Each lookup window covers the generated periods. Day rows reach 29 days ahead within
            // a 31-day window, week rows reach about 30 weeks within 240 days, and month rows
            // reach 30 months within 31. A record is loaded if it overlaps the window from the
            // snapshot date to the horizon.
            if (dateType == CodeMaster.TimeUnit.Month)
            {
                specialTimes = this.genericMgr.FindAll<SpecialTime>(@"select s from SpecialTime as s where StartTime <= ? and EndTime >= ?", new object[] { snapTime.AddMonths(31).Date, snapTime.Date });
            }
            else if (dateType == CodeMaster.TimeUnit.Week)
            {
                specialTimes = this.genericMgr.FindAll<SpecialTime>(@"select s from SpecialTime as s where StartTime <= ? and EndTime >= ?", new object[] { snapTime.AddDays(240).Date, snapTime.Date });
            }
            else if (dateType == CodeMaster.TimeUnit.Day)
            {
                specialTimes = this.genericMgr.FindAll<SpecialTime>(@"select s from SpecialTime as s where StartTime <= ? and EndTime >= ?", new object[] { snapTime.AddDays(31).Date, snapTime.Date });
            }


            // One entry per resource group, flow and source party. TrialTime and HaltTime are
            // taken from the first detail in each group.
            var dateFlowHaltTrials = mrpFlowDetails
                .GroupBy(p => new { p.ResourceGroup, p.Flow, p.PartyFrom })
                .Select(g => new
                {
                    g.Key.ResourceGroup,
                    g.Key.Flow,
                    g.Key.PartyFrom,
                    TrialTime = g.First().TrialTime,
                    HaltTime = g.First().HaltTime
                });

            // i starts at 1, so the period containing snapTime itself never gets a row.
            for (int i = 1; i < 30; i++)
            {
                string dateIndex = null; DateTime startDate = snapTime.Date; DateTime endDate = snapTime.Date;

                if (dateType == CodeMaster.TimeUnit.Month)
                {
                    // For i = 1 this is the month after the snapshot. The range runs from day 1 of
                    // that month to day 1 of the next, and endDate is the next period's start.
                    dateIndex = snapTime.AddMonths(i).ToString("yyyy-MM");
                    startDate = DateTime.Parse(dateIndex + "-01");
                    endDate = startDate.AddMonths(1);
                }
                else if (dateType == CodeMaster.TimeUnit.Week)
                {
                    // The week start comes from the date 7*i days after snapTime, and the index is
                    // derived from that start, so it always names the week actually covered.
                    startDate = DateTimeHelper.GetStartTime(CodeMaster.TimeUnit.Week, snapTime.AddDays(7 * i));
                    dateIndex = DateTimeHelper.GetWeekOfYear(startDate);
                    endDate = startDate.AddDays(7);
                }
                else if (dateType == CodeMaster.TimeUnit.Day)
                {
                    startDate = snapTime.Date.AddDays(i);
                    // The index is the calendar date i days ahead, matching startDate, and the
                    // period runs midnight to midnight.
                    dateIndex = snapTime.AddDays(i).ToString("yyyy-MM-dd");
                    endDate = snapTime.Date.AddDays(i + 1);
                }
                else
                {
                    // Only Day, Week and Month are supported. Any other unit throws before any row
                    // is built.
                    throw new BusinessException("不支持此类型的计划");
                }

                // Keeps a record if it has no InvolvedDate or its day-of-week check passes, and
                // its range touches the period: it covers the start, covers the end, or lies
                // inside.
                var _thisSpecialTimes = specialTimes
             .Where(p => (p.InvolvedDate == null ||
                   DateTimeHelper.IsDayOfTheWeek(p.InvolvedDate, p.HolidayType))
                   && ((p.StartTime <= startDate && p.EndTime >= startDate) || (p.StartTime <= endDate && p.EndTime >= endDate) || (p.StartTime >= startDate && p.EndTime <= endDate))
                );

                foreach (var flow in dateFlowHaltTrials)
                {
                    // MA flows get week and month rows but no day rows.
                    if (flow.ResourceGroup == CodeMaster.ResourceGroup.MA && dateType == CodeMaster.TimeUnit.Day)
                    {
                        continue;
                    }

                    WorkCalendar workCalendar = new WorkCalendar();
                    workCalendar.DateIndex = dateIndex;
                    workCalendar.DateType = dateType;
                    workCalendar.Flow = flow.Flow;
                    workCalendar.ResourceGroup = flow.ResourceGroup;


                    // Splits the period's special times into company-wide records (no region, no
                    // flow), region records (no flow, region equal to PartyFrom) and line records
                    // (same flow and region).
                    var _companySpecialTimes = _thisSpecialTimes.Where(p => string.IsNullOrWhiteSpace(p.Region) && string.IsNullOrWhiteSpace(p.Flow)).ToList();
                    var _regionSpecialTimes = _thisSpecialTimes.Where(p => (string.IsNullOrWhiteSpace(p.Flow) && p.Region == flow.PartyFrom)).ToList();
                    var _lineSpecialTimes = _thisSpecialTimes.Where(p => (p.Flow == flow.Flow && p.Region == flow.PartyFrom)).ToList();

                    IList<SpecialTime> workSpecialTimes = workingCalendarMgr.GetSpecialTime(_companySpecialTimes, _regionSpecialTimes, _lineSpecialTimes);


                    foreach (SpecialTime specialTime in workSpecialTimes)
                    {
                        // Clips each special time to the period before measuring it.
                        DateTime specialStartTime = ((specialTime.StartTime <= startDate) ? (startDate) : specialTime.StartTime);
                        DateTime specialEndTime = ((specialTime.EndTime >= endDate) ? (endDate) : specialTime.EndTime);
                        // Suppose a day period runs 00:00 to 24:00 and a Holiday record spans
                        // 20:00 to 06:00 the next day. It is clipped to 20:00 to 24:00 and adds 4
                        // hours. Holiday-type hours go to HaltTime, Trial-type hours to TrialTime,
                        // and Work-type hours to Holiday.
                        if (dateType == CodeMaster.TimeUnit.Day)
                        {
                            if (specialTime.HolidayType == HolidayType.Holiday)
                            {
                                workCalendar.HaltTime = workCalendar.HaltTime + (specialEndTime - specialStartTime).TotalHours;
                            }
                            else if (specialTime.HolidayType == HolidayType.Trial)
                            {
                                workCalendar.TrialTime = workCalendar.TrialTime + (specialEndTime - specialStartTime).TotalHours;
                            }
                            else if (specialTime.HolidayType == HolidayType.Work)
                            {
                                workCalendar.Holiday = workCalendar.Holiday + (specialEndTime - specialStartTime).TotalHours;
                            }
                        }
                        else
                        {
                            // Week and month rows count only Work-type records, measured in days,
                            // and add them to Holiday. Halt and trial values for these units come
                            // from the flow instead.
                            if (specialTime.HolidayType == HolidayType.Work)
                            {
                                workCalendar.Holiday = workCalendar.Holiday + (specialEndTime - specialStartTime).TotalDays;
                            }
                        }
                    }
                    if (dateType == CodeMaster.TimeUnit.Month)
                    {
                        //月 HaltTime=Flow.HaltTime TrialTime=Flow.TrialTime Holiday=Sum(TO_DAYS)
                        workCalendar.HaltTime = flow.HaltTime;
                        workCalendar.TrialTime = flow.TrialTime;
                        // Suppose a 30-day month has 2 Holiday days, a flow HaltTime of 1 and a
                        // flow TrialTime of 0.5. UpTime is then 30 - 2 - 1 - 0.5 = 26.5 days.
                        workCalendar.UpTime = DateTime.DaysInMonth(startDate.Year, startDate.Month) - workCalendar.Holiday - workCalendar.HaltTime - workCalendar.TrialTime;
                    }
                    else if (dateType == CodeMaster.TimeUnit.Week)
                    {
                        //周 HaltTime=Flow.HaltTime/Flow.月生产天数*7 TrialTime=Flow.TrialTime/Flow.月生产天数*7 Holiday=Sum(小时)/24
                        workCalendar.HaltTime = flow.HaltTime * 7 / DateTime.DaysInMonth(startDate.Year, startDate.Month);
                        workCalendar.TrialTime = flow.TrialTime * 7 / DateTime.DaysInMonth(startDate.Year, startDate.Month);
                        workCalendar.UpTime = 7 - workCalendar.Holiday - workCalendar.HaltTime - workCalendar.TrialTime;
                    }
                    else if (dateType == CodeMaster.TimeUnit.Day)
                    {
                        //天 HaltTime=Sum(小时)
                        workCalendar.UpTime = 24 - workCalendar.Holiday - workCalendar.HaltTime - workCalendar.TrialTime;
                    }

                    // Each flow group gets one row per period, so up to 29 rows per group for this
                    // time unit.
                    workCalendars.Add(workCalendar);
                }
            }
            return workCalendars;
        }

        #endregion
    }
}
