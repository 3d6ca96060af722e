/*
 * Builds per-period planning instances for production line exceptions and machines.
 * GenProdLineExInstance walks thirty months, weeks or days from snapTime and reconciles stored
 * production line exception instances against the exception definitions that cover each period. It
 * deletes stale instances and updates changed ones through genericMgr at once, and returns the new
 * ones unsaved. Released or manually created instances are never touched there. GenMachineInstance
 * loads machine instances from the current period onward, splits them by time unit, and calls a
 * five-argument GenMachineInstance for month, week and day in turn before bulk-inserting the new
 * ones together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.Daldezo.Entity;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Utility;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.Exception;
using NHibernate.Transform;
using System.Transactions;
using Castle.Services.Transaction;
using System.Data;
using com.Daldezo.Entity.MRP;
using com.Daldezo.Service.MRP;

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        /// <summary>
        /// Returns only newly created, unsaved instances, so the caller must persist them. A null
        /// old list counts as empty. An unsupported dateType throws BusinessException in the first
        /// iteration, before anything is deleted or updated.
        /// </summary>
        private List<ProdLineExInstance> GenProdLineExInstance(DateTime snapTime, IList<ProdLineExInstance> oldProdLineExInstanceList, IList<ProdLineEx> prodLineExList, TimeUnit dateType)
        {
            List<ProdLineExInstance> newProdLineExInstanceList = new List<ProdLineExInstance>();

            oldProdLineExInstanceList = oldProdLineExInstanceList == null ? new List<ProdLineExInstance>()
                                                                          : oldProdLineExInstanceList;

            // Old instances are bucketed by DateIndex, so they match only if it was written in the
            // same format as dateTimeStr below. ToDictionary throws if any DateIndex is null.
            Dictionary<string, List<ProdLineExInstance>> oldDicPLEI = oldProdLineExInstanceList.GroupBy(p => p.DateIndex).ToDictionary(k => k.Key, g => g.ToList());
            // Thirty periods starting at snapTime's own period. For Month, that is snapTime's
            // month plus the 29 following.
            for (int i = 0; i < 30; i++)
            {
                DateTime currentDate = snapTime;
                string dateTimeStr = null;
                if (dateType == TimeUnit.Month)
                {
                    // AddMonths clamps to the last valid day, so the 31st plus one month lands on
                    // a shorter month's last day. Only the yyyy-MM part is used as the key.
                    currentDate = snapTime.AddMonths(i);
                    dateTimeStr = currentDate.ToString("yyyy-MM");
                }
                else if (dateType == TimeUnit.Week)
                {
                    // Stepping 7 days keeps snapTime's weekday and time. The period key is
                    // whatever DateTimeHelper.GetWeekOfYear returns for that date.
                    currentDate = snapTime.AddDays(7 * i);
                    dateTimeStr = DateTimeHelper.GetWeekOfYear(currentDate);

                }
                else if (dateType == TimeUnit.Day)
                {
                    currentDate = snapTime.AddDays(i);
                    dateTimeStr = snapTime.AddDays(i).ToString("yyyy-MM-dd");
                }
                else
                {
                    throw new BusinessException("不支持此类型的计划");
                }

                // A period with no old instances gets an empty list, so the delete loop and the
                // lookup below simply find nothing.
                List<ProdLineExInstance> oldProdLineExInstanceListTemp = oldDicPLEI.ValueOrDefault(dateTimeStr) ?? new List<ProdLineExInstance>();


                //删除已经不存在的产线例外
                foreach (var exInstance in oldProdLineExInstanceListTemp)
                {
                    // A definition counts as covering the period only if its ProductLine and Item
                    // match and currentDate, which keeps snapTime's time of day, lies between
                    // StartDate and EndDate inclusive. An unreleased, generated instance with no
                    // covering definition is deleted.
                    if (!exInstance.IsRelease && !exInstance.IsManualCreate)//只有未发布 且不是手动创建的更新  手动的 、 发布了的 均忽略掉
                    {
                        IEnumerable<ProdLineEx> exProdLines = prodLineExList.Where(p => p.ProductLine == exInstance.ProductLine && p.Item == exInstance.Item
                                                                                        && currentDate >= p.StartDate && currentDate <= p.EndDate);
                        if (exProdLines == null || exProdLines.Count() == 0)
                        {
                            genericMgr.Delete(exInstance);
                        }
                    }
                }

                //上次已经生成的产线例外实例 
                Dictionary<KeyValuePair<string, string>, ProdLineExInstance> dicOldPLEI = oldProdLineExInstanceListTemp.GroupBy(p => new KeyValuePair<string, string>(p.ProductLine, p.Item)).ToDictionary(k => k.Key, g => g.First());

                // KeyValuePair compares both strings by value, so it works as a compound
                // ProductLine and Item key. dicOldPLEI can still hold an instance deleted above,
                // but its group has no covering definition, so q is null and it is not reused. If
                // several old instances share a key, only the first is matched.
                var prodLineExGroups = prodLineExList.GroupBy(p => new KeyValuePair<string, string>(p.ProductLine, p.Item));



                foreach (var prodLineExGroup in prodLineExGroups)
                {
                    //需要生产实例的产线例外
                    var q = prodLineExGroup.Where(p => currentDate >= p.StartDate && currentDate <= p.EndDate)
                                       .OrderBy(p => p.StartDate).LastOrDefault();//快速循环时,多个区间重叠的产线例外,StartDate越大,说明越靠后且越生生效

                    // When no definition in the group covers currentDate, nothing is created or
                    // updated for that line and item in this period.
                    if (q != null)
                    {
                        // q's ProductLine and Item equal the group key, so this finds the old
                        // instance for the same pair in the same period.
                        ProdLineExInstance pLEI = dicOldPLEI.ValueOrDefault(new KeyValuePair<string, string>(q.ProductLine, q.Item));
                        if (pLEI == null)
                        {
                            // New instances are marked neither released nor manual, so later runs
                            // may update or delete them. They are only added to the returned list
                            // here.
                            ProdLineExInstance prodLineExInstance = new ProdLineExInstance();

                            prodLineExInstance.Region = q.Region;
                            prodLineExInstance.ApsPriority = q.ApsPriority;
                            prodLineExInstance.Correction = q.Correction;
                            prodLineExInstance.DateType = dateType;
                            prodLineExInstance.EconomicLotSize = q.EconomicLotSize;
                            prodLineExInstance.IsManualCreate = false;
                            prodLineExInstance.IsRelease = false;
                            prodLineExInstance.Item = q.Item;
                            prodLineExInstance.MaxLotSize = q.MaxLotSize;
                            prodLineExInstance.MinLotSize = q.MinLotSize;
                            prodLineExInstance.ProductLine = q.ProductLine;
                            prodLineExInstance.Quota = q.Quota;
                            prodLineExInstance.MrpSpeed = q.MrpSpeed;
                            prodLineExInstance.RccpSpeed = q.RccpSpeed;
                            prodLineExInstance.SpeedTimes = q.SpeedTimes;
                            prodLineExInstance.SwitchTime = q.SwitchTime;
                            prodLineExInstance.TurnQty = q.TurnQty;
                            prodLineExInstance.DateIndex = dateTimeStr;
                            prodLineExInstance.ShiftType = q.ShiftType;
                            prodLineExInstance.ProductType = q.ProductType;

                            newProdLineExInstanceList.Add(prodLineExInstance);
                        }
                        else
                        {
                            if (!pLEI.IsRelease && !pLEI.IsManualCreate)//没有手动发布,  防止是手动创建的
                            {
                                // Update is issued only when some copied value differs, which
                                // avoids one write per period per pair. Item, ProductLine and
                                // DateIndex always equal here because of how pLEI was looked up,
                                // but they are copied anyway.
                                if (pLEI.Region != q.Region
                                    || pLEI.ApsPriority != q.ApsPriority
                                    || pLEI.Correction != q.Correction
                                    || pLEI.DateType != dateType
                                    || pLEI.EconomicLotSize != q.EconomicLotSize
                                    || pLEI.Item != q.Item
                                    || pLEI.MaxLotSize != q.MaxLotSize
                                    || pLEI.MinLotSize != q.MinLotSize
                                    || pLEI.ProductLine != q.ProductLine
                                    || pLEI.Quota != q.Quota
                                    || pLEI.MrpSpeed != q.MrpSpeed
                                    || pLEI.RccpSpeed != q.RccpSpeed
                                    || pLEI.SpeedTimes != q.SpeedTimes
                                    || pLEI.SwitchTime != q.SwitchTime
                                    || pLEI.TurnQty != q.TurnQty
                                    || pLEI.DateIndex != dateTimeStr
                                    || pLEI.ShiftType != q.ShiftType
                                    || pLEI.ProductType != q.ProductType
                                    )
                                {
                                    pLEI.Region = q.Region;
                                    pLEI.ApsPriority = q.ApsPriority;
                                    pLEI.Correction = q.Correction;
                                    pLEI.DateType = dateType;
                                    pLEI.EconomicLotSize = q.EconomicLotSize;
                                    pLEI.Item = q.Item;
                                    pLEI.MaxLotSize = q.MaxLotSize;
                                    pLEI.MinLotSize = q.MinLotSize;
                                    pLEI.ProductLine = q.ProductLine;
                                    pLEI.Quota = q.Quota;
                                    pLEI.MrpSpeed = q.MrpSpeed;
                                    pLEI.RccpSpeed = q.RccpSpeed;
                                    pLEI.SpeedTimes = q.SpeedTimes;
                                    pLEI.SwitchTime = q.SwitchTime;
                                    pLEI.TurnQty = q.TurnQty;
                                    pLEI.DateIndex = dateTimeStr;
                                    pLEI.ShiftType = q.ShiftType;
                                    pLEI.ProductType = q.ProductType;

                                    genericMgr.Update(pLEI);
                                }
                            }
                        }
                    }



                }

            }
            // Holds only instances for pairs that had no old instance in a period. Deletions and
            // updates have already gone through genericMgr.
            return newProdLineExInstanceList;
        }

        /// <summary>
        /// 生成设备实例
        /// </summary>
        [Transaction(TransactionMode.Requires)]
        public void GenMachineInstance(DateTime snapTime, IList<MrpFlowDetail> mrpFlowDetails)
        {
            // The week cut-off uses snapTime, while the day and month cut-offs below use
            // DateTime.Now.
            string currentWeek = DateTimeHelper.GetWeekOfYear(snapTime);

            // DateIndex is compared as a string. For yyyy-MM-dd and yyyy-MM, string order matches
            // date order, so these filters keep the current period and later.
            IList<MachineInstance> oldMachineInstanceList = this.genericMgr.FindAll<MachineInstance>("from MachineInstance where (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) or (DateType=? and DateIndex>=? ) ",
                                                                                                      new object[] { TimeUnit.Day, DateTime.Now.ToString("yyyy-MM-dd"), TimeUnit.Week, currentWeek, TimeUnit.Month, DateTime.Now.ToString("yyyy-MM") });

            // Each time unit's old instances go only to the call for that unit.
            Dictionary<TimeUnit, List<MachineInstance>> dicOldMIL = oldMachineInstanceList.GroupBy(p => p.DateType).ToDictionary(k => k.Key, g => g.ToList());
            // Only flow details whose ResourceGroup is ML are passed on to machine instance
            // generation.
            List<MrpFlowDetail> machineMrpFlowDetails = mrpFlowDetails.Where(p => p.ResourceGroup == ResourceGroup.ML).ToList();
            IList<Machine> machineList = this.genericMgr.FindAll<Machine>();
            List<MachineInstance> newMachineInstanceList = new List<MachineInstance>();
            // Month is generated first, then week, then day, each appending to one shared list.
            var newMachineInstanceListMonth = GenMachineInstance(snapTime, dicOldMIL.ValueOrDefault(TimeUnit.Month), machineList, machineMrpFlowDetails, TimeUnit.Month);//生成月度的
            newMachineInstanceList.AddRange(newMachineInstanceListMonth);

            var newMachineInstanceListWeek = GenMachineInstance(snapTime, dicOldMIL.ValueOrDefault(TimeUnit.Week), machineList, machineMrpFlowDetails, TimeUnit.Week);//生成周度的
            newMachineInstanceList.AddRange(newMachineInstanceListWeek);

            var newMachineInstanceListDay = GenMachineInstance(snapTime, dicOldMIL.ValueOrDefault(TimeUnit.Day), machineList, machineMrpFlowDetails, TimeUnit.Day);//生成日的
            newMachineInstanceList.AddRange(newMachineInstanceListDay);

            // Insertion happens once, after all three units are generated, so an exception in any
            // unit's generation stops the method before anything is bulk inserted.
            this.genericMgr.BulkInsert(newMachineInstanceList);//自动已经启动事务了
        }
    }
}
