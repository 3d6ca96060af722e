using System.Collections.Generic;
using System.Linq;
using System.Data;

using AutoMapper;
using com.Daldezo.Entity;

using com.Daldezo.Entity.MRP.MD;
using System.Collections;
using System;
using com.Daldezo.Utility;
using com.Daldezo.Entity.Exception;
using NHibernate;
using com.Daldezo.Persistence;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.ORD;
using Castle.Services.Transaction;
using com.Daldezo.Entity.SCM;


namespace com.Daldezo.Service.MRP.Impl
{
    using MD = com.Daldezo.Entity.MRP.MD;

    [Transactional]
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        #region private member
        private List<MD.MachineInstance> GenMachineInstance(DateTime snapTime, IList<MD.MachineInstance> oldMachineInstanceList, IList<MD.Machine> machineList, IList<MD.MrpFlowDetail> mrpFlowDetails, TimeUnit dateType)
        {
            //获取新机器能力计划明细列表
            List<MD.MachineInstance> newMachineInstanceList = new List<MD.MachineInstance>();
            // A null list is treated as empty, so the first run for a snapshot simply creates
            // every instance.
            oldMachineInstanceList = oldMachineInstanceList ?? new List<MD.MachineInstance>();
            // Existing instances are keyed by their period string, so each loop iteration only
            // sees instances stored for the same DateIndex it computes.
            Dictionary<string, List<MD.MachineInstance>> machineInstanceDic = oldMachineInstanceList.GroupBy(p => p.DateIndex).Distinct().ToDictionary(d => d.Key, d => d.ToList());
            // Islands are loaded once and searched in memory for every machine and period.
            IList<Island> islands = this.genericMgr.FindAll<Island>();
            List<MD.WorkCalendar> workCalendars = this.GetWorkCalendar(snapTime, dateType, mrpFlowDetails);
            // Period i is i units after snapTime, so period 0 is the snapshot period itself and
            // the horizon is fixed at 30 periods.
            for (int i = 0; i < 30; i++)
            {
                string dateIndex = null;
                var currentDate = snapTime;
                if (dateType == TimeUnit.Month)
                {
                    currentDate = snapTime.AddMonths(i);
                    // Monthly keys use "yyyy-MM", so every day in a month maps to the same key.
                    dateIndex = currentDate.ToString("yyyy-MM");
                }
                else if (dateType == TimeUnit.Week)
                {
                    currentDate = snapTime.AddDays(7 * i);
                    // Weekly periods step seven days at a time, and the key format comes from
                    // DateTimeHelper.GetWeekOfYear.
                    dateIndex = DateTimeHelper.GetWeekOfYear(currentDate);
                }
                else if (dateType == TimeUnit.Day)
                {
                    currentDate = snapTime.AddDays(i);
                    dateIndex = snapTime.AddDays(i).ToString("yyyy-MM-dd");
                }
                else
                {
                    // The throw happens on the first iteration, before any instance is deleted or
                    // updated.
                    throw new BusinessException("不支持此类型的计划");
                }
                // An empty list for an unseen period means every machine valid then gets a new
                // instance.
                List<MD.MachineInstance> machineInstanceList = machineInstanceDic.ValueOrDefault(dateIndex) ?? new List<MD.MachineInstance>();
                foreach (var machineInstance in machineInstanceList)
                {
                    // Only instances that are neither released nor manually created may be
                    // removed.
                    if (!machineInstance.IsRelease && !machineInstance.IsManualCreate)
                    {
                        // A machine row matches when its code is equal and currentDate lies within
                        // StartDate and EndDate, inclusive at both ends.
                        var machineOfMachineInstance = from m in machineList where m.Code == machineInstance.Code && m.StartDate <= currentDate && currentDate <= m.EndDate select m;
                        if (machineOfMachineInstance == null || machineOfMachineInstance.Count() == 0)
                        {
                            this.genericMgr.Delete(machineInstance);
                        }
                    }
                }
                // This deferred query is filtered again by year when it is enumerated, so yearly
                // calendars follow currentDate across a year boundary.
                var workCalendarsOfYear = from w in workCalendars where w.WorkYear == currentDate.Year select w;
                // If several stored instances share a code in one period, only the first one is
                // reconciled.
                Dictionary<string, MD.MachineInstance> machineInstanceDicByCode = machineInstanceList.GroupBy(p => p.Code).Distinct().ToDictionary(d => d.Key, d => d.First());
                // One code can have several machine rows with different validity ranges.
                var machineDic = machineList.GroupBy(p => p.Code).Distinct().ToDictionary(d => d.Key, d => d.ToList());
                foreach (var machine in machineDic)
                {
                    var machineList_v = (from m in machine.Value where m.StartDate <= currentDate && m.EndDate >= currentDate select m).OrderBy(p => p.StartDate);
                    // Among the rows valid on currentDate, the one with the latest StartDate wins.
                    // For example, if rows start at periods 0 and 5 and both cover period 6, the
                    // period-5 row is used.
                    var machine_v = machineList_v.LastOrDefault();
                    if (machine_v != null)
                    {
                        if (machine_v.ShiftType == 0)
                        {
                            // This changes the machine object passed in, so later periods and the
                            // caller also see the defaulted shift type.
                            machine_v.ShiftType = ShiftType._3;
                        }
                        var flowDetail = mrpFlowDetails.FirstOrDefault(m => m.Machine == machine_v.Code);
                        // With no matching flow detail, an empty detail supplies Flow, so the
                        // instance's Flow takes that object's default.
                        flowDetail = flowDetail ?? new MD.MrpFlowDetail();
                        // The calendar must match both the year and a region whose text equals the
                        // machine's Region. Otherwise a blank WorkCalendar supplies the times.
                        var workCalendarOfYear = workCalendarsOfYear.FirstOrDefault(w => w.WorkYear == currentDate.Year
                                                                                     && w.Area.ToString() == machine_v.Region);
                        workCalendarOfYear = workCalendarOfYear ?? new WorkCalendar();
                        var island = islands.FirstOrDefault(p => p.Code == machine_v.Island);
                        island = island ?? new Island();
                        var machineInstance = machineInstanceDicByCode.ValueOrDefault(machine_v.Code);
                        // Shifts per day are capped at the numeric value of ShiftType. For
                        // example, if ShiftType converts to 3, a ShiftPerDay of 4 is stored as 3,
                        // while a ShiftPerDay of 2 stays 2.
                        var shiftPerDay = (machine_v.ShiftPerDay > (int)machine_v.ShiftType) ? (int)machine_v.ShiftType : machine_v.ShiftPerDay;
                        if (machineInstance == null)
                        {
                            // The new instance is only collected in the returned list and is not
                            // saved by this method.
                            MD.MachineInstance machineInstance_v = new MD.MachineInstance();
                            machineInstance_v.Code = machine_v.Code;
                            machineInstance_v.Description = machine_v.Description;
                            machineInstance_v.DateType = dateType;
                            machineInstance_v.Island = machine_v.Island;
                            machineInstance_v.IsManualCreate = false;
                            machineInstance_v.IsRelease = false;
                            machineInstance_v.MachineType = machine_v.MachineType;
                            machineInstance_v.MaxWorkDayPerWeek = machine_v.MaxWorkDayPerWeek;
                            machineInstance_v.NormalWorkDayPerWeek = machine_v.NormalWorkDayPerWeek;
                            machineInstance_v.Qty = machine_v.Qty;
                            machineInstance_v.ShiftPerDay = shiftPerDay;
                            machineInstance_v.ShiftQuota = machine_v.ShiftQuota;
                            machineInstance_v.ShiftType = machine_v.ShiftType;
                            machineInstance_v.DateIndex = dateIndex;
                            machineInstance_v.IslandQty = island.Qty;
                            machineInstance_v.IslandDescription = island.Description;
                            // Region is taken from the island, not from the machine row.
                            machineInstance_v.Region = island.Region;
                            // The calendar's TrialTime is copied into the instance's TrailTime.
                            machineInstance_v.TrailTime = workCalendarOfYear.TrialTime;
                            machineInstance_v.HaltTime = workCalendarOfYear.HaltTime;
                            machineInstance_v.Holiday = workCalendarOfYear.Holiday;
                            machineInstance_v.Flow = flowDetail.Flow;
                            newMachineInstanceList.Add(machineInstance_v);
                        }
                        else
                        {
                            var machineInstance_v = machineInstance;
                            // The update runs only when at least one copied field differs, so
                            // unchanged instances cause no write, and released or manual instances
                            // are left untouched.
                            if (!machineInstance_v.IsRelease && !machineInstance_v.IsManualCreate &&
                                (machineInstance_v.Code != machine_v.Code ||
                                    machineInstance_v.Description != machine_v.Description ||
                                    machineInstance_v.DateType != dateType ||
                                    machineInstance_v.Island != machine_v.Island ||
                                    machineInstance_v.MachineType != machine_v.MachineType ||
                                    machineInstance_v.MaxWorkDayPerWeek != machine_v.MaxWorkDayPerWeek ||
                                    machineInstance_v.NormalWorkDayPerWeek != machine_v.NormalWorkDayPerWeek ||
                                    machineInstance_v.Qty != machine_v.Qty || machineInstance_v.ShiftPerDay != shiftPerDay ||
                                    machineInstance_v.ShiftQuota != machine_v.ShiftQuota ||
                                    machineInstance_v.ShiftType != machine_v.ShiftType ||
                                    machineInstance_v.DateIndex != dateIndex ||
                                    machineInstance_v.IslandQty != island.Qty ||
                                    machineInstance_v.IslandDescription != island.Description ||
                                    machineInstance_v.Region != island.Region ||
                                    machineInstance_v.TrailTime != workCalendarOfYear.TrialTime ||
                                    machineInstance_v.HaltTime != workCalendarOfYear.HaltTime ||
                                    machineInstance_v.Holiday != workCalendarOfYear.Holiday ||
                                    machineInstance_v.Flow != flowDetail.Flow
                                    )
                                )
                            {
                                machineInstance_v.Code = machine_v.Code;
                                machineInstance_v.Description = machine_v.Description;
                                machineInstance_v.DateType = dateType;
                                machineInstance_v.Island = machine_v.Island;
                                machineInstance_v.MachineType = machine_v.MachineType;
                                machineInstance_v.MaxWorkDayPerWeek = machine_v.MaxWorkDayPerWeek;
                                machineInstance_v.NormalWorkDayPerWeek = machine_v.NormalWorkDayPerWeek;
                                machineInstance_v.Qty = machine_v.Qty;
                                machineInstance_v.ShiftPerDay = shiftPerDay;
                                machineInstance_v.ShiftQuota = machine_v.ShiftQuota;
                                machineInstance_v.ShiftType = machine_v.ShiftType;
                                machineInstance_v.DateIndex = dateIndex;
                                machineInstance_v.IslandQty = island.Qty;
                                machineInstance_v.IslandDescription = island.Description;
                                machineInstance_v.Region = island.Region;
                                machineInstance_v.TrailTime = workCalendarOfYear.TrialTime;
                                machineInstance_v.HaltTime = workCalendarOfYear.HaltTime;
                                machineInstance_v.Holiday = workCalendarOfYear.Holiday;
                                machineInstance_v.Flow = flowDetail.Flow;
                                // Existing instances are persisted here directly, unlike new ones,
                                // which are handed back to the caller.
                                this.genericMgr.Update(machineInstance_v);
                            }
                        }
                    }
                }
            }
            // Only newly created instances are returned, because deletions and updates have
            // already gone through genericMgr.
            return newMachineInstanceList;
        }
        #endregion
    }
}
