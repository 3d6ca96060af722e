/*
 * Runs one MRP calculation for a resource group under a lock, then always records an MrpPlanMaster
 * and its logs, even when the calculation fails. First it resolves a snapshot time and loads that
 * snapshot's flow details, inventory and in-transit orders, and demand lines; then IterateShipPlan
 * turns the demands into ship plans. Those plans are summed per day and saved, and the ungrouped
 * or grouped list goes to the scheduler for the resource group. A single BusinessException
 * collects messages from every step and decides the final status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Services.Transaction;
using com.Daldezo.Entity;
using com.Daldezo.Entity.Exception;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Utility;
using log4net;

#region MyRegion
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.SYS;
#endregion

namespace com.Daldezo.Service.MRP.Impl
{
    public partial class MrpMgrImpl : BaseMgr, IMrpMgr
    {
        [Transaction(TransactionMode.Requires)]
        public void RunMrp(DateTime newPlanVersion, DateTime sourcePlanVersion, ResourceGroup resourceGroup, string dateIndex, com.Daldezo.Entity.ACC.User user)
        {
            // Calls that share this RunMrpLock run one at a time, so two runs never prepare data
            // or write plan versions together.
            lock (RunMrpLock)
            {
                // This collector is handed to mrpIn and the schedulers, and its messages alone
                // decide the stored status and MrpLog rows.
                BusinessException exceptions = new BusinessException();
                // SEQ runs read the snapshot at sourcePlanVersion, while every other group uses
                // the latest released MrpSnap snapshot. If no released snapshot exists, First()
                // throws, the catch records it, and the master keeps sourcePlanVersion as
                // SnapTime.
                DateTime snapTime = sourcePlanVersion;

                try
                {
                    #region 准备计算数据
                    if (resourceGroup != ResourceGroup.SEQ)
                    {
                        snapTime = genericMgr.FindAll<MrpSnapMaster>(" from MrpSnapMaster where IsRelease = ? and Type=? Order by SnapTime desc", new object[] { true, SnapType.MrpSnap }, 0, 1).First().SnapTime;
                    }
                    //精确到秒
                    newPlanVersion = DateTime.Parse(newPlanVersion.ToString("yyyy-MM-dd HH:mm:ss"));

                    SecurityContextHolder.Set(user);

                    logRunMrp.Info("---**--------Start RunMrp effectivedate:" + snapTime.ToLocalTime() + "-----");

                    //获取相关物料的路线
                    logRunMrp.Info(string.Format("-{0} - 开始获取路线-", newPlanVersion));
                    // Procurement flow details are split off here for IterateShipPlan. The other
                    // flow details are indexed by item in mrpIn below.
                    IList<MrpFlowDetail> allMrpFlowDetailList = genericMgr.FindAll<MrpFlowDetail>("from MrpFlowDetail as m where m.SnapTime = ? ", snapTime);

                    List<MrpFlowDetail> orderFlowDetailList = allMrpFlowDetailList.Where(f => f.Type == OrderType.Procurement).ToList();
                    logRunMrp.Info(string.Format("-{0} - 结束获取路线-", newPlanVersion));

                    Dictionary<string, Location> locationDic = genericMgr.FindAll<Location>().ToDictionary(d => d.Code, d => d);

                    #region 库存
                    logRunMrp.Info(string.Format("-{0} - 开始获取库存(在途)-", newPlanVersion));
                    IList<InventoryBalance> inventoryList = genericMgr.FindAll<InventoryBalance>("from InventoryBalance as m where m.SnapTime = ?", snapTime);
                    IList<TransitOrder> transitOrderList = genericMgr.FindAll<TransitOrder>("from TransitOrder as m where m.SnapTime = ?", snapTime);
                    //在途
                    foreach (TransitOrder transitOrder in transitOrderList)
                    {
                        // Each transit order becomes a balance line with no location, safe stock
                        // or max stock. Its Qty is shipped minus received when positive, e.g. 100
                        // shipped and 40 received gives 60, and otherwise stays at the default 0.
                        InventoryBalance p = new InventoryBalance();
                        p.Item = transitOrder.Item;

                        if (transitOrder.ShippedQty > transitOrder.ReceivedQty)
                        {
                            p.Qty = transitOrder.ShippedQty - transitOrder.ReceivedQty;
                        }
                        // The transit lines are appended to the list FindAll returned, so the
                        // merge below treats stock on hand and in transit the same.
                        inventoryList.Add(p);
                    }

                    // Produces one balance per item: only positive quantities count, and safe and
                    // max stock are summed. For example, lines of 50 and -10 plus a transit of 60
                    // give 110.
                    inventoryList = inventoryList.GroupBy(p => p.Item).Select(p => new InventoryBalance 
                    { 
                        Item = p.Key,
                        Qty = p.Where(q => q.Qty > 0).Sum(q => q.Qty),
                        SafeStock = p.Sum(q => q.SafeStock),
                        MaxStock = p.Sum(q => q.MaxStock)
                    }).ToList();

                    // After the merge each item occurs once, so this simply maps item to quantity;
                    // only ScheduleMi reads it.
                    Dictionary<string, double> inventoryOfGoodDic = inventoryList.GroupBy(p => p.Item)
                        .ToDictionary(d => d.Key, d => d.Sum(b => b.Qty));

                    logRunMrp.Info(string.Format("-{0} - 结束获取库存(在途)-", newPlanVersion));
                    #endregion

                    MrpInContainer mrpIn = new MrpInContainer();

                    // Groups non-procurement flow details by item so each item maps to the list of
                    // flows that can supply it.
                    mrpIn.MrpFlowDetailDic = allMrpFlowDetailList
                            .Where(p => p.Type != OrderType.Procurement)
                            .GroupBy(p => p.Item, (k, g) => new { k, List = g.ToList() })
                            .ToDictionary(d => d.k, d => d.List);


                    mrpIn.BusinessException = exceptions;
                    mrpIn.ResourceGroup = resourceGroup;

                    // Stays empty until IterateShipPlan. It then feeds the daily grouping and the
                    // SEQ and MI schedulers.
                    List<MrpShipPlan> oNotCalShipPlanList = new List<MrpShipPlan>();

                    //需求
                    logRunMrp.Info(string.Format("-{0} - 开始获取需求-", newPlanVersion));

                    //原有产品销售计划
                    List<MrpShipPlan> mrpShipPlanList = new List<MrpShipPlan>();
                    if (resourceGroup == ResourceGroup.SEQ)
                    {
                        IList<ActiveOrder> importForecastList = genericMgr.FindAll<ActiveOrder>("from ActiveOrder as m where m.SnapTime = ? and IsIndepentDemand =? ", new object[] { snapTime, true });

                        mrpShipPlanList.AddRange(importForecastList.Select(p => new MrpShipPlan
                        {
                            Flow = p.Flow,
                            OrderType = p.OrderType,
                            Item = p.Item,
                            LocationFrom = p.LocationFrom,
                            LocationTo = p.LocationTo,
                            StartTime = p.StartTime,
                            WindowTime = p.WindowTime,
                            SourceType = CodeMaster.MrpSourceType.I,
                            SourceId = p.OrderDetId,
                            Qty = p.DemandQty,
                            SourceParty = p.PartyTo,

                        }));

                        IList<MrpPlan> mrpPlanList = genericMgr.FindAll<MrpPlan>("from MrpPlan as d where d.PlanDate >= ? ", snapTime);
                        mrpShipPlanList.AddRange(mrpPlanList.Select(p => new MrpShipPlan
                        {
                            Flow = p.Flow,
                            OrderType = p.OrderType,
                            Item = p.Item,
                            StartTime = p.PlanDate,
                            WindowTime = p.PlanDate,
                            LocationFrom = p.Location,
                            SourceId = p.PlanVersion,
                            Qty = p.LeftQty,
                            SourceType =CodeMaster.MrpSourceType.M,
                            SourceParty = p.Party,
                        }));
                    }
                    else
                    {
                        // For other groups the source plan master must exist, because its
                        // PlanVersion and SourcePlanVersion are read below. If it is null, a
                        // NullReferenceException ends up in the catch.
                        MrpPlanMaster orderProductPlanSourceMaster = genericMgr.FindById<MrpPlanMaster>(sourcePlanVersion);
                        //产品计划需求
                        List<MrpShipPlan> productPlanList = GetProductPlanInList(orderProductPlanSourceMaster, snapTime, snapTime.AddDays(30), allMrpFlowDetailList);
                        mrpShipPlanList.AddRange(productPlanList);

                        // Existing ship plans are limited to distinct non-procurement flows, the
                        // same flows mrpIn indexes.
                        var mrpFlow = from f in allMrpFlowDetailList
                                      where f.Type != OrderType.Procurement
                                      select f.Flow;

                        mrpFlow = mrpFlow.Distinct();
                        IList<MrpShipPlan> orderProductPlanSourceList = genericMgr.FindAllIn<MrpShipPlan>("from MrpShipPlan where PlanVersion=? and Flow in" + "(? ", mrpFlow, new object[] { orderProductPlanSourceMaster.PlanVersion });
                        mrpShipPlanList.AddRange(orderProductPlanSourceList);
                        // Group M also reloads the ship plans of the version the source plan was
                        // itself built from.
                        if (resourceGroup == ResourceGroup.M)
                        {
                            IList<MrpShipPlan> sourceOrderProductPlanSourceList = genericMgr.FindAllIn<MrpShipPlan>("from MrpShipPlan where PlanVersion=? and Flow in" + "(? ", mrpFlow, new object[] { orderProductPlanSourceMaster.SourcePlanVersion });
                            mrpShipPlanList.AddRange(sourceOrderProductPlanSourceList);
                        }
                    }


                    logRunMrp.Info(string.Format("-{0} - 数据准备结束-", newPlanVersion));
                    #endregion

                    #region 发货计划MRP迭代计算
                    logRunMrp.Info(string.Format("-{0} - 开始发货计划MRP迭代计算-", newPlanVersion));
                    // Receives all demand lines, mrpIn and the procurement flows, and fills
                    // oNotCalShipPlanList for the steps below.
                    IterateShipPlan(newPlanVersion, mrpShipPlanList, mrpIn, orderFlowDetailList, oNotCalShipPlanList);
                    logRunMrp.Info(string.Format("-{0} - 结束发货计划MRP迭代计算-", newPlanVersion));
                    #endregion



                    logRunMrp.Info(string.Format("-{0} - 汇总ShipPlan-", newPlanVersion));
                    // Merges plans by start and window day, flow, item, locations and order type.
                    // For example, plans of 30 at 08:00 and 20 at 14:00 on the same day become one
                    // group of 50. IsMes stays true only if every merged plan has it. Sorting
                    // first makes the groups come out in window-time order.
                    var groupShipPlan = oNotCalShipPlanList.OrderBy(p => p.WindowTime).GroupBy(p => new { WindowTime = p.WindowTime.Date, StartTime = p.StartTime.Date, p.Flow, p.Item, p.LocationFrom, p.LocationTo, p.OrderType }).Select(p => new MrpShipPlanGroup
                                {
                                    WindowTime = p.Key.WindowTime,
                                    StartTime = p.Key.StartTime,
                                    Flow = p.Key.Flow,
                                    Item = p.Key.Item,
                                    LocationFrom = p.Key.LocationFrom,
                                    LocationTo = p.Key.LocationTo,
                                    OrderType = p.Key.OrderType,
                                    PlanVersion = newPlanVersion,
                                    Qty = p.Sum(o => o.Qty),
                                    IsMes = p.Where(o => o.IsMes == true).Count() == p.Count()
                                }).ToList();

                    logRunMrp.Info(string.Format("-{0} - 开始保存GroupShipPlan -", newPlanVersion));
                    CreateShipPlan(groupShipPlan);
                    logRunMrp.Info(string.Format("-{0} - 结束保存GroupShipPlan -", newPlanVersion));

                    // The ResourceGroup values are distinct, so at most one branch below runs. SEQ
                    // and MI take the ungrouped plans; EX and Order take the daily groups.
                    if (resourceGroup == ResourceGroup.SEQ)
                    {
                        logRunMrp.Info(string.Format("-{0} - 开始后加工排产 -", newPlanVersion));
                        ScheduleFi(oNotCalShipPlanList, allMrpFlowDetailList, dateIndex, inventoryList, snapTime, newPlanVersion, exceptions);
                        logRunMrp.Info(string.Format("-{0} - 结束后加工排产 -", newPlanVersion));
                    }
                    if (resourceGroup == ResourceGroup.EX)
                    {
                        ScheduleEx(groupShipPlan, allMrpFlowDetailList, dateIndex, inventoryList, snapTime, newPlanVersion, exceptions);
                    }
                    if (resourceGroup == ResourceGroup.Order)
                    {
                        // Order runs build transfer plans first and purchase plans second from the
                        // same groups.
                        ScheduleTransferPlan(groupShipPlan, newPlanVersion, snapTime, sourcePlanVersion, user);
                        SchedulePurchasePlan(groupShipPlan, newPlanVersion, snapTime, sourcePlanVersion, user);
                    }
                    if (resourceGroup == ResourceGroup.MI)
                    {
                        ScheduleMi(oNotCalShipPlanList, allMrpFlowDetailList, inventoryOfGoodDic, genericMgr.FindAll<ItemDiscontinue>(), snapTime, newPlanVersion, exceptions);
                    }


                }
                catch (Exception ex)
                {
                    logRunMrp.Fatal(ex);
                    exceptions.AddMessage(new Message(MessageType.Error, ex.StackTrace));
                }


                #region 保存信息
                List<MrpLog> mrpLogList = new List<MrpLog>();
                MessageType status = MessageType.Success;
                if (exceptions.HasMessage)
                {
                    // Collapses messages with identical text and type, so a warning raised the
                    // same way for many items is logged once.
                    var messageList = exceptions.GetMessages().GroupBy(p => new { Message = p.GetMessageString(), p.MessageType }, (k, g) => new { k.Message, MessageType = k.MessageType });
                    foreach (var logMessage in messageList)
                    {
                        #region 记录日志
                        MrpLog mrpLog = new MrpLog();
                        mrpLog.ErrorLevel = logMessage.MessageType.ToString();
                        mrpLog.Message = logMessage.Message;
                        mrpLog.Logger = "RunMrp";
                        mrpLog.PlanVersion = newPlanVersion;
                        mrpLogList.Add(mrpLog);
                        #endregion

                        #region Log Error
                        if (logMessage.MessageType == MessageType.Warning)
                        {
                            logRunMrp.Warn(mrpLog.Message);
                        }
                        else if (logMessage.MessageType == MessageType.Error)
                        {
                            logRunMrp.Error(mrpLog.Message);
                        }
                        else
                        {
                            logRunMrp.Info(mrpLog.Message);
                        }
                        #endregion
                    }

                    // Any error makes the status Error. Otherwise any warning makes it Warning,
                    // and info-only or empty message sets leave it Success.
                    if (messageList.Count(f => f.MessageType == MessageType.Error) > 0)
                    {
                        status = MessageType.Error;
                    }
                    else if (messageList.Count(f => f.MessageType == MessageType.Warning) > 0)
                    {
                        status = MessageType.Warning;
                    }
                }

                // The master is written whatever happened above, keyed by the truncated
                // newPlanVersion.
                MrpPlanMaster master = new MrpPlanMaster();
                master.SnapTime = snapTime;
                master.PlanVersion = newPlanVersion;
                master.DateIndex = dateIndex;
                master.SourcePlanVersion = sourcePlanVersion;
                master.ResourceGroup = resourceGroup;
                master.Status = status;
                master.CreateUserId = user.Id;
                master.CreateUserName = user.FullName;
                master.CreateDate = DateTime.Now;
                master.LastModifyUserId = user.Id;
                master.LastModifyUserName = user.FullName;
                master.LastModifyDate = DateTime.Now;
                genericMgr.Create(master);

                // Waits until at least 1001 ms after newPlanVersion, so the clock has moved into a
                // later whole second before the run returns. For example, a master created 300 ms
                // after the version sleeps 701 ms; at 1.5 s it sleeps 0.
                double sleep = 1001 - (master.CreateDate - newPlanVersion).TotalMilliseconds;
                sleep = sleep > 0 ? sleep : 0;
                System.Threading.Thread.Sleep((int)sleep);

                // The total is measured from the truncated version time, so it includes the
                // sub-second part cut off earlier.
                string message = string.Format("完成时间:{0},时间总计:{1}秒", DateTime.Now.ToLocalTime(), (DateTime.Now - newPlanVersion).TotalSeconds);
                logRunMrp.Info(message);
                MrpLog mrpLogFinished = new MrpLog();
                mrpLogFinished.ErrorLevel = MessageType.Success.ToString();
                mrpLogFinished.Message = message;
                mrpLogFinished.Logger = "RunMrp";
                mrpLogFinished.PlanVersion = newPlanVersion;
                mrpLogList.Add(mrpLogFinished);
                // The deduplicated messages and the completion line are written in one bulk
                // insert, which is the last step of a run.
                genericMgr.BulkInsert(mrpLogList);
                #endregion
            }
        }
    }
}
